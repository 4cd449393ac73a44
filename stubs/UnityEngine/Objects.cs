// Stand-in for Unity's object model: Object, GameObject, Component, Transform and MonoBehaviour,
// with parents and children, activation, Instantiate (a whole tree, references inside it pointed at
// the clones), Destroy (destroyed objects compare equal to null) and FindObjectsOfType.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }
        internal bool destroyed;

        public static implicit operator bool(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => a ? (object)a == b : !b;
        public static bool operator !=(Object a, Object b) => !(a == b);

        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
            => (T)(Object)Engine.Clone((GameObject)(Object)original, parent);

        /// <summary>
        /// Also GameObject only, and the tree counts as null at once, where Unity accepts
        /// components and destroys at the end of the frame.
        /// </summary>
        public static void Destroy(Object obj) => Engine.Destroy((GameObject)obj);

        public static void DontDestroyOnLoad(Object target) => ((GameObject)target).keep = true;

        public static T FindObjectOfType<T>() where T : Object => Found<T>().FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => Found<T>().ToArray();

        static IEnumerable<T> Found<T>() => Engine.Live().SelectMany(g => g.components).OfType<T>();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new();
        internal bool asset, keep;
        public bool activeSelf { get; internal set; } = true;

        public GameObject(string name = "GameObject", params Type[] components)
        {
            this.name = name;
            Attach(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            Engine.objects.Add(this);
        }

        public Transform transform => (Transform)components[0];
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            if (value) Engine.Awaken(this);
        }

        public T AddComponent<T>() where T : Component
        {
            T component = (T)Attach((Component)Activator.CreateInstance(typeof(T)));
            if (!Engine.building) Engine.Awaken(this);
            return component;
        }

        internal Component Attach(Component c)
        {
            c.gameObject = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => Engine.Tree(this).SelectMany(g => g.components).OfType<T>().ToArray();
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }
        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class Transform : Component
    {
        Transform parentTransform;
        internal readonly List<Transform> children = new();
        public Vector3 localPosition;
        public Vector3 localScale = new(1, 1, 1);

        public Vector3 position
        {
            // Only positions add up; parents' rotation and scale are ignored, unlike Unity.
            get => parentTransform is null ? localPosition : parentTransform.position + localPosition;
            set => localPosition = parentTransform is null ? value : value - parentTransform.position;
        }

        // Like Unity, a new parent keeps the world position.
        public Transform parent
        {
            get => parentTransform;
            set
            {
                Vector3 world = position;
                SetParent(value);
                position = world;
            }
        }

        internal void SetParent(Transform value)
        {
            parentTransform?.children.Remove(this);
            parentTransform = value;
            value?.children.Add(this);
        }

        public void Translate(Vector3 translation) => position += translation;
    }

    public class RectTransform : Transform
    {
        public Rect rect;
    }

    public class MonoBehaviour : Component
    {
        internal bool awoken, started;

        // Runs at once up to its first yield, then on later frames (WaitForSeconds waits game time).
        public void StartCoroutine(IEnumerator routine) => Engine.Resume(new Engine.Routine { owner = this, steps = routine });

        public static void print(object message) => Debug.Log(message);
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;
    }
}
