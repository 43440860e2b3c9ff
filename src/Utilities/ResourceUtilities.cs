/*
 * Turns raw image bytes into Unity textures or centred sprites; BytesToAsset dispatches on the
 * requested type to the two converters and throws NotImplementedException for any other type.
 */
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.Utilities
{
    public static class ResourceUtilities
    {
        public static T BytesToAsset<T>(byte[] data, string name) where T : UnityEngine.Object
        {
            if (typeof(T) == typeof(Texture2D))
            {
                return BytesToTexture2D(data, name) as T;
            }
            else if (typeof(T) == typeof(Sprite))
            {
                Texture2D texture = BytesToTexture2D(data, name);
                return Texture2DToSprite(texture) as T;
            }

            throw new System.NotImplementedException("BytesToAsset is not implemented for Type: " + typeof(T).FullName);
        }

        public static Texture2D BytesToTexture2D(byte[] data, string name)
        {
            if (data == null)
            {
                return null;
            }
        
            // The 1x1 size is a placeholder; LoadImage resizes the texture to the dimensions of
            // the decoded PNG or JPG data.
            Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
            texture.LoadImage(data);
            texture.name = name;
            return texture;
        }

        public static Sprite Texture2DToSprite(Texture2D texture)
        {
            if (texture == null)
            {
                return null;
            }

            // The sprite covers the whole texture, and its pivot sits at the centre.
            return Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }
    }
}
