// Stand-in for the Unity engine's devices, platform bridge and plain components: audio, the
// microphone (one device that records silence), Android's Java bridge (no Java here), animation,
// rendering, navigation, tilemaps and uGUI text and images. They hold state; nothing is drawn or heard.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] buffer;
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }
        public float length { get { return frequency == 0 ? 0 : (float)samples / frequency; } }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, buffer = new float[lengthSamples * channels] };
        }

        public bool GetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(buffer, start, data, 0, Math.Max(0, Math.Min(data.Length, buffer.Length - start)));
            return true;
        }

        public bool SetData(float[] data, int offsetSamples)
        {
            int start = offsetSamples * channels;
            Array.Copy(data, 0, buffer, start, Math.Max(0, Math.Min(data.Length, buffer.Length - start)));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = clip != null; }
        public void Stop() { isPlaying = false; }
    }

    /// <summary>One device; it records silence at the clip's frequency as time goes by.</summary>
    public static class Microphone
    {
        static AudioClip recording;
        static float startTime;
        static bool looping;
        /// <summary>A setting: one device unless the host or a test sets none.</summary>
        public static string[] devices { get; set; } = { "Microphone" };

        public static AudioClip Start(string deviceName, bool loop, int lengthSec, int frequency)
        {
            if (devices.Length == 0) return null;
            looping = loop;
            startTime = Time.time;
            return recording = AudioClip.Create("Microphone", lengthSec * frequency, 1, frequency, false);
        }

        /// <summary>A non-looping recording ends at its length.</summary>
        public static bool IsRecording(string deviceName) { return recording != null && (looping || Time.time - startTime < recording.length); }

        public static int GetPosition(string deviceName)
        {
            if (recording == null) return 0;
            int recorded = (int)((Time.time - startTime) * recording.frequency);
            return looping ? recorded % recording.samples : Math.Min(recorded, recording.samples);
        }

        public static void End(string deviceName) { recording = null; }
    }

    /// <summary>There is no Java here: a call is logged and answers its type's default.</summary>
    public class AndroidJavaObject
    {
        readonly string className;
        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            Debug.Log("AndroidJavaObject " + className);
        }

        public T Call<T>(string methodName, params object[] args)
        {
            Debug.Log("AndroidJavaObject " + className + "." + methodName + "(" + string.Join(", ", args) + ")");
            return default(T);
        }
    }

    public class Animator : Behaviour
    {
        internal string state;
        public void Play(string stateName) { state = stateName; }
    }

    public class Animation : Behaviour
    {
        internal string playing;
        public bool Play(string animation) { playing = animation; return true; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
        public void SetColor(string name, Color value) { colors[name] = value; }
        public Color GetColor(string name) { return colors.TryGetValue(name, out Color c) ? c : default(Color); }
    }

    public class Renderer : Component
    {
        Material own;
        /// <summary>This renderer's own copy of its material.</summary>
        public Material material { get { return own ?? (own = new Material()); } set { own = value; } }
    }
}

namespace UnityEngine.AI
{
    public class NavMeshAgent : Behaviour { }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}

namespace UnityEngine.EventSystems
{
    public class EventSystem : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public Font font;
        public string text;
    }

    public class Image : MonoBehaviour
    {
        public Sprite sprite, overrideSprite;
    }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject { }

    public class Tile : TileBase
    {
        public Sprite sprite;
        public Color color = Color.white;
    }

    public class Tilemap : Component
    {
        readonly Dictionary<Vector3Int, TileBase> tiles = new Dictionary<Vector3Int, TileBase>();
        public Color color { get; set; } = Color.white;
        public void SetTile(Vector3Int position, TileBase tile) { tiles[position] = tile; }
        public TileBase GetTile(Vector3Int position) { return tiles.TryGetValue(position, out TileBase t) ? t : null; }
    }
}
