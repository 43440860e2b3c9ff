/*
 * Drives a CharacterController from touch input held in a shared TouchMovementInput object. Drags
 * turn the body left and right and tilt the camera up and down, an auto-rotation speed turns the
 * view and levels it, and a move flag walks forward through the base class's Move. The base Update
 * runs first, so its stuck check and respawn happen before any input is applied. Update does
 * nothing until MovementInput is set.
 */
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.VR.Scripts
{
	[RequireComponent(typeof(CharacterController))]
    public class TouchMovementHandler : MovementHandlerBase
    {
        public float touchRotationSpeed = 5f;

        public TouchMovementInput MovementInput { get; set; }

		protected override void Start()
		{
			base.Start ();
		}
        
		protected override void Update()
        {
			base.Update ();

			if (this.MovementInput == null)
			{
				return;
			}

            // A drag takes precedence; auto-rotation runs only in frames with no pending drag.
            if (this.MovementInput.DragDelta != Vector2.zero)
            {
                this.Rotate();
            }
            else if (this.MovementInput.AutoRotationSpeed != 0)
            {
                this.AutoRotate();
            }

            // bMove is read, not consumed, so walking continues every frame until whoever owns the
            // input clears it.
            if (this.MovementInput.bMove)
            {
                this.Move();
            }
        }

        private void Rotate()
        {
            // Consuming the delta makes each drag amount apply once. Example: delta (100, 20),
            // deltaTime 0.02 and speed 5 give 10° of yaw and a 2° change in tilt.
            Vector2 dragDelta = this.MovementInput.ConsumeDragDelta;
            float rotaionY = dragDelta.y * Time.deltaTime * this.touchRotationSpeed;
            float rotationX = dragDelta.x * Time.deltaTime * this.touchRotationSpeed;
            
            // Yaw turns the whole character, while pitch below turns only the child camera.
            this.character.transform.Rotate(new Vector3(0, 1, 0), rotationX);

            Vector3 localRotation = this.viewerCamera.transform.localRotation.eulerAngles;
            // Pitch is limited to ±40°. It is taken as -180..180 first, so a fast drag past the
            // upper limit stays up there.
            float currentXRotation = this.ClampAngle(Mathf.DeltaAngle(0, localRotation.x) - rotaionY, -40.0f, 40.0f);

            this.viewerCamera.transform.localRotation = Quaternion.Euler(currentXRotation, 0, 0);
        }

        private void AutoRotate()
        {
            float autoRotationSpeed = this.MovementInput.ConsumeAutoRotationSpeed;
            float rotationX = autoRotationSpeed * Time.deltaTime;

            this.character.transform.Rotate(new Vector3(0, 1, 0), rotationX);

            Vector3 localRotation = this.viewerCamera.transform.localRotation.eulerAngles;
            // Pitch eases back toward level at the same rate in degrees as the turn;
            // MoveTowardsAngle takes the short way across 0/360.
            float currentXRotation = Mathf.MoveTowardsAngle(localRotation.x, 0, autoRotationSpeed * Time.deltaTime);

            this.viewerCamera.transform.localRotation = Quaternion.Euler(currentXRotation, 0, 0);
        }



        /// <summary>
        /// Results are in 0..360 like eulerAngles. Example with -40..40: -50 is clamped to -40 and
        /// returned as 320, and 30 stays 30.
        /// </summary>
        private float ClampAngle(float angle, float min, float max)
        {
            if (angle < 90 || angle > 270)
            {       // if angle in the critic region...
                if (angle > 180) angle -= 360;  // convert all angles to -180..+180
                if (max > 180) max -= 360;
                if (min > 180) min -= 360;
            }
            angle = Mathf.Clamp(angle, min, max);
            if (angle < 0) angle += 360;  // if angle negative, convert back to 0..360
            return angle;
        }
    }

    /// <summary>
    /// Written by input code and read by a handler; each Consume property returns its value and
    /// resets it.
    /// </summary>
    public class TouchMovementInput
    {
        public bool bMove;
        public Vector2 DragDelta;
        public float AutoRotationSpeed;

        public bool ConsumeMove
        {
            get
            {
                bool consumedMove = this.bMove;
                this.bMove = false;
                return consumedMove;
            }
        }

        public Vector2 ConsumeDragDelta
        {
            get
            {
                Vector2 consumedDrag = this.DragDelta;
                this.DragDelta = Vector2.zero;
                return consumedDrag;
            }
        }

        /// <summary>
        /// Because it resets to zero, auto-rotation only continues while the value is set again
        /// every frame.
        /// </summary>
        public float ConsumeAutoRotationSpeed
        {
            get
            {
                float consumedAutoRotationSpeed = this.AutoRotationSpeed;
                this.AutoRotationSpeed = 0;
                return consumedAutoRotationSpeed;
            }
        }
    }
}
