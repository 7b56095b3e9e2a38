// Stand-in for Unity's UI (namespace UnityEngine.UI): only the members the game's scripts call.
using System;

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
    }

    public class Image : Graphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable { }

    public class Toggle : Selectable
    {
        public bool isOn;
    }

    public class ScrollRect : Behaviour
    {
        /// <summary>
        /// A plain field here: setting it scrolls nothing, unlike Unity's property, which moves the
        /// content.
        /// </summary>
        public float verticalNormalizedPosition;
    }

    /// <summary>Setting text fires onValueChanged, as typing does.</summary>
    public class InputField : Selectable
    {
        public class OnChangeEvent
        {
            event Action<string> listeners;
            public void AddListener(Action<string> call) { listeners += call; }
            public void Invoke(string value) { if (listeners != null) listeners(value); }
        }

        [SerializeField]
        string text_ = "";
        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public string text
        {
            get { return text_; }
            set
            {
                bool changed = text_ != value;
                text_ = value;
                if (changed) onValueChanged.Invoke(value);
            }
        }
    }
}
