using QUARALIX.GALVEFEN_App.BusinessLogic;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    /// <summary>
    /// Pages through the panoramas captured for the selected project, newest first, and reuses the
    /// inherited touch panorama view to display them. Start clears the new-capture flag, loads the
    /// project and its filtered, sorted list, and then either opens the loading screen or handles
    /// the empty case. The InitializePanorama override shows the entry at curPanoIndex. Next,
    /// Previous and Delete move that index with wrap-around and redisplay. Sharing adds positive
    /// experience only on the first success per view instance, and negative experience on every
    /// failure.
    /// </summary>
    public class View_CapturedPanoramas : View_Panorama_Touch
    {
        [SerializeField]
        private Text lblPagination;
        [SerializeField]
        private Text lblProjectName;

        private DataAccess.ProjectModel project;
        private List<CaptureFileManager.CapturedPanorama> panoramaList;
        private int curPanoIndex;
        private bool bHasSharedAPano;

        protected override void Start()
        {
            base.Start();
            // Set after base.Start so this value overrides whatever the base view assigned.
            minLoadingScreenSeconds = 0.5f;
            
            Controller.IsNewCapturedPanoramaAvailable = false;
            project = DataManager.Instance.GetProject(DataManager.Instance.SelectedProjectId, true);
            // Sorted by creation time descending, so index 0 is the newest capture.
            panoramaList = (from p in CaptureFileManager.Instance.GetCapturedPanoramas()
                                where p.ProjectId == project.id
                                orderby p.CreationTime descending
                                select p).ToList<CaptureFileManager.CapturedPanorama>();

            if (panoramaList.Count > 0)
            {
                Controller.ShowCapturedPanoramasLoadingScreen();
            }
            else
            {                
                HandleNoPanoramaAvailable();
            }
        }

        protected override void InitializePanorama()
        {
            ApplyCurrentPanorama();
        }

        private void ApplyCurrentPanorama()
        {
            // Any index outside the list, including every index of an empty list, ends in the
            // no-panorama handling.
            if (curPanoIndex >= 0 && curPanoIndex < panoramaList.Count)
            {
                byte[] fileData = CaptureFileManager.Instance.LoadCapturedPanorama(panoramaList[curPanoIndex].Name);
                // If the file cannot be loaded, the previous texture stays, but the pagination and
                // name labels are still refreshed.
                if (fileData != null)
                {
                    // The 1x1 texture is a placeholder; LoadImage replaces its size and contents
                    // with the decoded image.
                    Texture2D tex = new Texture2D(1, 1);
                    tex.LoadImage(fileData);
                    DisplayPanoramicTexture(tex);
                }

                UpdateDisplay();
            }
            else
            {
                HandleNoPanoramaAvailable();
            }
        }

        private int GetNewIndex(int requestedIndexNumber)
        {
            // Mathf.Repeat wraps in both directions: with 5 entries, -1 becomes 4 and 5 becomes 0.
            return (int)Mathf.Repeat(requestedIndexNumber, panoramaList.Count);
        }

        private void UpdateDisplay()
        {
            if (lblPagination != null)
            {
                // Shown 1-based, e.g. "1/3" for the newest of three.
                lblPagination.text = string.Format("{0}/{1}", curPanoIndex + 1, panoramaList.Count);
            }

            if (project != null)
            {
                lblProjectName.text = project.projectName;
            }
        }

        private void OnDeleteConfirmed()
        {
            if (panoramaList.Count > 0)
            {
                CaptureFileManager.CapturedPanorama curPano = panoramaList[curPanoIndex];
                CaptureFileManager.Instance.DeleteCapturedPanorama(curPano.Name);

                panoramaList.RemoveAt(curPanoIndex);
            }
            
            // After removal the same index points at the next older capture; deleting the last one
            // wraps to the start. Example: 3 entries, delete index 2, then Repeat(2, 2) = 0.
            curPanoIndex = GetNewIndex(curPanoIndex);

            ApplyCurrentPanorama();
        }

        #region Button Handling

        public void btnNext_Clicked()
        {
            curPanoIndex = GetNewIndex(curPanoIndex + 1);
            ApplyCurrentPanorama();
        }

        public void btnPrevious_Clicked()
        {
            curPanoIndex = GetNewIndex(curPanoIndex - 1);
            ApplyCurrentPanorama();
        }

        public void btnDelete_Clicked()
        {
            // Deletion only runs from the dialog's confirm callback.
            BusinessLogic.SystemMessage.ShowDialog(DataAccess.StringTable.Str.Dialog_ConfirmDeleteCapturedPanorama, OnDeleteConfirmed, null);
        }

        public void btnShare_Clicked()
        {
            string message = PresentationManager.Instance.Theme.PanoShareMessage;
            bool SharingSuccessful = CaptureFileManager.Instance.ShareCapturedPanorama(panoramaList[curPanoIndex], message);

            if (SharingSuccessful)
            {
                // Only the first successful share in this view adds positive experience; each
                // failed share adds negative experience.
                if (!bHasSharedAPano) {
                    AppManager.Instance.AddPositiveUserExperience(Config.USERXP_POS_PROJECT_PANO_SHARED); //Uxp has increased because of the sharing
                }
                bHasSharedAPano = true;
            }
            else
            {
                AppManager.Instance.AddNegativeUserExperience(Config.USERXP_NEG_MINORISSUE); //Uxp has decreased because the sharing failed
            }
        }
        #endregion
    }
}
