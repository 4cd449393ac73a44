// Stand-in for Unity's Input, JsonUtility, PlayerPrefs, Resources and SceneManager.
// Input is fed by the launcher; JsonUtility uses System.Text.Json with public fields; PlayerPrefs live
// in a file in Application.dataPath; scenes are loaded by the engine loop (Engine.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum KeyCode
    {
        None, Return, LeftShift, LeftControl, F1, UpArrow, DownArrow, LeftArrow, RightArrow,
        A, D, E, Q, S, W, Alpha0, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, Mouse0, Mouse1
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new(), down = new(), pressed = new();
        static float scroll;
        public static Vector3 mousePosition { get; set; }

        public static bool anyKey => held.Count > 0;
        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        public static bool GetMouseButton(int button) => held.Contains(KeyCode.Mouse0 + button);

        /// <summary>
        /// Axes jump straight to -1, 0 or 1 with no smoothing, unlike Unity, whose Horizontal and
        /// Vertical axes ease towards their value over several frames.
        /// </summary>
        public static float GetAxis(string axisName) => axisName switch
        {
            "Horizontal" => Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow),
            "Vertical" => Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow),
            "Mouse ScrollWheel" => scroll,
            _ => throw new ArgumentException($"Input Axis {axisName} is not setup"),
        };

        static float Axis(KeyCode key, KeyCode arrow) => held.Contains(key) || held.Contains(arrow) ? 1 : 0;

        // The launcher's side: a key held from this frame on, a press that ends with the frame, a turn of the wheel.
        public static void Hold(KeyCode key)
        {
            if (!held.Add(key)) return;
            down.Add(key);
            // Clicking the world clears the UI selection, as Unity's input module does.
            if (key >= KeyCode.Mouse0 && EventSystem.current) EventSystem.current.SetSelectedGameObject(null);
        }

        public static void Press(KeyCode key)
        {
            Hold(key);
            pressed.Add(key);
        }

        public static void Release(KeyCode key) => held.Remove(key);

        public static void Scroll(float notches) => scroll = notches * 0.1f;

        internal static void EndFrame()
        {
            held.ExceptWith(pressed);
            pressed.Clear();
            down.Clear();
            scroll = 0;
        }

        internal static void Reset()
        {
            held.Clear();
            EndFrame();
            mousePosition = default;
        }
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new() { IncludeFields = true };
        public static string ToJson(object obj) => JsonSerializer.Serialize(obj, obj.GetType(), options);
        public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> prefs;
        static string file => Path.Combine(Application.dataPath, "PlayerPrefs.json");

        static Dictionary<string, string> all => prefs ??= File.Exists(file)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(file))
            : new();

        public static string GetString(string key, string defaultValue = "") => all.GetValueOrDefault(key, defaultValue);
        /// <summary>
        /// Changes stay in memory until Save writes them; Unity also writes preferences to disk
        /// when the application quits, but this stub does not.
        /// </summary>
        public static void SetString(string key, string value) => all[key] = value;
        public static void Save() => File.WriteAllText(file, JsonSerializer.Serialize(all));
        internal static void Reset() => prefs = null;
    }

    public static class Resources
    {
        public static Object Load(string path) => Engine.Load(path);
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name;
    }

    public enum LoadSceneMode { Single }

    public static class SceneManager
    {
        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.LoadAsync(sceneName);
        internal static void Loaded(string scene) => sceneLoaded?.Invoke(new Scene { name = scene }, LoadSceneMode.Single);
        internal static void Reset() => sceneLoaded = null;
    }
}
