// Stand-in for Unity UI Extensions' HorizontalScrollSnap: a pager whose pages are the children of its ScrollRect's content; it shows StartingScreen until GoToScreen moves it.
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(ScrollRect))]
    public class HorizontalScrollSnap : MonoBehaviour
    {
        public int StartingScreen;
        public bool JumpOnEnable = true;

        /// <summary>Raised when GoToScreen moves the page; the prefabs wire the views' handlers to it.</summary>
        public UnityEvent OnSelectionPageChangedEvent = new UnityEvent();

        private int? page;

        private Transform Content { get { return GetComponent<ScrollRect>().content; } }

        public int CurrentPage
        {
            get { return Clamp(page ?? StartingScreen); }
        }

        public void GoToScreen(int screenIndex)
        {
            page = Clamp(screenIndex);
            OnSelectionPageChangedEvent.Invoke();
        }

        public void AddChild(GameObject child)
        {
            child.transform.SetParent(Content, false);
        }

        public void RemoveAllChildren(out GameObject[] childrenRemoved)
        {
            Transform content = Content;
            childrenRemoved = new GameObject[content.childCount];
            for (int i = 0; i < childrenRemoved.Length; i++)
            {
                childrenRemoved[i] = content.GetChild(0).gameObject;
                childrenRemoved[i].transform.SetParent(null);
            }
            page = null;
        }

        private void OnEnable()
        {
            if (JumpOnEnable)
                page = null;
        }

        private int Clamp(int index)
        {
            return System.Math.Max(0, System.Math.Min(index, Content.childCount - 1));
        }
    }
}
