// Stand-in for Unity's LayerMask: layer names to numbers; the project's own layers take the free user layers (8-31) as first named.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct LayerMask
    {
        private static readonly List<string> layers = new List<string>
        {
            "Default", "TransparentFX", "Ignore Raycast", string.Empty, "Water", "UI", string.Empty, string.Empty
        };

        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName))
                return -1;
            int index = layers.IndexOf(layerName);
            if (index >= 0)
                return index;
            if (layers.Count == 32)
                return -1;
            layers.Add(layerName);
            return layers.Count - 1;
        }
    }
}
