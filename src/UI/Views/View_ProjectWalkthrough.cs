/*
 * Loads the walkthrough scene of the selected project and places a viewer prefab at the scene's
 * START marker. Start fetches the selected project and style, builds a ProjectProcessor for them
 * and opens the scene named by the project's id string. OnSceneLoaded then applies the VR quality
 * level and runs the processor, and spawns the viewer only if the run succeeds. A failed run or a
 * missing START marker reports a load error to the controller and closes the scene view.
 * Subclasses hook in through SpawnViewer and OnViewerSpawned. On destroy, the profiled render time
 * is turned into positive user experience points.
 */
using QUARALIX.GALVEFEN_App.ProjectAssets.Scripts;
using QUARALIX.GALVEFEN_App.VR.Scripts;
using QUARALIX.GALVEFEN_App.Utilities;

using UnityEngine;
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.UI.Scripts;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_ProjectWalkthrough : SceneViewBase
    {
        #region Inspector data

        [SerializeField]
        private GameObject VRViewerPrefab = null;

        #endregion

        private readonly ClassLogger Log = new ClassLogger(typeof(View_ProjectWalkthrough));

        /// <summary>
        /// The spawned viewer. It stays null until SpawnViewer gets past the START check, and both
        /// OnUnloadView and OnDestroy destroy it.
        /// </summary>
        protected GameObject Viewer { get; private set; }

        protected ProjectProcessor ProjectProcessor { get; private set; }

        /// <summary>
        /// Built from the project id by Config.ProjectIdString and used as the scene name, as the
        /// log label and by subclasses to name resources.
        /// </summary>
        protected string projectIdString;
        private ProjectWalkthroughProfiler profiler;
        private ProjectModel project;
        /// <summary>
        /// Taken from the viewer's MovementHandlerBase in OnViewerSpawned, so it is null until a
        /// viewer exists.
        /// </summary>
        protected MovementOutput movementOutputData;

        protected override void Start()
        {
            base.Start();

            // The project is dereferenced on the next lines without a check, so a null result
            // would throw here in Start.
            this.project = DataManager.Instance.GetProject(DataManager.Instance.SelectedProjectId, true);
            var selectedStyle = DataManager.Instance.SelectedStyle;

            projectIdString = Config.ProjectIdString(this.project.id);

            // Initialize a ProjectProcessor instance:
            this.ProjectProcessor = new ProjectProcessor(this.project.id, selectedStyle.ToString());

            // Open the walkthrough/visualization scene for the selected project:
            OpenScene(projectIdString);
        }

        protected override void OnSceneLoaded()
        {
            // Base method:
            base.OnSceneLoaded();

            // Apply project's quality level:
            Config.ApplyQuality(Config.QualityLevel_VR);

            // Run project setup:
            if (!ProjectProcessor.Run())
            {
                // A failed setup returns before spawning, so Viewer stays null and OnViewerSpawned
                // never runs.
                HandleProjectSceneIssue();
                return;
            }

            // Spawn player instance within scene:
            this.SpawnViewer();
        }

        protected virtual void SpawnViewer()
        {
            // The scene must contain an object named START. Its position and yaw become the
            // viewer's starting pose.
            var START = GameObject.Find("START");
            if (START == null)
            {
                Log.Error("!!! START not found in Project '{0}' !!!", projectIdString);
                HandleProjectSceneIssue();
                return; 
            }

            // Deactivate "START" position visualization object since no longer needed...
            START.SetActive(false);

            // Instantiate viewer object:
            this.Viewer = Instantiate(VRViewerPrefab);
            this.Viewer.name = "VIEWER";

            // Move viewer object to project's "START" position setting:
            var characterController = this.Viewer.GetComponent<CharacterController>();
            this.Viewer.transform.position = START.transform.position;
            // Only the yaw is kept, so a tilted marker still gives an upright viewer. For example,
            // Euler (10, 90, 5) becomes (0, 90, 0).
            this.Viewer.transform.rotation = Quaternion.Euler(0, START.transform.rotation.eulerAngles.y, 0);

            // Adapt the viewer's position along the actual navmesh hight:
            RaycastHit hit;
            // The ray starts at the START position and points straight down. No distance is
            // passed, so the cast length is unlimited and the viewer snaps to the first collider
            // hit below. A prefab without a CharacterController skips this snapping.
            if (characterController != null &&
                Physics.Raycast(this.Viewer.transform.position, new Vector3(0, -2, 0), out hit))
            {
                this.Viewer.transform.position = new Vector3(this.Viewer.transform.position.x, hit.point.y,
                    this.Viewer.transform.position.z);
            }
            
            OnViewerSpawned();
        }

        /// <summary>
        /// Reads from Viewer, so it must run only after SpawnViewer has set it. The profiler is
        /// optional and is told whether the current mode is the VR walkthrough.
        /// </summary>
        protected virtual void OnViewerSpawned()
        {
            // Get movement output object from instantiated viewer prefab:
            movementOutputData = this.Viewer.GetComponent<MovementHandlerBase>().MovementOutput;

            profiler = this.GetComponent<ProjectWalkthroughProfiler>();
            if (profiler != null)
            {
                profiler.StartProfiler(project,
                    this.Controller.SelectedVisualizationMode == UIController.ProjectVisualizationMode.Walkthrough_VR);
            }
        }

        /// <summary>
        /// Shared failure path: raises a load error with the asset-bundle scene message, then
        /// closes the scene view.
        /// </summary>
        private void HandleProjectSceneIssue()
        {
            this.Controller.RaiseLoadProjectError(StringTable.Str.Error_ProjectAssetBundleOpeningSceneFailed);
            this.Controller.CloseSceneView();
        }

        protected override bool OnUnloadView()
        {
            if (this.Viewer != null)
            {
                Destroy(this.Viewer);
            }
            
            return base.OnUnloadView();
        }
        
        protected override void OnDestroy()
        {
            if (this.Viewer != null)
            {
                Destroy(this.Viewer);
            }

            // No reward is given when no profiler was found or when the DataManager instance is
            // already gone.
            if (profiler != null && DataManager.Instance != null)
            {
                // Caps the profiled time. For example, with a cap of 300, 400 profiled seconds
                // count as 300 and 8 seconds count as 8, which the next check then ignores.
                int renderTime = Mathf.Min(profiler.TotalRenderTimeInSeconds, Config.USERXP_POS_PROJECT_MAX_SECONDS);
                if (renderTime > 10)
                {
                    // Public projects use the public per-second rate and others the private rate.
                    // The points added are that rate times the capped seconds.
                    int multiplicator = project.isPublic ? Config.USERXP_POS_PROJECT_VIEW_PUBLIC_PERSECOND : Config.USERXP_POS_PROJECT_VIEW_PRIVATE_PERSECOND;
                    AppManager.Instance.AddPositiveUserExperience(multiplicator * renderTime);
                }
            }

            base.OnDestroy();
        }
    }
}
