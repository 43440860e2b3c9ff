/*
 * A base view for panorama screens. Start opens the scene named PanoramaScene. Once it is loaded,
 * the view applies the panorama quality level, looks up the PanoramaSceneScript and then calls
 * OnPanoramaSceneReady for subclasses. The Display helpers pass a texture or material to that
 * script, so they depend on the script having been found.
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

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_Panorama : SceneViewBase
    {
        private PanoramaSceneScript panoramaScript;
        private readonly ClassLogger Log = new ClassLogger(typeof(View_Panorama));

        public View_Panorama()
        {
        }

        protected override void Start()
        {
            base.Start();

            this.OpenScene("PanoramaScene");
        }

        protected override void OnSceneLoaded()
        {
            base.OnSceneLoaded();

            Config.ApplyQuality(Config.QualityLevel_Panorama);

            this.panoramaScript = FindObjectOfType<PanoramaSceneScript>();

            // Without the script nothing can be shown, so the view logs, navigates back and never
            // calls OnPanoramaSceneReady.
            if (this.panoramaScript == null)
            {
                this.Log.Error("PanoramaSceneScript not found in scene.");
                this.Controller.NavigateBack();
                return;
            }
            
            this.OnPanoramaSceneReady();
        }


        /// <summary>
        /// False while the scene script has not been found; otherwise the script's own flag is
        /// returned.
        /// </summary>
        protected bool IsPanoramaApplied
        {
            get 
            {
                return this.panoramaScript != null && this.panoramaScript.IsPanoramaApplied;
            }
        }

        /// <summary>
        /// A hook for subclasses, called only after panoramaScript has been set. It is empty here.
        /// </summary>
        protected virtual void OnPanoramaSceneReady()
        {
        }


        protected void DisplayPanoramicTexture(Texture2D panoramic)
        {
            this.panoramaScript.ApplyPanoramicSkyboxTexture(panoramic);
        }

        protected void DisplayCubemapTexture(Texture2D cubemap)
        {
            this.panoramaScript.ApplyCubemapSkyboxTexture(cubemap);
        }

        protected void DisplayMaterial(Material material)
        {
            this.panoramaScript.ApplySkyboxMaterial(material);
        }
    }
}
