/*
 * Switches the viewer into automatic rotation once the user has left the controls alone for long
 * enough. The wait grows with how long the user has been interacting, from 2 up to 30 seconds.
 * Each frame, movement or dragging adds to the usage time and resets the idle time; otherwise the
 * idle time grows. Rotation is switched on once idle time reaches usage time. Stop turns rotation
 * off and pushes the idle clock negative.
 */
using UnityEngine;
using QUARALIX.GALVEFEN_App.VR.Scripts;

namespace QUARALIX.GALVEFEN_App.UI.UIComponents
{
    public class ViewerIdleRotator : MonoBehaviour
    {
        public TouchMovementInput MovementInput;

        private const float AUTO_ROTATION_SPEED = 2f;

        private const float MIN_CONTROL_IDLE_TIME = 2f;
        private const float MAX_CONTROL_IDLE_TIME = 30f;  

        private float currentIdleTime = 0f; //Current total idling time
        private float totalUsageTime = MIN_CONTROL_IDLE_TIME; //Current time that the user already hält the view control and draged (usage)
        
        void Update()
        {
            if (MovementInput != null)
            {
                if (MovementInput.bMove || MovementInput.DragDelta.magnitude > 0)
                {
                    // Usage time only grows and is capped at 30 s. Example: after 5 s of dragging
                    // it is 2 + 5 = 7, so rotation resumes after 7 s without input.
                    totalUsageTime = Mathf.Min(totalUsageTime + Time.deltaTime, MAX_CONTROL_IDLE_TIME);
                    currentIdleTime = 0;
                }
                else
                {
                    currentIdleTime = Mathf.Min(currentIdleTime + Time.deltaTime, MAX_CONTROL_IDLE_TIME);
                }

                // This class only ever switches rotation on; Stop is its only place that sets the
                // speed to zero.
                if (currentIdleTime >= totalUsageTime)
                {
                    MovementInput.AutoRotationSpeed = AUTO_ROTATION_SPEED;
                }
            }
        }

        public void Stop(int minSeconds)
        {
            MovementInput.AutoRotationSpeed = 0;
            // A negative idle time adds minSeconds to the wait. Example: Stop(5) with a usage time
            // of 2 restarts rotation after 7 idle seconds.
            currentIdleTime = -minSeconds;
        }
    }
}
