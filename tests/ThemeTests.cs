/*
 * Opens the app through deep links or the launch test menu against the shared ServiceStandIn. It
 * checks which theme's views appear, which pages a theme's buttons open and what the theme leaves
 * in the data folder. Themed views carry the _Customizable suffix, so their presence in the output
 * or layers tells a themed run from a plain one. The last test edits LocalDataStore.json and the
 * logo's timestamp between runs to steer whether the logo is fetched again.
 */
using System;
using System.IO;
using Xunit;
using static Tests.AppProcess;

namespace Tests
{
    /// <summary>
    /// Company themes from the web assets: deep links, the launch test menu, backing out to the
    /// plain theme, the theme's links and the cached logo.
    /// </summary>
    public class ThemeTests : IClassFixture<ServiceStandIn>
    {
        private const string List = Content + "View_Projects_Customizable";
        private const string Item = "/scrollRect/Content/projectListItem(Clone)";
        private readonly ServiceStandIn service;

        public ThemeTests(ServiceStandIn service)
        {
            this.service = service;
        }

        /// <summary>
        /// Location of the cached theme logo under the data folder, read by both the deep-link test
        /// and the cache-time test.
        /// </summary>
        private static string Logo(string data)
        {
            return Path.Combine(data, "AssetCache", "themefiles", "C42-logo.png");
        }

        [Fact]
        public void DeepLinkOpensTheProjectInTheCompanyTheme_StoredWithItsLogo()
        {
            string data = NewDataFolder();
            // The terms are accepted after the link is opened, yet Screens[3] already shows the
            // linked project. The escape at step 4 falls back to the theme's list, not the plain
            // one.
            var run = RunWithLink(data, service.StandinHosts, "https://link.example/C42/?$canonical_identifier=project-101", Steps(AcceptTerms, "key escape"));

            Assert.Contains("nav.view {view=Project_Customizable}", run.Output);
            Assert.Contains(Content + "View_Project/lblProjectName: \"Haus Linde\"", run.Screens[3]);
            Assert.Contains(List + "/lblTitleText: \"Unsere Häuser\"", run.Screens[4]);
            Assert.Contains(List + Item + "/txtProjectName: \"Haus Linde\"", run.Screens[4]);
            Assert.True(File.Exists(Logo(data)));
            Assert.Contains("\"themeName\":\"C42\"", File.ReadAllText(Path.Combine(data, "LocalDataStore.json")));
        }

        [Fact]
        public void CompanyWithoutThemeFromCidAndPidStaysPlain()
        {
            string data = NewDataFolder();
            // A link carrying query ids for a company without a theme: no customizable view may be
            // logged, and no AssetCache folder may be created.
            var run = RunWithLink(data, service.StandinHosts, "https://link.example/open?cid=7&pid=201", AcceptTerms);

            Assert.Contains(Content + "View_Project/lblProjectName: \"Stadthaus Birke\"", run.Screens[3]);
            Assert.Contains("nav.view {view=Project}", run.Output);
            Assert.DoesNotContain("_Customizable", run.Output);
            Assert.False(Directory.Exists(Path.Combine(data, "AssetCache")));
        }

        [Fact]
        public void LaunchTestMenuOpensTheCompany_BackReturnsToThePlainFullList()
        {
            const string Menu = "SystemLayer/View_LaunchTestMenu";
            // Project 201 opens plainly at step 6, and the launch menu then opens company 42 with
            // project 101 at step 12. The first escape lands on the themed list, which holds only
            // 101. The second lands on the plain list, where 201 is row [1].
            var run = Run(NewDataFolder(), service.StandinHosts, Steps(AcceptTerms, "click " + Content + "View_Projects btnNavProjectIdInput_Clicked",
                "type " + Content + "View_ProjectIdInput/txtProjectId 201", "click " + Content + "View_ProjectIdInput btnSend_Clicked", OpenSystemMenu,
                "click SystemLayer/View_AppSystemMenu btnShowLaunchTestMenu_Clicked", $"type {Menu}/txtCompanyId 42", $"type {Menu}/txtProjectId 101",
                $"click {Menu} btnLaunch_Clicked", "key escape", "key escape"));

            Assert.Contains(Content + "View_Project/lblCompanyName: \"Nordlicht Bau\"", run.Screens[12]);
            Assert.Contains(List + Item + "/txtProjectName: \"Haus Linde\"", run.Screens[13]);
            Assert.DoesNotContain("Stadthaus Birke", run.Screens[13]);
            Assert.Contains("ContentLayer: View_MasterView > View_Projects\n", run.Screens[14]);
            Assert.Contains(Content + "View_Projects" + Item + "[1]/txtProjectName: \"Stadthaus Birke\"", run.Screens[14]);
        }

        [Fact]
        public void ThemeLinksOpenTheCompanysPages()
        {
            // Logo, catalog and my-house buttons each open a theme link. The output shows the
            // catalog going through OpenURL and the other two through the in-app browser.
            var run = RunWithLink(NewDataFolder(), service.StandinHosts, "https://link.example/C42/?channel=mail", Steps(AcceptTerms,
                "click " + Master + " btnLogo_Clicked", $"click {List} btnOnlineCatalog_Clicked", $"click {List} btnNavProjectIdInput_Clicked",
                "click " + Content + "View_ProjectIdInput btnMyHouse_Clicked"));

            Assert.Contains(List + "/lblCatalogLinkText: \"Katalog\"", run.Screens[3]);
            Assert.Contains(Content + "View_ProjectIdInput/lblMyHouseLinkText: \"Mein Haus\"", run.Screens[6]);
            Assert.Contains("[InAppBrowser] https://www.example.com/nordlicht\n", run.Output);
            Assert.Contains("[OpenURL] https://www.example.com/nordlicht/katalog", run.Output);
            Assert.Contains("[InAppBrowser] https://www.example.com/nordlicht/mein-haus", run.Output);
        }

        [Fact]
        public void NewThemeVersionReusesTheLogoWithinItsCacheTime_AndFetchesItAfter()
        {
            string data = NewDataFolder();
            RunWithLink(data, service.StandinHosts, "https://link.example/C42/?channel=mail", AcceptTerms);
            string store = Path.Combine(data, "LocalDataStore.json");
            // Each pass lowers the stored theme version so the next start sees a newer one, then
            // backdates the logo. At 30 minutes the file must keep its backdated time; at 120 it
            // must be rewritten.
            foreach (int minutes in new[] { 30, 120 })
            {
                // The second pass finds version 1 again only if the run in between stored the
                // newer version; otherwise Replace changes nothing.
                File.WriteAllText(store, File.ReadAllText(store).Replace("\"themeVersion\":1", "\"themeVersion\":0"));
                DateTime old = DateTime.UtcNow.AddMinutes(-minutes);
                File.SetLastWriteTimeUtc(Logo(data), old);
                Run(data, service.StandinHosts);
                // An exact match with the backdated time means the logo was reused; any other time
                // means it was fetched again.
                Assert.Equal(minutes < 60, File.GetLastWriteTimeUtc(Logo(data)) == old);
            }
        }
    }
}
