/*
 * Turns the panorama camera itself from the same kind of TouchMovementInput the walking handler
 * uses, applying both yaw and pitch to its local rotation and never moving it. Drags take
 * precedence over auto-rotation, and each consumed value is applied once.
 */
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.VR.Scripts
{
	[RequireComponent(typeof(Camera))]
	public class TouchPanoMovementHandler : MonoBehaviour
	{
		private Camera		viewerCamera;
		private float		touchRotationSpeed = 5f;

		public TouchMovementInput MovementInput { get; set; }

		public void Start()
		{
			this.viewerCamera = this.GetComponent<Camera>();
		}

		public void Update()
		{
			if (this.MovementInput == null)
			{
				return;
			}

			if (this.MovementInput.DragDelta != Vector2.zero)
			{
				this.Rotate();
			}
			else if (this.MovementInput.AutoRotationSpeed != 0)
			{
				this.AutoRotate();
			}
		}

		private void Rotate()
		{
			Vector2 dragDelta = this.MovementInput.ConsumeDragDelta;
			float deltaX = dragDelta.y * Time.deltaTime * this.touchRotationSpeed;
			// Horizontal drag changes yaw and vertical drag changes pitch, both scaled by
			// deltaTime and the speed of 5.
			float deltaY = dragDelta.x * Time.deltaTime * this.touchRotationSpeed;

			Vector3 localRotation = this.viewerCamera.transform.localRotation.eulerAngles;

			// Pitch is taken as -180..180 first, so a drag past the upper limit stays up there.
			float currentXRotation = this.ClampAngle(Mathf.DeltaAngle(0, localRotation.x) - deltaX, -80.0f, 80.0f);
			// Yaw has no limit, so the view can turn all the way around.
			float currentYRotation = localRotation.y + deltaY;

			this.viewerCamera.transform.localRotation = Quaternion.Euler(currentXRotation, currentYRotation, 0);
		}

		private void AutoRotate()
		{
			float autoRotationSpeed = this.MovementInput.ConsumeAutoRotationSpeed;
			float deltaY = autoRotationSpeed * Time.deltaTime;

			Vector3 localRotation = this.viewerCamera.transform.localRotation.eulerAngles;
			// Yaw spins while pitch eases back toward level at the same rate.
			float currentXRotation = Mathf.MoveTowardsAngle(localRotation.x, 0, autoRotationSpeed * Time.deltaTime);
			float currentYRotation = localRotation.y + deltaY;

			this.viewerCamera.transform.localRotation = Quaternion.Euler(currentXRotation, currentYRotation, 0);
		}

		private float ClampAngle(float angle, float min, float max)
		{
			if (angle < 90 || angle > 270)
			{       // if angle in the critic region...
				if (angle > 180) angle -= 360;  // convert all angles to -180..+180
				if (max > 180) max -= 360;
				if (min > 180) min -= 360;
			}
			// With the ±80 limits, 85 becomes 80 and -85 becomes -80, which is returned as 280.
			angle = Mathf.Clamp(angle, min, max);
			if (angle < 0) angle += 360;  // if angle negative, convert back to 0..360
			return angle;
		}

		public void Reset()
		{
			// Called by PanoramaSceneScript after each skybox change; it faces the camera 90°
			// around the vertical axis and levels it, using the camera found in Start.
			this.viewerCamera.transform.localRotation = Quaternion.Euler(0.0f, 90.0f, 0.0f);
		}
	}
}
