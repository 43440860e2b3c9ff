/*
 * Keeps captured panoramas as JPEG files in the capture directory, one file per given name, and
 * rebuilds the list entries from the files found there, taking the project id from the first six
 * characters of each name. The constructor sets the singleton Instance and OnDestroy clears it.
 * Sharing builds an Android ACTION_SEND intent through JNI, opens a chooser with it, and reports
 * the share only when startActivity returns without an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QUARALIX.GALVEFEN_App.Utilities;
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.BusinessLogic
{
    /// <summary>
    /// Stores captured panoramas as JPEG files under Config.PanoramaCapturePath and shares them
    /// through an Android send intent.
    /// </summary>
    public class CaptureFileManager : ManagerBase
    {
        private const string FILE_EXTENSION = ".jpg";

        private readonly ClassLogger Log = new ClassLogger(typeof(CaptureFileManager));
        /// <summary>
        /// Set by the constructor; a second instance throws while this one is alive.
        /// </summary>
        public static CaptureFileManager Instance { get; private set; }

        /// <summary>
        /// A file name such as "000042_x1y0z-3" belongs to project 42.
        /// </summary>
        public class CapturedPanorama
        {
            public string Name;
            public int ProjectId;
            public DateTime CreationTime;
        }

        public CaptureFileManager()
        {
            if (Instance != null)
            {
                throw new Exception("CaptureFileManager constructor called but Singleton is already set!");
            }

            Instance = this;
        }

        private void OnDestroy()
        {
            // A later instance, e.g. after a scene reload, can then set the singleton again.
            if (Instance == this)
            {
                Instance = null;
            }
        }

        private static string GetFilePath(string name)
        {
            // This is plain concatenation, so the file lands inside the directory only when
            // PanoramaCapturePath ends with a separator; the name "000042_x1y0z-3" becomes that
            // path plus "000042_x1y0z-3.jpg".
            return Config.PanoramaCapturePath + name + FILE_EXTENSION;
        }

        public bool SaveCapturedPanorama(byte[] data, string name)
        {
            // Returns false for null or empty data or an empty name, without touching the file
            // system.
            if (data == null || data.Length == 0 || string.IsNullOrEmpty(name))
            {
                return false;
            }

            FileSystem.WriteFileBytes(data, GetFilePath(name));
            // Success means the file exists after the write, not that its content was checked.
            return File.Exists(GetFilePath(name));
        }

        public List<CapturedPanorama> GetCapturedPanoramas()
        {
            var result = new List<CapturedPanorama>();
            foreach (string filePath in FileSystem.GetFilePaths(Config.PanoramaCapturePath))
            {
                // EndsWith is case-sensitive here, so files ending in ".JPG" are left out of the
                // list.
                if (!filePath.EndsWith(FILE_EXTENSION))
                    continue;

                string name = Path.GetFileNameWithoutExtension(filePath);
                int projectId = 0;
                // For "000042_x1y0z-3", the text "000042" parses to 42; a name shorter than six
                // characters, or one whose first six are not a number, keeps ProjectId at 0.
                if (name.Length >= 6)
                    int.TryParse(name.Substring(0, 6), out projectId);

                // CreationTime holds the file's last-write time in UTC.
                result.Add(new CapturedPanorama { Name = name, ProjectId = projectId, CreationTime = File.GetLastWriteTimeUtc(filePath) });
            }
            return result;
        }

        public byte[] LoadCapturedPanorama(string name)
        {
            return FileSystem.ReadFileBytes(GetFilePath(name));
        }

        public void DeleteCapturedPanorama(string name)
        {
            FileSystem.DeleteFile(GetFilePath(name));
        }

        /// <summary>
        /// Starts a chooser for an ACTION_SEND intent with the JPEG and the message; false when the
        /// file is missing or the intent fails.
        /// </summary>
        public bool ShareCapturedPanorama(CapturedPanorama panorama, string message)
        {
            string filePath = GetFilePath(panorama.Name);
            // Returns false in the editor, or when the file is missing, before any Java class is
            // touched.
            if (!File.Exists(filePath) || Application.isEditor)
            {
                return false;
            }

            try
            {
                AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
                AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
                intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
                AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
                AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + filePath);
                intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
                if (!string.IsNullOrEmpty(message))
                {
                    intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), message);
                }
                intentObject.Call<AndroidJavaObject>("setType", "image/jpeg");
                // The chooser title is the panorama's name.
                AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, panorama.Name);
                AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
                currentActivity.Call("startActivity", chooser);

                Monitoring.Report.NavShareCapturedPanorama();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception from the JNI calls is logged with the path and makes the method
                // return false.
                Log.Error(ex, "Sharing panorama failed: {0}", filePath);
                return false;
            }
        }
    }
}
