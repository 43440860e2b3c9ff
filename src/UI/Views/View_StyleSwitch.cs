/*
 * Lets the user pick a walkthrough style from a horizontal snapping carousel, with one indicator
 * dot per page. InitializeList builds a page and a dot for each ProjectWalkthroughStyle value,
 * hides the two template styles from non-admins, and opens on the currently selected style. Page
 * changes update the dots. OK stores the style of the current page in DataManager and then
 * navigates back.
 */
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using QUARALIX.GALVEFEN_App.UI.UIComponents;
using UnityEngine;

using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_StyleSwitch : ViewBase
    {
        #region Inspector data

        [SerializeField]
        private HorizontalScrollSnap lstStyles = null;

        [SerializeField]
        private RectTransform lstDots = null;

        [SerializeField]
        private RectTransform content = null;

        public StyleListItem styleListItem = null;
        public CustomToggleButton dotListItem = null;

        #endregion

        protected override void Start()
        {
            // Base method:
            base.Start();

            this.InitializeList();
        }

        /// <summary>
        /// RemoveAllChildren hands back the removed pages, and each one is destroyed here.
        /// </summary>
        public void ClearList()
        {
            // Clear the style list items of the list under the hood (HorizontalScrollSnap):
            GameObject[] styles = null;
            lstStyles.RemoveAllChildren(out styles);
            foreach (GameObject style in styles)
            {
                Destroy(style);
            }

            // Clear the dot list items:
            for (int i = 0; i < lstDots.childCount; i++)
            {
                Destroy(lstDots.GetChild(i).gameObject);
            }
            // The doomed dots leave the list at once, so the new dots are indexed from 0.
            lstDots.DetachChildren();
        }

        public void InitializeList()
        {
            this.ClearList();

            bool bAdmin = DataManager.Instance.UserIsAdmin;
            var currentStyle = DataManager.Instance.SelectedStyle;

            // Stays 0 when the current style is hidden or not found, so the carousel opens on the
            // first page.
            int preSelectionIndex = 0;
            // Counts only the pages actually added, so hidden styles leave no gaps. For example,
            // if a hidden style came first, the enum's second value would be page 0.
            int dotIndex = 0;

            foreach (ProjectWalkthroughStyle style in System.Enum.GetValues(typeof(ProjectWalkthroughStyle)))
            {
                // Do not add special template styles (only admins skip exclusion):
                if (bAdmin || !((style == ProjectWalkthroughStyle.TemplateStyle_Test) ||
                                (style == ProjectWalkthroughStyle.TemplateStyle_White)))
                {
                    StyleListItem item = UnityEngine.Object.Instantiate(styleListItem);
                    item.Style = style;
                    lstStyles.AddChild(item.gameObject);

                    UnityEngine.Object.Instantiate(dotListItem, lstDots);

                    item.IsPreSelected = (style == currentStyle);
                    if (style == currentStyle)
                    {
                        preSelectionIndex = dotIndex;
                    }

                    dotIndex++;
                }
            }
            
            lstStyles.StartingScreen = preSelectionIndex;
            this.UpdateDotList(preSelectionIndex, true);
        }

        /// <summary>
        /// Selects only the dot at selectedIndex; an index out of range selects none. With
        /// bApplyPreselection the pre-selected flag is copied too, which only the initial build
        /// does.
        /// </summary>
        private void UpdateDotList(int selectedIndex, bool bApplyPreselection = false)
        {
            for (int i = 0; i < lstDots.childCount; i++)
            {
                var dot = lstDots.GetChild(i).GetComponent<CustomToggleButton>();
                dot.IsSelected = (i == selectedIndex);

                if (bApplyPreselection)
                {
                    dot.IsPreSelected = dot.IsSelected;
                }
            }
        }

        #region User interface actions

        /// <summary>
        /// Dots and pages are built in the same order, so the page index is also the dot index.
        /// </summary>
        public void OnSelectionChanged()
        {
            UpdateDotList(lstStyles.CurrentPage);
        }

        public void btnOk_Clicked()
        {
            // Reads the style from content's child at the current page. An index outside the
            // children leaves the style unchanged, but navigation back happens either way.
            var validIndex = lstStyles.CurrentPage;
            if ((validIndex >= 0) && (validIndex < this.content.childCount))
            {
                DataManager.Instance.SelectedStyle =
                    this.content.GetChild(validIndex).GetComponent<StyleListItem>().Style;
            }

            this.Controller.NavigateBack();
        }

        #endregion
    }
}
