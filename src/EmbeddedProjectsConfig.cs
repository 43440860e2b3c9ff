using System.Collections.Generic;
using QUARALIX.GALVEFEN_App.DataAccess;

namespace QUARALIX.GALVEFEN_App
{
    /// <summary>
    /// Projects whose scenes are shipped inside the app; this build embeds none.
    /// </summary>
    public static class EmbeddedProjectsConfig
    {
        public static readonly List<ProjectModel> EmbeddedProjects = new List<ProjectModel>();
    }
}
