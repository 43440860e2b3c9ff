/*
 * Keeps at most one project asset bundle loader alive and forwards its progress, completion and
 * failure to listeners, keyed by project id. LoadProjectAssetBundle reuses a loader with the same
 * project and bundle version. Otherwise it stops and disposes the current loader and starts a new
 * one as a coroutine on this component. Loader callbacks are forwarded only for the current
 * loader; a callback from a replaced loader disposes that loader instead.
 */
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.Utilities;
using System;
using static QUARALIX.GALVEFEN_App.DataAccess.ProjectAssetBundleLoader;

namespace QUARALIX.GALVEFEN_App.BusinessLogic
{
    public class ProjectAssetBundleManager : ManagerBase
    {
        #region ClassMembers
        public static ProjectAssetBundleManager Instance { get; private set; }
        /// <summary>
        /// Carries the project id, the loader's current stage and its progress value.
        /// </summary>
        public event Action<int, ProjectAssetBundleLoader.AssetBundleLoaderStatus, float> OnProjectAssetBundleProgress;
        public event Action<int> OnAssetBundleFinished;
        /// <summary>
        /// Carries the project id and the string-table key of the loader's error.
        /// </summary>
        public event Action<int, StringTable.Str> OnAssetBundleFailed;

        /// <summary>
        /// The single active loader; it is null before any load and after UnloadProjectAssetBundle.
        /// </summary>
        private ProjectAssetBundleLoader projectAssetBundleLoader;

        private readonly ClassLogger Log = new ClassLogger(typeof(ProjectAssetBundleManager));
        #endregion

        #region PublicInterface
        public ProjectAssetBundleManager()
        {
            if (ProjectAssetBundleManager.Instance != null)
            {
                throw new Exception("ProjectAssetBundleManager constructor called but Singleton is already set!");
            }
            ProjectAssetBundleManager.Instance = this;
        }

        private void OnDestroy()
        {
            // A later instance, e.g. after a scene reload, can then set the singleton again.
            if (ProjectAssetBundleManager.Instance == this)
            {
                ProjectAssetBundleManager.Instance = null;
            }
        }

        public void LoadProjectAssetBundle(ProjectModel project)
        {
            // A project without a positive bundle version has no bundle to load, so nothing
            // happens and no event is raised.
            if (project == null || project.UsedBundleVersion <= 0)
            {
                return;
            }

            // Load Project AssetBundle if it's not allready loaded
            if (projectAssetBundleLoader != null && projectAssetBundleLoader.ProjectId == project.id && projectAssetBundleLoader.BundleVersion == project.UsedBundleVersion)
            {
                // A request for the bundle already being loaded is ignored; the running loader
                // will raise the events.
                if (projectAssetBundleLoader.IsLoading)
                {
                    return; // still loading!
                }
                else if (projectAssetBundleLoader.IsBundleLoaded)
                {
                    // An already loaded bundle raises the finished event again, so a new caller is
                    // notified. A same-project loader that is neither loading nor loaded falls
                    // through and is replaced.
                    if (OnAssetBundleFinished != null)
                    {
                        OnAssetBundleFinished(projectAssetBundleLoader.ProjectId);
                    }
                    return; // loaded
                }
            }

            // Unloading before creating the new loader stops the old one's coroutine, so only one
            // loader is active.
            this.UnloadProjectAssetBundle();

            // The lookup throws for an unsupported platform; the old loader has already been
            // unloaded by then, so the manager is left with none.
            string serverAssetBundleName = GetProjectServerAssetBundleName(project);
            if (string.IsNullOrEmpty(serverAssetBundleName))
            {
                Log.Error("serverAssetBundleName could not be determined for current platform.");
                return;
            }

            // The same name is passed as both the server and the local bundle name.
            this.projectAssetBundleLoader = new ProjectAssetBundleLoader(project.id, project.accessToken, project.UsedBundleVersion, serverAssetBundleName, serverAssetBundleName, this.Service, this.FileSystem);
            this.projectAssetBundleLoader.OnProgress += Loader_OnProgress;
            this.projectAssetBundleLoader.OnFinished += Loader_OnFinished;
            this.projectAssetBundleLoader.OnFailed += Loader_OnFailed;
            // The loader runs as a coroutine of this component, which is why StopAllCoroutines in
            // UnloadProjectAssetBundle stops it.
            StartCoroutine(this.projectAssetBundleLoader.LoadAsync());
        }

        public string CurrentAssetBundleName
        {
            get
            {
                return this.projectAssetBundleLoader != null ? this.projectAssetBundleLoader.LocalAssetBundleName : null;
            }
        }

        public bool IsLoading
        {
            get
            {
                return this.projectAssetBundleLoader != null && this.projectAssetBundleLoader.IsLoading;
            }
        }

        /// <summary>
        /// True only once this project's loader reports Finished.
        /// </summary>
        public bool IsProjectAssetBundleLoaded(int projectId)
        {
            return this.projectAssetBundleLoader != null && this.projectAssetBundleLoader.ProjectId == projectId && this.projectAssetBundleLoader.Status == ProjectAssetBundleLoader.AssetBundleLoaderStatus.Finished;
        }

        public void UnloadProjectAssetBundle()
        {
            // Stops every coroutine of this component, including the current loader's LoadAsync.
            this.StopAllCoroutines();

            if (projectAssetBundleLoader != null)
            {
                this.projectAssetBundleLoader.Dispose();
            }
            this.projectAssetBundleLoader = null;
        }
        #endregion

        #region Helpers
        private string GetProjectServerAssetBundleName(ProjectModel project)
        {
            if (project == null)
            {
                return null;
            }

            int platformId = Config.PlatformId;
            if (platformId <= 0)
            {
                throw new NotSupportedException("GetProjectServerAssetBundleName: Target platform not supported");
            }

            // LoadProjectAssetBundle already returns for versions of 0 or less, so calls from
            // there do not throw here.
            int version = project.UsedBundleVersion;
            if (version <= 0)
            {
                throw new ArgumentException("GetProjectServerAssetBundleName: Version is 0!");
            }

            return Config.AssetBundleFileName(project.id, version, platformId);
        }

        private void Loader_OnProgress(ProjectAssetBundleLoader loader, ProjectAssetBundleLoader.AssetBundleLoaderStatus status, float progress)
        {
            // A loader that has been replaced or unloaded is disposed here, and its event is not
            // forwarded.
            if (loader != this.projectAssetBundleLoader)
            {
                Log.Error("Callback received from already disposed loader.");
                loader.Dispose();
                return;
            }

            if (OnProjectAssetBundleProgress != null)
            {
                OnProjectAssetBundleProgress(loader.ProjectId, status, progress);
            }
        }

        private void Loader_OnFinished(ProjectAssetBundleLoader loader)
        {
            if (loader != this.projectAssetBundleLoader)
            {
                Log.Error("Callback received from already disposed loader.");
                loader.Dispose();
                return;
            }

            if (OnAssetBundleFinished != null)
            {
                OnAssetBundleFinished(loader.ProjectId);
            }
        }

        private void Loader_OnFailed(ProjectAssetBundleLoader loader)
        {
            if (loader != this.projectAssetBundleLoader)
            {
                Log.Error("Callback received from already disposed loader.");
                loader.Dispose();
                return;
            }

            if (OnAssetBundleFailed != null)
            {
                OnAssetBundleFailed(loader.ProjectId, loader.Error);
            }
        }
        #endregion
    }
}
