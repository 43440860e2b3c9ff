/*
 * Coordinates login, project-list refreshes and single-project loads between the Service requests
 * and the User, Local, Cache and Sys data stores, and reports results through its events. Login
 * stores a locally hashed password with the returned session, then marks the project list stale so
 * the next UpdateProjects refetches it. UpdateProjects can start two requests at once, one for the
 * session's own projects and one for the known non-user projects by id and token; each has its own
 * busy flag and raises OnProjectsUpdated when it finishes. Two UTC timestamps throttle automatic
 * refreshes and limit how often a failed request shows a message. AllProjects and GetProject read
 * the stores in a fixed priority order, so an id found in an earlier source hides any later copy.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.DataAccess;
using static QUARALIX.GALVEFEN_App.DataAccess.StringTable;
using QUARALIX.GALVEFEN_App.Utilities;

namespace QUARALIX.GALVEFEN_App.BusinessLogic
{
    /// <summary>
    /// A single instance held in Instance; other code reaches the stores and Service through it.
    /// </summary>
    public class DataManager : ManagerBase
    {
        private readonly ClassLogger Log = new ClassLogger(typeof(DataManager));
        /// <summary>
        /// Set by the constructor and cleared by OnDestroy only when it still points to the
        /// instance being destroyed.
        /// </summary>
        public static DataManager Instance { get; private set; }
        public event Action OnLoginSucceeded;
        public event Action OnLoggedOut;
        /// <summary>
        /// Raised with the id of a project that is already cached and fresh, or that a request has
        /// just stored.
        /// </summary>
        public event Action<int> OnProjectLoaded;
        /// <summary>
        /// Raised only when a first load of a project fails; a failed refresh of a cached project
        /// raises OnProjectsUpdated(false) instead.
        /// </summary>
        public event Action<int, Str> OnProjectLoadingFailed;
        /// <summary>
        /// The argument is true when a request has just written new project data, and false when
        /// the refresh was skipped or failed.
        /// </summary>
        public event Action<bool> OnProjectsUpdated;
        public event Action OnSelectedProjectIdChanged;

        /// <summary>
        /// UTC time at which the last list refresh was started; MinValue marks the list as stale or
        /// never requested.
        /// </summary>
        private DateTime lastProjectsRequest = DateTime.MinValue;
        /// <summary>
        /// UTC time at which a project-list error message was last shown; MinValue when none is
        /// pending.
        /// </summary>
        private DateTime lastProjectRequestError = DateTime.MinValue;

        /// <summary>
        /// Each flag is set when its request starts and cleared by that request's callbacks or by
        /// CancelAllWebRequests.
        /// </summary>
        bool bUserProjectsUpdating = false;
        bool bLocalAndPublicProjectsUpdating = false;

        public DataManager()
        {
            // Only one instance is allowed at a time. A second construction throws; OnDestroy
            // resets Instance.
            if (Instance != null)
            {
                throw new Exception("DataManager constructor called but Singleton is already set!");
            }

            Instance = this;
        }

        private void OnDestroy()
        {
            // A later instance, e.g. after a scene reload, can then set the singleton again.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        public bool IsProjectsUpdating
        {
            // While this is true UpdateProjects returns at once, so only one refresh round runs at
            // a time.
            get { return bUserProjectsUpdating || bLocalAndPublicProjectsUpdating; }
        }

        public void CancelAllWebRequests()
        {
            // Both flags are cleared before cancelling, so the next UpdateProjects can start even
            // though the cancelled requests have not finished.
            bUserProjectsUpdating = false;
            bLocalAndPublicProjectsUpdating = false;
            Service.CancelAllRequests();
        }

        /// <summary>
        /// This property and the two below pass straight through to SysDataStore, so their values
        /// outlive a logout that keeps files.
        /// </summary>
        public bool IsInitialConfiguration
        {
            get
            {
                return SysDataStore.IsNewConfig;
            }
        }

        public bool VRQualityConfirmed
        {
            get { return SysDataStore.VRQualityConfirmed; }
            set { SysDataStore.VRQualityConfirmed = value; }
        }

        public ProjectWalkthroughStyle SelectedStyle
        {
            get { return SysDataStore.SelectedStyle; }
            set { SysDataStore.SelectedStyle = value; }
        }

        #region LOGIN
        public bool IsSessionAvailable
        {
            get
            {
                return UserDataStore.IsSessionAvailable;
            }
        }

        public bool IsAuthenticationTokenUpToDate
        {
            get
            {
                // The token counts as current only when credentials were updated within the last
                // 24 hours of local time; for example, an update yesterday at 10:00 is current at
                // 09:59 today and stale at 10:01.
                return IsSessionAvailable && UserDataStore.CredentialsUpdate >= DateTime.Now.AddDays(-1);
            }
        }

        public string TitledUserName
        {
            get
            {
                return UserDataStore.TitledUserName;
            }
        }

        public void PrepareDataStore(Session session)
        {
                // A session for a different account first clears the previous user's in-memory
                // data, cancels pending requests and raises OnLoggedOut, before the new session is
                // stored.
                if (UserDataStore.AuthName != session.authName)
                {
                    Logout();
                }
            UserDataStore.Session = session;
        }

        /// <summary>
        /// Holds the hash between the login request and its callbacks, which both clear it;
        /// overlapping Login calls share this one field.
        /// </summary>
        string tmpLocalHashedPassword;

        /// <summary>
        /// Performs a login and sets the base data.
        /// </summary>
        public void Login(string email, string password)
        {
            // Check if already logged in
            if (IsSessionAvailable)
            {
                // The same account reuses its existing session without a network request, but the
                // list is still marked stale so the next UpdateProjects refetches it.
                if (UserDataStore.AuthName == email)
                {
                    SetProjectListRequestNotUpToDate();
                    OnLoginSucceeded();
                    return;
                }
                else
                {
                    // A different account ends the current session before the new login request is
                    // sent.
                    Logout();
                }
            }

            IsBussyLoading = true;
            // The password is sent to Service as given, while only this hash is kept and later
            // stored on the returned session.
            tmpLocalHashedPassword = PasswordHash.HashPassword(password);

            Service.RequestLogin(email, password,
                delegate (Session result)
                {
                    try
                    {
                        IsBussyLoading = false;
                        //Store passwordhash for later
                        result.pw = tmpLocalHashedPassword;
                        tmpLocalHashedPassword = null;

                        PrepareDataStore(result);
                        // load the projects for the account
                        SetProjectListRequestNotUpToDate();

                        OnLoginSucceeded();
                    }
                    catch(Exception e)
                    {
                        // An exception thrown while handling the result is logged here and does
                        // not propagate into the Service callback.
                        Log.Error(e, "Handling Login result failed");
                    }
                },
                delegate (Str error, object[] errorParams)
                {
                    try
                    {
                        tmpLocalHashedPassword = null;
                        IsBussyLoading = false;
                        // On failure no session is stored and OnLoginSucceeded is not raised; the
                        // user only sees the message.
                        SystemMessage.Show(error, errorParams);
                    }
                    catch(Exception e)
                    {
                        Log.Error(e, "Handling Login error failed");
                    }
                }
            );
        }

        public bool UserIsAdmin
        {
            get 
            {
                // Checking the session first keeps the role lookup from running when no session
                // exists.
                return IsSessionAvailable && UserDataStore.Session.Roles.Contains(Role.Admin);
            }
        }

        /// <summary>
        /// Logs out and leaves all persistent files intact
        /// </summary>
        public void Logout()
        {
            Log.Info("Logout");

            // Pending requests are cancelled first, so none of their callbacks can write the old
            // user's projects back after the clear.
            CancelAllWebRequests();

            // only clear RAM data, persistent files are kept
            UserDataStore.ClearDataStore();
            // Local projects, the cache and the system settings are left in memory as well, so
            // non-user projects stay listed after logout.
            if (OnLoggedOut != null)
            {
                OnLoggedOut();
            }
        }

        /// <summary>
        /// Logs out and removes all local files.
        /// </summary>
        public void LogoutAndClearAllFiles()
        {
            Log.Info("LogoutAndClearAllFiles");
            CancelAllWebRequests();

            UserDataStore.ClearDataStore();
            // All four stores are cleared in memory before their files are deleted from disk.
            LocalDataStore.ClearDataStore();
            CacheDataStore.ClearDataStore();
            SysDataStore.ClearDataStore();

            FileSystem.DeleteAllDataFiles();
            FileSystem.DeleteWebAssets();
            // The app still runs: its running flag stays stored, so a later crash is seen.
            SysDataStore.AppRunning = true;

            // After the wipe the list is marked stale, so the next UpdateProjects sends a request
            // instead of being skipped by the throttle.
            SetProjectListRequestNotUpToDate();
            if (OnLoggedOut != null)
            {
                OnLoggedOut();
            }
        }
        #endregion LOGIN

        #region EMPLOYEES / INTERFACES

        /// <summary>
        /// Returns the persisted company from an earlier run, while ActiveCompanyId starts at 0 for
        /// each instance; assigning this value to ActiveCompanyId restores the filter.
        /// </summary>
        public int ActivateableCompanyId
        {
            get
            {
                return SysDataStore.LastActiveCompanyId;
            }
        }

        int _ActiveCompanyId = 0;

        public int ActiveCompanyId
        {
            get
            {
                return _ActiveCompanyId;
            }
            set
            {
                _ActiveCompanyId = value;
                // The setter persists every assignment, including 0, which then becomes the stored
                // last active company.
                SysDataStore.LastActiveCompanyId = value;
            }
        }
        #endregion EMPLOYEES / INTERFACES

        #region ObjectList

        public bool IsProjectListRequestSentOnce
        {
            get
            {
                return lastProjectsRequest != DateTime.MinValue;
            }
        }

        public void SetProjectListRequestNotUpToDate()
        {
            lastProjectsRequest = DateTime.MinValue;
        }

        public bool IsProjectListRequestUpToDate
        {
            get
            {
                // Up to date while a list refresh started within the last 30 seconds, or an error
                // message was shown within the last 15 seconds; for example, after a refresh at
                // 12:00:00 this is true at 12:00:20 and false at 12:00:40 unless an error was
                // shown at or after 12:00:25.
                return (lastProjectsRequest >= DateTime.UtcNow.AddSeconds(-30) || lastProjectRequestError >= DateTime.UtcNow.AddSeconds(-15));
            }
        }

        bool IsProjectUpdateErrorAlreadyDisplayed
        {
            get
            {
                // An error counts as already shown for 10 minutes; setting true stamps the current
                // time and setting false clears the stamp.
                return lastProjectRequestError >= DateTime.UtcNow.AddMinutes(-10);
            }
            set
            {
                lastProjectRequestError = value ? DateTime.UtcNow : DateTime.MinValue;
            }
        }

        /// <summary>
        /// Builds the list in priority order: user projects, local projects, public, linked,
        /// locally listed embedded ones, then configured embedded ones; each group except the last
        /// is sorted by name, and a project already added from an earlier group is skipped.
        /// </summary>
        public List<ProjectModel> AllProjects
        {
            get
            {
                List<ProjectModel> projects = new List<ProjectModel>();

                // Get user projects
                projects.AddRange(
                    UserDataStore.Projects.OrderBy(p => p.projectName));
                // Get local projects
                projects.AddRange(
                    LocalDataStore.Projects.Where(p => !projects.Contains(p)).OrderBy(p => p.projectName));
                // Get public projects
                projects.AddRange(
                    CacheDataStore.PublicProjects.Where(p => !projects.Contains(p)).OrderBy(p => p.projectName));
                // Get linked projects
                projects.AddRange(
                    CacheDataStore.LinkedProjects.Where(p => !projects.Contains(p)).OrderBy(p => p.projectName));
                // Get embedded projects listed in the local store
                projects.AddRange(
                    LocalDataStore.EmbeddedProjects.Where(p => !projects.Contains(p)).OrderBy(p => p.projectName));

                // Get embedded projects
                projects.AddRange(
                    EmbeddedProjectsConfig.EmbeddedProjects.Where(p => !projects.Contains(p)));

                // A company id above 0 keeps only that company's projects; 0 or below returns
                // every project.
                if (ActiveCompanyId > 0)
                {
                    return projects.Where(p => p.companyId == ActiveCompanyId).ToList();
                }
                else
                {
                    return projects;
                }
            }
        }

        public bool OtherProjectsAvailable
        {
            get
            {
                // Without an active company nothing is being filtered out, so there are no other
                // projects to offer.
                if(ActiveCompanyId <= 0)
                {
                    return false; // no company selected
                }

                // Only public, user and local projects are checked; linked and embedded projects
                // from other companies do not count.
                return (CacheDataStore.PublicProjects.Any(p => p.companyId != ActiveCompanyId) 
                || UserDataStore.Projects.Any(p => p.companyId != ActiveCompanyId) 
                || LocalDataStore.Projects.Any(p => p.companyId != ActiveCompanyId));
            }
        }

        /// <summary>
        /// Local, public and configured embedded projects in source order, without duplicates;
        /// these are the projects UpdateLocalAndPublicProjects asks the server to refresh by id and
        /// token.
        /// </summary>
        public List<ProjectModel> NonUserProjects
        {
            get
            {
                List<ProjectModel> projects = new List<ProjectModel>();

                // Get local projects
                projects.AddRange( LocalDataStore.Projects.Where(p => !projects.Contains(p)));
                // Get public projects
                projects.AddRange(CacheDataStore.PublicProjects.Where(p => !projects.Contains(p)));
                // Get embedded projects
                projects.AddRange(EmbeddedProjectsConfig.EmbeddedProjects.Where(p => !projects.Contains(p)));

                return projects;
            }
        }
        #endregion ObjectList

        #region Project loading

        public void UpdateProjects(bool bCalledByUser = false)
        {
            if (IsProjectsUpdating)
            {
                return;
            }

            // Automatic calls inside the throttle window send no request and report false; a call
            // made by the user always sends requests.
            if (!bCalledByUser && IsProjectListRequestUpToDate)
            {
                if (OnProjectsUpdated != null)
                {
                    OnProjectsUpdated(false);
                }
                return;
            }

            if (bCalledByUser)
            {
                // A user-triggered refresh clears the error stamp, so a failure it causes is shown
                // even if one was shown in the last 10 minutes.
                IsProjectUpdateErrorAlreadyDisplayed = false;
            }

            // The timestamp is set when the requests start, not when they finish, so the 30-second
            // window counts from the send.
            lastProjectsRequest = DateTime.UtcNow;

            // User projects need a session; the non-user refresh runs with or without one.
            if (IsSessionAvailable)
            {
                UpdateUserProjects();
            }
            // With no session and no non-user projects no request is sent, and OnProjectsUpdated
            // is not raised at all.
            UpdateLocalAndPublicProjects();
        }

        void UpdateUserProjects()
        {
            bUserProjectsUpdating = true;
            Service.RequestProjects(
                delegate (ProjectModel[] result)
                {
                    try
                    {
                        IsProjectUpdateErrorAlreadyDisplayed = false;
                        // The result replaces the whole user project list, so projects the server
                        // no longer returns are dropped.
                        UserDataStore.Projects = result;

                        bUserProjectsUpdating = false;

                        if (OnProjectsUpdated != null)
                        {
                            OnProjectsUpdated(true);
                        }
                    }
                    catch(Exception e)
                    {
                        Log.Error(e, "Handling UpdateUserProjects result failed");
                    }
                },
                delegate (Str error, object[] errorParams)
                {
                    try
                    {
                        bUserProjectsUpdating = false;

                        if (OnProjectsUpdated != null)
                        {
                            OnProjectsUpdated(false);
                        }

                        // Both refresh requests share this check, so if both fail within 10
                        // minutes only the first error is shown.
                        if (!IsProjectUpdateErrorAlreadyDisplayed)
                        {
                            IsProjectUpdateErrorAlreadyDisplayed = true;
                            SystemMessage.Show(error, errorParams);
                        }
                    }
                    catch(Exception e)
                    {
                        Log.Error(e, "Handling UpdateUserProjects error failed");
                    }

                }
            );

        }

        void UpdateLocalAndPublicProjects()
        {
            var nonUserProjects = NonUserProjects;

            // Returns without setting the busy flag or raising OnProjectsUpdated.
            if (nonUserProjects.Count == 0)
            {
                //done, nothing to update.
                return;
            }


            // Each project is sent with its own access token, so the server can return non-public
            // projects that the user opened with a code.
            List<ProjectIdToken> tokens = nonUserProjects.Select(p => new ProjectIdToken(p.id, p.accessToken)).ToList();
            var idTokenList = new ProjectIdTokenListModel(tokens);

            bLocalAndPublicProjectsUpdating = true;
            Service.RequestProjects(idTokenList,
                delegate (ProjectModel[] result)
                {
                    try
                    {
                        IsProjectUpdateErrorAlreadyDisplayed = false;

                        List<ProjectModel> resultAsList = new List<ProjectModel>(result);

                        // Each configured embedded project takes the server's bundle version, and
                        // the server copy takes the embedded and linked bundle versions and loses
                        // its company name; an embedded project the server did not return gets
                        // bundle version 0.
                        for (int i = 0; i < EmbeddedProjectsConfig.EmbeddedProjects.Count; i++)
                        {
                            ProjectModel embeddedProject = EmbeddedProjectsConfig.EmbeddedProjects[i];
                            ProjectModel serverProject = resultAsList.Where(p => p.id == embeddedProject.id).FirstOrDefault();
                            if (serverProject != null)
                            {
                                embeddedProject.bundleVersion = serverProject.bundleVersion;
                                serverProject.embeddedBundleVersion = embeddedProject.embeddedBundleVersion;
                                serverProject.linkedBundleVersion = embeddedProject.linkedBundleVersion;
                                serverProject.companyName = null;
                            }
                            else
                            {
                                embeddedProject.bundleVersion = 0;
                            }
                        }

                        // The result is split by flags, and a project can land in more than one
                        // store: an embedded non-public project goes both to the embedded list and
                        // to the local projects.
                        LocalDataStore.UpdateEmbeddedProjects(new List<ProjectModel>(resultAsList.Where(p => p.IsEmbeddedProject)));
                        LocalDataStore.UpdateProjects(new List<ProjectModel>(result.Where(p => !p.isPublic)));
                        CacheDataStore.UpdateLinkedProjects(new List<ProjectModel>(result.Where(p => p.IsLinkedProject)));
                        // Public projects are cached here only when they are neither linked nor
                        // embedded, since those two groups have their own stores.
                        CacheDataStore.UpdatePublicProjects(new List<ProjectModel>(result.Where(p => p.isPublic && !p.IsLinkedProject && !p.IsEmbeddedProject)));

                        bLocalAndPublicProjectsUpdating = false;
                        if (OnProjectsUpdated != null)
                        {
                            OnProjectsUpdated(true);
                        }
                    }
                    catch(Exception e)
                    {
                        Log.Error(e, "Handling UpdateLocalAndPublicProjects result failed");
                    }
                },
                delegate (Str error, object[] errorParams)
                {
                    try
                    {
                        bLocalAndPublicProjectsUpdating = false;

                        if (OnProjectsUpdated != null)
                        {
                            OnProjectsUpdated(false);
                        }

                        if (!IsProjectUpdateErrorAlreadyDisplayed)
                        {
                            IsProjectUpdateErrorAlreadyDisplayed = true;
                            SystemMessage.Show(error, errorParams);
                        }
                    }
                    catch(Exception e)
                    {
                        Log.Error(e, "Handling UpdateLocalAndPublicProjects error failed");
                    }
                }
            );

        }

        /// <summary>
        /// A known project that is still fresh is reported at once without a request; an unknown
        /// one is loaded with the given code, and an expired one is refreshed with its stored token
        /// as an update.
        /// </summary>
        public void RequestProjectById(int projectId, string accessCodeOrToken)
        {
            ProjectModel project = GetProject(projectId, false);
            if (project == null)
            {
                LoadProjectById(projectId, accessCodeOrToken);
            }
            else if (DataHelper.IsCacheExpired(project.lastUpdate, Config.PROJECT_CACHE_TIME_SECONDS))
            {
                LoadProjectById(projectId, project.accessToken, true);
            }
            else
            {
                if (OnProjectLoaded != null)
                {
                    OnProjectLoaded(projectId);
                }
            }
        }

        /// <summary>
        /// With bIsUpdate true a failure is treated as a quiet refresh miss, not as a loading
        /// error.
        /// </summary>
        public void LoadProjectById(int projectId, string accessCodeOrToken = null, bool bIsUpdate = false)
        {
            IsBussyLoading = true;
            Service.RequestProject(projectId, accessCodeOrToken,
                delegate (ProjectModel result)
                {
                    try
                    {
                        IsBussyLoading = false;
                        // Non-public projects go to the local store and public ones to the cache,
                        // which decides where GetProject later finds them.
                        if (!result.isPublic)
                        {
                            LocalDataStore.AddProject(result);
                        }
                        else
                        {
                            CacheDataStore.AddPublicProject(result);
                        }
                        if (OnProjectLoaded != null)
                        {
                            // The id reported is the one from the result, not the requested
                            // projectId.
                            OnProjectLoaded(result.id);
                        }

                        if (OnProjectsUpdated != null)
                        {
                            OnProjectsUpdated(true);
                        }
                    }
                    catch(Exception e)
                    {
                        Log.Error(e, "Handling LoadProjectById result failed");
                    }
                },
                delegate (Str error, object[] errorParams)
                {
                    try
                    {
                        IsBussyLoading = false;
                        // A failed refresh leaves the cached copy in use and shows no message,
                        // reporting only OnProjectsUpdated(false).
                        if (bIsUpdate)
                        {
                            // no error
                            if (OnProjectsUpdated != null)
                            {
                                OnProjectsUpdated(false);
                            }
                            return;
                        }
                        if (OnProjectLoadingFailed != null)
                        {
                            OnProjectLoadingFailed(projectId, error);
                        }
                        SystemMessage.Show(error, errorParams);
                    }
                    catch(Exception e)
                    {
                        Log.Error(e, "Handling LoadProjectById error failed");
                    }
                }
            );
        }
        #endregion Project loading

        #region Project file accass

        int _SelectedProjectId = 0;

        public int SelectedProjectId
        {
            get
            {
                return _SelectedProjectId;
            }
            set
            {
                _SelectedProjectId = value;
                // The event is raised on every assignment, even when the id does not change.
                if (OnSelectedProjectIdChanged != null)
                {
                    OnSelectedProjectIdChanged();
                }
            }
        }

        public int LaunchProjectId { get; set; }

        /// <summary>
        /// Retrieves the selected project object.
        /// </summary>
        public ProjectModel GetProject()
        {
            // Looks up the selected project and logs an error if it is not in any store.
            return GetProject(SelectedProjectId);
        }

        /// <summary>
        /// Retrieves a project object from the given id.
        /// </summary>
        public ProjectModel GetProject(int id, bool bErrorIfMissing = true)
        {
            ProjectModel project = null;

            // Sources are searched in the order user, locally listed embedded, local, linked,
            // public, configured embedded, and the first match wins; note that locally listed
            // embedded projects come before local projects here, unlike in AllProjects.
            project = UserDataStore.Projects.Where(p => p.id == id).FirstOrDefault();

            if (project == null)
            {
                project = LocalDataStore.EmbeddedProjects.Where(p => p.id == id).FirstOrDefault();
            }

            if (project == null)
            {
                project = LocalDataStore.Projects.Where(p => p.id == id).FirstOrDefault();
            }

            if (project == null)
            {
                project = CacheDataStore.LinkedProjects.Where(p => p.id == id).FirstOrDefault();
            }

            if (project == null)
            {
                project = CacheDataStore.PublicProjects.Where(p => p.id == id).FirstOrDefault();
            }

            if (project == null)
            {
                project = EmbeddedProjectsConfig.EmbeddedProjects.Where(p => p.id == id).FirstOrDefault();
            }

            // A missing project returns null in both cases; bErrorIfMissing only controls whether
            // it is logged.
            if (project == null && bErrorIfMissing)
            {
                // Project does not exist!
                Log.Error("GetProject: Project with id {0} is not available!", id);
            }
            return project;
        }
        #endregion Project file accass

        #region Debug help tools
        public void TestAppVersionError()
        {
            // A debug check that expects the server to reject the request: a success is logged as
            // an error, and the expected error is shown to the user.
            Service.TestAppVersionError(
                delegate ()
                {
                    Log.Error("TestAppVersionError request returned no UpdateError!");
                },
                delegate (Str error, object[] errorParams)
                {
                    SystemMessage.Show(error, errorParams);
                }
            );
        }
        #endregion Debug help tools
    }
}
