using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace QUARALIX.GALVEFEN_App.UI.UIComponents
{
    /// <summary>
    /// Shows the map of the floor the viewer is on and places a marker at the viewer's x/z
    /// position within the model's room bounds.
    /// </summary>
    public class Minimap : MonoBehaviour
    {
        [SerializeField]
        private Image imgMap;
        [SerializeField]
        private RectTransform marker;

        private Transform viewer;
        private Bounds modelRoomBounds;
        private List<KeyValuePair<float, Sprite>> spritesByFloorHeight;

        public void Initialize(Transform viewer, Bounds modelRoomBounds, List<KeyValuePair<float, Sprite>> spritesByFloorHeight)
        {
            this.viewer = viewer;
            this.modelRoomBounds = modelRoomBounds;
            this.spritesByFloorHeight = spritesByFloorHeight;
            UpdateMap();
        }

        private void Update()
        {
            UpdateMap();
        }

        /// <summary>
        /// The floor is the highest one at or below the viewer; below all floors the lowest is used.
        /// </summary>
        private void UpdateMap()
        {
            if (viewer == null || spritesByFloorHeight == null || spritesByFloorHeight.Count == 0)
            {
                return;
            }

            Vector3 position = viewer.position;
            Sprite floorSprite = spritesByFloorHeight[0].Value;
            foreach (KeyValuePair<float, Sprite> floor in spritesByFloorHeight)
            {
                if (floor.Key <= position.y)
                    floorSprite = floor.Value;
            }
            imgMap.sprite = floorSprite;

            Vector3 min = modelRoomBounds.min;
            Vector3 size = modelRoomBounds.size;
            float x = size.x > 0 ? Mathf.Clamp01((position.x - min.x) / size.x) : 0.5f;
            float z = size.z > 0 ? Mathf.Clamp01((position.z - min.z) / size.z) : 0.5f;
            Rect mapRect = imgMap.rectTransform.rect;
            marker.anchoredPosition = new Vector2((x - 0.5f) * mapRect.width, (z - 0.5f) * mapRect.height);
        }
    }
}
