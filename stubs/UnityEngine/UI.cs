// Stand-in for Unity's UI and events: plain; setting a field's text or a slider's value raises
// onValueChanged when it changes.
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent<T0>
    {
        UnityAction<T0> listeners;

        public void AddListener(UnityAction<T0> call)
        {
            listeners += call;
        }

        public void Invoke(T0 arg0)
        {
            if (listeners != null)
                listeners(arg0);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : Behaviour
    {
        public Color color = Color.white;
    }

    public class Text : Graphic
    {
        public string text = string.Empty;
    }

    public class Image : Graphic
    {
    }

    public class InputField : Behaviour
    {
        string value = string.Empty;

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public string text
        {
            get { return value; }
            set
            {
                string v = value ?? string.Empty;
                if (this.value == v)
                    return;
                this.value = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Slider : Behaviour
    {
        float current;

        public class SliderEvent : UnityEvent<float>
        {
        }

        /// <summary>
        /// Changing the bounds leaves the value as it is, unlike Unity, which clamps it again.
        /// </summary>
        public float minValue = 0f;
        public float maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();

        public float value
        {
            get { return current; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (current == v)
                    return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }
}
