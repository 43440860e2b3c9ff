// Stand-in for Unity's AssetBundle and AssetBundleCreateRequest. A stand-in bundle file is UTF-8 JSON
// describing scenes:
// {"scenes":[{"name":"000042","objects":[{"name":"SCENE","active":true,"tag":"Untagged",
//   "position":[0,0,0],"rotation":[0,90,0],"scale":[1,1,1],
//   "components":[{"type":"ProjectMetaData","fields":{"Floors":[0,3]}}],"children":[...]}]}]}
// "rotation" is Euler angles; positions, rotations and scales are local. "type" is a full C# type name,
// looked up in the loaded assemblies; "fields" is set onto the component as JsonUtility.FromJsonOverwrite does.
// Only "name" is required. Loading builds every object first and wakes its components after.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private static readonly List<AssetBundle> loadedBundles = new List<AssetBundle>();
        private readonly Dictionary<string, JArray> scenes = new Dictionary<string, JArray>();

        public bool isStreamedSceneAssetBundle { get { return scenes.Count > 0; } }

        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
        {
            return new AssetBundleCreateRequest(() => binary);
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            return new AssetBundleCreateRequest(() => File.ReadAllBytes(path));
        }

        /// <summary>
        /// unloadAllLoadedObjects is ignored. Unity also destroys objects loaded from the bundle
        /// when it is true, but this stub only removes the bundle from the list SceneBuilder
        /// searches; scene objects already built stay.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            lock (loadedBundles)
            {
                loadedBundles.Remove(this);
            }
            DestroyImmediate(this);
        }

        internal static AssetBundle Parse(byte[] bytes)
        {
            var bundle = new AssetBundle();
            foreach (JObject scene in JObject.Parse(System.Text.Encoding.UTF8.GetString(bytes))["scenes"])
            {
                bundle.scenes[(string)scene["name"]] = (JArray)scene["objects"] ?? new JArray();
            }
            lock (loadedBundles)
            {
                // Unlike Unity, which gives a null bundle with an error when a bundle with the
                // same content is already loaded, this stub keeps duplicates, and SceneBuilder
                // takes the first loaded bundle that holds the scene.
                loadedBundles.Add(bundle);
            }
            return bundle;
        }

        internal static Action SceneBuilder(string sceneName)
        {
            JArray objects;
            lock (loadedBundles)
            {
                objects = loadedBundles.Select(b => b.scenes.TryGetValue(sceneName, out JArray o) ? o : null).FirstOrDefault(o => o != null);
            }
            if (objects == null)
            {
                return null;
            }
            return () =>
            {
                var built = new List<(GameObject, bool)>();
                foreach (JObject data in objects)
                {
                    built.Add((Build(data, null), (bool?)data["active"] ?? true));
                }
                foreach (var (root, active) in built)
                {
                    root.SetActive(active);
                }
            };
        }

        private static GameObject Build(JObject data, Transform parent)
        {
            var go = new GameObject((string)data["name"]);
            go.SetActive(parent != null ? (bool?)data["active"] ?? true : false);
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            go.transform.localPosition = Vector(data["position"], Vector3.zero);
            go.transform.localRotation = Quaternion.Euler(Vector(data["rotation"], Vector3.zero));
            go.transform.localScale = Vector(data["scale"], Vector3.one);
            go.tag = (string)data["tag"] ?? go.tag;
            foreach (JObject component in data["components"] ?? new JArray())
            {
                string typeName = (string)component["type"];
                Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).FirstOrDefault(t => t != null);
                if (type == null)
                {
                    Debug.LogError("AssetBundle: component type not found: " + typeName);
                    continue;
                }
                Component added = go.GetComponent(type) is Transform existing ? existing : go.AddComponent(type);
                if (component["fields"] != null)
                {
                    JsonUtility.FromJsonOverwrite(component["fields"].ToString(), added);
                }
            }
            foreach (JObject child in data["children"] ?? new JArray())
            {
                Build(child, go.transform);
            }
            return go;
        }

        private static Vector3 Vector(JToken token, Vector3 fallback)
        {
            return token == null ? fallback : new Vector3((float)token[0], (float)token[1], (float)token[2]);
        }
    }

    /// <summary>Loads a bundle in the background; assetBundle is null when the bytes are no valid bundle.</summary>
    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundleCreateRequest(Func<byte[]> read)
        {
            Engine.BeginWork();
            Task.Run(() =>
            {
                try
                {
                    assetBundle = AssetBundle.Parse(read());
                }
                catch (Exception)
                {
                    assetBundle = null;
                }
                finally
                {
                    Complete();
                    Engine.EndWork();
                }
            });
        }

        public AssetBundle assetBundle { get; private set; }
    }
}
