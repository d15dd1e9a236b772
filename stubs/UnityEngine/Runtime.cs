// Stand-in for the Unity engine (not Unity itself): log, saved settings, the camera and the parts
// that only hold what the game sets (no renderer, audio device or sprite art here).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum LogType { Error, Log }

    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogError(object message) => Write(message, LogType.Error);

        static void Write(object message, LogType type)
        {
            Console.Error.WriteLine((type == LogType.Error ? "error: " : "") + message);
            Application.logMessageReceived?.Invoke(message?.ToString(), "", type);
        }
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static LogCallback logMessageReceived;
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// The program's own folder, unlike Unity, which gives a per-user data folder for the app.
        /// </summary>
        public static string persistentDataPath => AppContext.BaseDirectory;
    }

    /// <summary>Kept in a file beside the program, one "key=value" a line.</summary>
    public static class PlayerPrefs
    {
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt");
        static Dictionary<string, int> values;

        static Dictionary<string, int> Values => values ??= File.Exists(FilePath)
            ? File.ReadAllLines(FilePath).Select(l => l.Split('=')).ToDictionary(p => p[0], p => int.Parse(p[1]))
            : new Dictionary<string, int>();

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) ? v : defaultValue;

        public static void SetInt(string key, int value)
        {
            Values[key] = value;
            // The file is rewritten on every SetInt, unlike Unity, which keeps changes in memory
            // until PlayerPrefs.Save or quitting.
            File.WriteAllLines(FilePath, values.Select(p => p.Key + "=" + p.Value));
        }

        public static void DeleteAll()
        {
            values = new Dictionary<string, int>();
            File.Delete(FilePath);
        }
    }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier => Environment.MachineName + "-" + Environment.UserName;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5;
        public int pixelWidth = 1080, pixelHeight = 1920;

        public static Camera main => Engine.Find<Camera>();

        /// <summary>Orthographic: pixels from the bottom left, z the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            // There is no perspective case, unlike Unity, which projects with perspective for a
            // perspective camera, and the screen size is fixed at 1080 by 1920 rather than read
            // from the display.
            var v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float aspect = (float)pixelWidth / pixelHeight;
            return new Vector3((v.x / (orthographicSize * aspect) + 1) * 0.5f * pixelWidth, (v.y / orthographicSize + 1) * 0.5f * pixelHeight, v.z);
        }
    }

    public class Sprite : Object { }

    public class AudioClip : Object { }

    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = Color.white;
        public Vector2 size;
    }

    public class Material
    {
        public Color color = Color.white;
    }

    public class MeshRenderer : Renderer
    {
        Material instance;
        /// <summary>Each renderer has its own material, as renderer.material gives in Unity.</summary>
        public Material material => instance ??= new Material();

        internal override Component Clone()
        {
            var c = (MeshRenderer)base.Clone();
            c.instance = instance is null ? null : new Material { color = instance.color };
            return c;
        }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices;
        public int[] triangles;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip lastPlayed;
        public void PlayOneShot(AudioClip clip) => lastPlayed = clip;
    }

    public class Animator : Behaviour
    {
        public string lastPlayed;
        public void Play(string stateName) => lastPlayed = stateName;
    }
}
