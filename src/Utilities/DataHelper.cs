/*
 * Small conversions for enum display names, cache expiry checks and 0–255 colour components.
 */
using System;
using QUARALIX.GALVEFEN_App.DataAccess;
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.Utilities
{
    public static class DataHelper
    {
        public static string GetProjectWalkthroughStyleName(ProjectWalkthroughStyle style)
        {
            string styleString = style.ToString();
            if (styleString.StartsWith("Style_"))
            {
                // Replace removes every occurrence of the prefix, not only the leading one.
                styleString = styleString.Replace("Style_", string.Empty);
            }
            return styleString;
        }

        public static bool IsCacheExpired(long lastUpdateUtcTicks, int cacheSeconds)
        {
            DateTime lastUpdateUtcTime = new DateTime(lastUpdateUtcTicks);
            // The ticks are read as a UTC time; with cacheSeconds 60, an update made 61 seconds
            // ago counts as expired and one made 59 seconds ago does not.
            return lastUpdateUtcTime.AddSeconds(cacheSeconds) < DateTime.UtcNow;
        }

        public static Color ColorFromRGBA(int r, int g, int b, int a = 255)
        {
            // Each component is clamped to 0..255 before scaling, so 300 gives 1.0 and 128 about
            // 0.502.
            return new Color((float)Mathf.Clamp(r, 0, 255) / 255, (float)Mathf.Clamp(g, 0, 255) / 255, (float)Mathf.Clamp(b, 0, 255) / 255, (float)Mathf.Clamp(a, 0, 255) / 255);
        }
    }
}
