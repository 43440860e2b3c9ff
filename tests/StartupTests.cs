/*
 * Runs the app on a fresh data folder, drives it with scripted steps and checks the layer
 * snapshots in Screens after each one. The first test runs twice on the same folder, so the terms
 * accepted in the first run are what lets the second start skip the popup. The second test
 * brackets the system message's five-second close with two waits.
 */
using Xunit;
using static Tests.AppProcess;

namespace Tests
{
    public class StartupTests
    {
        [Fact]
        public void FirstStartWaitsForTheTerms_SecondStartGoesStraightToTheList()
        {
            string data = NewDataFolder();
            // Escape and OK before accepting must both leave the terms popup up, as Screens[1] and
            // Screens[2] check; only the AcceptTerms steps clear it, and the final escape at step
            // 6 must not leave the list.
            var first = Run(data, null, Steps("key escape", "click PopupLayer/View_GDPRInfo btnOk_Clicked", AcceptTerms, "key escape"));

            Assert.Contains("PopupLayer: View_GDPRInfo", first.Screens[0]);
            Assert.Contains("LoadingScreenLayer: View_CompanySplashScreen", first.Screens[0]);
            Assert.Contains("ContentLayer: -", first.Screens[0]);
            Assert.Contains("PopupLayer: View_GDPRInfo", first.Screens[1]);
            Assert.Contains("PopupLayer: View_GDPRInfo", first.Screens[2]);
            Assert.Contains("ContentLayer: View_MasterView > View_Projects", first.Screens[4]);
            Assert.Contains("PopupLayer: -", first.Screens[4]);
            Assert.Contains("LoadingScreenLayer: -", first.Screens[5]);
            Assert.Contains(Master + "/lblAppInfo: \"", first.Screens[5]);
            Assert.Contains("ContentLayer: View_MasterView > View_Projects", first.Screens[6]);

            // No steps here, so Screens[0] alone shows where startup lands once the acceptance is
            // stored in the folder.
            var second = Run(data, null);
            Assert.Contains("ContentLayer: View_MasterView > View_Projects", second.Screens[0]);
            Assert.Contains("PopupLayer: -", second.Screens[0]);
        }

        [Fact]
        public void SystemMessageClosesAfterFiveSecondsOrOnClose_AndTheOutgoingContentViewIsGone()
        {
            string input = Content + "View_ProjectIdInput";
            var run = Run(NewDataFolder(), null, Steps(AcceptTerms, "click " + Content + "View_Projects btnNavProjectIdInput_Clicked",
                "click " + input + " btnSend_Clicked", "wait 4.5", "wait 0.6", "click " + input + " btnSend_Clicked", "click SystemLayer/View_SystemMessage btnClose_Click"));

            // The first send has no number typed, so it raises the message. Screens[6], after 4.5
            // s, still has it; Screens[7], after 4.5 + 0.6 = 5.1 s, does not. The second send at
            // step 8 raises it again for the close button at step 9.
            Assert.Contains("ContentLayer: View_MasterView > View_ProjectIdInput", run.Screens[4]);
            Assert.DoesNotContain("View_Projects", run.Screens[4]);
            Assert.Contains("SystemLayer/View_SystemMessage/text: \"Bitte gültige Projekt-Nummer eingeben.\"", run.Screens[5]);
            Assert.Contains("SystemLayer: View_SystemMessage", run.Screens[6]);
            Assert.Contains("SystemLayer: -", run.Screens[7]);
            Assert.Contains("SystemLayer: View_SystemMessage", run.Screens[8]);
            Assert.Contains("SystemLayer: -", run.Screens[9]);
        }
    }
}
