/*
 * Shows the project list: one row for each project with a loadable bundle version, plus an
 * optional feedback row at the top or a rating row at the bottom. Start fills the list once,
 * subscribes UpdateList to DataManager's project updates and requests an update, and OnDestroy
 * unsubscribes. UpdateList rebuilds the ScrollRect content and scrolls to the selected project.
 * Choosing a row stores its id as the selected project and asks the controller to show it.
 */
using System;
using System.Linq;
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.UI.UIComponents;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using UnityEngine;
using UnityEngine.UI;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_Projects : ViewBase
    {
        [SerializeField]
        private ScrollRect scrollRect = null;

        /// <summary>
        /// The ScrollRect's content, cached in Awake so it is available before Start uses it.
        /// </summary>
        private RectTransform lstProjects = null;

        public GameObject projectListItem = null;
        public AppFeedbackListItem appFeedbackListItem = null;

        private void Awake()
        {
            lstProjects = scrollRect.content;
        }

        protected override void Start()
        {
            base.Start();
        
            // Right after clearing, UpdateList(false) returns early only when nothing at all is
            // expected, meaning no projects and no feedback row.
            this.ClearList();
            this.UpdateList(false);
            DataManager.Instance.OnProjectsUpdated += UpdateList;
            DataManager.Instance.UpdateProjects(false);
        }

        /// <summary>
        /// Always takes child 0. Detaching before Destroy lowers childCount at once, because
        /// Unity's Destroy only takes effect at the end of the frame; without the detach, the loop
        /// would not end.
        /// </summary>
        public void ClearList()
        {
            while (lstProjects.childCount > 0)
            {
                var child = lstProjects.GetChild(0);
                child.SetParent(null);
                Destroy(child.gameObject);
            }
        }

        /// <summary>
        /// Passing true for bFromServer forces a rebuild. With false, the list is rebuilt only when
        /// its child count differs from the expected count.
        /// </summary>
        protected virtual void UpdateList(bool bFromServer)
        {
            // Filter projects that don't hold any valid bundle version, yet:
            var projectModels = DataManager.Instance.AllProjects.Where(p => p.IsAnyBundleVersionLoadable).ToList();
        
            // The error-feedback row wins: when it is enabled the rating row is never added, so
            // there is at most one extra row.
            bool bErrorFeedbackSelectable = appFeedbackListItem != null &&
                                            AppManager.Instance.IsAppErrorFeedbackDialogEnabled;
            bool bRatingSelectable = !bErrorFeedbackSelectable && appFeedbackListItem != null &&
                                  AppManager.Instance.IsAppRatingDialogEnabled;

            // One row per loadable project plus the extra row. For example, 5 projects with rating
            // enabled expect 6 children.
            int iNumChildsExpected = projectModels.Count;
            if (bErrorFeedbackSelectable)
            {
                iNumChildsExpected++;
            }
            if (bRatingSelectable)
            {
                iNumChildsExpected++;
            }

            // Abort model updates to save processing and prevent some visual glitches, while the child count equals the expected value:
            // Note: Might be unsafe since the indiviual child items might differ to the models (e.g., if items has been reordered in the data model)
            if (!bFromServer && lstProjects.childCount == iNumChildsExpected)
            {
                return;
            }

            // The index defaults to -1, which means no scrolling. A feedback row sets it to 0, so
            // the list then scrolls to the top unless the selected project is found.
            int iSelectedProjectId = DataManager.Instance.SelectedProjectId;
            
            // Set table to original start position:
            int iSelectedProjectIndex = -1;

            this.ClearList(); 

            if (bErrorFeedbackSelectable)
            {
                this.AddErrorFeedbackListItem();
                iSelectedProjectIndex = 0;
            }
            
            for (int projectIndex = 0; projectIndex < projectModels.Count; projectIndex++)
            {
                ProjectModel model = projectModels[projectIndex];

                // Project info is shown only for admins, and each row reports its selection to
                // ProjectList_ItemSelected.
                GameObject instance = UnityEngine.Object.Instantiate(projectListItem);
                TouchProjectListItem itemComponent = instance.GetComponent<TouchProjectListItem>();
                itemComponent.ShowProjectInfo = DataManager.Instance.UserIsAdmin;
                itemComponent.Model = model;
                itemComponent.Selected += ProjectList_ItemSelected;
                
                // Set table AFTER liste item is ready:
                instance.transform.SetParent(lstProjects, false);

                // For example, the project at index 2 is child 3 when the feedback row leads.
                if (model.id == iSelectedProjectId)
                {
                    // The child index counts a leading feedback row.
                    iSelectedProjectIndex = bErrorFeedbackSelectable ? projectIndex + 1 : projectIndex;
                }
            }
            
            if (bRatingSelectable)
            {
                this.AddAppRatingListItem();
            }
            
            if (iSelectedProjectIndex >= 0)
            {
                this.ScrollTo(iSelectedProjectIndex);
            }
        }

        private void AddAppRatingListItem()
        {
            var listItem = UnityEngine.Object.Instantiate(appFeedbackListItem);
            listItem.IsRatingDialog = true;
            listItem.transform.SetParent(this.lstProjects, false);
        }
        
        private void AddErrorFeedbackListItem()
        {
            var listItem = UnityEngine.Object.Instantiate(appFeedbackListItem);
            listItem.transform.SetParent(this.lstProjects, false);
        }
        
        /// <summary>
        /// Aligns the target child with the content origin in ScrollRect space after forcing a
        /// layout pass. It then moves the content down by one row height for a middle child, by two
        /// for the last child and by none for the first. The index must be a valid child index.
        /// </summary>
        private void ScrollTo(int index)
        {
            int iChildCount = lstProjects.childCount;

            RectTransform child = lstProjects.transform.GetChild(index).transform as RectTransform;

            // Workaround to update layout to calculate row positions after items were set:
            Canvas.ForceUpdateCanvases();

            lstProjects.anchoredPosition =
                (Vector2) scrollRect.transform.InverseTransformPoint(lstProjects.position) -
                (Vector2) scrollRect.transform.InverseTransformPoint(child.position);

            if (index == 0)
            {
                // Nothing
                lstProjects.anchoredPosition -= new Vector2(0, 0);
            }
            else if (index == iChildCount - 1)
            {
                lstProjects.anchoredPosition -= new Vector2(0, child.rect.height * 2);
            }
            else
            {
                lstProjects.anchoredPosition -= new Vector2(0, child.rect.height);
            }
        }
        
        /// <summary>
        /// Stores the id before asking the controller to show the project.
        /// DataManager.SelectedProjectId is what View_ProjectWalkthrough.Start loads.
        /// </summary>
        private void ProjectList_ItemSelected(ProjectModel project)
        {
            DataManager.Instance.SelectedProjectId = project.id;

            Controller.ShowProject();
        }

        /// <summary>
        /// Uses the non-forced update, so the list is rebuilt only if its expected row count
        /// changed.
        /// </summary>
        public override void Reload()
        {
            base.Reload();
            this.UpdateList(false);
        }

        public void btnImpressum_Clicked()
        {
            this.Controller.ShowImpressum();
        }
        
        public void btnNavProjectIdInput_Clicked()
        {
            this.Controller.ShowProjectIdInput();
        }

        public void btnOnlineCatalog_Clicked()
        {
            this.Controller.OpenOnlineCatalog();
        }

        /// <summary>
        /// The null check covers DataManager being destroyed before this view.
        /// </summary>
        protected override void OnDestroy()
        {
            if (DataManager.Instance != null)
            {
                DataManager.Instance.OnProjectsUpdated -= UpdateList;
            }
            base.OnDestroy();
        }
    }
}
