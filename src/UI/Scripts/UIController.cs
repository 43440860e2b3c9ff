/*
 * UIController is a scene-wide singleton that tracks which view fills each of five UI layers
 * (scene, content, popup, system and loading screen) and raises an event whenever a layer changes,
 * so view components can swap what is shown. Navigation methods only assign these layer
 * properties. Most setters close an open in-app browser, report the change to monitoring, refresh
 * the log context prefix and then raise the layer's event. Start subscribes to data, asset bundle,
 * app and busy-loading events and turns them into view changes. Launch runs a coroutine that
 * applies a company theme, waits for GDPR confirmation and then shows a launch project or the
 * projects list.
 */
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.DataAccess;
using static QUARALIX.GALVEFEN_App.DataAccess.StringTable;
using QUARALIX.GALVEFEN_App.SystemAccess;
using QUARALIX.GALVEFEN_App.Utilities;
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using ProjectModel = QUARALIX.GALVEFEN_App.DataAccess.ProjectModel;

namespace QUARALIX.GALVEFEN_App.UI.Scripts
{
	/// <summary>
	/// Inherits the static IsBussyLoading flag and OnBussyLoadingChanged event from ManagerBase,
	/// which decide whether the generic loading screen is shown here.
	/// </summary>
	public class UIController : ManagerBase
	{
		#region Singleton

		// --------------------------------------------------------------------
		// Singleton

		public static UIController Instance { get; private set; }
		/// <summary>
		/// UpdateLogDataContextString rewrites DataContextString on view changes, so log lines
		/// carry the current view path.
		/// </summary>
		private readonly ClassLogger Log = new ClassLogger( typeof( UIController ) );

		/// <summary>
		/// Awake runs before any Start, so other components can read Instance from their own Start.
		/// A second UIController in the scene throws here instead of replacing the first.
		/// </summary>
		private void Awake()
		{
			if ( Instance != null )
			{
				throw new Exception( "UIController constructor called but Singleton is already set!" );
			}

			Instance = this;
		}

		private void OnDestroy()
		{
			// A later instance, e.g. after a scene reload, can then set the singleton again.
			if ( Instance == this )
			{
				Instance = null;
			}
		}

		#endregion

		#region Properties

		// --------------------------------------------------------------------
		// Properties

		private DataManager DataManager { get { return DataManager.Instance; } }
		/// <summary>
		/// These accessors read each manager's singleton on every call rather than caching it, so
		/// they always see the current instance.
		/// </summary>
		private ProjectAssetBundleManager BundleManager { get { return ProjectAssetBundleManager.Instance; } }
		private AppManager AppManager { get { return AppManager.Instance; } }
		private PresentationManager PresentationManager { get { return PresentationManager.Instance; } }

		/// <summary>
		/// This remembers the view that Back returns to: Projects, Project or StyleSwitch.
		/// Assigning through the property also sets CurrentContentView. Writing the backing field
		/// directly, as ActivateGalveFenTheme does, clears it without raising any event.
		/// </summary>
		private Enums.View _CurrentMainNavigationContentView;
		public Enums.View CurrentMainNavigationContentView
		{
			get
			{
				return _CurrentMainNavigationContentView;
			}
			private set
			{
				_CurrentMainNavigationContentView = value;
				CurrentContentView = value;
			}
		}

		private Enums.View _CurrentContentView;
		public Enums.View CurrentContentView
		{
			get
			{
				return _CurrentContentView;
			}
			private set
			{
				// OnViewUpdating receives the new value while _CurrentContentView still holds the
				// old one, so handlers can compare the two. Only the content layer raises it.
				if ( OnViewUpdating != null ) OnViewUpdating( value ); // raise event before view is changed

				_CurrentContentView = value;

				// A change on the content, scene or popup layer closes any open in-app browser, so
				// the browser never stays above a new view.
				if ( InAppBrowser.IsInAppBrowserOpened() )
				{
					InAppBrowser.CloseBrowser();
				}

				Monitoring.Report.NavView( _CurrentContentView );
				// This runs after the field is assigned, so the log prefix already contains the
				// new view.
				UpdateLogDataContextString();

				if ( OnContentViewUpdated != null ) OnContentViewUpdated();
			}
		}
		private Enums.View _CurrentSceneView;
		public Enums.View CurrentSceneView
		{
			get
			{
				return _CurrentSceneView;
			}
			private set
			{
				_CurrentSceneView = value;

				if ( InAppBrowser.IsInAppBrowserOpened() )
				{
					InAppBrowser.CloseBrowser();
				}

				Monitoring.Report.NavView( _CurrentSceneView );
				UpdateLogDataContextString();

				if ( OnSceneViewUpdated != null ) OnSceneViewUpdated();
			}
		}
		private Enums.View _CurrentPopupView;
		public Enums.View CurrentPopupView
		{
			get
			{
				return _CurrentPopupView;
			}
			private set
			{
				_CurrentPopupView = value;

				if ( InAppBrowser.IsInAppBrowserOpened() )
				{
					InAppBrowser.CloseBrowser();
				}

				Monitoring.Report.NavView( _CurrentPopupView );
				UpdateLogDataContextString();

				if ( OnPopupViewUpdated != null ) OnPopupViewUpdated();
			}
		}
		private Enums.View _CurrentLoadingScreenView;
		public Enums.View CurrentLoadingScreenView
		{
			get
			{
				return _CurrentLoadingScreenView;
			}
			private set
			{
				// The loading screen layer only raises its event. It does not report to
				// monitoring, close the browser or update the log prefix.
				_CurrentLoadingScreenView = value;

				if ( OnLoadingScreenViewUpdated != null ) OnLoadingScreenViewUpdated();
			}
		}
		private Enums.View _CurrentSystemView;
		public Enums.View CurrentSystemView
		{
			get
			{
				return _CurrentSystemView;
			}
			private set
			{
				// The system layer reports to monitoring but neither closes the browser nor
				// refreshes the log prefix. The prefix picks up the new system view only at the
				// next change on another layer.
				_CurrentSystemView = value;
				Monitoring.Report.NavView( _CurrentSystemView );
				if ( OnSystemViewUpdated != null ) OnSystemViewUpdated();
			}
		}

		public bool IsRootMenu
		{
			get
			{
				// The comparison is against the themed variant, so this is true for Projects
				// without a theme and for Projects_Customizable with one.
				return ( _CurrentContentView == GetCustomizationView( Enums.View.Projects ) );
			}
		}

		private bool bIsDebugViewVisible = false;
		public bool IsDebugViewVisible
		{
			get
			{
				return bIsDebugViewVisible;
			}
			set
			{
				// The event is raised on every assignment, even when the value is unchanged.
				bIsDebugViewVisible = value;
				if ( OnDebugViewToggled != null ) OnDebugViewToggled();
			}
		}

		public event Action OnDebugViewToggled;

		public event Action OnSceneViewUpdated;

        public event Action OnContentViewUpdated;

		public event Action<Enums.View> OnViewUpdating;

        public event Action OnPopupViewUpdated;

		public event Action OnLoadingScreenViewUpdated;

		public event Action OnSystemViewUpdated;

		/// <summary>
		/// The three bundle events below re-raise ProjectAssetBundleManager events, but only for
		/// DataManager.SelectedProjectId.
		/// </summary>
		public event Action<ProjectAssetBundleLoader.AssetBundleLoaderStatus, float> OnSelectedProjectAssetBundleProgress;

		public event Action OnSelectedProjectAssetBundleReady;

		public event Action<Str> OnSelectedProjectAssetBundleFailed;

		public ProjectVisualizationMode SelectedVisualizationMode { get; private set; }

        /// <summary>
        /// NavigateBack reads this flag when leaving the touch walkthrough. Nothing in this class
        /// sets it.
        /// </summary>
        public bool IsNewCapturedPanoramaAvailable = false;

		/// <summary>
		/// Holds the last value passed to DisplaySystemMessage, including null, for the system
		/// message view to read.
		/// </summary>
		public SystemMessage.MessageData QueuedSystemMessageData { get; set; }

		#endregion

		#region View Control

		// --------------------------------------------------------------------
		// View Control
		// --------------------------------------------------------------------

		// --------------------------------------------------------------------
		// Start

		private void Start()
		{
			// These handlers turn login, logout, project load, bundle, busy and quit events into
			// view changes. Start runs after every Awake, so the managers' Instance properties are
			// set by then.
			SystemMessage.OnDisplayMessage += DisplaySystemMessage;

			DataManager.OnLoggedOut += DataManager_LoggedOut;
			DataManager.OnLoginSucceeded += DataManager_LoginSucceeded;
            DataManager.OnProjectLoaded += DataManager_OnProjectLoaded;
            DataManager.OnProjectLoadingFailed += DataManager_OnProjectLoadingFailed;

            ManagerBase.OnBussyLoadingChanged += ManagerBase_OnBussyLoadingChanged;

            BundleManager.OnAssetBundleFinished += BundleManager_OnAssetBundleFinished;
			BundleManager.OnProjectAssetBundleProgress += BundleManager_OnProjectAssetBundleProgress;
			BundleManager.OnAssetBundleFailed += BundleManager_OnAssetBundleFailed;

			AppManager.OnQuittingApp += AppManager_OnQuittingApp;

			// The debug view starts visible only in the development config. The setter raises
			// OnDebugViewToggled once at startup.
			IsDebugViewVisible = Config.bIsDevelopmentConfig;
		}

		/// <summary>
		/// Raw enum values are compared here. GetCustomizationView returns walkthrough views
		/// unchanged, so they have no themed variant.
		/// </summary>
		public bool IsInVisualizationView { get { return CurrentSceneView == Enums.View.ProjectWalkthrough_VR || CurrentSceneView == Enums.View.ProjectWalkthrough_Touch; } }

		// --------------------------------------------------------------------
		// UpdateLogDataContextString

		private void UpdateLogDataContextString()
		{
			// Builds a slash-terminated path of the layers that are not NONE, in the order scene,
			// content, popup, system. For example, only ProjectWalkthrough_Touch open yields
			// "ProjectWalkthrough_Touch/", and all layers NONE yields an empty string. The loading
			// screen layer is never included.
			StringBuilder sb = new StringBuilder();

			if ( CurrentSceneView != Enums.View.NONE )
			{
				sb.Append( CurrentSceneView.ToString() + "/" );
			}

			if ( CurrentContentView != Enums.View.NONE )
			{
				sb.Append( CurrentContentView.ToString() + "/" );
			}

			if ( CurrentPopupView != Enums.View.NONE )
			{
				sb.Append( CurrentPopupView.ToString() + "/" );
			}

			if ( CurrentSystemView != Enums.View.NONE )
			{
				sb.Append( CurrentSystemView.ToString() + "/" );
			}

			Log.DataContextString = sb.ToString();
		}

		// --------------------------------------------------------------------
		// Actions: User

		// --------------------------------------------------------------------
		// LogoutAndDeleteCache()

		public void LogoutAndDeleteCache()
		{
			// The log file and all data files are cleared first. ShowMain then returns to the
			// projects list in the same call.
			Monitoring.Report.NavDeleteCache();

			AppManager.ClearLogFile();
			DataManager.LogoutAndClearAllFiles();

            ShowMain();
        }

        // --------------------------------------------------------------------
        // Start Login

        public void Login( string email, string password )
		{
            // A null or empty email or password returns without calling DataManager and without
            // any message to the user.
            if ( string.IsNullOrEmpty( email ) || string.IsNullOrEmpty( password ) )
			{
				return;
			}

			DataManager.Login( email, password );
		}

        // --------------------------------------------------------------------
        // Start Logout

        public void Logout()
		{
            DataManager.Logout();
        }

        // --------------------------------------------------------------------
        // Launch Company View

        public void Launch()
		{
			// Uses DataManager.ActivateableCompanyId with project 0, so it applies or clears a
			// theme without launching a project.
			Launch( DataManager.ActivateableCompanyId, 0 );
		}

        // --------------------------------------------------------------------
        // Launch Company View or Project if both are provided

        public void Launch( int companyId, int projectId )
		{
            // Guard against quick VR->Touch switch accidents directly after VR device detection and SDK initialization
            if ( Time.realtimeSinceStartup > 3 && Time.realtimeSinceStartup - AppManager.LastVRDeviceSwitchTime < 3 )
			{
				// Example: a launch 10 s after startup, with LastVRDeviceSwitchTime at 8.5 s,
				// gives 1.5 < 3, so it is dropped. During the first 3 s of runtime this check
				// never blocks.
				return;
			}

			// A new launch replaces a running one. The stopped routine may have set IsBussyLoading
			// while waiting for the theme, so the flag is reset first; otherwise the loading
			// screen would stay up.
			if ( launchCoroutine != null )
			{
				ManagerBase.IsBussyLoading = false;
				StopCoroutine( launchCoroutine );
			}

			launchCoroutine = StartCoroutine( SynchronizationLaunchRoutine( companyId, projectId ) );
		}

		/// <summary>
		/// Non-null only while SynchronizationLaunchRoutine runs. The routine clears it itself just
		/// before ShowNext.
		/// </summary>
		private Coroutine launchCoroutine;
		/// <summary>
		/// The steps run in a fixed order. First the GDPR popup is shown if terms are unconfirmed.
		/// Then the theme is loaded or cleared, and the routine waits for GDPR confirmation.
		/// Finally it sets ActiveCompanyId and LaunchProjectId and picks the next view.
		/// </summary>
		private IEnumerator SynchronizationLaunchRoutine( int companyId, int projectId )
		{
            // "Play-Store" compliance: We don't want to offer customization without displaying terms and conditions first
            if ( !AppManager.IsGDPRInfoConfirmed)
            {
                // ActivateGalveFenTheme resets every layer and shows the splash loading screen,
                // and the GDPR popup then goes on top. The one-frame yield lets views react before
                // theme loading starts.
                ActivateGalveFenTheme();
                ShowGDPRInfoPopup();
            	yield return null;
            }

			if ( companyId > 0 )
			{
				PresentationManager.LoadCompanyTheme( companyId );

				// If the theme is not active right after LoadCompanyTheme, the app is marked busy.
				// That brings up the generic loading screen through
				// ManagerBase_OnBussyLoadingChanged, and the routine waits until
				// PresentationManager stops loading.
				if ( !PresentationManager.IsCustomized )
				{
					ManagerBase.IsBussyLoading = true;

					// request a company's theme asset bundle and wait for download
					yield return new WaitWhile( () =>
					{
						return PresentationManager.IsLoading;
					} );

					ManagerBase.IsBussyLoading = false;
				}
			}
			else
			{
				// clear company theme, without waiting for asset download/asset loading
				PresentationManager.ClearTheme();
			}

            // "Play-Store" compliance: We don't want to offer customization without displaying terms and conditions first
            if ( !AppManager.IsGDPRInfoConfirmed )
            {
                // The routine blocks here until the user confirms. The theme has already been
                // requested above, so it loads during the wait.
                yield return new WaitWhile( () =>
                {
                    return !AppManager.IsGDPRInfoConfirmed;
                } );
            }

			// update ActiveCompanyId
			int lastActiveCompanyId = DataManager.ActiveCompanyId;
			// A company becomes active only if its theme actually applied. For example, companyId
			// 42 whose theme did not load sets ActiveCompanyId to 0.
			DataManager.ActiveCompanyId = PresentationManager.IsCustomized ? companyId : 0;

			// check if theme changed
			bool bActiveCompanyChanged = !( DataManager.ActiveCompanyId == lastActiveCompanyId );

			// launch custom project
			if ( projectId > 0 && DataManager.LaunchProjectId != projectId )
			{
				// A projectId of 0 leaves any earlier LaunchProjectId in place, so a pending
				// launch still runs in ShowNext.
				DataManager.LaunchProjectId = projectId;
			}

			// override current views if theme has changed
			if ( bActiveCompanyChanged )
			{
				// When the active company changes, all four layers close and the main navigation
				// field is cleared without events. ShowNext then starts fresh under the new theme,
				// behind the splash loading screen.
				CloseSceneView();
				CloseContentView();
				ClosePopupView();
				CloseSystemView();

				_CurrentMainNavigationContentView = Enums.View.NONE;

				CurrentLoadingScreenView = GetCustomizationView( Enums.View.CompanySplashScreen );
			}

			// Cleared before ShowNext, so a later Launch will not stop a finished routine and
			// reset the busy flag.
			launchCoroutine = null;

			// show main view or launch project view, changes CurrentMainNavigationContentView
			ShowNext();
		}

		public void ShowNext()
		{
			// A pending LaunchProjectId takes precedence over the projects list. LaunchProject
			// then waits for DataManager's loaded or failed event to choose the view.
			if ( DataManager.LaunchProjectId > 0 )
			{
				LaunchProject();
			}
			else
			{
				ShowMain();
			}
		}

		public void ShowMain()
		{
			// The content layer is left to ShowProjects, and the system layer stays open.
			CloseSceneView();
			ClosePopupView();

			ShowProjects();
		}

		// --------------------------------------------------------------------
		// Launch Project View

		public void LaunchProject( int projectId, string accessCode )
		{
			// Only positive ids are accepted. LaunchProjectId is set before the request, so
			// DataManager_OnProjectLoaded and DataManager_OnProjectLoadingFailed recognise the
			// result as this launch.
			if ( projectId > 0 )
			{
				DataManager.Instance.LaunchProjectId = projectId;
				DataManager.Instance.RequestProjectById( projectId, accessCode );
			}
		}

		private void LaunchProject()
		{
			// This overload reuses the stored LaunchProjectId and passes no access code. With
			// scene, popup and content closed, only the loading and system layers can show until
			// the load result arrives.
			if ( DataManager.LaunchProjectId > 0 )
			{
				// switch off all visible views
				CloseSceneView();
				ClosePopupView();
				CloseContentView();

				// Load project or apply access code to start load or demand access code input
				DataManager.RequestProjectById( DataManager.LaunchProjectId, null );
			}
		}

		// --------------------------------------------------------------------
		// Themes

		public void ActivateGalveFenTheme()
		{
			// Resets to no company theme: ActiveCompanyId becomes 0, the theme is cleared, all
			// four view layers close and the splash screen is shown. The main navigation field is
			// cleared directly, so no content event fires for it.
			DataManager.ActiveCompanyId = 0;
			PresentationManager.ClearTheme();

			CloseSceneView();
			CloseContentView();
			ClosePopupView();
			CloseSystemView();

			_CurrentMainNavigationContentView = Enums.View.NONE;

			CurrentLoadingScreenView = GetCustomizationView( Enums.View.CompanySplashScreen );
		}

		// --------------------------------------------------------------------
		// Launch Login View

		public void ShowLogin()
		{
			CurrentContentView = GetCustomizationView( Enums.View.Login );
		}

		// --------------------------------------------------------------------
		// Launch ProjectIdInput View

		public void ShowProjectIdInput()
		{
			CurrentContentView = GetCustomizationView( Enums.View.ProjectIdInput );
		}

		// --------------------------------------------------------------------
		// Launch ProjectDetails View

		public void ShowProject()
		{
			// Returns silently if DataManager does not know the selected project.
			var project = DataManager.GetProject( DataManager.SelectedProjectId, true );

			if ( project == null )
			{
				return;
			}

			// Example: with ActiveCompanyId 5, a project of company 7 drops back to the unthemed
			// layout first. An ActiveCompanyId of 0 never triggers this.
			if ( DataManager.ActiveCompanyId > 0 && DataManager.ActiveCompanyId != project.companyId )
			{
				// overwrite behavior and launch no theme, if customized projectId was opened but another company is active
				ActivateGalveFenTheme();
			}

			// This is assigned after the possible theme reset, so GetCustomizationView picks the
			// unthemed Project view in that case.
			CurrentMainNavigationContentView = GetCustomizationView( Enums.View.Project );

			CloseSceneView();
			ClosePopupView();
		}

		// --------------------------------------------------------------------
		// Launch Projects View

		public void ShowProjects()
		{
			CurrentMainNavigationContentView = GetCustomizationView( Enums.View.Projects );

			CloseSceneView();
		}

		// --------------------------------------------------------------------
		// Launch CapturedPanoramas View

		public void ShowCapturedPanoramas()
		{
			// The panorama loading screen is set before the scene, so the scene opens behind it.
			// CloseCapturedPanoramasLoadingScreen removes that screen later.
			CurrentLoadingScreenView = GetCustomizationView( Enums.View.LoadCapturedPanoramas );
			CurrentSceneView = Enums.View.CapturedPanoramas;
		}

		// --------------------------------------------------------------------
		// Launch ShowCapturedPanoramasLoadingScreen

		public void ShowCapturedPanoramasLoadingScreen()
		{
			CurrentLoadingScreenView = GetCustomizationView( Enums.View.LoadCapturedPanoramas );
		}

		// --------------------------------------------------------------------
		// Close ShowCapturedPanoramasLoadingScreen

		public void CloseCapturedPanoramasLoadingScreen()
		{
			// Only the two panorama loading views are closed here, so an unrelated loading screen
			// stays up.
			if ( CurrentLoadingScreenView == Enums.View.LoadCapturedPanoramas || CurrentLoadingScreenView == Enums.View.LoadCapturedPanoramas_Customizable )
			{
				CloseLoadingScreenView();
			}
		}

		// --------------------------------------------------------------------
		// VisualizationMode

		public void LoadSelectedProject( ProjectVisualizationMode mode )
		{
			// The mode is kept for OpenProjectVisualization, which reads it when the bundle is
			// ready. Meanwhile the LoadProject content view is shown.
			SelectedVisualizationMode = mode;

			// show loading screen view
			CurrentContentView = GetCustomizationView( Enums.View.LoadProject );

			// initial SafetyInfo popup for first visualization
			if ( mode == ProjectVisualizationMode.Walkthrough_VR && !SysDataStore.SafetyInfoConfirmed )
			{
				// this switches CurrentPopupView to SafetyInfoPopup
				ShowSafetyInfoPopup();
			}
		}

		// --------------------------------------------------------------------
		// Launch StyleSwitch View

		public void ShowStyleSwitch()
		{
			// StyleSwitch becomes the main navigation view, so Back from a later content view
			// returns to it.
			CurrentMainNavigationContentView = GetCustomizationView( Enums.View.StyleSwitch );
		}

		// --------------------------------------------------------------------
		// Launch Feedback View

		public void ShowFeedback()
		{
			CurrentContentView = GetCustomizationView( Enums.View.Feedback );
		}

		// --------------------------------------------------------------------
		// Launch Impressum View

		public void ShowImpressum()
		{
			CurrentContentView = GetCustomizationView( Enums.View.Impressum );
		}

		// --------------------------------------------------------------------
		// Launch SafetyInfo Popup

		public void ShowSafetyInfoPopup()
		{
			CurrentPopupView = GetCustomizationView( Enums.View.SafetyInfo );
		}

		// --------------------------------------------------------------------
		// Launch GDPRInfo Popup

		public void ShowDGPRInfo()
		{
			// This shows GDPR info in the content layer, where NavigateBack's GDPR guard does not
			// apply. ShowGDPRInfoPopup below uses the popup layer, where it does.
			CurrentContentView = GetCustomizationView( Enums.View.GDPRInfo );
		}

		public void ShowGDPRInfoPopup()
		{
			CurrentPopupView = GetCustomizationView( Enums.View.GDPRInfo );
		}

		// --------------------------------------------------------------------
		// Launch AppSystem View

		public void ShowAppSystemMenu()
		{
			// The system layer holds one view at a time, so AppSystemMenu, LaunchTestMenu and
			// SystemMessage replace each other.
			CurrentSystemView = GetCustomizationView( Enums.View.AppSystemMenu );
		}

		// --------------------------------------------------------------------
		// Launch LaunchTestMenu View

		public void ShowLaunchTestMenuMenu()
		{
			CurrentSystemView = GetCustomizationView( Enums.View.LaunchTestMenu );
		}

		// --------------------------------------------------------------------
		// Close

		public void CloseSceneView()
		{
			// Any panorama loading screen is closed along with the scene.
			CloseCapturedPanoramasLoadingScreen();

			CurrentSceneView = Enums.View.NONE;
		}

		public void CloseContentView()
		{
			CurrentContentView = Enums.View.NONE;
		}

		public void ClosePopupView()
		{
			CurrentPopupView = Enums.View.NONE;
		}

		public void CloseLoadingScreenView()
		{
			// While the app is busy, closing falls back to the generic loading screen instead of
			// NONE. GetCustomizationView never themes that screen.
			if ( IsBussyLoading )
			{
				CurrentLoadingScreenView = GetCustomizationView( Enums.View.LoadingScreen );
			}
			else
			{
				CurrentLoadingScreenView = Enums.View.NONE;
			}
		}

		public void CloseSystemView()
		{
			CurrentSystemView = Enums.View.NONE;
		}

		public void CloseAllButSceneView()
		{
			// Every layer except the scene is closed, so a running visualization stays visible.
			CloseContentView();
			ClosePopupView();
			CloseSystemView();
			CloseLoadingScreenView();
		}

		// --------------------------------------------------------------------
		// Start visualization asset bundle loading.
		// The project visualization modes are determined by the callback/porgress

		public void InitializeProjectVisualization( ProjectModel project )
		{
			// This only starts the load. Progress, ready and failure arrive through the
			// BundleManager handlers below.
			BundleManager.LoadProjectAssetBundle( project );
		}

		// --------------------------------------------------------------------
		// Open Selected Visualization View

		public void OpenProjectVisualization()
		{
			int projectIdToVisualize = DataManager.SelectedProjectId;
			var mode = SelectedVisualizationMode;
			var projectToVisualize = DataManager.Instance.GetProject( projectIdToVisualize, true );

			// Nothing opens while the SafetyInfo popup is up. Nothing opens either when the
			// project is not IsUsedBundleVersionSceneEmbedded and its asset bundle is not loaded.
			if ( CurrentPopupView != GetCustomizationView( Enums.View.SafetyInfo ) )
			{
				if ( (projectToVisualize != null && projectToVisualize.IsUsedBundleVersionSceneEmbedded) || BundleManager.IsProjectAssetBundleLoaded( projectIdToVisualize ) )
				{
					// Projects that are not public are reported with id 0.
					Monitoring.Report.NavOpenProject( (projectToVisualize.isPublic ? projectIdToVisualize : 0), (int)mode, DataManager.SelectedStyle.ToString() );

					// cancel any running asset bundle downloads on main
					DataManager.CancelAllWebRequests();

					// launch selected asset bundle type
					switch ( mode )
					{
						case ProjectVisualizationMode.Walkthrough_VR:
							CurrentSceneView = Enums.View.ProjectWalkthrough_VR;
							break;

						case ProjectVisualizationMode.Walkthrough_Touch:
							CurrentSceneView = Enums.View.ProjectWalkthrough_Touch;
							break;

						case ProjectVisualizationMode.Panorama_Touch:
							// never manually opened. just activated by IsNewCapturedPanoramaAvailable == true.
							break;
					}
				}
			}
		}

		// --------------------------------------------------------------------
		// Browser Shortcuts

		public void OpenGalveFenWebsite()
		{
			BrowserAccess.OpenExternalBrowser( "http://www.vendor.example/?utm_source=vr_app" );
		}

		public void OpenCustomizedWebsite()
		{
			// Each theme URL opens in-app or externally according to the theme's own flag. A later
			// view change on the content, scene or popup layer closes the in-app browser.
			if ( PresentationManager.Theme.BrowseWebsiteInApp ) BrowserAccess.OpenInAppBrowser( PresentationManager.Theme.WebsiteURL );
			else BrowserAccess.OpenExternalBrowser( PresentationManager.Theme.WebsiteURL );
		}

		public void OpenOnlineCatalog()
		{
			string url;

			// The development config uses a fixed test catalog URL, but whether it opens in-app
			// still depends on the theme's BrowseCatalogInApp.
			if ( Config.bIsDevelopmentConfig )
			{
				url = "https://test-catalog.example/";
			}
			else
			{
				url = PresentationManager.Theme.CatalogURL;
			}

			if ( PresentationManager.Theme.BrowseCatalogInApp ) BrowserAccess.OpenInAppBrowser( url );
			else BrowserAccess.OpenExternalBrowser( url );
		}

		public void OpenMyHouse()
		{
			if ( PresentationManager.Theme.BrowseMyHouseURLInApp ) BrowserAccess.OpenInAppBrowser( PresentationManager.Theme.MyHouseURL );
			else BrowserAccess.OpenExternalBrowser( PresentationManager.Theme.MyHouseURL );
		}

		public void OpenUpdateWebsite()
		{
			// The URL is built as ServiceUrl + "/web/AppUpdate/" + PlatformId.
			BrowserAccess.OpenExternalBrowser( Config.ServiceUrl + "/web/AppUpdate/" + Config.PlatformId );
		}

		// --------------------------------------------------------------------
		// Display App Rating request if supported and needed

		public void DisplayAppRating()
		{
			// Only Android and iOS are handled. Other platforms do nothing.
			if ( Application.platform == RuntimePlatform.Android )
			{
				BrowserAccess.OpenExternalBrowser( "market://details?id=" + AppConfig.LiveAppIdentifier );
			}
			else if ( Application.platform == RuntimePlatform.IPhonePlayer )
			{
				DeviceFeatures.iOS_RequestStoreReview();
			}
		}

		// --------------------------------------------------------------------
		// Actions: System

		// --------------------------------------------------------------------
		// Display SystemMessage

		public void DisplaySystemMessage( SystemMessage.MessageData systemMessageData )
		{
			// The message is stored before the null check, so passing null clears the queued
			// message without changing any view.
			QueuedSystemMessageData = systemMessageData;

			if ( systemMessageData != null )
			{
				// Two message keys get a dialog action: a required app update opens the update
				// website, and a failed panorama share opens Feedback.
				switch ( systemMessageData.MessageKey )
				{
					case Str.Error_NewAppVersionRequired:
						systemMessageData.DialogCallback = OpenUpdateWebsite;
						break;

					case Str.Error_ShareCapturedPanoramaFailed:
						systemMessageData.DialogCallback = ShowFeedback;
						break;
				}

				// close AppSystemMenu and ShowLaunchTestMenu in case SystemMessage is shown from those
				CloseSystemView();

				// present SystemMessageView
				CurrentSystemView = GetCustomizationView( Enums.View.SystemMessage );
			}
		}

		// --------------------------------------------------------------------
		// Actions: Navigation

		// --------------------------------------------------------------------
		// Navigate: Back

		public void NavigateBack()
		{
			// Back does nothing while busy loading or quitting. The branches below are tried in
			// priority order, and only the first match runs.
			if ( IsBussyLoading )
			{
				return;
			}

			if ( AppManager.IsQuitting )
			{
				return;
			}

			// shift control if safety info popup is shown
			if ( CurrentPopupView == GetCustomizationView( Enums.View.SafetyInfo ) )
			{
				// Back from the safety popup abandons the visualization and returns to the project
				// view, instead of only closing the popup.
				CloseSceneView();
				ClosePopupView();
				ShowProject();
			} // prohibit close if terms are not yet confirmed
			else if ( CurrentPopupView == GetCustomizationView( Enums.View.GDPRInfo ) )
			{
				if ( AppManager.IsGDPRInfoConfirmed ) // for Play Store release, never close immediately
				{
					ClosePopupView();
				}
			}
			else if ( CurrentContentView == Enums.View.Projects_Customizable && DataManager.OtherProjectsAvailable )
			{
				// Back from a themed projects list drops the theme when DataManager reports other
				// projects. ShowNext then shows the unthemed list or a pending launch project.
				ActivateGalveFenTheme();
				ShowNext();
			}

			// close system view, if displayed
			else if ( CurrentSystemView != Enums.View.NONE && CurrentSystemView != Enums.View.SystemMessage && CurrentSystemView != Enums.View.SystemMessage_Customizable )
			{
				// System messages are excluded by the condition above, so Back never dismisses
				// them. Only menus in the system layer close here.
				CloseSystemView();
			}

			// close popup view, if displayed
			else if ( CurrentPopupView != Enums.View.NONE )
			{
				ClosePopupView();
			}

			// if captured panoramas is opened, return to walkthrough
			else if ( CurrentSceneView == GetCustomizationView( Enums.View.CapturedPanoramas ) )
			{
				// Closing the scene also closes its panorama loading screen. The main navigation
				// view is then restored as content.
				CloseSceneView();

				// show Project
				if ( CurrentContentView != CurrentMainNavigationContentView )
				{
					CurrentContentView = CurrentMainNavigationContentView;
				}
			}
			else // close scene and content
			{
				// Saved because CloseSceneView resets CurrentSceneView to NONE.
				Enums.View previousSceneView = CurrentSceneView;

				CloseSceneView();

				// Example: leaving ProjectWalkthrough_Touch with panorama capturing enabled and a
				// new panorama available opens the panorama scene instead of going back.
				if ( previousSceneView == Enums.View.ProjectWalkthrough_Touch && Config.bIsPanoramaCapturingEnabled && IsNewCapturedPanoramaAvailable )
				{
					ShowCapturedPanoramas();
				}
				else if ( CurrentContentView != GetCustomizationView( CurrentMainNavigationContentView ) )
				{
					// Otherwise Back first restores the main navigation view, for example from
					// Feedback back to Project. If that view is already shown, it falls back to
					// the projects list through ShowMain.
					CurrentContentView = GetCustomizationView( CurrentMainNavigationContentView );
				}
				else
				{
					ShowMain();
				}
			}

			// sanitation check: Show ProjectsView instead of none
			EnsureContent();
		}

		// --------------------------------------------------------------------
		// EnsureContent: If no Scene is Visible, activate MainView to prevent white/empty view shown

		private void EnsureContent()
		{
			// Acts only when all five layers are NONE. ShowNext then picks the launch project or
			// the projects list.
			if ( CurrentSceneView == Enums.View.NONE &&
				 CurrentContentView == Enums.View.NONE &&
				 CurrentPopupView == Enums.View.NONE &&
				 CurrentSystemView == Enums.View.NONE &&
				 CurrentLoadingScreenView == Enums.View.NONE )
			{
				Log.Warning( "No View visible! Selecting default view." );
				ShowNext();
			}
		}

		public void Quit()
		{
			AppManager.Quit();
		}

		// --------------------------------------------------------------------
		// UpdateView

		private void UpdateView()
		{
			// Re-raises OnContentViewUpdated without changing any view, so content views refresh
			// after a demo mode change.
			if ( OnContentViewUpdated != null ) OnContentViewUpdated();
		}

		// --------------------------------------------------------------------
		// Event handlers

		private void ManagerBase_OnBussyLoadingChanged( bool bLoading )
		{
			// transit between different loading screens or close if none is in use
			switch ( CurrentLoadingScreenView )
			{
				// Only the generic loading screens follow the busy flag. While a splash, project,
				// panorama or quit loading screen is up, busy changes leave it alone.
				case Enums.View.NONE:
				case Enums.View.LoadingScreen:
				case Enums.View.LoadingScreen_Customizable:
					{
						if ( bLoading )
						{
							CurrentLoadingScreenView = GetCustomizationView( Enums.View.LoadingScreen );
						}
						else
						{
							CloseLoadingScreenView();
						}
					}
					break;
			}
		}

		private void AppManager_OnQuittingApp()
		{
			// The quit screen is set first and stays, because the close calls that follow do not
			// touch the loading layer.
			CurrentLoadingScreenView = GetCustomizationView( Enums.View.QuitScreen );
			CloseSceneView();
			ClosePopupView();
			CloseSystemView();
			CloseContentView();
		}

		private void DataManager_LoginSucceeded()
		{
			ShowProjects();
		}

		private void Dialog_LogoutConfirmed()
		{
			DataManager.Logout();
		}

		private void DataManager_LoggedOut()
		{
			ShowMain();
		}

		private void DataManager_OnProjectLoaded( int projectId )
		{
			// Only the project being launched changes the view, and loads of other ids are
			// ignored. LaunchProjectId is reset so that ShowNext later shows the main view.
			if ( DataManager.LaunchProjectId == projectId )
			{
				DataManager.LaunchProjectId = 0;
				DataManager.SelectedProjectId = projectId;
				ShowProject();
			}
		}

		private void DataManager_OnProjectLoadingFailed( int projectId, Str error )
		{
			// If the launched project fails to load, the user is sent to ProjectIdInput and the
			// error is shown as a system message.
			if ( DataManager.LaunchProjectId == projectId )
			{
				ShowProjectIdInput();
				SystemMessage.Show( error, null, true );
			}
		}

		private void BundleManager_OnProjectAssetBundleProgress( int projectId, ProjectAssetBundleLoader.AssetBundleLoaderStatus status, float progress )
		{
			// Forwarded only when there is a listener and the id matches the selected project.
			if ( OnSelectedProjectAssetBundleProgress != null && projectId == DataManager.SelectedProjectId )
			{
				OnSelectedProjectAssetBundleProgress( status, progress );
			}
		}

		private void BundleManager_OnAssetBundleFinished( int projectId )
		{
			if ( OnSelectedProjectAssetBundleReady != null && projectId == DataManager.SelectedProjectId )
			{
				OnSelectedProjectAssetBundleReady();
			}
		}

		private void BundleManager_OnAssetBundleFailed( int projectId, Str error )
		{
			if ( OnSelectedProjectAssetBundleFailed != null && projectId == DataManager.SelectedProjectId )
			{
				OnSelectedProjectAssetBundleFailed( error );
			}
		}

		public void RaiseLoadProjectError( Str error )
		{
			// Lets other code report a load failure through the same event, with no project id
			// check.
			if ( OnSelectedProjectAssetBundleFailed != null )
			{
				OnSelectedProjectAssetBundleFailed( error );
			}
		}

		// --------------------------------------------------------------------
		// Customization

		public Enums.View GetCustomizationView( Enums.View requiredView )
		{
			// Each view and its _Customizable twin map to one result, chosen by whether a theme is
			// active. For example, Projects gives Projects_Customizable under a theme and Projects
			// without one. LoadingScreen always maps to the plain LoadingScreen. Views not listed,
			// such as Login or StyleSwitch, are returned unchanged.
			bool bIsCustomized = PresentationManager.IsCustomized;

			switch ( requiredView )
			{
				// Master View
				case Enums.View.MasterView:
				case Enums.View.MasterView_Customizable:
					return ( bIsCustomized ) ? Enums.View.MasterView_Customizable : Enums.View.MasterView;

				// Loading Screen
				case Enums.View.LoadingScreen:
				case Enums.View.LoadingScreen_Customizable:
					return Enums.View.LoadingScreen;

				// SystemMessage
				case Enums.View.SystemMessage:
				case Enums.View.SystemMessage_Customizable:
					return ( bIsCustomized ) ? Enums.View.SystemMessage_Customizable : Enums.View.SystemMessage;

				// LoadProject
				case Enums.View.LoadProject:
				case Enums.View.LoadProject_Customizable:
					return ( bIsCustomized ) ? Enums.View.LoadProject_Customizable : Enums.View.LoadProject;

				// LoadCapturedPanoramas
				case Enums.View.LoadCapturedPanoramas:
				case Enums.View.LoadCapturedPanoramas_Customizable:
					return ( bIsCustomized ) ? Enums.View.LoadCapturedPanoramas_Customizable : Enums.View.LoadCapturedPanoramas;

				// Content 1
				case Enums.View.Projects:
				case Enums.View.Projects_Customizable:
					return ( bIsCustomized ) ? Enums.View.Projects_Customizable : Enums.View.Projects;

				// Content 1.1
				case Enums.View.Project:
				case Enums.View.Project_Customizable:
					return ( bIsCustomized ) ? Enums.View.Project_Customizable : Enums.View.Project;

				// Content 2.1.1
				case Enums.View.ProjectIdInput:
				case Enums.View.ProjectIdInput_Customizable:
					return ( bIsCustomized ) ? Enums.View.ProjectIdInput_Customizable : Enums.View.ProjectIdInput;

				// ( Popup = 300 )

				// Popup 4.x
				case Enums.View.SafetyInfo:
				case Enums.View.SafetyInfo_Customizable:
					return ( bIsCustomized ) ? Enums.View.SafetyInfo_Customizable : Enums.View.SafetyInfo;

				default:
					return requiredView;
			}
		}

		public void EnableDemoMode()
		{
			Monitoring.Report.NavDemoMode( true );

			// Enabling has no check here. Views refresh through UpdateView before the message is
			// shown.
			AppManager.EnableDemoMode();
			UpdateView();

			SystemMessage.Show( Str.Message_DemoModeEnabled, null, true );
		}

		public void DisableDemoMode( string password )
		{
			// Monitoring is notified before the password is checked. If the password is rejected,
			// nothing else happens.
			Monitoring.Report.NavDemoMode( false );

			if ( AppManager.DisableDemoMode( password ) )
			{
				UpdateView();

				SystemMessage.Show( Str.Message_DemoModeDisabled, null, true );
			}
		}

		/// <summary>
		/// LoadSelectedProject stores one of these modes. OpenProjectVisualization opens a scene
		/// only for the two walkthrough modes.
		/// </summary>
		public enum ProjectVisualizationMode
		{
			Walkthrough_VR,
			Walkthrough_Touch,
			Panorama_Touch
		}

		#endregion
	}
}
