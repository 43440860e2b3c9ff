using UnityEngine;
using UnityEngine.Events;

namespace QUARALIX.GALVEFEN_App.UI.UIComponents
{
    /// <summary>
    /// A button that stays selected. A click while enabled selects it, calls OnItemClicked and
    /// raises onSelected (wired to the view's handler, e.g. chkAccept_Selected); setting
    /// IsSelected or IsPreSelected from code only updates the look.
    /// </summary>
    public class CustomToggleButton : MonoBehaviour
    {
        [SerializeField]
        private GameObject imgSelected;
        [SerializeField]
        private GameObject imgPreSelected;

        public UnityEvent onSelected = new UnityEvent();

        private bool _IsSelected;
        private bool _IsPreSelected;

        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                _IsSelected = value;
                OnSelectionChanged();
            }
        }

        public bool IsPreSelected
        {
            get { return _IsPreSelected; }
            set
            {
                _IsPreSelected = value;
                OnSelectionChanged();
            }
        }

        public void btnItem_Clicked()
        {
            if (!enabled)
            {
                return;
            }

            IsSelected = true;
            OnItemClicked();
            onSelected.Invoke();
        }

        protected virtual void OnSelectionChanged()
        {
            if (imgSelected != null)
                imgSelected.SetActive(_IsSelected);
            if (imgPreSelected != null)
                imgPreSelected.SetActive(_IsPreSelected);
        }

        protected virtual void OnItemClicked()
        {
        }
    }
}
