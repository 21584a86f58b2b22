// Stand-in for Unity's UI and event system (not rebuilt): the widgets' values, no drawing.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public class UnityEvent<T0>
    {
        private readonly List<System.Action<T0>> listeners = new List<System.Action<T0>>();
        public void AddListener(System.Action<T0> call) { listeners.Add(call); }
        public void RemoveAllListeners() { listeners.Clear(); }
        public void Invoke(T0 arg)
        {
            foreach (var l in listeners.ToArray()) l(arg);
        }
    }
}

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Built with no arguments here; Unity's PointerEventData constructor takes an EventSystem.
    /// </summary>
    public class PointerEventData { }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }

    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class InputField : MonoBehaviour
    {
        public string text { get; set; } = "";
        /// <summary>
        /// Looked up as the child named Placeholder on every read, unlike Unity, where placeholder
        /// is a field set on the component.
        /// </summary>
        public Graphic placeholder { get { return transform.GetChildByPath("Placeholder").gameObject.GetComponent<Text>(); } }
    }

    public class Dropdown : MonoBehaviour
    {
        public class OptionData
        {
            public string text;
            public OptionData(string text) { this.text = text; }
        }

        public class DropdownEvent : UnityEvent<int> { }

        private int m_Value;
        public List<OptionData> options { get; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; } = new DropdownEvent();

        /// <summary>Unity's setter: an equal value or an empty list does nothing, else clamp and notify.</summary>
        public int value
        {
            get { return m_Value; }
            set
            {
                if (value == m_Value || options.Count == 0) return;
                m_Value = System.Math.Clamp(value, 0, options.Count - 1);
                onValueChanged.Invoke(m_Value);
            }
        }

        public void ClearOptions() { options.Clear(); m_Value = 0; }
        public void AddOptions(List<OptionData> list) { options.AddRange(list); }
    }
}
