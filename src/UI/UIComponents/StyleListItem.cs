/*
 * Renders one style page: its image, its display name and a check mark for the pre-selected style.
 * Setting Style loads a sprite named after the enum value through ResourceManager and fills the
 * label via DataHelper. The sprite arrives in a callback that may run after this item is gone, so
 * OnDestroy raises a flag that the callback checks before it touches the Image. IsPreSelected
 * shows or hides the check mark and switches the name color between the selected and normal
 * colors.
 */
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace QUARALIX.GALVEFEN_App.UI.UIComponents
{
    public class StyleListItem : MonoBehaviour
    {
		[SerializeField]
		private GameObject imgCheckMark;
        [SerializeField]
        private Image imgStyle;
        [SerializeField]
        private Text lblStyleName;
        /// <summary>
        /// Set in OnDestroy so that a late sprite callback leaves the destroyed Image alone.
        /// </summary>
        private bool isDestroying;

        private ProjectWalkthroughStyle _Style;
        private bool _IsPreSelected;

        public ProjectWalkthroughStyle Style 
        { 
            get { return _Style; }
            set
            {
                _Style = value;
				UpdateImage();
				UpdateName();
            }

        }

        private void UpdateImage()
        {
            // The resource key is the enum member's name, so every style needs a sprite stored
            // under exactly that name; if none is found, an error is logged and the current sprite
            // stays.
            ResourceManager.Instance.LoadResource<Sprite>(
                            _Style.ToString(),
                            (sprite) =>
                            {
                                if (sprite == null)
                                {
                                    Debug.LogError("StyleListItem: Style Image not found for style: " + Style.ToString());
                                }
                                else
                                {
                                    if (!isDestroying && imgStyle != null)
                                    {
                                        imgStyle.sprite = sprite;
                                    }
                                }
                            });
        }


        private void UpdateName()
        {
            lblStyleName.text = DataHelper.GetProjectWalkthroughStyleName(_Style);
        }

        public bool IsPreSelected
        {
            get { return _IsPreSelected; }
            set
            {
                _IsPreSelected = value;
                imgCheckMark.SetActive(value);
                lblStyleName.color = value ? AppConfig.SelectedColor : AppConfig.NormalColor;
            }
        }

        private void OnDestroy()
        {
            isDestroying = true;
        }
    }
}
