/*
 * Gets a project's AssetBundle by trying a cached local file first, then downloading the bundle
 * bytes, building the bundle from those bytes in memory and, for streamed-scene bundles, saving
 * the bytes to the local file. LoadAsync is a coroutine that runs the stages in order: each stage
 * sets Status to its own loading value, and its callbacks set it back to Loading, which ends
 * LoadAsync's polling every 0.15 seconds. Progress, success and failure go out through the three
 * events, and Error keeps the string-table key of the stage that failed. Dispose ends the loader
 * and unloads the bundle.
 */
using UnityEngine;
using System;
using System.Collections;
using QUARALIX.GALVEFEN_App.Utilities;

namespace QUARALIX.GALVEFEN_App.DataAccess
{
    public class ProjectAssetBundleLoader : IDisposable
    {
        private readonly ClassLogger Log = new ClassLogger(typeof(ProjectAssetBundleLoader));

        public enum AssetBundleLoaderStatus
        {
            Initialized,
            Loading,
            LoadingFromLocalFile,
            LoadingFromServer,
            LoadingFromMemory,
            SavingToLocalFile,
            Finished,
            Failed,
            Disposing,
        }
        private AssetBundleLoaderStatus _Status = AssetBundleLoaderStatus.Initialized;


        /// <summary>
        /// This indicates the progress of the loader
        /// ProjectAssetBundleLoader = the current loader
        /// AssetBundleLoaderStatus = the current status of the loader {Initialized, Loading, LoadingFromLocalFile, LoadingFromServer, LoadingFromMemory, SavingToLocalFile, Finished, Failed, Disposing}
        /// float = Progress as decimal e.g. 0.6f
        /// </summary>
        public event Action<ProjectAssetBundleLoader, AssetBundleLoaderStatus, float> OnProgress;

        /// <summary>
        /// The loader when finished can be retrived via this event
        /// </summary>
        public event Action<ProjectAssetBundleLoader> OnFinished;

        /// <summary>
        /// The Loader event when failed can be retrived via this event
        /// </summary>
        public event Action<ProjectAssetBundleLoader> OnFailed;

        /// <summary>
        /// One wait object reused for every poll; it sets the 0.15 second interval at which
        /// LoadAsync checks the stages.
        /// </summary>
        WaitForSeconds yieldWait = new WaitForSeconds(.15f);

        public ProjectAssetBundleLoader(int projectId, string accessToken, int bundleVersion, string serverAssetBundleName, string localAssetBundleName, ServiceAccess serviceAccess, FileSystemAccess fileSystemAccess)
        {
            Log.DataContextString = serverAssetBundleName;

            ProjectId = projectId;
            AccessToken = accessToken;
            BundleVersion = bundleVersion;

            service = serviceAccess;
            filesystem = fileSystemAccess;

            ServerAssetBundleName = serverAssetBundleName;
            LocalAssetBundleName = localAssetBundleName;
        }

        /// <summary>
        /// Get the AssetBundle from the loader via this property
        /// </summary>
        public AssetBundle Bundle { get; private set; }

        public string ServerAssetBundleName { get; private set; }

        public string LocalAssetBundleName { get; private set; }

        public AssetBundleLoaderStatus Status
        {
            get
            {
                return _Status;
            }
            private set
            {
                // Once Disposing, Finished or Failed is reached, later writes are ignored, and
                // Initialized is never accepted, so it only holds before the first load.
                if (
                    Status != AssetBundleLoaderStatus.Disposing &&
                    Status != AssetBundleLoaderStatus.Finished &&
                    Status != AssetBundleLoaderStatus.Failed &&
                    value != AssetBundleLoaderStatus.Initialized)
                {
                    _Status = value;
                }
            }
        }

        public StringTable.Str Error { get; private set; }

        public int ProjectId { get; private set; }
        public string AccessToken { get; private set; }
        public int BundleVersion { get; private set; }

        public bool IsLoading
        {
            get
            {
                // Also true while Disposing, since that status is not excluded.
                return
                    Status != AssetBundleLoaderStatus.Initialized &&
                    Status != AssetBundleLoaderStatus.Finished &&
                    Status != AssetBundleLoaderStatus.Failed;
            }
        }

        public bool IsValid
        {
            get
            {
                return Status != AssetBundleLoaderStatus.Disposing;
            }
        }

        public bool IsBundleLoaded
        {
            get
            {
                return Bundle != null;
            }
        }

        private void ReportProgress(float progress)
        {
            // No progress is sent after Dispose; otherwise the event gets the current stage's
            // status with the value.
            if (Status == AssetBundleLoaderStatus.Disposing) { return; }

            if (OnProgress != null)
            {
                OnProgress(this, Status, progress);
            }
        }

        /// <summary>
        /// Dispose the data loaded in to this loader
        /// </summary>
        public void Dispose()
        {
            // The shared ServiceAccess is stopped only while this loader's own download runs on it,
            // so the requests of others go on.
            if (Status == AssetBundleLoaderStatus.LoadingFromServer)
            {
                service.StopAllCoroutines();
            }

            // Disposing is final and is set even after Finished or Failed, so IsValid turns false
            // and a running LoadAsync stops at its status checks and raises no finished or failed
            // event.
            _Status = AssetBundleLoaderStatus.Disposing;

            // Clearing the handlers ensures no subscriber gets a callback after disposal.
            OnProgress = null;
            OnFinished = null;
            OnFailed = null;

            if (Bundle != null)
            {
                // Passing true also unloads the objects that were loaded from the bundle.
                Bundle.Unload(true);
            }
        }
        public IEnumerator LoadAsync()
        {
            // Any status other than Initialized stops a second run, including after Dispose or
            // after an earlier load.
            if (Status != AssetBundleLoaderStatus.Initialized)
            {
                Log.Warning("LoadAsync() called but Loader is already executed.");
                yield break;
            }

            Status = AssetBundleLoaderStatus.Loading;
            ReportProgress(0.0f);

            LoadAssetBundleFromLocalFile();

            while (Status == AssetBundleLoaderStatus.LoadingFromLocalFile)
            {
                yield return yieldWait;
            }

            // A null bundle means the local file was missing or failed, so the download is tried
            // next.
            if (Bundle == null)
            {
                LoadAssetBundleFromServer();
                while (Status == AssetBundleLoaderStatus.LoadingFromServer)
                {
                    yield return yieldWait;
                }
            }

            // Only the download's success callback sets these bytes, so the memory stage runs only
            // after a successful download.
            if (assetBundleBytes != null && assetBundleBytes.Length > 0)
            {
                LoadAssetBundleFromMemory();
                // The loop ends when the request is done, when Dispose changes the status, or when
                // creating the request threw and left it null.
                while (Status == AssetBundleLoaderStatus.LoadingFromMemory &&
                       loadMemoryRequest != null &&
                       loadMemoryRequest.isDone == false)
                {
                    ReportProgress(loadMemoryRequest.progress);

                    yield return yieldWait;
                }

                // This is ignored after Dispose, so the check below then skips reading the bundle.
                Status = AssetBundleLoaderStatus.Loading;

                try
                {
                    if (Status == AssetBundleLoaderStatus.Loading &&
                        loadMemoryRequest != null)
                    {
                        Bundle = loadMemoryRequest.assetBundle;
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to create AssetBundle from memory.");
                    // Bundle stays null here, so the end of LoadAsync reports Failed.
                    Error = StringTable.Str.Error_ProjectAssetBundleLoadingFailed_LoadFromMemory;
                }

                // Only streamed-scene bundles are saved to the local file; other bundles are not
                // cached.
                if (Status == AssetBundleLoaderStatus.Loading &&
                    Bundle != null &&
                    Bundle.isStreamedSceneAssetBundle == true)
                {
                    SaveAssetBundleToLocalFileSync();
                }
            }

            Status = AssetBundleLoaderStatus.Loading;

            // Releases the downloaded bytes and the request once they are no longer needed; this
            // also makes a later call to SaveAssetBundleToLocalFileSync do nothing.
            assetBundleBytes = null;
            loadMemoryRequest = null;


            // After Dispose the status is still Disposing here, so neither event is raised.
            if (Status == AssetBundleLoaderStatus.Loading)
            {
                if (Bundle != null)
                {
                    Status = AssetBundleLoaderStatus.Finished;
                    OnFinished(this);
                }
                else
                {
                    Log.Warning("Failed");
                    Status = AssetBundleLoaderStatus.Failed;
                    OnFailed(this);
                }
            }
        }


        #region ProjectAssetBundle

        AssetBundleCreateRequest loadMemoryRequest;
        byte[] assetBundleBytes;

        ServiceAccess service;  
        FileSystemAccess filesystem;

        private void LoadAssetBundleFromLocalFile()
        {
            Status = AssetBundleLoaderStatus.LoadingFromLocalFile;

            filesystem.LoadAssetBundle(
                LocalAssetBundleName,
                result =>
                {
                    Bundle = result;
                    Status = AssetBundleLoaderStatus.Loading;
                },
                error =>
                {
                    // A local file that fails to load is deleted, so it is not tried again and
                    // LoadAsync falls through to the download.
                    DeleteAssetBundleLocalFile();

                    Status = AssetBundleLoaderStatus.Loading;
                },
                progress =>
                {
                    ReportProgress(progress);
                });
        }

        private void LoadAssetBundleFromServer()
        {
            Status = AssetBundleLoaderStatus.LoadingFromServer;

            service.RequestProjectAssetBundle(
                ServerAssetBundleName,
                AccessToken,
                result =>
                {
                    assetBundleBytes = result;
                    Status = AssetBundleLoaderStatus.Loading;
                },
                (error, errorParams) =>
                {
                    // Maps the service's general error keys to keys that are specific to bundle
                    // downloads; any other error gets the generic download-failed key.
                    switch (error)
                    {
                        case StringTable.Str.Error_NoInternetConnection:
                            Error = StringTable.Str.Error_ProjectAssetBundleDownloadFailed_NoInternetConnection;
                            break;
                        case StringTable.Str.Error_NoServerConnection:
                            Error = StringTable.Str.Error_ProjectAssetBundleDownloadFailed_NoServerConnection;
                            break;
                        case StringTable.Str.Http_404:
                            Error = StringTable.Str.Error_ProjectAssetBundleDownloadFailed_NotFound;
                            break;
                        case StringTable.Str.Error_NewAppVersionRequired:
                            Error = StringTable.Str.Error_ProjectAssetBundleDownloadFailed_NewAppVersionRequired;
                            break;
                        default:
                            Error = StringTable.Str.Error_ProjectAssetBundleDownloadFailed;
                            break;
                    }

                    // Also ends the polling; with no bytes set, LoadAsync skips the memory stage
                    // and reports Failed.
                    Status = AssetBundleLoaderStatus.Loading;
                },
                progress =>
                {
                    ReportProgress(progress);
                });
        }

        private void LoadAssetBundleFromMemory()
        {
            Status = AssetBundleLoaderStatus.LoadingFromMemory;

            try
            {
                loadMemoryRequest = AssetBundle.LoadFromMemoryAsync(assetBundleBytes);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to load AssetBundle from memory.");
                loadMemoryRequest = null;
                Error = StringTable.Str.Error_ProjectAssetBundleLoadingFailed_LoadFromMemory;
                // Setting Loading with a null request makes LoadAsync's polling loop end at once,
                // with no bundle.
                Status = AssetBundleLoaderStatus.Loading;
            }
        }

        // this is a blocking call and already running in a coroutine. runninng it
        // direcly is also acceptable.
        public void SaveAssetBundleToLocalFileSync()
        {
            // Does nothing without downloaded bytes, so a bundle that came from the local file is
            // not rewritten.
            if (assetBundleBytes == null || assetBundleBytes.Length <= 0) { return; }

            Status = AssetBundleLoaderStatus.SavingToLocalFile;
            filesystem.SaveAssetBundleToLocalFile(assetBundleBytes, LocalAssetBundleName);
            // Once the status is Finished or Failed, both status writes here are ignored and the
            // status stays as it was.
            Status = AssetBundleLoaderStatus.Loading;
        }

        public void DeleteAssetBundleLocalFile()
        {
            filesystem.DeleteAssetBundleLocalFile(LocalAssetBundleName);
        }
        #endregion
    }
}
