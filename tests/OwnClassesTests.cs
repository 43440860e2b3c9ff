/*
 * Exercises the app's data stores, web asset cache, toggle list item, minimap and
 * CaptureFileManager directly in this test process rather than through AppProcess. Unity frames
 * are advanced by hand with Engine.RunFrame. xUnit builds a new instance for each test, so the
 * constructor gives every test a fresh persistent data folder and an initialized Config. Stored
 * creates a store component and runs one frame. The reload checks rely on a second Stored call of
 * the same type reading the file the first instance wrote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QUARALIX.GALVEFEN_App;
using QUARALIX.GALVEFEN_App.BusinessLogic;
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.UI.UIComponents;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The app's own classes that were missing, used in this process as the program uses them
    /// (no manager singletons here, but CaptureFileManager's one instance).
    /// </summary>
    public class OwnClassesTests
    {
        public OwnClassesTests()
        {
            // A new folder per test keeps stores written by one test out of the next.
            Engine.PersistentDataPath = AppProcess.NewDataFolder();
            Config.Initialize("https://svc-v0.vrviewer.example");
        }

        /// <summary>
        /// Adds the store as a component of a new GameObject and enables file storage before the
        /// frame runs, so the frame works against the test's data folder.
        /// </summary>
        private static T Stored<T>() where T : DataStoreBase
        {
            T store = new GameObject(typeof(T).Name).AddComponent<T>();
            store.fileStorageEnabled = true;
            Engine.RunFrame();
            return store;
        }

        [Fact]
        public void SettingsSurviveAReloadAndAreGoneAfterClearing()
        {
            SysDataStore store = Stored<SysDataStore>();
            // On an empty data folder the store reports a new configuration.
            Assert.True(store.IsNewConfig);
            store.SelectedStyle = ProjectWalkthroughStyle.Style_Modern;
            store.LastActiveCompanyId = 42;
            store.SafetyInfoConfirmed = true;

            // A second component of the same type sees the values the first one stored and no
            // longer counts as new.
            SysDataStore reloaded = Stored<SysDataStore>();
            Assert.False(reloaded.IsNewConfig);
            Assert.Equal(ProjectWalkthroughStyle.Style_Modern, reloaded.SelectedStyle);
            Assert.Equal(42, reloaded.LastActiveCompanyId);
            Assert.True(reloaded.SafetyInfoConfirmed);

            reloaded.ClearDataStore();
            // After clearing, a new instance is new again and the style is back to Style_Natural.
            SysDataStore cleared = Stored<SysDataStore>();
            Assert.True(cleared.IsNewConfig);
            Assert.Equal(ProjectWalkthroughStyle.Style_Natural, cleared.SelectedStyle);
        }

        [Fact]
        public void LoginSessionAndProjectsAreStoredAndCleared()
        {
            UserDataStore store = Stored<UserDataStore>();
            Assert.False(store.IsSessionAvailable);
            // userName "Anna|Admin" is expected to come back as TitledUserName "Anna Admin", and
            // roles "1" as Role.Admin.
            store.Session = new Session { access_token = "t0k3n", authName = "anna@example.com", userName = "Anna|Admin", roles = "1" };
            store.Projects = new[] { new ProjectModel { id = 102, projectName = "Villa Eiche" } };

            UserDataStore reloaded = Stored<UserDataStore>();
            Assert.True(reloaded.IsSessionAvailable);
            Assert.Equal("anna@example.com", reloaded.AuthName);
            Assert.Equal("Anna Admin", reloaded.TitledUserName);
            Assert.Contains(Role.Admin, reloaded.Session.Roles);
            // CredentialsUpdate is expected to be set when the session is stored, within the last
            // minute.
            Assert.True(reloaded.CredentialsUpdate > DateTime.Now.AddMinutes(-1));
            Assert.Equal(102, reloaded.Projects.Single().id);

            reloaded.ClearDataStore();
            UserDataStore cleared = Stored<UserDataStore>();
            Assert.False(cleared.IsSessionAvailable);
            Assert.Null(cleared.AuthName);
            // After clearing, Projects is empty rather than null.
            Assert.Empty(cleared.Projects);
        }

        [Fact]
        public void WebAssetIsDownloadedOnceThenServedFromItsCache()
        {
            // A separate service instance, so stopping it below leaves other services running.
            using (var service = new ServiceStandIn())
            {
                // The environment variable is set in this process so that ServiceAccess reaches
                // the local port.
                Environment.SetEnvironmentVariable("STANDIN_HOSTS", service.StandinHosts);
                GameObject owner = new GameObject("assets");
                // The asset is fetched from the webassets path under "themefiles" and cached under
                // Config.WebAssetsDirectoryPath + "themefiles/C42-logo.png".
                var asset = new WebAsset<Sprite>(owner.AddComponent<FileSystemAccess>(), owner.AddComponent<ServiceAccess>(), "themefiles", "C42-logo.png");

                Sprite first = Load(asset, false);
                Assert.Equal(8, first.texture.width);
                Assert.True(File.Exists(Config.WebAssetsDirectoryPath + "themefiles/C42-logo.png"));

                // With the service stopped, the second load can only come from the cached file,
                // and the service log must show a single request for the asset.
                service.Stop();
                Sprite second = Load(asset, false);
                Assert.Equal(8, second.texture.width);
                Assert.Single(service.Requests, r => r.Contains("/webassets/themefiles/C42-logo.png"));
            }
        }

        /// <summary>
        /// Starts the load and pumps up to 300 frames until the callback fires. The check right
        /// after LoadAsync accepts a callback that already fired as well as a running download.
        /// Afterwards no download may still be running, or the assertion fails.
        /// </summary>
        private static Sprite Load(WebAsset<Sprite> asset, bool cancelIfNotDownloading)
        {
            Sprite result = null;
            bool done = false;
            asset.LoadAsync(cancelIfNotDownloading, sprite => { result = sprite; done = true; });
            Assert.True(asset.IsDownloading || done);
            for (int frame = 0; frame < 300 && !done; frame++)
                Engine.RunFrame();
            Assert.False(asset.IsDownloading);
            return result;
        }

        [Fact]
        public void ToggleClickSelectsAndRaisesSelected_SettingFromCodeRaisesNothing()
        {
            var item = new GameObject("item").AddComponent<ToggleProjectListItem>();
            var project = new ProjectModel { id = 7, projectName = "Haus Linde" };
            item.Model = project;
            var selected = new List<ProjectModel>();
            int raised = 0;
            item.Selected += selected.Add;
            // Counts the UnityEvent separately from the C# Selected event.
            item.onSelected.AddListener(() => raised++);

            item.IsSelected = true;
            item.IsSelected = false;
            // Setting IsSelected from code raises neither event; raised is still 0 here, since it
            // ends at 1 after the single click.
            Assert.Empty(selected);

            item.btnItem_Clicked();
            Assert.True(item.IsSelected);
            Assert.Equal(new[] { project }, selected);
            Assert.Equal(1, raised);

            // A disabled component ignores the click, so the list still holds one entry.
            item.enabled = false;
            item.btnItem_Clicked();
            Assert.Single(selected);
        }

        [Fact]
        public void MinimapShowsTheViewersFloorAndPlacesTheMarker()
        {
            var minimap = new GameObject("Minimap").AddComponent<Minimap>();
            var viewer = new GameObject("viewer").transform;
            Sprite ground = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            Sprite upper = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            // The bounds span x and z from -10 to 10. Height 3.5 is at or above floor key 3, so
            // the upper floor map is chosen. x = 10 is the right edge, giving half the map width;
            // z = 0 is the center, giving 0.
            viewer.position = new Vector3(10, 3.5f, 0);

            minimap.Initialize(viewer, JsonUtility.FromJson<RoomBounds>("{\"bounds\":{\"m_Center\":{\"x\":0,\"y\":3,\"z\":0},\"m_Extent\":{\"x\":10,\"y\":3,\"z\":10}}}").bounds,
                new List<KeyValuePair<float, Sprite>> { new KeyValuePair<float, Sprite>(0, ground), new KeyValuePair<float, Sprite>(3, upper) });

            var map = minimap.transform.Find("imgMap").GetComponent<UnityEngine.UI.Image>();
            RectTransform marker = (RectTransform)minimap.transform.Find("marker");
            Assert.Same(upper, map.sprite);
            Assert.Equal(map.rectTransform.rect.width / 2, marker.anchoredPosition.x, 3);
            Assert.Equal(0, marker.anchoredPosition.y, 3);

            // Height 0.5 is only above floor key 0, so the ground map is chosen. z = -10 is the
            // lower edge, so the marker's y becomes minus half the map height after one frame.
            viewer.position = new Vector3(-10, 0.5f, -10);
            Engine.RunFrame();
            Assert.Same(ground, map.sprite);
            Assert.Equal(-map.rectTransform.rect.height / 2, marker.anchoredPosition.y, 3);
        }

        /// <summary>
        /// JsonUtility.FromJson fills this wrapper's Bounds field from m_Center and m_Extent, the
        /// serialized field names of Bounds.
        /// </summary>
        [Serializable]
        public class RoomBounds
        {
            public Bounds bounds;
        }

        [Fact]
        public void CapturedPanoramasAreSavedListedByProjectLoadedSharedAndDeleted()
        {
            var manager = new GameObject("capture").AddComponent<CaptureFileManager>();
            byte[] jpeg = new Texture2D(4, 2).EncodeToJPG(75);

            // The leading six digits of the name carry the project id that GetCapturedPanoramas
            // reports: "000042_…" gives 42.
            Assert.True(manager.SaveCapturedPanorama(jpeg, "000042_x1y0z-3"));
            Assert.True(manager.SaveCapturedPanorama(jpeg, "000007_x0y0z0"));
            // Null image bytes are refused with false.
            Assert.False(manager.SaveCapturedPanorama(null, "000042_x2y0z2"));

            var panorama = manager.GetCapturedPanoramas().Single(p => p.ProjectId == 42);
            Assert.Equal("000042_x1y0z-3", panorama.Name);
            Assert.Equal(jpeg, manager.LoadCapturedPanorama(panorama.Name));

            Assert.True(manager.ShareCapturedPanorama(panorama, "Schau mal"));
            // Sharing is recorded by the engine, and the message text appears in one of the
            // recorded lines.
            Assert.Contains(Engine.Recorded, line => line.Contains("Schau mal"));

            manager.DeleteCapturedPanorama(panorama.Name);
            Assert.DoesNotContain(manager.GetCapturedPanoramas(), p => p.ProjectId == 42);
            // Once the file is deleted, sharing the same panorama returns false.
            Assert.False(manager.ShareCapturedPanorama(panorama, "Schau mal"));
        }
    }
}
