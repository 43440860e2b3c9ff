/*
 * Loads assets from Resources asynchronously and unloads scenes and unused assets without letting
 * the two overlap. isUnloading makes new loads wait until an unload is done. The loading counter
 * makes an unused-asset sweep wait until all loads in flight have finished. The class also creates
 * WebAsset instances wired to this component's FileSystem and Service.
 */
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.Utilities;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.SceneManagement;

namespace QUARALIX.GALVEFEN_App.BusinessLogic
{
    public class ResourceManager : ManagerBase
    {
        #region ClassMembers
        private static ResourceManager _Instance = null;

        private bool isUnloading;

        private int loading = 0;

        private readonly ClassLogger Log = new ClassLogger(typeof(ResourceManager));
        #endregion

        #region BaseClass

        /// <summary>
        /// Each new instance replaces the static instance, with no check for an existing one.
        /// </summary>
        private ResourceManager()
        {
            ResourceManager._Instance = this;
        }

        #endregion
        #region PublicInterface
        public static ResourceManager Instance
        {
            get
            {
                return _Instance;
            }
        }

        private float CurrentMemoryMB()
        {
            // Converts bytes to megabytes; 209715200 bytes gives 200.
            return Profiler.usedHeapSizeLong / (float)(1024 * 1024);
        }

        public void UnloadScene(string sceneName)
        {
            if (string.IsNullOrEmpty(sceneName))
            {
                return;
            }
            // Set before the coroutine starts, so loads requested meanwhile wait for the unload.
            this.isUnloading = true;
            StartCoroutine(UnloadScene_Async(sceneName));
        }

        private IEnumerator UnloadScene_Async(string sceneName)
        {
            var scene = SceneManager.GetSceneByName(sceneName);
            if (scene.IsValid())
            {
                var startTime = Time.timeSinceLevelLoad;
                // Waits at most about 5 seconds for a scene that is still loading before unloading
                // it.
                yield return new WaitWhile(() => !scene.isLoaded && Time.timeSinceLevelLoad - startTime <= 5 /*seconds*/);

                yield return SceneManager.UnloadSceneAsync(sceneName);

                // This sweep clears isUnloading when it ends.
                yield return UnloadUnusedResourcesAsync();
            }
            else
            {
                // An unknown scene name leaves nothing to unload, so the flag is cleared at once.
                this.isUnloading = false;
            }
        }

        public void UnloadUnusedResources()
        {
            // Skipped while a scene unload or another sweep is running.
            if (!this.isUnloading)
            {
                StartCoroutine(UnloadUnusedResourcesAsync());
            }
        }

        private IEnumerator UnloadUnusedResourcesAsync()
        {
            // Waits for loads already in flight; loads requested after isUnloading is set below
            // wait for the sweep.
            while (this.loading > 0)
            {
                yield return null;
            }

            this.isUnloading = true;

            float oldMemoryMB = Config.bIsDevelopmentConfig ? CurrentMemoryMB() : 0;

            yield return Resources.UnloadUnusedAssets();
            this.isUnloading = false;
        }

        public void LoadResource<T>(string assetPath, Action<T> callback)
            where T : UnityEngine.Object
        {
            StartCoroutine(LoadResourceAsync<T>(assetPath, callback));
        }

        private IEnumerator LoadResourceAsync<T>(string assetPath, Action<T> callback)
            where T : UnityEngine.Object
        {
            while (this.isUnloading)
            {
                yield return null;
            }

            // Increment number of simultaneously loaded resources
            loading++;
            ResourceRequest request = Resources.LoadAsync<T>(assetPath);
            while (request.isDone == false)
            {
                yield return null;
            }

            // Decrement number of simultaneously loaded resources
            loading = Math.Max(0, loading - 1);

            if (callback != null)
            {
                // The callback gets null when nothing of type T is found at assetPath.
                callback(request.asset as T);
            }
        }

        public WebAsset<T> CreateWebAsset<T>(string folderName, string fileName)
            where T : UnityEngine.Object
        {
            return new WebAsset<T>(this.FileSystem, this.Service, folderName, fileName);
        }
        #endregion
    }
}
