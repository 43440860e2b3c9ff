/*
 * Splash view that waits two seconds and then asks the controller to close the loading screen
 * view, unless the view is already unloading by then.
 */
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QUARALIX.GALVEFEN_App.UI.Views
{
    public class View_CompanySplashScreen : ViewBase
    {
        protected override void Start()
        {            
            StartCoroutine(CloseSplashScreen());
        }
        
        private IEnumerator CloseSplashScreen() { 
            yield return new WaitForSeconds(2);
            if (!IsUnloading)
            {
                Controller.CloseLoadingScreenView();
            }
        }

    }
}
