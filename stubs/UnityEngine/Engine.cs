// Stand-in for the Unity player's engine loop, driven by the launcher: prefabs and Resources,
// scenes built by name and loaded over a few frames, [RuntimeInitializeOnLoadMethod] in Unity's order,
// Awake when an object first becomes active, Start before its first Update, Update each frame, coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new();
        static readonly Dictionary<string, Object> resources = new();
        static readonly Dictionary<string, Action> scenes = new();
        static readonly List<Routine> routines = new();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new();
        static readonly Dictionary<Type, FieldInfo[]> fields = new();
        static AsyncOperation loading;
        internal static bool building;

        internal class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator steps;
            public float at;
        }

        public static void Scene(string name, Action build) => scenes[name] = build;

        // Makes an object tree an asset: out of the scene, never updated nor found; Resources.Load(path) returns it.
        public static T Prefab<T>(T root, string path = null) where T : Component
        {
            foreach (GameObject g in Tree(root.gameObject))
            {
                g.asset = true;
                objects.Remove(g);
            }
            if (path != null) resources[path] = root.gameObject;
            return root;
        }

        internal static Object Load(string path) => resources.GetValueOrDefault(path);

        public static void Start(Assembly game, Action buildAssets, string firstScene)
        {
            objects.Clear();
            resources.Clear();
            routines.Clear();
            loading = null;
            Time.time = 0;
            Input.Reset();
            PlayerPrefs.Reset();
            SceneManager.Reset();

            building = true;
            buildAssets();
            building = false;

            var init = game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (method: m, attribute: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.attribute != null).ToArray();
            foreach (var x in init.Where(x => x.attribute.loadType == RuntimeInitializeLoadType.BeforeSceneLoad)) x.method.Invoke(null, null);
            LoadScene(firstScene);
            foreach (var x in init.Where(x => x.attribute.loadType == RuntimeInitializeLoadType.AfterSceneLoad)) x.method.Invoke(null, null);
        }

        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;

            // A pending load here gains 0.25 progress per Step and finishes on the fourth, a fixed
            // pace unlike Unity's, where progress follows the real loading work.
            if (loading != null && (loading.progress += 0.25f) >= 1)
            {
                AsyncOperation done = loading;
                loading = null;
                LoadScene(done.scene);
                done.Complete();
            }

            MonoBehaviour[] live = Object.FindObjectsOfType<MonoBehaviour>();
            // Only Start and Update are sent; Unity also calls LateUpdate, FixedUpdate, OnEnable
            // and the like, which these behaviours never receive here.
            foreach (MonoBehaviour b in live)
            {
                if (b.started || !b || !b.gameObject.activeInHierarchy) continue;
                b.started = true;
                Call(b, "Start");
            }
            foreach (MonoBehaviour b in live)
                if (b.started && b && b.gameObject.activeInHierarchy) Call(b, "Update");

            foreach (Routine r in routines.ToArray())
            {
                if (r.owner && r.at > Time.time) continue;
                routines.Remove(r);
                if (r.owner) Resume(r);
            }

            Input.EndFrame();
            objects.RemoveAll(g => g.destroyed);
        }

        // Unity calls OnApplicationQuit, then the whole scene goes.
        public static void Quit()
        {
            foreach (MonoBehaviour b in Object.FindObjectsOfType<MonoBehaviour>()) Call(b, "OnApplicationQuit");
            foreach (GameObject g in objects) Kill(g);
            objects.Clear();
            loading = null;
        }

        internal static AsyncOperation LoadAsync(string scene) => loading = new AsyncOperation { scene = scene };

        static void LoadScene(string scene)
        {
            foreach (GameObject g in objects.Where(g => g.transform.parent is null && !g.keep).ToArray()) Destroy(g);
            objects.RemoveAll(g => g.destroyed);

            building = true;
            scenes[scene]();
            building = false;

            foreach (GameObject g in objects.Where(g => g.transform.parent is null).ToArray()) Awaken(g);
            SceneManager.Loaded(scene);
        }

        internal static IEnumerable<GameObject> Live() => objects.Where(g => !g.destroyed && g.activeInHierarchy);

        internal static IEnumerable<GameObject> Tree(GameObject root)
            => new[] { root }.Concat(root.transform.children.ToArray().SelectMany(c => Tree(c.gameObject)));

        internal static void Awaken(GameObject root)
        {
            if (building || root.asset || !root.activeInHierarchy) return;
            foreach (GameObject g in Tree(root).Where(g => g.activeInHierarchy).ToArray())
                foreach (MonoBehaviour b in g.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (b.awoken) continue;
                    b.awoken = true;
                    Call(b, "Awake");
                }
        }

        internal static void Destroy(GameObject root)
        {
            foreach (GameObject g in Tree(root)) Kill(g);
            root.transform.SetParent(null);
        }

        static void Kill(GameObject g)
        {
            // No OnDestroy or OnDisable is sent here, unlike Unity.
            g.destroyed = true;
            g.components.ForEach(c => c.destroyed = true);
        }

        internal static GameObject Clone(GameObject original, Transform parent)
        {
            var map = new Dictionary<Object, Object>();
            GameObject root = Copy(original, map);
            root.name += "(Clone)";
            root.transform.SetParent(parent);

            foreach (Object copy in map.Values)
                if (copy is Component c and not Transform)
                    foreach (FieldInfo f in Fields(c.GetType())) f.SetValue(c, Remap(f.GetValue(c), map));

            Awaken(root);
            return root;
        }

        static GameObject Copy(GameObject source, Dictionary<Object, Object> map)
        {
            var copy = new GameObject(source.name, source.transform.GetType()) { activeSelf = source.activeSelf };
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;

            foreach (Component c in source.components.Skip(1))
            {
                Component n = copy.Attach((Component)Activator.CreateInstance(c.GetType()));
                foreach (FieldInfo f in Fields(c.GetType())) f.SetValue(n, f.GetValue(c));
                map[c] = n;
            }
            foreach (Transform child in source.transform.children) Copy(child.gameObject, map).transform.SetParent(copy.transform);
            return copy;
        }

        // What Instantiate copies: the component's own fields, not the engine's bookkeeping; readonly ones start anew.
        static FieldInfo[] Fields(Type type)
        {
            if (fields.TryGetValue(type, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            // Every non-readonly instance field is copied, private and unserialized ones included,
            // whereas Unity's Instantiate copies only serialized state.
            for (Type t = type; t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(f => !f.IsInitOnly));
            return fields[type] = list.ToArray();
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            if (value is Object o && map.TryGetValue(o, out Object clone)) return clone;
            if (value is not Object[] array) return value;
            var copy = (Object[])array.Clone();
            for (int i = 0; i < copy.Length; i++)
                if (copy[i] is not null && map.TryGetValue(copy[i], out Object c)) copy[i] = c;
            return copy;
        }

        internal static void Resume(Routine r)
        {
            try
            {
                if (!r.steps.MoveNext()) return;
            }
            catch (Exception e)
            {
                Debug.LogError(e);
                return;
            }
            // Only WaitForSeconds delays here; any other yielded value, such as WaitForEndOfFrame
            // or a nested coroutine, resumes on the next frame, where Unity would wait on it.
            r.at = Time.time + (r.steps.Current is WaitForSeconds w ? w.seconds : 0);
            routines.Add(r);
        }

        // Like Unity, an exception in a message is logged and the frame goes on.
        internal static void Call(object target, string message)
        {
            Type type = target.GetType();
            if (!methods.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; t != null && m == null; t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                methods[(type, message)] = m;
            }
            try
            {
                m?.Invoke(target, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
        }
    }
}
