/*
 * Tap-able project entry. Assigning Model shows the project name and, when ShowProjectInfo is set,
 * an extra line with the id and loadable bundle version. The public OnItemClicked raises Selected
 * with the assigned model.
 */
using QUARALIX.GALVEFEN_App.DataAccess;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace QUARALIX.GALVEFEN_App.UI.UIComponents
{
    public class TouchProjectListItem : MonoBehaviour
    {
        public event Action<ProjectModel> Selected;

        private ProjectModel _Model;
        [SerializeField]
        private Text txtProjectName;

        [SerializeField]
        private Text lblProjectInfo;
        public bool ShowProjectInfo;

        public ProjectModel Model
        {
            get { return _Model; }
            set
            {
                _Model = value;
                txtProjectName.text = _Model.projectName;
                // ShowProjectInfo must be set before Model; when it is false, the info label's
                // visibility and text are left as they were.
                if (ShowProjectInfo)
                {
                    lblProjectInfo.gameObject.SetActive(true);
                    lblProjectInfo.text = Config.InformalProjectIdAndVersionString(_Model.id, _Model.LoadableBundleVersion);
                }
            }
        }       

        public void OnItemClicked()
        {
            // Ignored when no model is assigned or Selected has no subscribers.
            if (_Model != null && Selected != null)
            {
                Selected(_Model);
            }
        }
    }
}
