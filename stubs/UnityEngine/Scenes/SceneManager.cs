// Stand-in for Unity's UnityEngine.SceneManagement: a scene is a named set of root objects
// (GameObject.StandInScene); LoadScene builds a scene the host declares or a loaded asset bundle holds.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(string name)
        {
            this.name = name;
        }

        public string name { get; private set; }
        public bool isLoaded { get { return name != null && SceneManager.loaded.Contains(name); } }

        public bool IsValid()
        {
            return isLoaded;
        }

        public GameObject[] GetRootGameObjects()
        {
            string scene = name;
            return Engine.Roots.Where(root => root != null && root.StandInScene == scene).ToArray();
        }
    }

    public static class SceneManager
    {
        internal static readonly List<string> loaded = new List<string> { Engine.ActiveScene };

        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetSceneByName(string name)
        {
            return loaded.Contains(name) ? new Scene(name) : default(Scene);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded)
            {
                return false;
            }
            Engine.ActiveScene = scene.name;
            return true;
        }

        /// <summary>
        /// Unity loads the scene in the next frame. This stub builds it at once, so its objects
        /// exist and sceneLoaded has fired before LoadScene returns.
        /// </summary>
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            Action build = Builder(sceneName);
            if (build == null)
            {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return;
            }
            if (mode == LoadSceneMode.Single)
            {
                loaded.ToList().ForEach(scene => UnloadSceneAsync(scene));
                Engine.ResetLevelTime();
            }
            string active = Engine.ActiveScene;
            Engine.ActiveScene = sceneName;
            try
            {
                build();
            }
            finally
            {
                Engine.ActiveScene = mode == LoadSceneMode.Single ? sceneName : active;
            }
            loaded.Add(sceneName);
            sceneLoaded?.Invoke(new Scene(sceneName), mode);
        }

        /// <summary>
        /// Unlike Unity, which refuses to unload the last loaded scene, this stub unloads any
        /// loaded scene; it returns null only for a name that is not loaded.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            if (!loaded.Remove(sceneName))
            {
                return null;
            }
            GameObject[] roots = new Scene(sceneName).GetRootGameObjects();
            foreach (GameObject root in roots)
            {
                Object.Destroy(root);
            }
            if (Engine.ActiveScene == sceneName && loaded.Count > 0)
            {
                Engine.ActiveScene = loaded[0];
            }
            return new SceneUnloadOperation(roots);
        }

        internal static Action Builder(string sceneName)
        {
            return Engine.DeclaredScenes.TryGetValue(sceneName, out Action build) ? build : AssetBundle.SceneBuilder(sceneName);
        }

        private class SceneUnloadOperation : AsyncOperation
        {
            private readonly GameObject[] roots;

            public SceneUnloadOperation(GameObject[] roots)
            {
                this.roots = roots;
            }

            public override bool isDone { get { return roots.All(root => root == null); } }
        }
    }
}

namespace UnityEngine
{
    public static partial class Application
    {
        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            return SceneManagement.SceneManager.Builder(levelName) != null;
        }
    }
}
