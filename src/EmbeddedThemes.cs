using QUARALIX.GALVEFEN_App.BusinessLogic;

namespace QUARALIX.GALVEFEN_App
{
    /// <summary>
    /// Themes shipped inside the app. DefaultTheme is the plain theme used when no company theme is
    /// applied, with PresentationData's own default colours.
    /// </summary>
    public static class EmbeddedThemes
    {
        public static readonly PresentationManager.PresentationData DefaultTheme = new PresentationManager.PresentationData("Default");
    }
}
