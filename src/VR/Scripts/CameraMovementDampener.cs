/*
 * Makes the camera track this object exactly in the horizontal plane while its height eases toward
 * the object's height plus the camera's starting local height. Rising eases slower than falling,
 * and the SmoothDamp velocity carries over between frames.
 */
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.VR.Scripts
{
    public class CameraMovementDampener : MonoBehaviour
    {
        #region -- Members --

        [SerializeField] private GameObject cameraGameObject;

        private float smoothTimeUp = 0.28f;
        private float smoothTimeDown = 0.23f;

        private float cameraRelativePositionY;
        private float currCameraPositionY;
        private float velocityY;

        #endregion

        #region -- Methods --

        // Use this for initialization
        private void Start()
        {
            // Captured once, so later changes to the camera's local height are ignored; the
            // camera's world height seeds the smoothing.
            cameraRelativePositionY = cameraGameObject.transform.localPosition.y;
            currCameraPositionY = cameraGameObject.transform.position.y;
        }

        // Update is called once per frame
        private void LateUpdate()
        {
            // Running in LateUpdate lets the target use this frame's final object position.
            float cameraDestinationPositionY = transform.position.y + cameraRelativePositionY;

            float smoothTime = (cameraDestinationPositionY > currCameraPositionY ) ? smoothTimeUp : smoothTimeDown ;

            currCameraPositionY = Mathf.SmoothDamp(currCameraPositionY, cameraDestinationPositionY, ref velocityY, smoothTime);

            // The x and z values come from this object, so any horizontal local offset of the
            // camera is dropped.
            cameraGameObject.transform.position = new Vector3(transform.position.x, currCameraPositionY, transform.position.z);
        }

        #endregion
    }
}
