/*
 * Walks the character forward in the VR view while the head is tilted down within a set range, if
 * look-to-walk is on, or otherwise while Fire1 is held; a quick double press of Fire1 respawns at
 * the start point.
 */
using UnityEngine;

namespace QUARALIX.GALVEFEN_App.VR.Scripts
{
	[RequireComponent(typeof(CharacterController))]
	public class VRMovementHandler : MovementHandlerBase
    {
		[SerializeField]
		private bool useLookToWalk;

		protected override void Start()
		{
			base.Start ();
		}

		protected override void Update()
		{
			base.Update ();

			if (Input.GetButtonDown ("Fire1"))
			{
				this.HandleRespawnInput ();
			}

			// eulerAngles.x runs 0..360 and grows when looking down, so 20..55 means tilted
			// downward; tilting up gives values near 360 and does not walk.
			if (useLookToWalk && this.viewerCamera.eulerAngles.x >= 20 && this.viewerCamera.eulerAngles.x < 55)
            {
                this.Move();
            }
            else if (Input.GetButton ("Fire1"))
            {
                this.Move();
            }
        }
	}
}
