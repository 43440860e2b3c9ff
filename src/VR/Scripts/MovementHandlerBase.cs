using UnityEngine;
using UnityEngine.AI;
using QUARALIX.GALVEFEN_App.Utilities;

namespace QUARALIX.GALVEFEN_App.VR.Scripts
{
    [RequireComponent(typeof(CharacterController))]

	public class MovementHandlerBase : MonoBehaviour
    {
		public float movementSpeed = 1.0f;								// (meters/sec)
		public float navmeshWalkBoundaryDistance = 0.5f;				// (meters)
		public int maxStuckTime = 4;									// (sec)
		public float respawnDoubletapTime = 0.2f;						// (sec)
		public MovementOutput MovementOutput = new MovementOutput();	// Movement Output of the Movement Handler

		private readonly ClassLogger Log = new ClassLogger(typeof(MovementHandlerBase));

		private float				lastTabTime;			// (time) used to check for doubletap
		protected CharacterController	character;				// character for checking collision.
		protected Transform				viewerCamera;			// player camera for checking forward falling direction.
		private Vector3				spawnPointPosition;		// position where the script start.
		private float?				stuckTime;				// (time) when the user left the nav mesh
		protected float				movementCollisionTime;	// (time) elapsed during noticeable collision
		private bool				bNavMeshEnabled = false;// true if navmesh is enabled
		protected bool				bRespawnInput;			// true if respawn was triggered.

		protected virtual void Start()
		{
			this.character = this.GetComponent<CharacterController>();
			this.viewerCamera = this.GetComponentInChildren<Camera>().gameObject.transform;
			this.spawnPointPosition = this.character.transform.position;
			// The movement mode is decided once, from the spawn point. If the spawn is not on a
			// NavMesh, the whole session moves by collision only.
			this.bNavMeshEnabled = this.MovesWithinNavMesh (this.spawnPointPosition, this.spawnPointPosition);

			if (this.bNavMeshEnabled)
			{
			}
		}
			
		protected virtual void Update()
		{
			if (!this.character.enabled)
			{
				return;
			}

			float time = Time.timeSinceLevelLoad;

			// stuckTime is only set in navmesh mode, so auto-respawn only happens there. Example:
			// viewer leaves the mesh at 10 s with maxStuckTime 4, so the respawn happens on the
			// first frame after 14 s.
			if (this.stuckTime != null && time > this.stuckTime + this.maxStuckTime)
			{
				this.Respawn("Auto Unstuck");
				return;
			}
		}

		protected bool HandleRespawnInput()
		{
			if (!this.character.enabled)
			{
				return false;
			}

			float time = Time.timeSinceLevelLoad;

			// This is the second tap of a double tap when it comes within respawnDoubletapTime of
			// the last recorded tap.
			if (time <= this.lastTabTime + this.respawnDoubletapTime)
			{
				this.Respawn("Player Doubletap");
				return true;
			}
			else
			{
				this.lastTabTime = time;
				return false;
			}
		}

		// Move based on Enable Settings Flag
		protected void Move()
		{
			if (!this.character.enabled)
			{
				return;
			}

			var before = this.character.transform.position;

			if (this.bNavMeshEnabled)
			{
				this.MoveByNavMesh();
			}
			else
			{
				this.MoveByCollision();
			}

			// Moving less than half the expected distance this frame counts as colliding. Example:
			// speed 1 m/s at 0.02 s/frame expects 0.02 m, so under 0.01 m counts.
			if ((this.character.transform.position - before).magnitude < this.movementSpeed * Time.deltaTime * 0.5f)
			{
				this.movementCollisionTime += Time.deltaTime;
			}
			else
			{
				this.movementCollisionTime = 0;
			}

			// for debug
			this.MovementOutput.MovmementCollisionTime = this.movementCollisionTime;
		}
		
		private void MoveByCollision()
		{
			Vector3 forward = viewerCamera.forward;
			character.SimpleMove(forward * movementSpeed);
		}

		private void MoveByNavMesh()
		{
			Vector3 playerPosition = character.transform.position;
			Vector3 forward = viewerCamera.forward;

			bool bWithinNavMesh = this.MovesWithinNavMesh (playerPosition, playerPosition);

			// start tracking time of moving off the NavMesh
			if (!bWithinNavMesh)
			{
				if (this.stuckTime == null)
				{
					this.Log.Warning ("Viewer has left the NavMesh at position: " + playerPosition);
					this.stuckTime = Time.timeSinceLevelLoad;
				}
			}
			else
			{
				this.stuckTime = null;
			}
				
			// Off the mesh, speed is tripled to help the viewer get back onto it.
			Vector3 moveAmount = forward * this.movementSpeed * (this.stuckTime != null ? 3 : 1);
			// The probe reaches navmeshWalkBoundaryDistance past this frame's step, so the viewer
			// stops that far short of the mesh edge. Example: 1 m/s, 0.02 s, 0.5 m gives a probe
			// 0.52 m ahead.
			Vector3 intendedMoveDestination = playerPosition + (moveAmount * Time.deltaTime) + (forward * this.navmeshWalkBoundaryDistance);

			// Off the mesh no probe finds an area, so the viewer moves back without one.
			if (this.stuckTime != null || this.MovesWithinNavMesh (playerPosition, intendedMoveDestination))
			{
				this.character.SimpleMove (moveAmount);
			}
		}

		private bool MovesWithinNavMesh(Vector3 position, Vector3 target)
		{
			NavMeshHit hit;
			// A ray blocked at the mesh edge still reports the area it started in, so it counts as
			// leaving the mesh; otherwise a nonzero area mask in the hit decides.
			return !NavMesh.Raycast (position, target, out hit, NavMesh.AllAreas) && hit.mask > 0;
		}

		private void Respawn(string reason)
		{
			this.Log.Info("Respawn from {0}: {1}", this.character.transform.position, reason);
			// Clearing the last tap keeps a third quick tap from counting as another double tap.
			this.lastTabTime = 0.0f;
			this.stuckTime = null;
			this.gameObject.transform.position = this.spawnPointPosition;
		}
    }

	public class MovementOutput
	{
		public float MovmementCollisionTime = 0; // (time) elapsed during noticeable collision
	}
}
