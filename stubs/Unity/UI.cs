// Stand-in for Unity's UI system (UnityEngine.UI, UnityEngine.EventSystems): the widgets keep
// their values and raise their events; nothing is laid out or drawn.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour
    {
    }

    public class BaseEventData
    {
    }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
        public Vector2 pressPosition { get; set; }
    }

    public enum EventTriggerType
    {
        PointerDown,
        PointerUp,
        Drag,
    }

    // The entries a scene sets on an object for its pointer events. Whoever plays the event
    // system's part (the start or a test, as the player's finger) reports the events on the object.
    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData>
        {
        }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers = new List<Entry>();

        public void OnPointerDown(PointerEventData eventData) { Execute(EventTriggerType.PointerDown, eventData); }
        public void OnPointerUp(PointerEventData eventData) { Execute(EventTriggerType.PointerUp, eventData); }
        public void OnDrag(PointerEventData eventData) { Execute(EventTriggerType.Drag, eventData); }

        private void Execute(EventTriggerType id, BaseEventData eventData)
        {
            foreach (Entry entry in triggers.ToArray())
                if (entry.eventID == id)
                    entry.callback.Invoke(eventData);
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color { get; set; } = Color.white;
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        /// <summary>
        /// Setting fillAmount here stores any number as given; Unity's Image clamps it to the range
        /// 0 to 1.
        /// </summary>
        public float fillAmount { get; set; } = 1f;
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color disabledColor { get; set; }
    }

    public class Selectable : UIBehaviour
    {
        private Image targetImage;

        public bool interactable { get; set; } = true;

        public ColorBlock colors { get; set; } = new ColorBlock
        {
            normalColor = Color.white,
            disabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5019608f),
        };

        // The image it tints; unset, the one on its own object.
        public Image image
        {
            get { return targetImage != null ? targetImage : GetComponent<Image>(); }
            set { targetImage = value; }
        }
    }

    public class Button : Selectable
    {
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public class ButtonClickedEvent : UnityEvent
        {
        }
    }

    public class Toggle : Selectable
    {
        private bool on;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value)
                    return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }

        public class ToggleEvent : UnityEvent<bool>
        {
        }
    }

    public class InputField : Selectable
    {
        /// <summary>
        /// Setting text here only stores the string; Unity's InputField setter also applies its
        /// character limit and validation and raises onValueChanged.
        /// </summary>
        public string text { get; set; } = "";
    }

    public class Slider : Selectable
    {
        private float current;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        /// <summary>
        /// Changing minValue or maxValue here leaves the current value as it was; Unity's Slider
        /// clamps the value again into the new range and may raise onValueChanged.
        /// </summary>
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1f;

        // Held within [minValue, maxValue]; a change is announced.
        public float value
        {
            get { return current; }
            set
            {
                float v = Math.Clamp(value, minValue, maxValue);
                if (current == v)
                    return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }

        public class SliderEvent : UnityEvent<float>
        {
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public float horizontalNormalizedPosition { get; set; }
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth { get; set; } = -1f;
        public float flexibleWidth { get; set; } = -1f;
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Outline : Shadow
    {
    }
}
