using UnityEngine;

namespace QUARALIX.GALVEFEN_App
{
    /// <summary>
    /// Fixed app identity for the store links, and the list colours for selected and normal rows.
    /// </summary>
    public static class AppConfig
    {
        public const string LiveAppIdentifier = "example.vrviewer.app";
        public const string LiveAppAppleID = "1000000000";

        public static readonly Color SelectedColor = new Color(0.94f, 0.49f, 0.13f, 1f);
        public static readonly Color NormalColor = Color.black;
    }
}
