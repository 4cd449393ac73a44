// Stand-in for Unity UI, its EventSystem and UnityEvent, and TextMeshPro: the state that the screen would
// draw (texts, colours, sprites, selection), with change events; no drawing, no layout geometry.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public class UnityEvent<T0>
    {
        readonly List<Action<T0>> listeners = new();
        public void AddListener(Action<T0> call) => listeners.Add(call);
        public void Invoke(T0 arg0) => listeners.ToList().ForEach(l => l(arg0));
    }

    public class UnityEvent<T0, T1>
    {
        readonly List<Action<T0, T1>> listeners = new();
        public void AddListener(Action<T0, T1> call) => listeners.Add(call);
        public void Invoke(T0 arg0, T1 arg1) => listeners.ToList().ForEach(l => l(arg0, arg1));
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; set; }
        public GameObject currentSelectedGameObject { get; private set; }

        void Awake() => current = this;

        public void SetSelectedGameObject(GameObject selected) => currentSelectedGameObject = selected;

        // There is no UI geometry here for the pointer to be over: UI is used through its handlers.
        public bool IsPointerOverGameObject() => false;
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
    }

    public class Image : Graphic
    {
        public Sprite sprite;
    }

    public class Text : Graphic
    {
        public string text = "";
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable = true;
    }

    public class Slider : Selectable
    {
        float current;
        public readonly UnityEvent<float> onValueChanged = new();

        public float value
        {
            get => current;
            set
            {
                // The range is fixed at 0 to 1, unlike Unity's slider, which clamps to its
                // minValue and maxValue and can round to whole numbers.
                value = Mathf.Clamp01(value);
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        public RectTransform content;
        public Vector2 normalizedPosition;
    }

    public class LayoutGroup : MonoBehaviour { }

    public static class LayoutRebuilder
    {
        const float LineHeight = 20;

        // Sizes the rect to the lines of text it holds.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
            => layoutRoot.rect.height = layoutRoot.GetComponentsInChildren<TMPro.TMP_Text>().Sum(t => t.text.Split('\n').Length) * LineHeight;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.UI.Graphic
    {
        public string text = "";
    }

    public class TMP_InputField : UnityEngine.UI.Selectable
    {
        string current = "";
        public readonly UnityEvent<string> onValueChanged = new();
        public UnityEngine.UI.Graphic placeholder;

        public string text
        {
            get => current;
            set
            {
                if (current == value) return;
                current = value;
                onValueChanged.Invoke(value);
            }
        }

        public void ActivateInputField() => EventSystem.current.SetSelectedGameObject(gameObject);
    }
}
