/*
 * Opens web pages. In the editor it uses the system browser; on a device it uses an in-app browser
 * titled by the caller, or with a default site title, and a localized back button.
 * BrowserFinishedWithError receives the in-app browser's error callback. When the failing URL
 * starts with galvefen, it closes the browser if open and passes the URL to Application.OpenURL.
 */
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.UI.Scripts;
using QUARALIX.GALVEFEN_App.Utilities;
using System;
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.SystemAccess
{
    public class BrowserAccess : MonoBehaviour
    {
        public BrowserAccess()
        {
        }

        public static void OpenInAppBrowser(string url, string title = null)
        {
            // A null or empty URL opens nothing.
            if (string.IsNullOrEmpty(url))
            {
                return;
            }

            if (Application.isEditor)
            {
                OpenExternalBrowser(url);
            }
            else
            {
                if (string.IsNullOrEmpty(title))
                {
                    title = "www.vrviewer.example";
                }

                // show InAppBrowser
                InAppBrowser.DisplayOptions options = new InAppBrowser.DisplayOptions
                {
                    pageTitle = title,
                    backButtonText = StringTable.Get(StringTable.Str.DialogAction_Back)
                };

                // Only on devices does the localized back label from StringTable take effect.
                InAppBrowser.OpenURL(url, options);
            }
        }

        public static void OpenExternalBrowser(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                Application.OpenURL(url);
            }
        }

        public void BrowserFinishedWithError(string url, string error)
        {
            Debug.LogError("InAppBrowserError: " + url + " " + error);

            // GALVEFEN URL scheme was called, launch the app!
            if (url.StartsWith("galvefen"))
            {
                Debug.LogError("----------------TEST--------------");

                // close the browser
                if (InAppBrowser.IsInAppBrowserOpened())
                {
                    InAppBrowser.CloseBrowser();
                }

                // open the project
                Application.OpenURL(url);
            }
        }
    }
}
