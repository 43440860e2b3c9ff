/*
 * Shows a project's prebuilt panorama in the touch viewer. Start fetches the selected project and
 * its id string. InitializePanorama then loads a sphere texture named after that id from Resources
 * and falls back to a skybox material.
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
    public class View_ProjectPanorama_Touch : View_Panorama_Touch
    {
        ProjectModel project;
        string projectIdString;

        public View_ProjectPanorama_Touch()
        {
        }

        protected override void Start()
        {
            base.Start();

            // Passes the selected project id and true to GetProject, and uses the project's id for
            // the resource names.
            this.project = DataManager.Instance.GetProject(DataManager.Instance.SelectedProjectId, true);
            this.projectIdString = Config.ProjectIdString(this.project.id);
        }

        protected override void InitializePanorama()
        {
            // Resource names are the id string plus a suffix. If neither resource exists, nothing
            // is displayed and the base class handles the missing panorama.
            Texture2D panoramicTexture = Resources.Load<Texture2D>(string.Format("{0}-pano-sphere", this.projectIdString));
            if (panoramicTexture != null)
                this.DisplayPanoramicTexture(panoramicTexture);
            else
            {
                Material skyboxMaterial = Resources.Load<Material>(string.Format("{0}-pano-skybox", this.projectIdString));
                if (skyboxMaterial != null)
                    this.DisplayMaterial(skyboxMaterial);
            }
        }


    }
}
