/*
 * Holds the visual theme (colors, logo and link settings) applied to the app, and falls back to an
 * embedded default when none is set. LoadTheme applies a theme config cached in LocalDataStore at
 * once when one exists. It then starts one coroutine that refreshes the config from the server
 * when it is missing or older than the cache time, stores the result, waits for the logo download
 * and applies the theme. loaderCoroutine and loadingThemeName together track the single load in
 * progress. A request for another theme aborts that load, and so does ClearTheme.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QUARALIX.GALVEFEN_App.DataAccess;
using QUARALIX.GALVEFEN_App.Utilities;

namespace QUARALIX.GALVEFEN_App.BusinessLogic
{
    public class PresentationManager : ManagerBase
    {
        #region ClassMembers
        public static PresentationManager Instance { get; private set; }

        /// <summary>
        /// Non-null while DownloadThemeAsync is running; IsLoading reads it.
        /// </summary>
        private Coroutine loaderCoroutine;
        /// <summary>
        /// Name of the theme the running coroutine may apply; a download result is applied only if
        /// its name still matches this.
        /// </summary>
        private string loadingThemeName;

        private PresentationData _Theme;

        private readonly ClassLogger Log = new ClassLogger(typeof(PresentationManager));
        #endregion

        #region PublicInterface
        /// <summary>
        /// Theme values as read by the UI; CreatePresentationData fills them from a
        /// ThemeConfigModel.
        /// </summary>
        public class PresentationData
        {
            public PresentationData(string themeName) : base() 
            {
                ThemeName = themeName;
            }

            public string ThemeName { get; private set; }

            public bool IsUnloading { get; private set; }

            public Color CIColor = Color.gray;
            public Color ComplementaryCIColor = Color.white;

            public Color DefaultColor = Color.black;
            public Color ComplementaryDefaultColor = Color.gray;

            public Color HighlightColor = Color.black;
            public Color ComplementaryHighlightColor = Color.white;

            public Color LowlightColor = Color.gray;
            public Color ComplementaryLowlightColor = Color.white;

            public string LogoResourceAssetName = null;
            private Sprite logoResourceAsset = null;
            public WebAsset<Sprite> LogoWebAsset = null;

            public string ProjectListTitle;
            public string PanoShareMessage;

            public bool BrowseWebsiteInApp;
            public string WebsiteURL;

            public bool BrowseCatalogInApp;
            public string CatalogURL;
            public string CatalogLinkText;

            public bool BrowseMyHouseURLInApp;
            public string MyHouseURL;
            public string MyHouseLinkText;

            /// <summary>
            /// Sources are tried in order: a cached sprite, a Resources asset by name, then the web
            /// asset. When none is set the callback is never called, and a null callback does
            /// nothing.
            /// </summary>
            public void RequestLogo(Action<Sprite> callback)
            {
                if (callback == null)
                {
                    return;
                }
                else if (logoResourceAsset != null)
                {
                    callback(logoResourceAsset);
                }
                else if (!String.IsNullOrEmpty(LogoResourceAssetName))
                {
                    ResourceManager.Instance.LoadResource<Sprite>(LogoResourceAssetName, callback);
                }
                else if (LogoWebAsset != null)
                {
                    LogoWebAsset.LoadAsync(true, callback);
                }
            }

            /// <summary>
            /// Only sets the flag; the Theme setter calls this on the theme it replaces.
            /// </summary>
            public void Unload()
            {
                IsUnloading = true;
            }
        }

        public PresentationManager()
        {
            if (PresentationManager.Instance != null)
            {
                throw new System.Exception("PresentationManager constructor called but Singleton is already set!");
            }
            PresentationManager.Instance = this;
        }

        private void OnDestroy()
        {
            // A later instance, e.g. after a scene reload, can then set the singleton again.
            if (PresentationManager.Instance == this)
            {
                PresentationManager.Instance = null;
            }
        }

        public bool IsLoading
        {
            get
            {
                return loaderCoroutine != null;
            }
        }

        public PresentationData Theme
        {
            get
            {
                // When no theme is set, callers get the embedded default instead of null;
                // IsCustomized tells the two cases apart.
                return _Theme != null ? _Theme : EmbeddedThemes.DefaultTheme;
            }
            private set
            {
                // Assigning the current theme again does nothing, so it is neither unloaded nor
                // logged.
                if (_Theme == value)
                {
                    return;
                }

                Log.Info("Applying Theme: {0}", value != null ? value.ThemeName : "<null>");

                if (_Theme != null)
                {
                    _Theme.Unload();
                    _Theme = null;
                }
                _Theme = value;
            }
        }

        public bool IsCustomized
        {
            get
            {
                return this._Theme != null;
            }
        }

        /// <summary>
        /// Company themes are named "C" plus the id, so id 42 loads theme "C42"; an id of 0 or less
        /// clears the theme.
        /// </summary>
        public void LoadCompanyTheme(int activeCompanyId)
        {
            if (activeCompanyId > 0)
            {
                LoadTheme("C" + activeCompanyId);
            }
            else
            {
                ClearTheme();
            }
        }

        public void LoadTheme(string themeName)
        {
            // A load of a different theme is stopped. A running load of the same name continues,
            // and no second coroutine is started below.
            if (IsLoading && loadingThemeName != themeName)
            {
                AbortLoader();
            }

            if (string.IsNullOrEmpty(themeName))
            {
                ClearTheme();
                return;
            }
            else if (_Theme != null && _Theme.ThemeName != themeName)
            {
                ClearTheme();
            }

            ThemeConfigModel localThemeConfig = GetLocalThemeConfig(themeName);
            // Applies the cached config at once, so the UI shows the theme before any download;
            // when the same theme is already applied, _Theme is kept.
            if (localThemeConfig != null && _Theme == null)
            {
                this.Theme = CreatePresentationData(localThemeConfig);
            }

            loadingThemeName = themeName;
            if (!IsLoading)
            {
                loaderCoroutine = StartCoroutine(DownloadThemeAsync(themeName, localThemeConfig));
            }
        }
        #endregion

        #region Helpers
        private void AbortLoader()
        {
            if (loaderCoroutine != null)
            {
                this.StopCoroutine(loaderCoroutine);
            }
            EndOfLoading();
        }

        private void EndOfLoading()
        {
            this.loadingThemeName = null;
            this.loaderCoroutine = null;
        }

        private IEnumerator DownloadThemeAsync(string themeName, ThemeConfigModel themeConfig)
        {
            // Waits one frame so that StartCoroutine has returned and loaderCoroutine is assigned
            // before this body can call EndOfLoading. Without it, a load that ends without waiting
            // would leave loaderCoroutine set and IsLoading true.
            yield return null;
            bool isNewTheme = false;

            // First Request Theme Properties from server
            if (themeConfig == null || themeConfig.LastUpdated < DateTime.UtcNow.AddMinutes(-(Config.bIsDevelopmentConfig ? Config.WEBASSETS_CACHE_TIME_MINUTES_DEV : Config.WEBASSETS_CACHE_TIME_MINUTES)))
            {
                // The config is fetched when nothing is cached or its LastUpdated is older than
                // the cache time; with a 60-minute cache, a config updated 90 minutes ago is
                // fetched again.
                bool bIsLoading = true;

                this.Service.RequestWebAssetJson<ThemeConfigModel>(
                    "themefiles",
                    themeName,
                    result =>
                    {
                        bIsLoading = false;
                        // A fetched config counts as new when there was no cached one or its
                        // themeVersion differs.
                        isNewTheme = themeConfig == null || themeConfig.themeVersion != result.themeVersion;

                        themeConfig = result;
                        // The time stamp restarts the cache period, and the stored copy is what
                        // GetLocalThemeConfig finds on the next LoadTheme.
                        themeConfig.LastUpdated = DateTime.UtcNow;
                        this.LocalDataStore.AddTheme(themeConfig);
                    },
                    (error, args) =>
                    {
                        // On error, the cached config, possibly null, is used as it is.
                        bIsLoading = false;
                    }
                );

                yield return new WaitUntil(() => !bIsLoading);
            }

            // With an unchanged version and a theme already applied, for example from the cache in
            // LoadTheme, nothing is rebuilt.
            if (!isNewTheme && IsCustomized)
            {
                // Already Applied some Theme before and don't need to load updated information
                EndOfLoading();
                yield break;
            }

            // Update PresentationData
            if (themeConfig != null)
            {
                WebAsset<Sprite> logo = CreateLogoWebAsset(themeConfig);

                // The sprite callback is empty, so this only starts the download; the wait below
                // holds the coroutine until it ends.
                logo.LoadAsync(cancelIfNotDownloading: !isNewTheme, callback: sprite =>
                {
                });
                yield return new WaitUntil(() => !logo.IsDownloading);

                // The result is applied only when its name still matches the theme being loaded.
                if (themeConfig.themeName == this.loadingThemeName)
                {
                    // Store Theme as currently used presentation
                    this.Theme = CreatePresentationData(themeConfig, logo);
                }
            }
            else
            {
                // There is no config from the cache or the server, so the theme falls back to the
                // default.
                ClearTheme();
            }

            EndOfLoading();
        }

        private WebAsset<Sprite> CreateLogoWebAsset(ThemeConfigModel themeConfig)
        {
            // Logos come from the same "themefiles" folder as the theme configs.
            return ResourceManager.Instance.CreateWebAsset<Sprite>("themefiles", themeConfig.logoFileName);
        }

        private PresentationData CreatePresentationData(ThemeConfigModel theme)
        {
            return CreatePresentationData(theme, CreateLogoWebAsset(theme));
        }

        private PresentationData CreatePresentationData(ThemeConfigModel theme, WebAsset<Sprite> logo)
        {
            PresentationData result = new PresentationData(theme.themeName);

            // Each color is parsed from an HTML color string in the config, such as "#336699".
            ColorUtility.TryParseHtmlString(theme.ciColor, out result.CIColor);
            ColorUtility.TryParseHtmlString(theme.complementaryCIColor, out result.ComplementaryCIColor);

            ColorUtility.TryParseHtmlString(theme.defaultColor, out result.DefaultColor);
            ColorUtility.TryParseHtmlString(theme.complementaryDefaultColor, out result.ComplementaryDefaultColor);

            ColorUtility.TryParseHtmlString(theme.highlightColor, out result.HighlightColor);
            ColorUtility.TryParseHtmlString(theme.complementaryHighlightColor, out result.ComplementaryHighlightColor);

            ColorUtility.TryParseHtmlString(theme.lowlightColor, out result.LowlightColor);
            ColorUtility.TryParseHtmlString(theme.complementaryLowlightColor, out result.ComplementaryLowlightColor);

            result.ProjectListTitle = theme.projectListTitle;
            result.PanoShareMessage = theme.panoShareMessage;
            result.LogoWebAsset = logo;
            result.BrowseWebsiteInApp = theme.bBrowseWebsiteInApp;
            result.WebsiteURL = theme.websiteURL;
            result.BrowseCatalogInApp = theme.bBrowseCatalogInApp;
            result.CatalogURL = theme.catalogURL;
            result.CatalogLinkText = theme.catalogLinkText;
            result.BrowseMyHouseURLInApp = theme.bBrowseMyHouseInApp;
            result.MyHouseURL = theme.myHouseURL;
            result.MyHouseLinkText = theme.myHouseLinkText;

            return result;
        }

        public void ClearTheme()
        {
            // Also stops a running download, so it can neither apply nor clear a later theme.
            this.Theme = null;
            AbortLoader();
        }

        /// <summary>
        /// Returns the first cached config with that name, or null when none is cached.
        /// </summary>
        private ThemeConfigModel GetLocalThemeConfig(string themeName)
        {
            // Take saved Theme Config from Memory
            return (from t in this.LocalDataStore.Themes
                                                   where t.themeName == themeName
                                                   select t).FirstOrDefault();
        }
        #endregion
    }
}
