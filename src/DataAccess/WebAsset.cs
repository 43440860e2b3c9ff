using System;
using System.Collections.Generic;
using System.IO;
using QUARALIX.GALVEFEN_App.Utilities;

namespace QUARALIX.GALVEFEN_App.DataAccess
{
    /// <summary>
    /// A file of the web assets (e.g. a theme logo), cached under Config.WebAssetsDirectoryPath and
    /// downloaded again once the cached copy is older than the cache time.
    /// </summary>
    public class WebAsset<T> where T : UnityEngine.Object
    {
        private readonly ClassLogger Log = new ClassLogger(typeof(WebAsset<T>));
        private readonly FileSystemAccess fileSystem;
        private readonly ServiceAccess service;
        private readonly string folderName;
        private readonly string fileName;
        private readonly List<Action<T>> pendingCallbacks = new List<Action<T>>();

        public WebAsset(FileSystemAccess fileSystem, ServiceAccess service, string folderName, string fileName)
        {
            this.fileSystem = fileSystem;
            this.service = service;
            this.folderName = folderName;
            this.fileName = fileName;
        }

        /// <summary>
        /// True from the moment a download starts until it ends.
        /// </summary>
        public bool IsDownloading { get; private set; }

        private string CacheFilePath
        {
            get { return Config.WebAssetsDirectoryPath + folderName + "/" + fileName; }
        }

        private bool IsCacheExpired
        {
            get
            {
                int minutes = Config.bIsDevelopmentConfig ? Config.WEBASSETS_CACHE_TIME_MINUTES_DEV : Config.WEBASSETS_CACHE_TIME_MINUTES;
                return File.GetLastWriteTimeUtc(CacheFilePath) < DateTime.UtcNow.AddMinutes(-minutes);
            }
        }

        /// <summary>
        /// Hands the asset to the callback: from the cache when a copy is there and either
        /// cancelIfNotDownloading is set or the copy is still fresh; otherwise after a download,
        /// falling back to the cached copy (or null) when the download fails. A call during a
        /// download waits for it.
        /// </summary>
        public void LoadAsync(bool cancelIfNotDownloading, Action<T> callback)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                if (callback != null) callback(null);
                return;
            }

            if (callback != null)
                pendingCallbacks.Add(callback);

            if (IsDownloading)
                return;

            byte[] cached = fileSystem.ReadFileBytes(CacheFilePath);
            if (cached != null && (cancelIfNotDownloading || !IsCacheExpired))
            {
                Deliver(cached);
                return;
            }

            IsDownloading = true;
            service.RequestWebAssetFile(folderName, fileName,
                bytes =>
                {
                    fileSystem.WriteFileBytes(bytes, CacheFilePath);
                    IsDownloading = false;
                    Deliver(bytes);
                },
                (error, errorParams) =>
                {
                    Log.Warning("Web asset download failed: {0}/{1} ({2})", folderName, fileName, error);
                    IsDownloading = false;
                    Deliver(cached);
                });
        }

        private void Deliver(byte[] bytes)
        {
            T asset = ResourceUtilities.BytesToAsset<T>(bytes, fileName);
            Action<T>[] callbacks = pendingCallbacks.ToArray();
            pendingCallbacks.Clear();
            foreach (Action<T> callback in callbacks)
                callback(asset);
        }
    }
}
