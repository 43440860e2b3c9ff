/*
 * Shows the walkthrough styles as a horizontally snapping list of pages, with a row of indicator
 * dots where each added page gets its own dot. Start fetches the scroll snap and sets
 * JumpOnEnable. It then builds the pages and only afterwards enables the component. InitializeList
 * discards earlier pages and dots, adds one page for each style the user may see, and opens the
 * list on the page of the style stored in DataManager. SelectedStyle maps the current page back to
 * its style. OnStyleSelectionChanged moves the dot highlight to the current page.
 */
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.DataAccess;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace QUARALIX.GALVEFEN_App.UI.UIComponents
{
    [RequireComponent(typeof(HorizontalScrollSnap))]
    public class StyleList : MonoBehaviour
    {
        [SerializeField]
        private RectTransform lstStyleDots;
        [SerializeField]
        private RectTransform styleListContent;
        [SerializeField]
        private bool ApplyStylePreselection;

        public StyleListItem styleListItem;
        public CustomToggleButton dotListItem;
        private HorizontalScrollSnap lstStyles;

        // Use this for initialization
        void Start()
        {
            lstStyles = GetComponent<HorizontalScrollSnap>();
            lstStyles.JumpOnEnable = true;
            InitializeList();
            lstStyles.enabled = true;
        }        

        public ProjectWalkthroughStyle SelectedStyle
        {
            get
            {
                // An out-of-range CurrentPage falls back to the first page; with no pages at all
                // the getter returns Style_Natural.
                int selectedIndex = lstStyles.CurrentPage;
                if (selectedIndex < 0 || selectedIndex >= styleListContent.childCount)
                {
                    selectedIndex = 0;
                }
                if (styleListContent.childCount > 0)
                {
                    return styleListContent.GetChild(selectedIndex).GetComponent<StyleListItem>().Style;
                }

                return ProjectWalkthroughStyle.Style_Natural;
            }
        }

        public void ClearList()
        {
            GameObject[] removedItems = null;
            // RemoveAllChildren hands the detached page objects back through the out array, and
            // they are destroyed here.
            lstStyles.RemoveAllChildren(out removedItems);
            foreach (GameObject removedItem in removedItems)
            {
                Destroy(removedItem);
            }
            if (lstStyleDots != null)
            {
                // Destroy only takes effect at the end of the frame, so childCount stays fixed
                // while this loop runs.
                for (int i = 0; i < lstStyleDots.childCount; i++)
                {
                    Destroy(lstStyleDots.GetChild(i).gameObject);
                }
                // The doomed dots leave the list at once, so the new dots are indexed from 0.
                lstStyleDots.DetachChildren();
            }
        }

        public void InitializeList()
        {
            ClearList();

            bool bIsAdmin = DataManager.Instance.UserIsAdmin;
            ProjectWalkthroughStyle preSelectedStyle = DataManager.Instance.SelectedStyle;
            
            int preSelectedIndex = 0;
            int curentIndex = 0;
            // Enum.GetValues yields the styles in ascending order of their underlying values, so
            // page index equals position among the styles that pass the filter below.
            foreach (ProjectWalkthroughStyle curStyle in System.Enum.GetValues(typeof(ProjectWalkthroughStyle)))
            {

                // Non-admins never get the two template styles, so the following pages shift down
                // by one index for each skipped style.
                if (bIsAdmin || (curStyle != ProjectWalkthroughStyle.TemplateStyle_Test && curStyle != ProjectWalkthroughStyle.TemplateStyle_White))
                {
                    StyleListItem newItem = Instantiate(styleListItem);
                    newItem.Style = curStyle;
                    lstStyles.AddChild(newItem.gameObject);

                    CustomToggleButton newDot = Instantiate(dotListItem, lstStyleDots);
                    newItem.IsPreSelected = ApplyStylePreselection ? (curStyle == preSelectedStyle) : false;
                    // The page index is recorded even when ApplyStylePreselection is false, so the
                    // list still opens on the stored style. Example: if that style is the third
                    // visible one, preSelectedIndex becomes 2; if it was filtered out, the index
                    // stays 0.
                    if (curStyle == preSelectedStyle)
                    {
                        preSelectedIndex = curentIndex;
                    }
                    curentIndex++;
                }
            }

			// Both the starting screen and an immediate jump are set, so the page is right whether
			// or not the snap component has started yet.
			lstStyles.StartingScreen = preSelectedIndex;
			lstStyles.GoToScreen(preSelectedIndex);

            UpdateDotList(preSelectedIndex, ApplyStylePreselection);
        }

        /// <summary>
        /// Exactly one dot is selected (none if the index is out of range); a dot is marked
        /// pre-selected only when the caller asks for it.
        /// </summary>
        private void UpdateDotList(int selectedIndex, bool bApplyPreselection = false) 
        {
            for (int i = 0; i < lstStyleDots.childCount; i++)
            {
                CustomToggleButton dot = lstStyleDots.GetChild(i).GetComponent<CustomToggleButton>();
                dot.IsSelected = (i == selectedIndex);
                dot.IsPreSelected = (bApplyPreselection && dot.IsSelected);
            }
        }
        
        public void OnStyleSelectionChanged()
        {
            // Uses the default of false, so the pre-selection mark on the dots is cleared on the
            // first page change.
            UpdateDotList(lstStyles.CurrentPage);
        }
    }
}
