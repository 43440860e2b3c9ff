/*
 * Runs login, project lookup by number and code, the project list refresh, and the app-update
 * error through AppProcess against the class-wide ServiceStandIn. The tests then check the screens
 * and the service's request lines. Some tests run the app several times on one data folder to
 * check what is stored between starts. One test uses its own service instance so that it can stop
 * it without affecting the shared one.
 */
using System.IO;
using System.Linq;
using Xunit;
using static Tests.AppProcess;

namespace Tests
{
    /// <summary>
    /// Login and logout, the project list from the service, a project by number and access code,
    /// and the app-update error, against the service stand-in.
    /// </summary>
    public class ServiceJobsTests : IClassFixture<ServiceStandIn>
    {
        private const string Login = Content + "View_Login";
        private const string IdInput = Content + "View_ProjectIdInput";
        /// <summary>
        /// Prefix of a system message line, left open so the expected text can be appended.
        /// </summary>
        private const string Message = "SystemLayer/View_SystemMessage/text: \"";
        private readonly ServiceStandIn service;

        public ServiceJobsTests(ServiceStandIn service)
        {
            this.service = service;
        }

        /// <summary>
        /// Opens the system menu and the login view, types both fields and presses login; the
        /// returned steps are spliced into a larger Steps call.
        /// </summary>
        private static string[] LoginAs(string email, string password)
        {
            return Steps(OpenSystemMenu, "click SystemLayer/View_AppSystemMenu btnLoginLogout_Clicked",
                $"type {Login}/txtEmail {email}", $"type {Login}/txtPassword {password}", $"click {Login} btnLogin_Clicked");
        }

        [Fact]
        public void LoginChecksTheInputAndPassword_ListsTheUsersProjects_LogoutDropsThePrivateOnes()
        {
            string data = NewDataFolder();
            // Three attempts: an address without @, then a valid address with the password "x"
            // still typed, then the right password.
            var run = Run(data, service.StandinHosts, Steps(AcceptTerms, LoginAs("anna.example.com", "x"), "wait 5",
                $"type {Login}/txtEmail anna@example.com", $"click {Login} btnLogin_Clicked", "wait 5",
                $"type {Login}/txtPassword anna-admin-1", $"click {Login} btnLogin_Clicked"));

            Assert.Contains(Message + "Bitte eine gültige E-mail Adresse eingeben.", run.Screens[9]);
            Assert.Contains(Message + "Benutzername oder Passwort ist ungültig.", run.Screens[12]);
            Assert.Contains("ContentLayer: View_MasterView > View_Projects", run.Screens[15]);
            Assert.Contains("/txtProjectName: \"Villa Eiche\"", run.Screens[15]);
            Assert.Contains("/lblProjectInfo: \"000102-02\"", run.Screens[15]);
            // Only one token request was refused by the service, so the malformed address was
            // stopped before any request.
            Assert.Equal(1, service.Requests.Count(r => r.StartsWith("POST /Token 400")));
            // The password must not end up in the stored user data.
            Assert.DoesNotContain("anna-admin-1", File.ReadAllText(Path.Combine(data, "UserDataStore.json")));

            // A second start on the same folder is still logged in; logging out removes both user
            // projects from the list.
            var logout = Run(data, service.StandinHosts, Steps(OpenSystemMenu, "click SystemLayer/View_AppSystemMenu btnLoginLogout_Clicked"));
            Assert.Contains("/txtProjectName: \"Villa Eiche\"", logout.Screens[0]);
            Assert.Contains("ContentLayer: View_MasterView > View_Projects", logout.Screens[3]);
            Assert.DoesNotContain("Villa Eiche", logout.Screens[3]);
            Assert.DoesNotContain("Loft Kiefer", logout.Screens[3]);
        }

        [Fact]
        public void ProjectByNumberAndCode_WrongCodeIsRefused_RightCodeOpensItAndKeepsItOnTheList()
        {
            string data = NewDataFolder();
            // Marks where this run's requests start, for the /ABC check below.
            int requestsBefore = service.Requests.Count;
            // The codes go in order: ABC is refused before sending, XXXX is sent and refused, and
            // K7Q4 opens the project; escape then returns to the list.
            var run = Run(data, service.StandinHosts, Steps(AcceptTerms, "click " + Content + "View_Projects btnNavProjectIdInput_Clicked",
                $"type {IdInput}/txtProjectId 102", $"type {IdInput}/txtAccessCode ABC", $"click {IdInput} btnSend_Clicked", "wait 5",
                $"type {IdInput}/txtAccessCode XXXX", $"click {IdInput} btnSend_Clicked", "wait 5",
                $"type {IdInput}/txtAccessCode K7Q4", $"click {IdInput} btnSend_Clicked", "key escape"));

            Assert.Contains(Message + "Bitte Zugriffs-Code eingeben.", run.Screens[7]);
            Assert.Contains(Message + "Bitte gültige Projekt-Nummer und Code eingeben.", run.Screens[10]);
            Assert.Contains(IdInput + "/txtProjectId [input]: \"102\"", run.Screens[10]);
            // No request carries the three-letter code, so it was refused before reaching the
            // service.
            Assert.DoesNotContain(service.Requests.Skip(requestsBefore), r => r.Contains("/ABC"));
            Assert.Contains("ContentLayer: View_MasterView > View_Project", run.Screens[13]);
            Assert.Contains("/lblProjectName: \"Villa Eiche\"", run.Screens[13]);
            Assert.Contains("/lblCompanyName: \"Nordlicht Bau\"", run.Screens[13]);
            Assert.Contains("/txtProjectName: \"Villa Eiche\"", run.Screens[14]);

            // After a restart, the opened project is still listed next to Stadthaus Birke.
            var restart = Run(data, service.StandinHosts);
            Assert.Contains("/txtProjectName: \"Villa Eiche\"", restart.Screens[0]);
            Assert.Contains("/txtProjectName: \"Stadthaus Birke\"", restart.Screens[0]);
        }

        [Fact]
        public void ListRefreshOnDemand_AndAStoppedServiceShowsItsError()
        {
            // Has its own instance because it stops the service further down.
            using (var own = new ServiceStandIn())
            {
                string data = NewDataFolder();
                Run(data, own.StandinHosts, Steps(AcceptTerms, "click " + Content + "View_Projects btnNavProjectIdInput_Clicked",
                    $"type {IdInput}/txtProjectId 101", $"click {IdInput} btnSend_Clicked"));
                int refreshes = own.Requests.Count(r => r.StartsWith("POST /api/Public/GetProjects 200"));
                Run(data, own.StandinHosts, Steps(OpenSystemMenu, "click SystemLayer/View_AppSystemMenu btnUpdateProjects_Clicked"));
                // The menu run adds exactly two GetProjects requests to the count taken after the
                // first run.
                Assert.Equal(refreshes + 2, own.Requests.Count(r => r.StartsWith("POST /api/Public/GetProjects 200")));

                own.Stop();
                var run = Run(data, own.StandinHosts);
                // With the service stopped, the start shows the connection error while the stored
                // list still shows Haus Linde.
                Assert.Contains(Message + "Server-Verbindung ist fehlgeschlagen.", run.Screens[0]);
                Assert.Contains("/txtProjectName: \"Haus Linde\"", run.Screens[0]);
            }
        }

        [Fact]
        public void AppUpdateErrorOffersTheUpdatePage()
        {
            var run = Run(NewDataFolder(), service.StandinHosts, Steps(AcceptTerms, OpenSystemMenu,
                "click SystemLayer/View_AppSystemMenu btnTestAppUpdate_Clicked", "click SystemLayer/View_SystemMessage btnOk_Click"));

            Assert.Contains(Message + "Diese Funktion benötigt die neue Version der App.", run.Screens[6]);
            // Confirming the message opens the update page on the service host with AppUpdate/1.
            Assert.Contains("[OpenURL] https://svc-v0.vrviewer.example/web/AppUpdate/1", run.Output);
        }
    }
}
