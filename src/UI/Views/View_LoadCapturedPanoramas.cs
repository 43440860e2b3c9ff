/*
 * Declares a view type that adds nothing to ViewBase, so only the behavior of its base class
 * applies.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.Utilities;
using QUARALIX.GALVEFEN_App.DataAccess;
using static QUARALIX.GALVEFEN_App.DataAccess.StringTable;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_LoadCapturedPanoramas : ViewBase
    {
        public View_LoadCapturedPanoramas()
        {
        }
    }
}
