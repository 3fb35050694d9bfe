// Stand-in for the Unity engine's Application, Screen, PlayerPrefs, Resources, assets and scenes.
// Paths and platform values are settings with defaults; the host and the tests set them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor, WindowsEditor, Android, LinuxPlayer, LinuxEditor, WebGLPlayer }
    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public static class SleepTimeout { public const int NeverSleep = -1; }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public static event LogCallback logMessageReceived;

        static string data = Path.GetFullPath("Assets");
        /// <summary>Defaults to ./Assets.</summary>
        public static string dataPath { get { return data; } set { data = Path.GetFullPath(value).TrimEnd('/'); } }
        public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
        static string persistent = Path.Combine(Path.GetTempPath(), "GameClientData");
        /// <summary>Outside the repo: a folder under the system's temp folder unless set.</summary>
        public static string persistentDataPath
        {
            get { Directory.CreateDirectory(persistent); return persistent; }
            set { persistent = Path.GetFullPath(value).TrimEnd('/'); }
        }
        public static string version { get; set; } = "1.0.0";
        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;
        public static bool runInBackground { get; set; }

        /// <summary>No browser here: the URL is logged.</summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static int sleepTimeout { get; set; }
    }

    /// <summary>Kept in a file under persistentDataPath, one "key=value" line each.</summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, string> prefs;
        static string loadedFrom;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); } }

        static Dictionary<string, string> Prefs
        {
            get
            {
                if (prefs == null || loadedFrom != FilePath)
                {
                    loadedFrom = FilePath;
                    prefs = File.Exists(FilePath)
                        ? File.ReadAllLines(FilePath).Where(l => l.Contains("=")).ToDictionary(l => Uri.UnescapeDataString(l.Split('=')[0]), l => Uri.UnescapeDataString(l.Split('=')[1]))
                        : new Dictionary<string, string>();
                }
                return prefs;
            }
        }

        public static string GetString(string key, string defaultValue = "") { return Prefs.TryGetValue(key, out string v) ? v : defaultValue; }
        public static void SetString(string key, string value) { Prefs[key] = value; }
        public static void Save() { File.WriteAllLines(FilePath, Prefs.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value))); }
    }

    public class TextAsset : Object
    {
        readonly byte[] data;
        public TextAsset(byte[] data) { this.data = data; }
        public byte[] bytes { get { return data; } }
        public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
    }

    public class Texture : Object { public int width, height; }
    public class Texture2D : Texture { }
    public class Sprite : Object { public Texture2D texture = new Texture2D(); }
    public class Font : Object { public string[] fontNames = new string[0]; }

    /// <summary>Makes an asset from a file's name and bytes. Art is not written: the art kinds are blank placeholders named after the file.</summary>
    internal static class Assets
    {
        static readonly string[] images = { ".png", ".jpg", ".jpeg", ".tga", ".psd" }, sounds = { ".wav", ".mp3", ".ogg" }, fonts = { ".ttf", ".otf" };

        internal static Object Create(string fileName, Func<byte[]> bytes, Type type)
        {
            string ext = Path.GetExtension(fileName).ToLowerInvariant(), name = Path.GetFileNameWithoutExtension(fileName);
            if (ext == ".unity" || ext == ".meta") return null;
            if (type == null || type == typeof(Object))
                type = ext == ".prefab" ? typeof(GameObject) : images.Contains(ext) ? typeof(Texture2D) : sounds.Contains(ext) ? typeof(AudioClip) : fonts.Contains(ext) ? typeof(Font) : typeof(TextAsset);
            Object asset;
            if (type == typeof(TextAsset)) asset = new TextAsset(bytes());
            else if (type == typeof(GameObject) && ext == ".prefab") asset = new GameObject(name, false);
            else if (type == typeof(Sprite) && images.Contains(ext)) asset = new Sprite();
            else if (type == typeof(Texture2D) && images.Contains(ext)) asset = new Texture2D();
            else if (type == typeof(AudioClip) && sounds.Contains(ext)) asset = AudioClip.Create(name, 0, 1, 44100, false);
            else if (type == typeof(Font) && fonts.Contains(ext)) asset = new Font { fontNames = new[] { name } };
            else return null;
            asset.name = name;
            return asset;
        }
    }

    /// <summary>Reads &lt;dataPath&gt;/Resources/&lt;path&gt;.&lt;any extension&gt;.</summary>
    public static class Resources
    {
        public static Object Load(string path) { return Load(path, null); }
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type type)
        {
            string full = Path.Combine(Application.dataPath, "Resources", path), dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (!string.Equals(Path.GetFileNameWithoutExtension(file), name, StringComparison.OrdinalIgnoreCase)) continue;
                Object asset = Assets.Create(file, () => File.ReadAllBytes(file), type);
                if (asset != null) return asset;
            }
            return null;
        }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return new ResourceRequest { asset = Load(path, typeof(T)) }; }
    }

    public class ResourceRequest : AsyncOperation
    {
        public Object asset;
    }

    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    public enum KeyCode { None, UpArrow, DownArrow, RightArrow, LeftArrow }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        static Scene active = new Scene { name = "Main" };
        public static Scene GetActiveScene() { return active; }

        /// <summary>Records the new active scene; what DontDestroyOnLoad did not keep is destroyed.</summary>
        public static void LoadScene(string sceneName)
        {
            active = new Scene { name = sceneName };
            foreach (var go in GameObject.sceneObjects.ToArray())
                if (go.transform.parent == null && !go.keepOnLoad) go.DestroyNow();
        }
    }
}
