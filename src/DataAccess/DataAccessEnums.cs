namespace QUARALIX.GALVEFEN_App.DataAccess
{
    /// <summary>
    /// User roles by the ids the service lists in Session.roles.
    /// </summary>
    public enum Role
    {
        Admin = 1
    }

    /// <summary>
    /// Walkthrough styles in pager order; each name is also a Resources sprite and a style CSV.
    /// </summary>
    public enum ProjectWalkthroughStyle
    {
        Style_Natural,
        Style_Modern,
        TemplateStyle_Test,
        TemplateStyle_White
    }

    /// <summary>
    /// Platform ids as they go into asset bundle file names.
    /// </summary>
    public enum Platform
    {
        Unknown = 0,
        Android = 1,
        Ios = 2
    }
}
