/*
 * Shows a HUD canvas at start when VRHUDEnabled is set, adds up how far this object travels, and
 * fades the canvas out once the total passes minMovementDistance.
 */
using System.Collections;
using UnityEngine;


namespace QUARALIX.GALVEFEN_App.VR.Scripts
{
    public class VRHUD : MonoBehaviour
    {
        [SerializeField]
        private Canvas vrHUD;
        private CanvasGroup vrHUDCanvasGroup;

        private float distanceMoved;
        private Vector3 lastPosition;

        public float minMovementDistance = 1.0f; //(meters)

        private WaitForSeconds wait_FadeOut = new WaitForSeconds(0.1f);

        public bool VRHUDEnabled { get; set; }

        private void Start()
        {
            // VRHUDEnabled has to be set before Start for the HUD to be shown at all.
            this.vrHUD.gameObject.SetActive(this.VRHUDEnabled);

            lastPosition = this.gameObject.transform.position;
            this.vrHUDCanvasGroup = this.vrHUD.GetComponent<CanvasGroup>();
        }

        private void FixedUpdate()
        {
            if (!VRHUDEnabled)
            {
                return;
            }

            // This sums the path length, not the straight-line distance, and the total is never
            // reset.
            this.distanceMoved += Vector3.Distance(this.lastPosition, this.gameObject.transform.position);
            this.lastPosition = this.gameObject.transform.position;
            
            if (distanceMoved > minMovementDistance)
            {
                // Clearing the flag stops further checks, so the fade coroutine starts only once.
                this.VRHUDEnabled = false;
                this.StartCoroutine(CloseHUD());
            }
        }

        private IEnumerator CloseHUD()
        {
            while (this.vrHUDCanvasGroup.alpha > 0.0f)
            {
                yield return wait_FadeOut;
                // Alpha drops by 0.2 every 0.1 s, so a fully opaque HUD is gone in about half a
                // second.
                this.vrHUDCanvasGroup.alpha -= 0.2f;
            }

            this.vrHUD.gameObject.SetActive(false);
        }
    }
}
