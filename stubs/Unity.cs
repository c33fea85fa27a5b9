// Stand-in for the Unity engine (UnityEngine, UnityEngine.Events, UnityEngine.UI, TMPro): an object
// tree of GameObjects and their components, with no renderer. The host part sets Input and Time.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    public enum KeyCode { None = 0, Q = 113 }

    public enum TextAnchor { UpperCenter = 1 }

    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0f, 0f);
        public static Vector2 one => new Vector2(1f, 1f);
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static Vector3 zero => new Vector3();
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1f, 1f, 1f, 1f);
    }

    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }
    }

    public static class Mathf
    {
        public static int CeilToInt(float f) => (int)Math.Ceiling(f);
    }

    public static class Input
    {
        /// <summary>Keys pressed this frame; the host part fills it.</summary>
        public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();

        public static bool GetKeyDown(KeyCode key) => KeysDown.Contains(key);
    }

    public static class Time
    {
        /// <summary>
        /// Settable here so the host can step the clock; in Unity it is read-only and advances by
        /// itself each frame.
        /// </summary>
        public static float time { get; set; }
    }

    public class Object
    {
        /// <summary>
        /// Each object keeps its own name here; in Unity a component's name is its GameObject's
        /// name.
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Unlike Unity, the clone keeps the original name without "(Clone)", its components get no
        /// Awake, and their fields are shallow copies that still point at the original's objects.
        /// </summary>
        public static GameObject Instantiate(GameObject original, Transform parent)
        {
            GameObject clone = original.Clone();
            clone.transform.SetParent(parent, false);
            return clone;
        }

        /// <summary>
        /// Immediate: a GameObject leaves its parent, a component its GameObject, and OnDestroy runs.
        /// </summary>
        public static void Destroy(Object obj)
        {
            // Unity destroys at the end of the frame, runs OnDestroy on the children's components
            // too and removes the object; here only the object's own components get OnDestroy, and
            // the object is just detached.
            if (obj is GameObject go)
            {
                go.SendMessage("OnDestroy");
                go.transform.SetParent(null, false);
            }
            else if (obj is Component component)
            {
                Component.Call(component, "OnDestroy");
                component.gameObject.Components.Remove(component);
            }
        }
    }

    public class ScriptableObject : Object
    {
    }

    public class Sprite : Object
    {
    }

    public class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Attach(new RectTransform());
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        /// <summary>Every object carries a RectTransform, its first component.</summary>
        public Transform transform => (Transform)Components[0];

        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// No OnEnable or OnDisable runs here, as it would in Unity.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public Component AddComponent(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                return transform;
            }

            // Awake runs here even on an inactive object; Unity waits until the object is first
            // activated.
            Component component = Attach((Component)Activator.CreateInstance(type, true));
            Component.Call(component, "Awake");
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public T GetComponent<T>() => Components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>(bool includeInactive) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeSelf)
            {
                return new T[0];
            }

            return Components.OfType<T>()
                .Concat(transform.Children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>(includeInactive)))
                .ToArray();
        }

        /// <summary>Calls the named method, private ones too, on every component of this object.</summary>
        public void SendMessage(string methodName)
        {
            foreach (Component component in Components.ToList())
            {
                Component.Call(component, methodName);
            }
        }

        internal GameObject Clone()
        {
            GameObject clone = new GameObject(name) { activeSelf = activeSelf };
            foreach (Component component in Components.Skip(1))
            {
                clone.Attach(component.Copy());
            }

            foreach (Transform child in transform.Children)
            {
                child.gameObject.Clone().transform.SetParent(clone.transform, false);
            }

            return clone;
        }

        private Component Attach(Component component)
        {
            component.gameObject = this;
            Components.Add(component);
            return component;
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        internal static void Call(Component component, string methodName)
        {
            component.GetType()
                .GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?.Invoke(component, null);
        }

        internal Component Copy() => (Component)MemberwiseClone();
    }

    public class MonoBehaviour : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Transform : Component
    {
        internal readonly List<Transform> Children = new List<Transform>();

        public Transform parent { get; private set; }

        public int childCount => Children.Count;

        public Transform GetChild(int index) => Children[index];

        /// <summary>
        /// Only direct children are searched, matched by the whole name; Unity's Find also takes a
        /// slash path such as a/b.
        /// </summary>
        public Transform Find(string name) => Children.FirstOrDefault(c => c.gameObject.name == name);

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            parent?.Children.Remove(this);
            parent = newParent;
            newParent?.Children.Add(this);
        }

        public void SetAsLastSibling()
        {
            parent.Children.Remove(this);
            parent.Children.Add(this);
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin { get; set; }
        public Vector2 anchorMax { get; set; }
        public Vector2 pivot { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchoredPosition { get; set; }
        public Vector2 offsetMin { get; set; }
        public Vector2 offsetMax { get; set; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction listener in _listeners.ToList())
            {
                listener();
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public class Image : MonoBehaviour
    {
        public enum Type { Simple, Sliced }

        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public Color color { get; set; } = Color.white;
        public bool preserveAspect { get; set; }
        public bool raycastTarget { get; set; } = true;
    }

    public class LayoutElement : MonoBehaviour
    {
        public float preferredHeight { get; set; }
        public float minHeight { get; set; }
    }

    public class VerticalLayoutGroup : MonoBehaviour
    {
        public RectOffset padding { get; set; }
        public float spacing { get; set; }
        public TextAnchor childAlignment { get; set; }
        public bool childControlWidth { get; set; }
        public bool childControlHeight { get; set; }
        public bool childForceExpandWidth { get; set; }
        public bool childForceExpandHeight { get; set; }
    }

    public class ContentSizeFitter : MonoBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { MidlineLeft = 4097 }

    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text { get; set; }
        public UnityEngine.Color color { get; set; } = UnityEngine.Color.white;
        public UnityEngine.RectTransform rectTransform => (UnityEngine.RectTransform)transform;
        public TextAlignmentOptions alignment { get; set; }
        public bool enableAutoSizing { get; set; }
        public float fontSizeMin { get; set; }
        public float fontSizeMax { get; set; }
    }
}
