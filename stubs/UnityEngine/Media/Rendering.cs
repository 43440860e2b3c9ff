// Stand-in for Unity's rendering objects (Camera, Material, Shader, Renderer, MeshRenderer, Light, RenderSettings,
// LightmapSettings): nothing is drawn; they keep the values set on them so callers can read them back.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static readonly Color32 Background = new Color32(49, 77, 121, 255);

        public float nearClipPlane = 0.3f;

        public bool RenderToCubemap(Cubemap cubemap)
        {
            cubemap.Fill(Background);
            return true;
        }
    }

    public class Shader : Object
    {
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public Material(Shader shader)
        {
        }

        public Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTexture = source.mainTexture;
            mainTextureScale = source.mainTextureScale;
            floats = new Dictionary<string, float>(source.floats);
        }

        public Color color { get; set; } = Color.white;
        public Texture mainTexture { get; set; }
        public Vector2 mainTextureScale { get; set; } = Vector2.one;

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }
    }

    public class Renderer : Component
    {
        private bool ownsMaterial;

        public int lightmapIndex { get; set; } = -1;
        /// <summary>A new renderer carries a blank material, as a prefab's or bundle's renderer carries its own.</summary>
        public Material sharedMaterial { get; set; } = new Material((Shader)null) { name = "Default-Material" };

        public Material material
        {
            get
            {
                if (!ownsMaterial && sharedMaterial != null)
                {
                    sharedMaterial = new Material(sharedMaterial) { name = sharedMaterial.name + " (Instance)" };
                    ownsMaterial = true;
                }
                return sharedMaterial;
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class Light : Behaviour
    {
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }

    public class LightmapData
    {
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = new LightmapData[0];
    }
}

namespace UnityEngine.Rendering
{
    /// <summary>Stand-in for Unity's UnityEngine.Rendering namespace, which src imports; ambient lighting modes.</summary>
    public enum AmbientMode { Skybox, Trilight, Flat, Custom }
}
