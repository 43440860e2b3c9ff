// Stand-in for Unity's Time: game time advances by Engine.FrameStep per frame, so runs repeat.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get { return Engine.deltaTime; } }
        public static float realtimeSinceStartup { get { return (float)Engine.time; } }
        public static float timeSinceLevelLoad { get { return (float)(Engine.time - Engine.levelLoadTime); } }
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
    }
}
