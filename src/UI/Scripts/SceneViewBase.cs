using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.ProjectAssets.Scripts;
using QUARALIX.GALVEFEN_App.Utilities;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QUARALIX.GALVEFEN_App.UI.Scripts
{
    public class SceneViewBase : ViewBase
    {
        private readonly ClassLogger Log = new ClassLogger(typeof(SceneViewBase));

        protected float minLoadingScreenSeconds;
        private float startTimeSeconds;

        public string SceneName { get; private set; }

        protected override void Start()
        {
            base.Start();

            // This time is taken in Start, so the minimum loading-screen time is measured from
            // when the view starts.
            startTimeSeconds = Time.realtimeSinceStartup;
        }

        protected void OpenScene(string sceneName)
        {
            SceneName = sceneName;

            Scene scene = SceneManager.GetSceneByName(sceneName);

            /*
             * NOTE:
             * When unloading a scene that was opened by the LoadSceneMode.Additive,
             * the scene stays loaded and has to be loaded again for the further use.
             * For simplicity, just check this and reuse already loaded additional scenes if possible.
             */
            if (!scene.isLoaded)
            {
                // Subscribes before starting the load so the load event is not missed. The handler
                // unsubscribes itself once its scene has loaded.
                SceneManager.sceneLoaded += SceneManager_SceneLoaded;

                SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
            }
            else
            {
                SceneManager_SceneLoaded(scene, LoadSceneMode.Additive);
            }
        }

        private void SceneManager_SceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Do nothing if loaded scene is not relevant.
            if (scene.name != SceneName)
            {
                return;
            }

            SceneManager.sceneLoaded -= SceneManager_SceneLoaded;

            Log.Info("Scene loaded: " + scene.name);

            // A view that was already disabled or destroyed does not activate the scene.
            if (isActiveAndEnabled)
            {
                StartCoroutine(SetSceneActive());
            }
        }

        private IEnumerator SetSceneActive()
        {
            // Waits to the end of the frame so that the newly loaded scene can be found and made
            // active.
            yield return new WaitForEndOfFrame();

            Scene scene = SceneManager.GetSceneByName(SceneName);

            if (scene.IsValid())
            {
                SceneManager.SetActiveScene(scene);

                float loadingTimeSeconds = Time.realtimeSinceStartup - startTimeSeconds;

                // Keeps the loading screen up for at least minLoadingScreenSeconds. With a 2 s
                // minimum and a 0.5 s load it waits 1.5 s, and with no minimum it waits one frame.
                float waitTime = Mathf.Max(0, minLoadingScreenSeconds - loadingTimeSeconds);

                if (waitTime > 0)
                {
                    yield return new WaitForSeconds(waitTime);
                }
                else
                {
                    yield return null;
                }

                // If the view began unloading while it waited, OnSceneLoaded is not called.
                if (!IsUnloading)
                {
                    OnSceneLoaded();

                    Controller.CloseAllButSceneView();
                }
            }
            else
            {
                Log.Error("Failed to set scene '{0}' active. Scene is null by SceneManager.", SceneName);

                Controller.CloseCapturedPanoramasLoadingScreen();

                UIController.Instance.NavigateBack();
            }
        }

        /// <summary>
        /// Will be called after successfull SetSceneActive.
        /// </summary>
        protected virtual void OnSceneLoaded()
        {
        }

        protected override void OnDestroy()
        {
            // Restore menu optimized quality settings
            Config.ApplyQuality(Config.QualityLevel_Menu);

            // Removes the handler in case the view is destroyed before its scene has loaded.
            SceneManager.sceneLoaded -= SceneManager_SceneLoaded;

            // Remove lightmaps of last project that might be higher resolution...
            LightmapSettings.lightmaps = new LightmapData[0];

            // Cause the scene is loaded additive
            if (ResourceManager.Instance != null)
            {
                // The scene was loaded additively, so it has to be unloaded here explicitly.
                ResourceManager.Instance.UnloadScene(SceneName);
            }

            base.OnDestroy();
        }
    }
}
