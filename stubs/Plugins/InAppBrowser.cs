// Stand-in for the InAppBrowser plug-in: OpenURL prints the URL and keeps it as the open page until CloseBrowser.
using System;

public static class InAppBrowser
{
    public class DisplayOptions
    {
        public string pageTitle;
        public string backButtonText;
    }

    public static string StandInOpenedURL { get; private set; }

    public static void OpenURL(string url, DisplayOptions displayOptions)
    {
        Console.WriteLine("[InAppBrowser] " + url);
        StandInOpenedURL = url;
    }

    public static bool IsInAppBrowserOpened()
    {
        return StandInOpenedURL != null;
    }

    public static void CloseBrowser()
    {
        StandInOpenedURL = null;
    }
}
