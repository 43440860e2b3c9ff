/*
 * Checks panorama capture through AppProcess runs against the class-wide ServiceStandIn. It then
 * tests the captured-panoramas view with paging, sharing and deleting on files seeded into the
 * data folder. Finally, it tests TouchPanoMovementHandler's upward limit directly in this process.
 * Captured files are stored in CapturedPanoramas under the data folder and named by six-digit
 * project id and position.
 */
using System;
using System.IO;
using System.Linq;
using QUARALIX.GALVEFEN_App.VR.Scripts;
using StbImageSharp;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Tests.AppProcess;

namespace Tests
{
    /// <summary>
    /// Panorama capture in the touch walkthrough and the captured panoramas: page, share, delete.
    /// </summary>
    public class PanoramaTests : IClassFixture<ServiceStandIn>
    {
        private const string Touch = "SceneLayer/View_ProjectWalkthrough_Touch";
        private const string Panoramas = "SceneLayer/View_CapturedPanoramas";
        private readonly ServiceStandIn service;

        public PanoramaTests(ServiceStandIn service)
        {
            this.service = service;
        }

        private static string Folder(string data)
        {
            return Path.Combine(data, "CapturedPanoramas");
        }

        [Fact]
        public void CapturesAtTwoPlacesAreXmpPanoramaJpegs_ShownNewestFirstOnLeaving()
        {
            string data = NewDataFolder();
            // Opens project 101 by number and code, starts the walkthrough, captures, moves for
            // two seconds, captures again, leaves with escape and pages once in the panoramas
            // view.
            var run = Run(data, service.StandinHosts, Steps(AcceptTerms, "click " + Content + "View_Projects btnNavProjectIdInput_Clicked",
                $"type {Content}View_ProjectIdInput/txtProjectId 101", $"type {Content}View_ProjectIdInput/txtAccessCode A1B2",
                $"click {Content}View_ProjectIdInput btnSend_Clicked", $"click {Content}View_Project btnStart3D_Clicked", "wait 2",
                $"click {Touch} btnCapturePanorama_Clicked", "wait 1", $"click {Touch} btnMove_Start", "wait 2", $"click {Touch} btnMove_Stop",
                $"click {Touch} btnCapturePanorama_Clicked", "wait 1", "key escape", "wait 1", $"click {Panoramas} btnNext_Clicked"));

            // Every capture must begin with the exact bytes of the XMP header resource.
            byte[] header = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Resources", "xmp-header.bytes"));
            // The two names differ only in x, from 1 to 3, which is the movement between the
            // captures.
            foreach (string name in new[] { "000101_x1y0z-2.jpg", "000101_x3y0z-2.jpg" })
            {
                byte[] image = File.ReadAllBytes(Path.Combine(Folder(data), name));
                Assert.Equal(header, image.Take(header.Length));
                ImageInfo info = ImageInfo.FromStream(new MemoryStream(image)).Value;
                // StbImageSharp reads the size from the JPEG data: 2048 × 1024.
                Assert.Equal((2048, 1024), (info.Width, info.Height));
            }
            // Splitting on the marker yields one more part than there are occurrences, so two
            // captures were logged.
            Assert.Equal(2, run.Output.Split("nav.capturePanorama").Length - 1);
            // After escape, the content layer is empty while the panoramas are loading.
            Assert.Contains("ContentLayer: -\n", run.Screens[17]);
            Assert.Contains("LoadingScreenLayer: View_LoadCapturedPanoramas", run.Screens[17]);
            Assert.Contains(Panoramas + "/lblPagination: \"1/2\"", run.Screens[18]);
            Assert.Contains(Panoramas + "/lblProjectName: \"Haus Linde\"", run.Screens[18]);
            Assert.Contains(Panoramas + "/lblPagination: \"2/2\"", run.Screens[19]);
        }

        [Fact]
        public void PanoramasPageRound_ShareWithTheThemeMessage_DeleteOnConfirm_ThenNoneLeftGoesBack()
        {
            string data = NewDataFolder();
            Directory.CreateDirectory(Folder(data));
            byte[] jpeg = new UnityEngine.Texture2D(2, 1).EncodeToJPG(90);
            for (int x = 1; x <= 2; x++)
            {
                string file = Path.Combine(Folder(data), $"000101_x{x}y0z0.jpg");
                File.WriteAllBytes(file, jpeg);
                // The x2 file gets the later write time: now + 2 minutes against now + 1 minute
                // for x1.
                File.SetLastWriteTimeUtc(file, DateTime.UtcNow.AddMinutes(x));
            }
            // The deep link opens project 101 directly after the terms.
            var run = RunWithLink(data, service.StandinHosts, "https://link.example/C42/?$canonical_identifier=project-101", Steps(AcceptTerms,
                $"click {Content}View_Project btnCapturedPanoramas_Clicked", "wait 1", $"click {Panoramas} btnPrevious_Clicked", $"click {Panoramas} btnShare_Clicked",
                $"click {Panoramas} btnDelete_Clicked", "click SystemLayer/View_SystemMessage btnOk_Click",
                $"click {Panoramas} btnDelete_Clicked", "click SystemLayer/View_SystemMessage btnOk_Click"));

            Assert.Contains(Panoramas + "/lblPagination: \"1/2\"", run.Screens[5]);
            Assert.Contains(Panoramas + "/lblPagination: \"2/2\"", run.Screens[6]);
            // Previous from page 1 wraps to page 2, and the shared file there is x1, the older
            // one, so the list is ordered newest first.
            Assert.Contains("putExtra(android.content.Intent.EXTRA_STREAM, android.net.Uri.parse(file://" + Path.Combine(Folder(data), "000101_x1y0z0.jpg"), run.Output);
            // The share message is expected to be the theme's text for project 101.
            Assert.Contains("putExtra(android.content.Intent.EXTRA_TEXT, Schau dir mein neues Zuhause an!)", run.Output);
            Assert.Contains("startActivity(android.content.Intent.createChooser(android.content.Intent, 000101_x1y0z0))", run.Output);
            Assert.Contains("nav.shareCapturedPanorama", run.Output);
            Assert.Contains("SystemLayer/View_SystemMessage/text: \"Panorama löschen?\"", run.Screens[8]);
            // Confirming the first delete leaves one page.
            Assert.Contains(Panoramas + "/lblPagination: \"1/1\"", run.Screens[9]);
            Assert.Contains("Es sind keine Panorama-Aufnahmen vorhanden.", run.Screens[11]);
            // After the last delete, the empty message is shown and the content layer is back on
            // the project view.
            Assert.Contains("ContentLayer: View_MasterView > View_Project", run.Screens[11]);
            Assert.Empty(Directory.GetFiles(Folder(data)));
        }

        [Fact]
        public void PanoramaViewerDraggedPastTheUpperLimitKeepsLookingUp()
        {
            var viewer = new GameObject("panoramaViewer").AddComponent<TouchPanoMovementHandler>();
            viewer.MovementInput = new TouchMovementInput();
            // One frame is run before dragging so that Time.deltaTime is set for the scaling
            // below.
            Engine.RunFrame();
            foreach (float degrees in new[] { 90f, 10f })
            {
                // Two frames with drags of 90 and then 10 units, each divided by Time.deltaTime *
                // 5.
                viewer.MovementInput.DragDelta = new Vector2(0, degrees / (Time.deltaTime * 5));
                Engine.RunFrame();
            }
            // eulerAngles reports a pitch of -80 as 280; after drags totalling 100, the rotation
            // is expected to stay at 280, within one degree.
            Assert.Equal(280, viewer.transform.localRotation.eulerAngles.x, 1);
        }
    }
}
