/*
 * Shared UI enums and a flag test. View numbers its screens in bands: 1 to 16 for system screens,
 * 100 to 112 for project screens, the 200s for walkthrough and panorama views, the 300s for info
 * and login pages, and the 1000s for menus and test tools. Each Customizable variant sits ten
 * above its base value.
 */
namespace QUARALIX.GALVEFEN_App.UI.Scripts
{
    public static class Enums
    {
        public enum View
        {
            NONE = 0,

            MasterView = 1,
            LoadingScreen = 2,
            QuitScreen = 3,
            SystemMessage = 4,
            LoadProject = 5,
            LoadCapturedPanoramas = 6,

            CompanySplashScreen = 10,
            MasterView_Customizable = 11,
            LoadingScreen_Customizable = 12,
            SystemMessage_Customizable = 14,
            LoadProject_Customizable = 15,
            LoadCapturedPanoramas_Customizable = 16,

            Projects = 100,
            Project = 101,
            ProjectIdInput = 102,
            StyleSwitch = 103,

            Projects_Customizable = 110,
            Project_Customizable = 111,
            ProjectIdInput_Customizable = 112,

            ProjectWalkthrough_VR = 201,
            ProjectWalkthrough_Touch = 202,
            CapturedPanoramas = 203,

            Impressum = 301,
            GDPRInfo = 302,
            SafetyInfo = 303,
            Feedback = 304,
            Login = 305,

            GDPRInfo_Customizable = 312,
            SafetyInfo_Customizable = 313,

            AppSystemMenu = 1000,
            Debug = 1001,
            LaunchTestMenu = 1002
        }

        /// <summary>
        /// True only when every bit of value is also set in flags. Example: BackButton |
        /// CloseButton (3) contains BackButton (1), while BackButton alone does not contain 3; a
        /// value of None always gives true.
        /// </summary>
        public static bool FlagContains(UIFlags flags, UIFlags value)
        {
            return value == (flags & value);
        }

        /// <summary>
        /// Flags lets BackButton and CloseButton be combined as 3.
        /// </summary>
        [System.Flags]
        public enum UIFlags
        {
            None = 0,
            BackButton = 1,
            CloseButton = 2,
        }
    }
}
