/*
 * A touch-driven panorama viewer. When the scene is ready, it first lets subclasses apply a
 * panorama and leaves with a message if none was applied. Otherwise it hands one shared touch
 * input object to the scene's touch viewer and, if present, to an idle rotator on the same
 * GameObject. Drag events write the pointer delta into that object, pointer up zeroes it, and
 * OnDestroy resets it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.Utilities;
using QUARALIX.GALVEFEN_App.VR.Scripts;
using QUARALIX.GALVEFEN_App.DataAccess;
using static QUARALIX.GALVEFEN_App.DataAccess.StringTable;
using UnityEngine.EventSystems;
using QUARALIX.GALVEFEN_App.UI.UIComponents;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_Panorama_Touch : View_Panorama
    {
        /// <summary>
        /// Created lazily by InputData. The same instance is used by the drag handlers, the rotator
        /// and the scene viewer.
        /// </summary>
        TouchMovementInput _InputData;

        private readonly ClassLogger Log = new ClassLogger(typeof(View_Panorama_Touch));

        public View_Panorama_Touch()
        {
        }

        public TouchMovementInput InputData
        {
            get
            {
                if (this._InputData == null)
                    this._InputData = new TouchMovementInput();
                return this._InputData;
            }
        }

        protected override void OnPanoramaSceneReady()
        {
            // InitializePanorama runs first, and IsPanoramaApplied is checked right after it.
            this.InitializePanorama();

            if (!this.IsPanoramaApplied)
            {
                this.HandleNoPanoramaAvailable();
                return;
            }

            // The scene script is looked up again here, because the base class keeps its reference
            // private.
            PanoramaSceneScript activeScene = FindObjectOfType<PanoramaSceneScript>();
            if (activeScene == null)
            {
                this.Log.Error("PanoramaSceneScript not found in scene.");
                this.Controller.NavigateBack();
                return;
            }

            ViewerIdleRotator rotator = GetComponent<ViewerIdleRotator>();
            if (rotator != null)
            {
                rotator.MovementInput = this.InputData;
            }

            activeScene.ActivateTouchViewer(this.InputData);
        }

        /// <summary>
        /// An overridable fallback. By default it shows a message and navigates back.
        /// </summary>
        protected virtual void HandleNoPanoramaAvailable()
        {
            SystemMessage.Show(Str.Message_NoCapturedPanoramasAvailable);
            this.Controller.NavigateBack();
        }

        protected virtual void InitializePanorama()
        {
        }

        void Update()
        {
        }

        #region UI Event Handlers


        public void btnRotate_Drag(BaseEventData data)
        {
            // Stores the delta of the latest drag event. The cast expects the event trigger to
            // pass PointerEventData.
            InputData.DragDelta = ((PointerEventData)data).delta;
        }

        public void btnRotate_PointerUp(BaseEventData data)
        {
            InputData.DragDelta = Vector2.zero;
        }

        /// <summary>
        /// Leaves the shared input with no movement and a zero drag delta before the base cleanup
        /// runs.
        /// </summary>
        protected override void OnDestroy()
        {
            this.InputData.bMove = false;
            this.InputData.DragDelta = Vector2.zero;

            base.OnDestroy();
        }

        #endregion
    }
}
