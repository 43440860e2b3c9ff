// Stand-in for Unity's physics and navigation (Physics, RaycastHit, Collider, CharacterController,
// UnityEngine.AI.NavMesh): no collision geometry exists, so casts hit nothing and movement is free.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            hitInfo = default(RaycastHit);
            return false;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    /// <summary>Moves its object without collisions; SimpleMove moves by the horizontal velocity times Time.deltaTime.</summary>
    public class CharacterController : Collider
    {
        public void SimpleMove(Vector3 speed)
        {
            if (enabled)
            {
                transform.position += new Vector3(speed.x, 0f, speed.z) * Time.deltaTime;
            }
        }
    }
}

namespace UnityEngine.AI
{
    public struct NavMeshHit
    {
        public int mask { get; internal set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = default(NavMeshHit);
            return false;
        }
    }
}
