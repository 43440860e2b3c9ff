// Stand-in for Unity's Resources, ResourceRequest and TextAsset: reads the files in Engine.ResourcesPath
// (TextAsset from text files, Texture2D/Sprite from images, named blank Material/Shader from .mat/.shader files).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        internal TextAsset(byte[] bytes)
        {
            this.bytes = bytes;
        }

        public byte[] bytes { get; private set; }

        public string text
        {
            get
            {
                using (var reader = new StreamReader(new MemoryStream(bytes), System.Text.Encoding.UTF8, true))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }

    public static class Resources
    {
        private static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg" };
        private static readonly string[] TextExtensions = { "", ".txt", ".csv", ".bytes", ".json" };
        private static readonly Dictionary<(string, Type), Object> loaded = new Dictionary<(string, Type), Object>();

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        public static T Load<T>(string path) where T : Object
        {
            return (T)Load(path, typeof(T));
        }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (loaded.TryGetValue((path, systemTypeInstance), out Object cached) && cached != null)
            {
                return cached;
            }
            string folder = Path.Combine(Engine.ResourcesPath, Path.GetDirectoryName(path) ?? string.Empty);
            string name = Path.GetFileName(path);
            if (!Directory.Exists(folder))
            {
                return null;
            }
            foreach (string file in Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal))
            {
                string extension = Path.GetFileName(file) == name ? string.Empty
                    : Path.GetFileNameWithoutExtension(file) == name ? Path.GetExtension(file).ToLowerInvariant() : null;
                Object asset = extension == null ? null : Read(file, extension, systemTypeInstance);
                if (asset != null)
                {
                    asset.name = name;
                    loaded[(path, systemTypeInstance)] = asset;
                    return asset;
                }
            }
            return null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return new ResourceRequest(Load<T>(path));
        }

        /// <summary>
        /// Clears the whole cache, so a later Load makes a new object even for an asset still held,
        /// while Unity unloads only unreferenced assets; the returned operation is already done.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets()
        {
            loaded.Clear();
            GC.Collect();
            return new ResourceRequest(null);
        }

        private static Object Read(string file, string extension, Type type)
        {
            if (ImageExtensions.Contains(extension) && (type.IsAssignableFrom(typeof(Texture2D)) || type == typeof(Sprite)))
            {
                var texture = new Texture2D(1, 1);
                if (!texture.LoadImage(File.ReadAllBytes(file)))
                {
                    return null;
                }
                return type == typeof(Sprite) ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f)) : texture;
            }
            // The file is not read, so the material is blank with no shader, unlike Unity, which
            // loads the saved properties.
            if (extension == ".mat" && type.IsAssignableFrom(typeof(Material)))
            {
                return new Material((Shader)null);
            }
            if (extension == ".shader" && type.IsAssignableFrom(typeof(Shader)))
            {
                return Shader.Find(Path.GetFileNameWithoutExtension(file));
            }
            if (TextExtensions.Contains(extension) && type.IsAssignableFrom(typeof(TextAsset)))
            {
                return new TextAsset(File.ReadAllBytes(file));
            }
            return null;
        }
    }

    /// <summary>A Resources.LoadAsync request; the asset is read at once, so it is done when returned.</summary>
    public class ResourceRequest : AsyncOperation
    {
        internal ResourceRequest(Object asset)
        {
            this.asset = asset;
            Complete();
        }

        public Object asset { get; private set; }
    }
}
