// Stand-in for UnityEngine's value types, maths, time, logging, attributes and the small components
// that the game touches. Sound and drawing are not rebuilt: sprites and clips are named placeholders.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public static Vector2 zero => new(0, 0);
        public static Vector2 operator *(Vector2 v, float d) => new(v.x * d, v.y * d);
        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color white => new(1, 1, 1);
        public static Color red => new(1, 0, 0);
        /// <summary>
        /// Channels are compared exactly, unlike Unity, whose Color equality allows a tiny
        /// tolerance.
        /// </summary>
        public static bool operator ==(Color x, Color y) => x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a;
        public static bool operator !=(Color x, Color y) => !(x == y);
    }

    public struct Rect
    {
        public float height;
    }

    public static class ColorUtility
    {
        public static string ToHtmlStringRGB(Color c) => $"{Byte(c.r):X2}{Byte(c.g):X2}{Byte(c.b):X2}";
        static int Byte(float f) => (int)Math.Round(Mathf.Clamp01(f) * 255);
    }

    public static class Mathf
    {
        public static float Abs(float f) => Math.Abs(f);
        public static int Abs(int i) => Math.Abs(i);
        public static float Pow(float f, float p) => MathF.Pow(f, p);
        public static int RoundToInt(float f) => (int)Math.Round(f);
        public static float Clamp01(float f) => Clamp(f, 0, 1);
        public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);

        public static float Clamp(float value, float min, float max)
        {
            if (value < min) value = min;
            else if (value > max) value = max;
            return value;
        }

        // Gradient noise on a 256-cell lattice, smooth between lattice points, in [0, 1].
        static readonly int[] lattice = Lattice();

        static int[] Lattice()
        {
            int[] p = new int[256];
            for (int i = 0; i < p.Length; i++) p[i] = i;
            new System.Random(1).Shuffle(p);
            return [.. p, .. p];
        }

        public static float PerlinNoise(float x, float y)
        {
            int xi = (int)MathF.Floor(x) & 255, yi = (int)MathF.Floor(y) & 255;
            float xf = x - MathF.Floor(x), yf = y - MathF.Floor(y);
            float u = Fade(xf), v = Fade(yf);
            int a = lattice[xi] + yi, b = lattice[xi + 1] + yi;
            float bottom = Lerp(Gradient(lattice[a], xf, yf), Gradient(lattice[b], xf - 1, yf), u);
            float top = Lerp(Gradient(lattice[a + 1], xf, yf - 1), Gradient(lattice[b + 1], xf - 1, yf - 1), u);
            // The result is clamped into [0, 1], whereas Unity's noise can land slightly outside
            // that range.
            return Clamp01((Lerp(bottom, top, v) + 1) / 2);
        }

        static float Fade(float t) => t * t * t * (t * (t * 6 - 15) + 10);
        static float Gradient(int hash, float x, float y) => ((hash & 1) == 0 ? x : -x) + ((hash & 2) == 0 ? y : -y);
    }

    public static class Random
    {
        static readonly System.Random random = new();
        public static int Range(int minInclusive, int maxExclusive) => random.Next(minInclusive, maxExclusive);
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine(message);
        public static void LogError(object message) => Console.Error.WriteLine("Error: " + message);
    }

    public enum RuntimePlatform { WindowsPlayer, OSXPlayer, LinuxPlayer, WebGLPlayer }

    public static class Application
    {
        public static string dataPath { get; set; }
        public static bool isEditor => false;
        /// <summary>
        /// This is always true, unlike Unity, which reports whether the player window has focus.
        /// </summary>
        public static bool isFocused => true;
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer
            : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
    }

    public enum CursorLockMode { None, Confined }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
        public static CursorLockMode lockState { get; set; }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad, BeforeSceneLoad }

    [AttributeUsage(AttributeTargets.Method)]
    public class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType = RuntimeInitializeLoadType.AfterSceneLoad) => this.loadType = loadType;
        public RuntimeInitializeLoadType loadType { get; }
    }

    public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public class HideInInspector : Attribute { }

    public class Sprite : Object { }
    public class AudioClip : Object { }

    public class AudioSource : Component
    {
        public float spatialBlend;
        /// <summary>
        /// This only logs the clip's name, unlike Unity, which plays the sound.
        /// </summary>
        public void PlayOneShot(AudioClip clip) => Debug.Log($"Sound: {clip?.name}");
    }

    public class Canvas : Component
    {
        public string sortingLayerName = "Default";
    }

    public class CanvasGroup : Component
    {
        public float alpha = 1;
    }

    public class Collider2D : Component { }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Transform transform => collider ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider;
    }

    public static class Physics2D
    {
        // The colliders here are unit boxes around their object; a ray with no direction hits what holds its origin.
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction)
        {
            // The direction and the object's scale are ignored, so any ray finds only a box that
            // holds its origin, whereas Unity casts along the direction against the real collider
            // shapes.
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                Vector3 p = c.transform.position;
                if (Mathf.Abs(origin.x - p.x) <= 0.5f && Mathf.Abs(origin.y - p.y) <= 0.5f) return new RaycastHit2D { collider = c };
            }
            return default;
        }
    }

    public class Camera : MonoBehaviour
    {
        public float orthographicSize = 5;
        /// <summary>
        /// This returns any camera found, unlike Unity, which returns the first enabled camera
        /// tagged MainCamera.
        /// </summary>
        public static Camera main => Object.FindObjectOfType<Camera>();
        public float aspect => (float)Screen.width / Screen.height;
        float unitsPerPixel => orthographicSize / (Screen.height / 2f);

        public Vector3 ScreenToWorldPoint(Vector3 p) => new Vector3((p.x - Screen.width / 2f) * unitsPerPixel, (p.y - Screen.height / 2f) * unitsPerPixel, p.z) + transform.position;

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 d = p - transform.position;
            return new Vector3(d.x / unitsPerPixel + Screen.width / 2f, d.y / unitsPerPixel + Screen.height / 2f, d.z);
        }
    }

    public class AsyncOperation
    {
        internal string scene;
        public float progress { get; internal set; }
        public bool isDone { get; private set; }
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            progress = 1;
            isDone = true;
            completed?.Invoke(this);
        }
    }
}
