// Stand-in for Unity's UnityEngine.UI components: their state (text, colour, sprite, values), no drawing.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] private Color m_Color = Color.white;

        public RectTransform rectTransform { get { return (RectTransform)transform; } }

        public Color color { get { return m_Color; } set { m_Color = value; } }
    }

    public class Text : Graphic
    {
        [SerializeField] private string m_Text = string.Empty;

        public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
    }

    public class Image : Graphic
    {
        private Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public class Selectable : UIBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } }
    }

    public class Toggle : Selectable
    {
        [SerializeField] private bool m_IsOn;

        /// <summary>
        /// Setting isOn only stores the value. Unity's Toggle also raises onValueChanged, which
        /// this stub does not have.
        /// </summary>
        public bool isOn { get { return m_IsOn; } set { m_IsOn = value; } }

        /// <summary>A tap on the toggle flips it.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (interactable)
                isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        [SerializeField] private float m_MinValue;
        [SerializeField] private float m_MaxValue = 1f;
        [SerializeField] private float m_Value;

        /// <summary>
        /// Only clamps to the serialized range. Unity's Slider also rounds when wholeNumbers is set
        /// and raises onValueChanged, and this stub has neither.
        /// </summary>
        public float value { get { return m_Value; } set { m_Value = Mathf.Clamp(value, m_MinValue, m_MaxValue); } }
    }

    public class InputField : Selectable
    {
        [SerializeField] private string m_Text = string.Empty;

        public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
    }

    /// <summary>Its content is the child "Content", made when first asked for if the scroll rect has none yet.</summary>
    public class ScrollRect : UIBehaviour
    {
        private RectTransform m_Content;

        public RectTransform content
        {
            get
            {
                if (m_Content == null)
                {
                    GameObject child = new GameObject("Content");
                    child.transform.SetParent(transform, false);
                    m_Content = (RectTransform)child.transform;
                }
                return m_Content;
            }
        }
    }
}
