// Stand-in for Unity's UI, events and scene management: UnityEngine.UI (Text, Image, Button, Toggle, InputField, Slider,
// ScrollRect, LayoutElement), UnityEngine.Events (UnityEvent), UnityEngine.EventSystems (drag handlers) and
// UnityEngine.SceneManagement (scenes by the names the start registers).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// Imitates Unity's UI, UnityEvent, drag handler and SceneManager types, with scene loads
    /// handed to Headless.RequestScene.
    /// </summary>
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void RemoveListener(UnityAction call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke()
        {
            foreach (UnityAction a in listeners.ToArray()) a();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void RemoveListener(UnityAction<T0> call) { listeners.Remove(call); }
        public void RemoveAllListeners() { listeners.Clear(); }

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> a in listeners.ToArray()) a(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData
    {
        public Vector2 position;
        public Vector2 pressPosition;
        public Vector2 delta;
    }

    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) { Headless.RequestScene(sceneName, null); }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            AsyncOperation op = new AsyncOperation();
            Headless.RequestScene(sceneName, op);
            return op;
        }

        public static Scene GetActiveScene() { return new Scene { name = Headless.ActiveScene }; }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;
    using UnityEngine.EventSystems;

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
        public Sprite sprite;
        public float fillAmount = 1f;
    }

    public class Selectable : Behaviour
    {
        public bool interactable = true;

        public Image image
        {
            // Looks up an Image component on the same object, where Unity returns the
            // targetGraphic as an Image.
            get { return GetComponent<Image>(); }
        }
    }

    public class Button : Selectable
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        public ToggleEvent onValueChanged = new ToggleEvent();
        bool on;

        /// <summary>
        /// A change fires onValueChanged.
        /// </summary>
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class InputField : Selectable
    {
        [Serializable]
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public string text = string.Empty;
        public SubmitEvent onEndEdit = new SubmitEvent();
    }

    public class Slider : Selectable
    {
        float current;

        /// <summary>
        /// Kept within 0..1.
        /// </summary>
        public float value
        {
            get { return current; }
            set { current = Mathf.Clamp01(value); }
        }
    }

    public class LayoutElement : Behaviour
    {
    }

    /// <summary>
    /// Dragging moves its content up and down; the console's drag gives the delta in world units, 100 pixels each.
    /// </summary>
    public class ScrollRect : Behaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public RectTransform content;
        public Vector2 velocity;

        public void OnBeginDrag(PointerEventData eventData) { }

        public void OnDrag(PointerEventData eventData)
        {
            if (content == null) return;
            // Moves only vertically, with no bounds, inertia or velocity update, unlike Unity's
            // ScrollRect.
            content.anchoredPosition += new Vector2(0f, eventData.delta.y * 100f);
        }

        public void OnEndDrag(PointerEventData eventData) { }
    }
}
