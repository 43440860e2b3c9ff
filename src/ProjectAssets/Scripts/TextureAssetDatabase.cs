/*
 * Loads the generated_texturelist text asset from Resources on first request and splits it into
 * one entry per line, accepting any newline style; the array is cached until Dispose clears it,
 * and the next request then loads it again.
 */
using System.Text.RegularExpressions;
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.ProjectAssets.Scripts
{
    public static class TextureAssetDatabase
    {
        private static string LINE_SPLIT_RE = @"\r\n|\n\r|\n|\r";

        private static string[] textureAssetPaths;

        public static string[] GetTextureAssetPaths()
        {
            if (textureAssetPaths == null)
            {
                LoadAssetListFile();
            }

            return textureAssetPaths;
        }

        private static void LoadAssetListFile()
        {
            TextAsset t = Resources.Load<TextAsset>("generated_texturelist");

            textureAssetPaths = Regex.Split(t.text, LINE_SPLIT_RE);
        }

        public static void Dispose()
        {
            textureAssetPaths = null;
        }
    }
}
