/*
 * Opens projects by id and access code against the shared ServiceStandIn, then checks the loading
 * view, the scene's materials and viewer position, and the files and requests a download leaves.
 * Open builds the common prefix. Later runs on the same data folder drop its first three entries
 * with a range, because the terms are already stored there. Because the fixture's request list is
 * shared across the class, the reuse check counts bundle requests before and after rather than
 * from zero.
 */
using System.IO;
using System.Linq;
using Xunit;
using static Tests.AppProcess;

namespace Tests
{
    /// <summary>
    /// A project's bundle downloaded into the touch and VR walkthroughs, the chosen style, and the load errors.
    /// </summary>
    public class WalkthroughTests : IClassFixture<ServiceStandIn>
    {
        private const string Project = Content + "View_Project";
        private const string Load = Content + "View_LoadProject";
        private const string Touch = "SceneLayer/View_ProjectWalkthrough_Touch";
        private const string Safety = "PopupLayer/View_SafetyInfo";
        private readonly ServiceStandIn service;

        public WalkthroughTests(ServiceStandIn service)
        {
            this.service = service;
        }

        /// <summary>Seven commands: the project view is Screens[7].</summary>
        private static string[] Open(string id, string code)
        {
            // Three AcceptTerms steps plus the four here, so callers find the opened project at
            // Screens[7] and their own steps start at 8.
            return Steps(AcceptTerms, "click " + Content + "View_Projects btnNavProjectIdInput_Clicked", $"type {Content}View_ProjectIdInput/txtProjectId {id}",
                $"type {Content}View_ProjectIdInput/txtAccessCode {code}", $"click {Content}View_ProjectIdInput btnSend_Clicked");
        }

        [Fact]
        public void TouchWalkthroughIsStyled_WalksAndTurns_ReportsOnLeaving_AndNextStartUsesTheSavedBundle()
        {
            string data = NewDataFolder();
            // Walking from step 10 to 12 moves the viewer from x 1.5 to 2.8 with yaw held at 90.
            // The drag of 30 by 0 at step 13 turns yaw from 90 to 95, and escape at 14 returns to
            // the project view.
            var run = Run(data, service.StandinHosts, Steps(Open("101", "A1B2"), $"click {Project} btnStart3D_Clicked", "wait 2",
                $"click {Touch} btnMove_Start", "wait 1", $"click {Touch} btnMove_Stop", $"click {Touch} btnRotate_Drag 30 0", "key escape"));

            Assert.Contains(Load + "/lblStatus: \"Das Projekt wird", run.Screens[8]);
            Assert.Contains("MODEL/Walls_EG [material]: M_Walls #E8DCC8FF", run.Screens[9]);
            Assert.Contains("MODEL/Floor_EG [material]: M_Floor #B8865AFF Wood_", run.Screens[9]);
            Assert.DoesNotContain("MODEL/Helper_Box", run.Screens[9]);
            Assert.Contains("VIEWER [viewer]: at (1.5, 0.0, -2.0) yaw 90", run.Screens[9]);
            Assert.Contains("VIEWER [viewer]: at (2.8, 0.0, -2.0) yaw 90", run.Screens[12]);
            Assert.Contains("VIEWER [viewer]: at (2.8, 0.0, -2.0) yaw 95", run.Screens[13]);
            Assert.Contains(Project + "/lblProjectName: \"Haus Linde\"", run.Screens[14]);
            Assert.Contains("pfl.project {id=P000101,mode=3D", run.Output);
            // This saved bundle file is what the second run must load instead of downloading
            // again.
            Assert.True(File.Exists(Path.Combine(data, "000101-03-01.galvefen")));

            // Counted just before the second run, since the shared fixture also holds requests
            // from the other tests of the class.
            int bundleRequests = service.Requests.Count(r => r.Contains("/api/AssetBundle/"));
            // Open(...)[3..] leaves four steps, so the start at 5 and the wait at 6 put the model
            // in Screens[6]. Meanwhile the bundle request count must not grow.
            var again = Run(data, service.StandinHosts, Steps(Open("101", "A1B2")[3..], $"click {Project} btnStart3D_Clicked", "wait 2"));
            Assert.Equal(bundleRequests, service.Requests.Count(r => r.Contains("/api/AssetBundle/")));
            Assert.Contains("MODEL/Walls_EG [material]: M_Walls", again.Screens[6]);
        }

        [Fact]
        public void StyleChosenInTheStyleSwitchIsPreselected_AndTheProjectViewsChoiceIsApplied()
        {
            string styleSwitch = Content + "View_StyleSwitch";
            // Screen 1 is chosen in the style switch at step 5 and confirmed at 6. The project
            // opened by step 10 shows that style preselected. Screen 0, picked at 11, is the one
            // the walkthrough at 13 uses, with the same wall colour as the touch test.
            var run = Run(NewDataFolder(), service.StandinHosts, Steps(AcceptTerms, "click Managers ShowStyleSwitch", $"click {styleSwitch}/lstStyles GoToScreen 1",
                $"click {styleSwitch} btnOk_Clicked", Open("101", "A1B2")[3..], $"click {Project}/lstStyles GoToScreen 0", $"click {Project} btnStart3D_Clicked", "wait 2"));

            Assert.Contains("ContentLayer: View_MasterView > View_StyleSwitch", run.Screens[4]);
            Assert.Contains(Project + "/lblStyleName: \"Stil: Modern\"", run.Screens[10]);
            Assert.Contains(Project + "/lblStyleName: \"Stil: Natural\"", run.Screens[11]);
            Assert.Contains("MODEL/Walls_EG [material]: M_Walls #E8DCC8FF", run.Screens[13]);
        }

        [Fact]
        public void VRWalkthroughAfterTheSafetyNotice_WalksOnFire1_IdlesIntoThePanorama_AndLeavesVR()
        {
            // OK at step 9, before the box is ticked at 10, leaves the notice up; OK at 11 enters
            // VR. Holding fire1 for 2 s at step 13 moves x from 1.5 to 3.5. The 3.5 s idle at 14
            // swaps the model for the panorama sphere, and holding again at 15 brings the model
            // back.
            var run = Run(NewDataFolder(), service.StandinHosts, Steps(Open("101", "A1B2"), $"click {Project} btnStartVR_Clicked",
                $"click {Safety} btnOk_Clicked", $"click {Safety} chkAccept_Selected", $"click {Safety} btnOk_Clicked", "wait 3",
                "hold fire1 2", "wait 3.5", "hold fire1 1.5", "key escape"));

            Assert.Contains("PopupLayer: View_SafetyInfo", run.Screens[9]);
            Assert.Contains("SceneLayer: View_ProjectWalkthrough_VR", run.Screens[11]);
            Assert.Contains("VIEWER [viewer]: at (1.5, 0.0, -2.0) yaw 90", run.Screens[12]);
            Assert.Contains("VIEWER [viewer]: at (3.5, 0.0, -2.0) yaw 90", run.Screens[13]);
            Assert.DoesNotContain("MODEL/", run.Screens[14]);
            Assert.Contains("panoramaSpherePrefab(Clone) [material]: Default-Material (Instance) #FFFFFFFF Cubemap", run.Screens[14]);
            Assert.Contains("MODEL/Walls_EG", run.Screens[15]);
            Assert.DoesNotContain("panoramaSpherePrefab", run.Screens[15]);
            // The order of the two XR lines shows that VR started with cardboard before escape
            // switched it off.
            Assert.True(run.Output.IndexOf("[XR] on (cardboard)") < run.Output.IndexOf("[XR] off"));
            Assert.Contains("pfl.project {id=P000101,mode=VR", run.Output);
        }

        [Fact]
        public void BundleTheServiceLacksShowsNotFound_NextLeadsToFeedback()
        {
            // Project 202 opens, but the service has no bundle for it. After the one-second wait
            // at step 9 the load view shows the not-found error, and Next at 10 moves on to
            // feedback.
            var run = Run(NewDataFolder(), service.StandinHosts, Steps(Open("202", "P6R2"), $"click {Project} btnStart3D_Clicked", "wait 1",
                $"click {Load} btnNext_Clicked"));

            Assert.Contains(Load + "/lblError: \"Das Projekt ist nicht am Server vorhanden/freigegeben.", run.Screens[9]);
            Assert.Contains("ContentLayer: View_MasterView > View_Feedback", run.Screens[10]);
        }

        [Fact]
        public void WithoutTheServiceTheConnectionErrorIsShown_OfflineNextRetriesUntilTheNetworkIsBack()
        {
            string data = NewDataFolder();
            // This run only brings project 102 into the data folder, so the runs below can reopen
            // it from the list.
            Run(data, service.StandinHosts, Open("102", "K7Q4"));
            // Both hosts point at loopback ports taken from FreePort, so requests in this run are
            // expected to fail to connect.
            string dead = $"svc-v0.vrviewer.example=http://127.0.0.1:{FreePort()} webassets-live.example=http://127.0.0.1:{FreePort()}";
            var run = Run(data, dead, "wait 2", "click SystemLayer/View_SystemMessage btnOk_Click",
                $"click {Content}View_Projects/scrollRect/Content/projectListItem(Clone) OnItemClicked", $"click {Project} btnStart3D_Clicked", "wait 1");

            Assert.Contains(Project + "/lblProjectName: \"Villa Eiche\"", run.Screens[3]);
            Assert.Contains(Load + "/lblError: \"", run.Screens[5]);
            // Searching from lblError onward keeps the match for "Verbindung" to the error text
            // rather than the whole snapshot.
            Assert.Contains("Verbindung", run.Screens[5].Substring(run.Screens[5].IndexOf("lblError")));
            Assert.DoesNotContain("SceneLayer: View_ProjectWalkthrough", run.Output);

            // Network off at step 1 makes the download at 3 fail, and Next at 5, still offline,
            // fails again. Only Next at 7, after network on at 6, loads, so the walkthrough
            // appears at 8.
            var offline = Run(data, service.StandinHosts, "network off", $"click {Content}View_Projects/scrollRect/Content/projectListItem(Clone) OnItemClicked",
                $"click {Project} btnStart3D_Clicked", "wait 1", $"click {Load} btnNext_Clicked", "network on", $"click {Load} btnNext_Clicked", "wait 2");
            Assert.Contains(Load + "/lblError: \"Der Projekt-Download wurde unterbrochen.", offline.Screens[4]);
            Assert.Contains(Load + "/lblError: \"Der Projekt-Download wurde unterbrochen.", offline.Screens[5]);
            // Exactly two NotReachable lines for the project bundle: one for each attempt made
            // while offline.
            Assert.Equal(2, offline.Output.Split('\n').Count(line => line.Contains("NotReachable") && line.Contains("/api/AssetBundle/Project/")));
            Assert.DoesNotContain("lblError", offline.Screens[7]);
            Assert.Contains(Load + "/lblStatus: \"", offline.Screens[7]);
            Assert.Contains("SceneLayer: View_ProjectWalkthrough_Touch", offline.Screens[8]);
        }
    }
}
