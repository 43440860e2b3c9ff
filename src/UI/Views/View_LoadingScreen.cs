/*
 * Declares a view type that adds nothing of its own, so only ViewBase behavior applies.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using QUARALIX.GALVEFEN_App.Utilities;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_LoadingScreen : ViewBase
    {
        public View_LoadingScreen()
        {
        }
    }
}
