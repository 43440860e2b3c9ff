/*
 * Declares an empty view; its behaviour comes from ViewBase alone.
 */
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using UnityEngine;
using UnityEngine.UI;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_QuitScreen : ViewBase
    {
        
    }
}
