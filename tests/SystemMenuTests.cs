/*
 * Drives the system menu's buttons and checks labels, views, analytics lines in the output and
 * files left in the data folder. One ServiceStandIn is shared by all tests of the class through
 * the xUnit class fixture, so its request records pile up across tests. The clear-cache test
 * therefore compares against what was received before its run. The connection test points the
 * service host at a local listener that never answers instead.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;
using static Tests.AppProcess;

namespace Tests
{
    /// <summary>
    /// The system menu's tools: clear cache, demo mode, debug view, simulated connection issues,
    /// the VR, safety and capture switches, and quit.
    /// </summary>
    public class SystemMenuTests : IClassFixture<ServiceStandIn>
    {
        private const string Menu = "SystemLayer/View_AppSystemMenu";
        private const string Login = Content + "View_Login";
        /// <summary>
        /// Rows cloned into the project list; a [n] suffix selects a later clone, as [3] below.
        /// </summary>
        private const string Projects = Content + "View_Projects/scrollRect/Content/projectListItem(Clone)";
        /// <summary>
        /// Four separate login steps through the menu's login button, meant to follow
        /// OpenSystemMenu inside Steps.
        /// </summary>
        private static readonly string[] LoginAnna = { "click " + Menu + " btnLoginLogout_Clicked", "type " + Login + "/txtEmail anna@example.com",
            "type " + Login + "/txtPassword anna-admin-1", "click " + Login + " btnLogin_Clicked" };
        private readonly ServiceStandIn service;

        public SystemMenuTests(ServiceStandIn service)
        {
            this.service = service;
        }

        [Fact]
        public void ClearCache_LogsOutAndDeletesTheStoredFiles_ACrashAfterItIsStillSeen()
        {
            string data = NewDataFolder();
            // Taken before the run because the fixture is shared; the final check counts only
            // uploads that arrive afterwards.
            string[] uploads = service.Received("UploadLogFiles");
            // The cache is cleared while logged in, so Screens[12] without list rows and the
            // missing UserDataStore.json show that the login went with the stored data. The crash
            // is forced only after that.
            var run = Run(data, service.StandinHosts, Steps(AcceptTerms, OpenSystemMenu, LoginAnna, OpenSystemMenu, "click " + Menu + " btnClearCache_Clicked",
                OpenSystemMenu, "click " + Menu + " btnForceCrash_Clicked", "wait 1"));

            Assert.DoesNotContain(Menu + "/lblFullAppInfo", run.Screens[5]);
            Assert.Contains(Projects + "[3]/txtProjectName", run.Screens[9]);
            Assert.Contains(Menu + "/lblFullAppInfo: \"LIVE CONFIG", run.Screens[11]);
            Assert.Contains("[Analytics] nav.deleteCache", run.Output);
            Assert.DoesNotContain("projectListItem", run.Screens[12]);
            Assert.False(File.Exists(Path.Combine(data, "UserDataStore.json")));
            Assert.DoesNotContain("App Info", File.ReadAllText(Path.Combine(data, "log.txt")));

            // Restarting on the same folder lets the app send what the crashed run left behind.
            // Except yields distinct new entries, and exactly one is expected.
            Run(data, service.StandinHosts);
            Assert.Single(service.Received("UploadLogFiles").Except(uploads));
        }

        [Fact]
        public void DemoMode_ShowsOnTheInfoLineWithItsMessage()
        {
            var run = Run(NewDataFolder(), null, Steps(AcceptTerms, OpenSystemMenu, "click " + Menu + " btnDemoMode_Clicked"));

            Assert.Contains(Master + "/lblAppInfo: \"Demo-Modus - ", run.Screens[6]);
            Assert.Contains("text: \"Demo-Modus wurde aktiviert.\"", run.Screens[6]);
            Assert.Contains("[Analytics] nav.demoMode {enabled=True}", run.Output);
        }

        [Fact]
        public void DebugView_ShowsProfilerAndUserExperience()
        {
            var run = Run(NewDataFolder(), null, Steps(AcceptTerms, OpenSystemMenu, "click " + Menu + " btnToggleDebugView_Clicked", "wait 1",
                "click " + Menu + " btnToggleDebugView_Clicked"));

            Assert.DoesNotContain("Debug/DebugPanel", run.Screens[5]);
            Assert.Contains("Debug/DebugPanel/lblXPDelta: \"xpd=1000\"", run.Screens[6]);
            Assert.Contains("Debug/DebugPanel/lblFPS: \"30.00 FPS\"", run.Screens[7]);
            Assert.DoesNotContain("Debug/DebugPanel", run.Screens[8]);
        }

        [Fact]
        public void ConnectionIssueSwitch_MakesASilentServerFailAsNoConnection()
        {
            // Port 0 makes the OS choose a free port. The listener is started but never accepts or
            // reads, so requests sent to it get no reply.
            var silent = new TcpListener(IPAddress.Loopback, 0);
            silent.Start();
            try
            {
                // Host mapping in the same name=url form the other runs use, sending the service
                // host to the silent port.
                string hosts = "svc-v0.vrviewer.example=http://127.0.0.1:" + ((IPEndPoint)silent.LocalEndpoint).Port;
                var run = Run(NewDataFolder(), hosts, Steps(AcceptTerms, OpenSystemMenu, "click " + Menu + " btnTestConnectionIssue_Clicked", LoginAnna));

                // Screens[6] shows the switch's label flipped. The login that ends at step 10 must
                // then surface as the connection-failed message rather than any other error.
                Assert.Contains(Menu + "/lblToggleTestSimulateConnectionIssue: \"TEST: Internet-Probleme deaktivieren\"", run.Screens[6]);
                Assert.Contains("text: \"Server-Verbindung ist fehlgeschlagen.", run.Screens[10]);
            }
            finally
            {
                // Stopped in finally so the port is released even when an assertion throws.
                silent.Stop();
            }
        }

        [Fact]
        public void Switches_ChangeTheirLabelsAndTheProjectView()
        {
            string project = Content + "View_Project";
            var run = Run(NewDataFolder(), service.StandinHosts, Steps(AcceptTerms, OpenSystemMenu, LoginAnna, "click " + Projects + " OnItemClicked", OpenSystemMenu,
                "click " + Menu + " btnSwitchVRQuality_Clicked", "click " + Menu + " btnToggleVRSupport_Clicked", "click " + Menu + " btnToggleSafetyInfo_Clicked",
                "click " + Menu + " btnToggleCapturePanoramaFeature_Clicked", "click " + Projects + " OnItemClicked", "click " + project + " btnStartVR_Clicked"));

            // Screens[10] is the first visit to the project with all switches at their defaults.
            // The four toggles follow at steps 13 to 16, and the second visit at 17 must lack both
            // buttons.
            Assert.Contains(project + "/btnStartVR [button]", run.Screens[10]);
            Assert.Contains(project + "/btnCapturedPanorams [button]", run.Screens[10]);
            Assert.Contains(Menu + "/lblSwitchVRQualityButton: \"VR Qualität: 4\"", run.Screens[13]);
            Assert.Contains(Menu + "/lblToggleVRSupport: \"VR-Support aktivieren\"", run.Screens[14]);
            Assert.Contains(Menu + "/lblToggleSafetyInfo: \"Sicherheitshinweise aktivieren\"", run.Screens[15]);
            Assert.Contains(Menu + "/lblToggleCapturePanoramaFeature: \"Panorama capturing aktivieren\"", run.Screens[16]);
            Assert.Contains("ContentLayer: View_MasterView > View_Project", run.Screens[17]);
            Assert.DoesNotContain("btnStartVR [button]", run.Screens[17]);
            Assert.DoesNotContain("btnCapturedPanorams [button]", run.Screens[17]);
            // With the safety switch off, starting VR at step 18 goes straight to loading with no
            // popup over it.
            Assert.Contains("ContentLayer: View_MasterView > View_LoadProject", run.Screens[18]);
            Assert.Contains("PopupLayer: -", run.Screens[18]);
        }

        [Fact]
        public void Quit_ShowsTheQuitScreenAndEndsTheHost()
        {
            var run = Run(NewDataFolder(), null, Steps(AcceptTerms, OpenSystemMenu, "click " + Menu + " btnQuit_Clicked", "wait 1", "wait 1"));

            Assert.Contains("LoadingScreenLayer: View_QuitScreen", run.Screens[6]);
            Assert.Contains("ContentLayer: -", run.Screens[6]);
            // The count pins how many snapshots were recorded before the host ended after the quit
            // screen at step 6.
            Assert.Equal(8, run.Screens.Count);
        }
    }
}
