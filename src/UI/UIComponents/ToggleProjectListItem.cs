/*
 * Project entry in a toggle-style list. Assigning Model writes the project name. The
 * OnSelectionChanged override recolors the name from the inherited IsSelected. The OnItemClicked
 * override raises Selected with the model.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using QUARALIX.GALVEFEN_App.DataAccess;

namespace QUARALIX.GALVEFEN_App.UI.UIComponents
{
    public class ToggleProjectListItem : CustomToggleButton
    {
        public event Action<ProjectModel> Selected;

        #region fields

        /// <summary>
        ///     underscore copy pattern: all private references and identifiers to mutable or immutable objects start with an underscore.
        /// </summary>
        private ProjectModel _Model;
        [SerializeField]
        private Text txtProjectName;        

        #endregion

        public ProjectModel Model 
        { 
            get { return _Model; }
            set
            {
                _Model = value;
                // The name is read from the new value at once, so Model must not be set to null.
                txtProjectName.text = _Model.projectName;
            }
        }
               
        #region protected methods   

        protected override void OnSelectionChanged()
        {   
            txtProjectName.color = IsSelected ? AppConfig.SelectedColor : AppConfig.NormalColor;
        }

        protected override void OnItemClicked()
        {           
            // A click does nothing when no model is assigned or nobody subscribes to Selected.
            if (_Model != null && Selected != null)
            {
                Selected(_Model);                
            }
        }

        #endregion
    }
}
