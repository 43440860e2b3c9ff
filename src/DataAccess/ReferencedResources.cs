/*
 * Gives static access, by name, to sprites assigned to the most recently awakened instance.
 */
using UnityEngine;
using System.Linq;

namespace QUARALIX.GALVEFEN_App.DataAccess
{
    public class ReferencedResources : MonoBehaviour
    {
        [SerializeField]
        private Sprite[] sprites = null;

        private static ReferencedResources _Instance = null;

        private void Awake()
        {
            _Instance = this;
        }

        public static Sprite GetSprite(string name)
        {
            // Needs an instance whose Awake has run; the first sprite with a matching name is
            // returned, or null when none matches.
            if (_Instance.sprites != null)
            {
                return _Instance.sprites.Where(
                    img => img.name == name)
                    .FirstOrDefault();
            }
            else
            {
                return null;
            }
        }
    }
}
