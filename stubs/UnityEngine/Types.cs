// Stand-in for the Unity engine's value types, assets, audio, animation, physics and GUI calls
// that the game's scripts use. There is no renderer, physics engine or sound device: values are
// kept as plain data, and what would be heard is written to the log.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
        public static Vector3 one { get { return new Vector3(1, 1, 1); } }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public static Quaternion identity { get { return new Quaternion { w = 1 }; } }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color black { get { return new Color(0, 0, 0, 1); } }
        public static Color white { get { return new Color(1, 1, 1, 1); } }
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
    }

    public struct Matrix4x4
    {
    }

    public enum ScaleMode
    {
        ScaleToFit
    }

    public static class Mathf
    {
        public static float PingPong(float t, float length)
        {
            // For a negative t the C# remainder is negative, so this stub returns a negative
            // value, while Unity's PingPong always stays between 0 and length.
            float phase = t % (2 * length);
            return phase <= length ? phase : 2 * length - phase;
        }
    }

    public static class Random
    {
        private static System.Random _Random = new System.Random();

        public static int Range(int min, int max) { return _Random.Next(min, max); }
    }

    public static class Screen
    {
        /// <summary>
        /// A fixed 1280 by 720 here; in Unity these report the real screen size.
        /// </summary>
        public static int width = 1280;
        public static int height = 720;
        public static int sleepTimeout;
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class LayerMask
    {
        private static readonly string[] _Layers = { "Default", "GUI", "Player", "Creature", "Ragdoll", "InvisibleBarrier" };

        public static int NameToLayer(string layerName) { return System.Array.IndexOf(_Layers, layerName); }
    }

    public static class Physics
    {
        internal static HashSet<int> _Ignored = new HashSet<int>();

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            foreach (int pair in new[] { layer1 * 32 + layer2, layer2 * 32 + layer1 })
                if (ignore)
                    _Ignored.Add(pair);
                else
                    _Ignored.Remove(pair);
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2) { return _Ignored.Contains(layer1 * 32 + layer2); }
    }

    /// <summary>No renderer: what is drawn is not shown anywhere.</summary>
    public static class GUI
    {
        public static int depth;
        public static Matrix4x4 matrix;

        public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode)
        {
        }
    }

    public static class GUIUtility
    {
        /// <summary>No renderer: the GUI matrix holds no transform to rotate.</summary>
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
        {
        }
    }

    public static class Network
    {
        /// <summary>No network: the object is made locally.</summary>
        public static Object Instantiate(Object prefab, Vector3 position, Quaternion rotation, int group)
        {
            return Object.Instantiate(prefab, position, rotation);
        }
    }

    public class Collider : Component
    {
        public bool enabled = true;
    }

    public class BoxCollider : Collider
    {
    }

    public class MeshRenderer : Component
    {
    }

    public class MeshFilter : Component
    {
    }

    public class TextAsset : Object
    {
        public string text;
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public class AudioClip : Object
    {
        public float length;
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public bool loop;
        public float volume = 1;
        public bool ignoreListenerVolume;
        /// <summary>
        /// Play sets this and only Stop clears it; unlike Unity, where a clip that does not loop
        /// finishes and clears the flag, it stays true here.
        /// </summary>
        public bool isPlaying;

        public void Play()
        {
            isPlaying = clip != null;
            if (isPlaying)
                Debug.Log(name + " plays " + clip.name + (loop ? " in a loop" : ""));
        }

        public void Stop() { isPlaying = false; }

        public void PlayOneShot(AudioClip clip) { Debug.Log(name + " plays " + clip.name + " once"); }
    }

    public class AnimationState
    {
        public float length;
        public float speed = 1;
    }

    public class Animation : Behaviour
    {
        private Dictionary<string, AnimationState> _States = new Dictionary<string, AnimationState>();

        public AnimationState this[string name]
        {
            get
            {
                AnimationState state;
                return _States.TryGetValue(name, out state) ? state : null;
            }
        }

        /// <summary>Adds a clip of the given length; the host's way to give a model its clips.</summary>
        public void AddClip(string name, float length) { _States[name] = new AnimationState { length = length }; }
    }
}
