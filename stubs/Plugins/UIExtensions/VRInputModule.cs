// Stand-in for Unity UI Extensions' VRInputModule: the VR cursor's pointer events; a submit clicks the target's Button.
namespace UnityEngine.UI.Extensions
{
    public class VRInputModule : MonoBehaviour
    {
        public static Vector3 cursorPosition;

        public static void PointerSubmit(GameObject obj)
        {
            Button button = obj.GetComponent<Button>();
            if (button != null && button.isActiveAndEnabled && button.interactable)
                button.onClick.Invoke();
        }

        public static void PointerEnter(GameObject obj)
        {
        }

        public static void PointerExit(GameObject obj)
        {
        }
    }
}
