/*
 * Extends the project walkthrough for touch screens. On-screen buttons write drag and move input
 * into a TouchMovementInput that is handed to the viewer's TouchMovementHandler and to an optional
 * idle rotator. After the viewer spawns, the HUD is switched off, a minimap gets one sprite per
 * floor height, and the panorama capture events are wired up. A capture fades an overlay in and
 * triggers the camera; success saves the image, failure shows an error, and both then fade the
 * overlay out. The isPanoramaCapturing flag spans the whole sequence, so only one capture runs at
 * a time.
 */
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.UI.UIComponents;
using QUARALIX.GALVEFEN_App.VR.Scripts;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_ProjectWalkthrough_Touch : View_ProjectWalkthrough
    {
        #region Inspector data

        [SerializeField]
        private Image capturingPanoramaScreen = null;

        [SerializeField]
        private Slider capturingProgressbar = null;

        [SerializeField]
        private GameObject btnCapturePanorama = null;

        #endregion

        private PanoramaCaptureCamScript panoramaCapture;
        private ViewerIdleRotator idleRotator;
        /// <summary>
        /// The same input object is handed to the viewer's movement handler and the idle rotator,
        /// and the button callbacks below write into it.
        /// </summary>
        private TouchMovementInput movementInputData = new TouchMovementInput();

        /// <summary>
        /// Set when a capture begins and cleared only at the end of the fade-out, so capture clicks
        /// in between are ignored.
        /// </summary>
        private bool isPanoramaCapturing;

        protected override void Start()
        {
            this.minLoadingScreenSeconds = 1f;

            btnCapturePanorama.SetActive(Config.bIsPanoramaCapturingEnabled);

            base.Start();
        }

        protected override void OnViewerSpawned()
        {
            base.OnViewerSpawned();

            var hud = this.Viewer.GetComponent<VRHUD>();
            if (hud != null)
            {
                hud.VRHUDEnabled = false;
            }

            // Not null-checked: the viewer prefab must carry a TouchMovementHandler.
            this.Viewer.GetComponent<TouchMovementHandler>().MovementInput = this.movementInputData;

            idleRotator = this.GetComponent<ViewerIdleRotator>();
            if (idleRotator != null)
            {
                idleRotator.MovementInput = movementInputData;
            }

            var minimap = this.GetComponentInChildren<Minimap>();
            if (minimap != null)
            {
                float[] floors = ProjectProcessor.Floors;

                // With no floor heights, Initialize is never called and the minimap is left
                // untouched.
                if ((floors != null) && (floors.Length > 0))
                {
                    var minimapSpritesByFloorHeight = new List<KeyValuePair<float, Sprite>>();

                    for (int i = 0; i < floors.Length; i++)
                    {
                        // Floor i's sprite is looked up as "<id string>-<i>-minimap", so floor 1
                        // of id string P gives "P-1-minimap". Floors without a sprite are skipped,
                        // so the list can be shorter than Floors.
                        var sprite = ReferencedResources.GetSprite($"{projectIdString}-{i}-minimap");
                        if (sprite != null)
                        {
                            minimapSpritesByFloorHeight.Add(new KeyValuePair<float, Sprite>(floors[i], sprite));
                        }
                    }

                    minimap.Initialize(this.Viewer.transform, this.ProjectProcessor.ModelRoomBounds,
                        minimapSpritesByFloorHeight);
                }
            }

            panoramaCapture = this.Viewer.GetComponentInChildren<PanoramaCaptureCamScript>();
            if (panoramaCapture != null)
            {
                panoramaCapture.PanoramaCaptured += PanoramaCapture_PanoramaCaptured;
                panoramaCapture.PanoramaCaptureFailed += PanoramaCapture_PanoramaCaptureFailed;
                panoramaCapture.ReportPanoramaCaptureProgress += PanoramaCapture_ReportPanoramaCaptureProgress;
            }
        }

        private void PanoramaCapture_ReportPanoramaCaptureProgress(float progress)
        {
            capturingProgressbar.value = progress;
        }

        /// <summary>
        /// The name holds the viewer position truncated toward zero. For example, (3.7, -0.2, 12.9)
        /// with id string P gives "P_x3y0z12". A successful save marks a new panorama as available
        /// and shows full progress. The fade-out starts whatever the save result.
        /// </summary>
        private void PanoramaCapture_PanoramaCaptured(byte[] image)
        {
            // Generate name for panorama:
            var viewerPosition = Viewer.transform.position;
            var panoramaName =
                $"{this.projectIdString}_x{(int) viewerPosition.x}y{(int) viewerPosition.y}z{(int) viewerPosition.z}";

            if (CaptureFileManager.Instance.SaveCapturedPanorama(image, panoramaName))
            {
                this.Controller.IsNewCapturedPanoramaAvailable = true;
                PanoramaCapture_ReportPanoramaCaptureProgress(1f);
            }
            else
            {
                SystemMessage.Show(StringTable.Str.Error_CapturePanorama_SavingFailed, null, true);
            }

            this.StartCoroutine(EndPanoramaCapturing_Async());
        }

        /// <summary>
        /// Starts the fade-out, which ends by clearing isPanoramaCapturing, then shows the capture
        /// error.
        /// </summary>
        private void PanoramaCapture_PanoramaCaptureFailed()
        {
            this.StartCoroutine(EndPanoramaCapturing_Async());
            SystemMessage.Show(StringTable.Str.Error_CapturePanorama_CapturingFailed, null, true);
        }

        /// <summary>
        /// Returns at once while a capture runs. Otherwise it pauses the idle rotator, resets the
        /// overlay to fully transparent and the progress bar to 0, shows the overlay and starts the
        /// fade-in that triggers the capture.
        /// </summary>
        private void CapturePanorama()
        {
            if (this.isPanoramaCapturing) return;

            this.isPanoramaCapturing = true;

            // Report UI event:
            Monitoring.Report.NavCapturePanorama();

            if (idleRotator != null)
            {
                this.idleRotator.Stop(5);
            }

            // Reset color/alpha:
            var color = capturingPanoramaScreen.color;
            color.a = 0;
            capturingPanoramaScreen.color = color;

            PanoramaCapture_ReportPanoramaCaptureProgress(0f);

            this.capturingPanoramaScreen.gameObject.SetActive(true);

            this.StartCoroutine(BeginPanoramaCapturing_Async());
        }

        /// <summary>
        /// Raises alpha by 10 per second, so a transparent overlay is opaque after about 0.1 s. At
        /// 60 fps that is six steps of about 0.167. The capture fires only if isPanoramaCapturing
        /// is still set when the loop ends.
        /// </summary>
        private IEnumerator BeginPanoramaCapturing_Async()
        {
            for (var color = this.capturingPanoramaScreen.color;
                this.isPanoramaCapturing && this.capturingPanoramaScreen.color.a < 1f;
                color = this.capturingPanoramaScreen.color)
            {
                color.a = Mathf.Clamp(this.capturingPanoramaScreen.color.a + (10f * Time.deltaTime), 0, 1);
                this.capturingPanoramaScreen.color = color;

                yield return null;
            }

            // Capture panorama:
            if (this.isPanoramaCapturing)
            {
                panoramaCapture.Capture();
            }

            yield return null;
        }

        /// <summary>
        /// Lowers alpha by 10 per second down to 0, then hides the overlay. It clears
        /// isPanoramaCapturing last, which re-enables CapturePanorama.
        /// </summary>
        private IEnumerator EndPanoramaCapturing_Async()
        {
            for (var color = this.capturingPanoramaScreen.color;
                this.isPanoramaCapturing && this.capturingPanoramaScreen.color.a > 0f;
                color = this.capturingPanoramaScreen.color)
            {
                color.a = Mathf.Clamp(this.capturingPanoramaScreen.color.a - (10f * Time.deltaTime), 0, 1);
                this.capturingPanoramaScreen.color = color;

                yield return null;
            }

            this.capturingPanoramaScreen.gameObject.SetActive(false);

            this.isPanoramaCapturing = false;

            yield return null;
        }

        #region User interface actions

        /// <summary>
        /// The event must be a PointerEventData. DragDelta holds the latest delta and is zeroed on
        /// pointer up, so rotation stops when the finger lifts.
        /// </summary>
        public void btnRotate_Drag(BaseEventData data)
        {
            this.movementInputData.DragDelta = ((PointerEventData) data).delta;
        }

        public void btnRotate_PointerUp(BaseEventData data)
        {
            this.movementInputData.DragDelta = Vector2.zero;
        }

        public void btnMove_Start(BaseEventData data)
        {
            // bMove stays true from the start event until the stop event.
            movementInputData.bMove = true;
        }

        public void btnMove_Stop(BaseEventData data)
        {
            movementInputData.bMove = false;
        }

        /// <summary>
        /// Ignored when the viewer has no PanoramaCaptureCamScript, since the capture sequence
        /// calls into it.
        /// </summary>
        public void btnCapturePanorama_Clicked()
        {
            if (this.panoramaCapture != null)
            {
                CapturePanorama();
            }
        }

        #endregion

        /// <summary>
        /// Clears the shared input so no movement or rotation stays latched after this view is
        /// gone.
        /// </summary>
        protected override void OnDestroy()
        {
            this.movementInputData.bMove = false;
            this.movementInputData.DragDelta = Vector2.zero;

            base.OnDestroy();
        }
    }
}
