/*
 * Moves a cursor object with the mouse and relays its trigger contacts to VRInputModule. Update
 * repositions it each frame and publishes its position. Trigger events track the last collider
 * touched, and a left click submits that collider's object.
 */
using QUARALIX.GALVEFEN_App.UI.Scripts;
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    [AddComponentMenu("UI/Extensions/VR Cursor")]
    public class VRCursor : MonoBehaviour
    {
        public float xSens;
        public float ySens;

        private Collider currentCollider;

        // Update is called once per frame
        void Update()
        {
            // Move the cursor
            var currentPos = new Vector3();
            currentPos.x = Input.mousePosition.x * xSens;
            // Mouse pixels are scaled by the sensitivities and y is shifted down by one. With both
            // sensitivities at 0.01, a mouse at (200, 100) gives (2, 0).
            currentPos.y = Input.mousePosition.y * ySens - 1;
            currentPos.z = transform.position.z;
            transform.position = currentPos;
            VRInputModule.cursorPosition = transform.position;

            // Check for clicks
            if(Input.GetMouseButtonDown(0) && currentCollider)
            {
                VRInputModule.PointerSubmit(currentCollider.gameObject);
            }
        }

        void OnTriggerEnter(Collider other)
        {
            VRInputModule.PointerEnter(other.gameObject);
            currentCollider = other;
        }

        void OnTriggerExit(Collider other)
        {
            VRInputModule.PointerExit(other.gameObject);
            currentCollider = null;
        }
    }
}
