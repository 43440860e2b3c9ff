/*
 * Drives the app through AppProcess.Run with scripted steps against the class-wide ServiceStandIn,
 * and checks several flows: the feedback form's input checks, sending feedback with and without
 * the log file, uploading the crash log on the next start, the rating row, and the impressum
 * links. Each test that reads what the service received first records the existing folders for
 * that action. ReceivedSince then picks out the single folder its own run added, even though
 * earlier tests share the same service. Tests that pass null instead of the hosts expect no send
 * to succeed.
 */
using System.IO;
using System.Linq;
using Xunit;
using static Tests.AppProcess;

namespace Tests
{
    /// <summary>
    /// Feedback, the log file and crash handling, the rating and error-feedback rows, and the
    /// impressum with its privacy links.
    /// </summary>
    public class FeedbackTests : IClassFixture<ServiceStandIn>
    {
        private const string Feedback = Content + "View_Feedback";
        /// <summary>
        /// Path of the question row in the project list; the crash and rating tests click its
        /// Yes/No buttons and read its lblQuestion through this path.
        /// </summary>
        private const string Row = Content + "View_Projects/scrollRect/Content/appFeedbackListItem(Clone)";
        /// <summary>
        /// One instance is shared by every test in this class through IClassFixture, so its
        /// received folders and request lines accumulate across tests.
        /// </summary>
        private readonly ServiceStandIn service;

        public FeedbackTests(ServiceStandIn service)
        {
            this.service = service;
        }

        /// <summary>
        /// Takes the received folders for the action that were not in the snapshot. Assert.Single
        /// fails if the run added none or more than one, so each test must snapshot right before
        /// its own run. It then reads the named file, fields.txt by default, from that folder.
        /// </summary>
        private string ReceivedSince(string[] before, string action, string file = "fields.txt")
        {
            return File.ReadAllText(Path.Combine(Assert.Single(service.Received(action).Except(before)), file));
        }

        [Fact]
        public void FeedbackIsCheckedThenPosted_AndTheListReturns()
        {
            string[] before = service.Received("PostFeedback");
            // Sends three times: with the incomplete address "anna@", then with a valid address
            // but no text, then with text, so screens 8, 10 and 12 show the three outcomes in
            // order.
            var run = Run(NewDataFolder(), service.StandinHosts, Steps(AcceptTerms, OpenSystemMenu, "click SystemLayer/View_AppSystemMenu btnFeedback_Clicked",
                "type " + Feedback + "/txtEmail anna@", "click " + Feedback + " btnSend_Clicked", "type " + Feedback + "/txtEmail anna@mail.example.co.uk",
                "click " + Feedback + " btnSend_Clicked", "type " + Feedback + "/txtFeedback Schöne App", "click " + Feedback + " btnSend_Clicked"));

            Assert.Contains("ContentLayer: View_MasterView > View_Feedback", run.Screens[6]);
            // Opened from the system menu, the form starts with the log checkbox off, which is why
            // the empty-text send is refused.
            Assert.Contains(Feedback + "/chkAttachLogFile [toggle]: off", run.Screens[6]);
            Assert.Contains("text: \"Bitte eine gültige E-mail Adresse eingeben.\"", run.Screens[8]);
            Assert.Contains("text: \"Bitte einen Text eingeben und/oder \"Fehlermeldungen anhängen\" wählen.\"", run.Screens[10]);
            Assert.Contains("ContentLayer: View_MasterView > View_Projects", run.Screens[12]);
            Assert.Contains("text: \"Vielen Dank für das Feedback.\"", run.Screens[12]);
            // The posted fields carry the address inside [[ ]], then a newline and the feedback
            // text.
            Assert.Contains("=[[anna@mail.example.co.uk]]\nSchöne App", ReceivedSince(before, "PostFeedback"));
        }

        [Fact]
        public void UnsentDraftReturns_AndIsSentWithTheLogFile()
        {
            string[] before = service.Received("PostFeedbackWithFiles");
            // Types a draft, leaves for the project list, and returns to feedback through the
            // impressum without retyping before sending.
            var run = Run(NewDataFolder(), service.StandinHosts, Steps(AcceptTerms, OpenSystemMenu, "click SystemLayer/View_AppSystemMenu btnFeedback_Clicked",
                "type " + Feedback + "/txtFeedback Entwurf", "click " + Master + " btnNavHome_Clicked", "click " + Master + " btnImpressum_Clicked",
                "click " + Content + "View_Impressum btnFeedback_Clicked", "click " + Feedback + " btnSend_Clicked"));

            Assert.Contains("ContentLayer: View_MasterView > View_Projects", run.Screens[8]);
            // The draft typed before leaving is still in the field when the view is opened again.
            Assert.Contains(Feedback + "/txtFeedback [input]: \"Entwurf\"", run.Screens[10]);
            Assert.Contains(Feedback + "/chkAttachLogFile [toggle]: on", run.Screens[10]);
            Assert.Contains("text: \"Vielen Dank für das Feedback.\"", run.Screens[11]);
            Assert.Contains("feedback=Entwurf", ReceivedSince(before, "PostFeedbackWithFiles"));
            // The second file in the same received folder holds the app's log, which the assertion
            // expects to contain "Start logging".
            Assert.Contains("Start logging", ReceivedSince(before, "PostFeedbackWithFiles", "logfile-logfile.dat"));
        }

        [Fact]
        public void FailedSend_ShowsTheErrorAndKeepsTheView()
        {
            // With null hosts, the checkbox click and send are expected to end on the failure
            // message while the feedback view stays open.
            var run = Run(NewDataFolder(), null, Steps(AcceptTerms, "click " + Master + " btnImpressum_Clicked", "click " + Content + "View_Impressum btnFeedback_Clicked",
                "click " + Feedback + "/chkAttachLogFile OnPointerClick", "click " + Feedback + " btnSend_Clicked"));

            Assert.Contains("text: \"Das Senden des Feedbacks war leider nicht möglich.\"", run.Screens[7]);
            Assert.Contains("ContentLayer: View_MasterView > View_Feedback", run.Screens[7]);
        }

        [Fact]
        public void ForcedCrash_NextStartUploadsTheLog_AndOffersHelp()
        {
            // The same data folder is used by all three runs, so the crash log and stored state
            // carry over between starts.
            string data = NewDataFolder();
            string[] before = service.Received("UploadLogFiles");
            var crashed = Run(data, service.StandinHosts, Steps(AcceptTerms, OpenSystemMenu, "click SystemLayer/View_AppSystemMenu btnForceCrash_Clicked", "wait 1"));
            Assert.Contains("[Crash] Abort", crashed.Output);
            // Exactly six screens are expected, so the forced crash ends the run without any later
            // snapshot.
            Assert.Equal(6, crashed.Screens.Count);
            Assert.Contains("Forced crash", File.ReadAllText(Path.Combine(data, "log.txt")));

            // The second start on the crashed data folder shows the help question; Yes on it leads
            // to the feedback view.
            var next = Run(data, service.StandinHosts, "click " + Row + " btnYes_Clicked");
            Assert.Contains("Forced crash", ReceivedSince(before, "UploadLogFiles", "logfile-log.txt"));
            // Once uploaded, the crash text is gone from log.txt.
            Assert.DoesNotContain("Forced crash", File.ReadAllText(Path.Combine(data, "log.txt")));
            Assert.Contains(Row + "/lblQuestion: \"Dürfen wir bei Problemen helfen?\"", next.Screens[0]);
            Assert.Contains("ContentLayer: View_MasterView > View_Feedback", next.Screens[1]);

            // A third start must not upload again: the set of new UploadLogFiles folders still has
            // exactly one entry.
            Run(data, service.StandinHosts);
            Assert.Single(service.Received("UploadLogFiles").Except(before));
        }

        [Fact]
        public void RatingRow_LeadsToTheStore_OrToFeedback_AndComesBack()
        {
            string menu = "click SystemLayer/View_AppSystemMenu btnDisplayAppRatingDialog_Clicked";
            // First round: Yes then Yes leads to the store link. Second round, reopened from the
            // menu: No then Yes leads to the feedback view.
            var run = Run(NewDataFolder(), null, Steps(AcceptTerms, OpenSystemMenu, menu, "click " + Row + " btnYes_Clicked", "click " + Row + " btnYes_Clicked",
                menu, "click " + Row + " btnNo_Clicked", "click " + Row + " btnYes_Clicked"));

            Assert.Contains(Row + "/lblQuestion: \"Freude an der App?\"", run.Screens[6]);
            Assert.Contains(Row + "/lblQuestion: \"Möchtest Du die App im Store bewerten?\"", run.Screens[7]);
            Assert.Contains("[OpenURL] market://details?id=", run.Output);
            // After the store link is opened, the row is gone from the list.
            Assert.DoesNotContain(Row, run.Screens[8]);
            Assert.Contains(Row + "/lblQuestion: \"Freude an der App?\"", run.Screens[9]);
            Assert.Contains(Row + "/lblQuestion: \"Möchtest Du uns Deine Meinung sagen?\"", run.Screens[10]);
            Assert.Contains("ContentLayer: View_MasterView > View_Feedback", run.Screens[11]);
        }

        [Fact]
        public void RatingRowAppearsAtThePointsDelta_AndNotAgainOnceAnswered()
        {
            string data = NewDataFolder();
            // The seeded store confirms the privacy info, so no terms step is needed, and it sets
            // positiveUserExperience to 1000, which the test expects to make the row show at
            // start.
            File.WriteAllText(Path.Combine(data, "SysDataStore.json"), "{\"gdprInfoConfirmed\":true,\"positiveUserExperience\":1000}");
            // Answering No twice is expected to end with the row removed.
            var first = Run(data, null, "click " + Row + " btnNo_Clicked", "click " + Row + " btnNo_Clicked");

            Assert.Contains(Row + "/lblQuestion: \"Freude an der App?\"", first.Screens[0]);
            Assert.DoesNotContain(Row, first.Screens[2]);
            // A fresh start on the same data folder must not show the row again once it was
            // answered.
            Assert.DoesNotContain(Row, Run(data, null).Screens[0]);
        }

        [Fact]
        public void Impressum_OpensWebsiteFeedbackAndPrivacyInfoWithItsLinks()
        {
            string impressum = Content + "View_Impressum", privacy = Content + "View_GDPRInfo";
            // Impressum → website → feedback, then back to the impressum → privacy info → its two
            // link buttons.
            var run = Run(NewDataFolder(), null, Steps(AcceptTerms, "click " + Master + " btnImpressum_Clicked", "click " + impressum + " btnWebsite_Clicked",
                "click " + impressum + " btnFeedback_Clicked", "click " + Master + " btnImpressum_Clicked", "click " + impressum + " btnGDPRInfo_Clicked",
                "click " + privacy + " btnGDPR_Clicked", "click " + privacy + " btnGooglePlayStore_Clicked"));

            Assert.Contains("ContentLayer: View_MasterView > View_Impressum", run.Screens[4]);
            Assert.Contains("[OpenURL] http://www.vendor.example/", run.Output);
            Assert.Contains("ContentLayer: View_MasterView > View_Feedback", run.Screens[6]);
            Assert.Contains("ContentLayer: View_MasterView > View_GDPRInfo", run.Screens[8]);
            // The privacy text starts with a <size=60> rich-text tag.
            Assert.Contains(privacy + "/txtInfo: \"<size=60>", run.Screens[8]);
            Assert.Contains("/datenschutz", run.Output);
            Assert.Contains("[OpenURL] https://policies.google.com/privacy", run.Output);
        }
    }
}
