// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.Events, UnityEngine.EventSystems), TextMeshPro
// and Video: components that hold their state and fire their events as Unity's do. Nothing is drawn;
// a video player has no decoder.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase { }
    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction a) => listeners.Add(a);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }
    public class UnityEvent<T0> : UnityEventBase
    {
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> a) => listeners.Add(a);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke(T0 arg) { foreach (var l in listeners.ToArray()) l(arg); }
    }
}

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public int targetDisplay { get; set; }
    }
    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1f;
    }
    public static class RectTransformUtility
    {
        /// <summary>Overlay canvas: a RectTransform's world position is in screen pixels.</summary>
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Ignores cam and the canvas mode, and always returns true. Unity's version uses the
            // camera for canvases that are not Screen Space Overlay, and returns false when the
            // point does not hit the rect's plane.
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public RectTransform rectTransform => (RectTransform)transform;
    }
    public class Text : Graphic
    {
        public string text { get; set; } = "";
    }
    public class Image : Graphic
    {
        public Sprite sprite { get; set; }
    }
    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }

    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Selectable : Behaviour
    {
        public bool interactable { get; set; } = true;
        public ColorBlock colors { get; set; } = new ColorBlock { normalColor = Color.white, pressedColor = Color.white, selectedColor = Color.white };
        public Image image => GetComponent<Image>();
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; private set; } = new ButtonClickedEvent();
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string> { }
        public SubmitEvent onEndEdit { get; private set; } = new SubmitEvent();
        /// <summary>The label that shows the field's text.</summary>
        public Text textComponent { get; set; }
        string current = "";
        public string text
        {
            get => current;
            set
            {
                current = value ?? "";
                if (textComponent) textComponent.text = current;
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged { get; private set; } = new SliderEvent();
        public float minValue { get; set; } = 0f;
        public float maxValue { get; set; } = 1f;
        float current;
        public float value
        {
            get => current;
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Dropdown : Selectable
    {
        public class DropdownEvent : UnityEvent<int> { }
        public class OptionData { public string text; public OptionData(string text) { this.text = text; } }
        public DropdownEvent onValueChanged { get; private set; } = new DropdownEvent();
        public List<OptionData> options { get; set; } = new List<OptionData>();
        int current;
        public int value
        {
            get => current;
            set
            {
                int v = Mathf.Clamp(value, 0, Math.Max(0, options.Count - 1));
                if (v == current) return;
                current = v;
                onValueChanged.Invoke(v);
            }
        }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged { get; private set; } = new ToggleEvent();
        bool on;
        public bool isOn
        {
            get => on;
            set
            {
                if (value == on) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }

    public class Outline : Behaviour
    {
        public Color effectColor { get; set; } = Color.black;
    }
}

namespace UnityEngine.EventSystems
{
    public class EventSystem
    {
        /// <summary>
        /// This is a plain static object that always exists. In Unity, EventSystem is a component
        /// and current stays null until one is enabled in a scene. IsPointerOverGameObject here
        /// only returns the flag set by the host, where Unity raycasts the pointer against the UI.
        /// </summary>
        public static EventSystem current { get; } = new EventSystem();
        /// <summary>Set by the host when the pointer is over a UI element.</summary>
        public bool pointerOverUI { get; set; }
        public bool IsPointerOverGameObject() => pointerOverUI;
    }
    public class PointerEventData { }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
}

namespace TMPro
{
    using UnityEngine;

    [RequireComponent(typeof(RectTransform))]
    public class TextMeshPro : Behaviour
    {
        public string text { get; set; } = "";
        public Color color { get; set; } = Color.white;
        public Color32 faceColor { get; set; } = Color.white;
        public float fontSize { get; set; } = 36f;
    }
}

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }
    public enum VideoAspectRatio { NoScaling, FitVertically, FitHorizontally, FitInside, FitOutside, Stretch }

    public class VideoClip : Object { }

    /// <summary>No decoder: Play marks it playing, Prepare completes in the next frame, a clip never ends.</summary>
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public string url { get; set; } = "";
        public VideoClip clip { get; set; }
        public VideoSource source { get; set; }
        public bool isLooping { get; set; }
        public bool isPlaying { get; private set; }
        public RenderTexture targetTexture { get; set; }
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitVertically;

        public void Play() => isPlaying = true;
        public void Stop() => isPlaying = false;
        public void Prepare() => System.Threading.SynchronizationContext.Current.Post(_ =>
        {
            if (this) prepareCompleted?.Invoke(this);
        }, null);
    }
}
