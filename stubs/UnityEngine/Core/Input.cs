// Stand-in for Unity's Input: keys, buttons and mouse buttons that the host presses or holds through Engine.
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) { return Engine.IsDown(key.ToString()); }

        public static bool GetButtonDown(string buttonName) { return Engine.IsDown(buttonName); }

        public static bool GetButton(string buttonName) { return Engine.IsHeld(buttonName); }

        public static bool GetMouseButtonDown(int button) { return Engine.IsDown("mouse" + button); }

        public static bool anyKey { get { return Engine.AnyHeld; } }

        public static Vector3 mousePosition { get { return Engine.MousePosition; } }
    }
}
