// Stand-in for the Unity engine's frame loop and runtime services (Application, Time, Resources,
// PlayerPrefs, Debug). Engine is not engine API: it is the host's controls, the part that the
// real engine's player plays (build list, scene loading, prefabs, frames).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Invocation
        {
            public MonoBehaviour Owner;
            public string Method;
            public float Time;
        }

        internal const BindingFlags Members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        internal static List<GameObject> Objects = new List<GameObject>();
        internal static List<Component> _PendingAwake = new List<Component>();
        internal static List<Coroutine> _Coroutines = new List<Coroutine>();
        internal static List<Invocation> _Invokes = new List<Invocation>();
        internal static Dictionary<string, GameObject> _Prefabs = new Dictionary<string, GameObject>();
        internal static bool _BuildingAsset, _BuildingScene;
        internal static string _PendingLevel;
        private static Dictionary<string, MethodInfo> _Methods = new Dictionary<string, MethodInfo>();

        /// <summary>The build list: a level's index is its place here.</summary>
        public static List<string> Levels = new List<string>();
        /// <summary>Builds the named level's scene after the old one is unloaded.</summary>
        public static Action<string> BuildScene;

        /// <summary>Builds a prefab once, as an asset: not live, no Awake, not found by Find.</summary>
        public static void RegisterPrefab(string path, Func<GameObject> build)
        {
            _BuildingAsset = true;
            try { _Prefabs[path] = build(); }
            finally { _BuildingAsset = false; }
        }

        /// <summary>Runs one frame.</summary>
        public static void Step(float deltaTime)
        {
            // Each frame sends only Start, Update, due Invokes, coroutine steps and OnGUI, unlike
            // Unity, which also sends FixedUpdate and LateUpdate.
            Time.deltaTime = deltaTime * Time.timeScale;
            Time.time += Time.deltaTime;
            Time.realtimeSinceStartup += deltaTime;
            List<MonoBehaviour> behaviours = Behaviours();
            foreach (MonoBehaviour behaviour in behaviours)
                if (!behaviour._Started && Running(behaviour))
                {
                    behaviour._Started = true;
                    Call(behaviour, "Start");
                }
            foreach (MonoBehaviour behaviour in behaviours)
                if (Running(behaviour))
                    Call(behaviour, "Update");
            List<Invocation> due = _Invokes.FindAll(i => i.Time <= Time.time);
            _Invokes.RemoveAll(due.Contains);
            foreach (Invocation invocation in due)
                if (invocation.Owner != null)
                    Call(invocation.Owner, invocation.Method);
            foreach (Coroutine coroutine in _Coroutines.ToArray())
                coroutine.Resume();
            _Coroutines.RemoveAll(c => c._Done);
            foreach (MonoBehaviour behaviour in behaviours)
                if (Running(behaviour))
                    Call(behaviour, "OnGUI");
            if (_PendingLevel != null)
                LoadLevel();
        }

        /// <summary>Sends OnApplicationPause to every behaviour.</summary>
        public static void Pause(bool pause)
        {
            foreach (MonoBehaviour behaviour in Behaviours())
                Call(behaviour, "OnApplicationPause", pause);
        }

        /// <summary>For tests: every object, the prefs, the time and what the other stand-ins hold are gone.</summary>
        public static void Reset()
        {
            foreach (GameObject go in Objects.ToArray())
                Object.Destroy(go);
            _PendingAwake.Clear();
            _Coroutines.Clear();
            _Invokes.Clear();
            _Prefabs.Clear();
            _PendingLevel = null;
            Levels.Clear();
            BuildScene = null;
            Application.loadedLevelName = string.Empty;
            Application.loadedLevel = -1;
            Time.time = Time.deltaTime = Time.realtimeSinceStartup = 0;
            Time.timeScale = 1;
            AudioListener.volume = 1;
            PlayerPrefs._Values.Clear();
            Physics._Ignored.Clear();
            AppMetr.Reset();
            AppMetrCommandListener.Reset();
            GoogleIAB.Reset();
            GoogleIABManager.Reset();
        }

        private static void LoadLevel()
        {
            string level = _PendingLevel;
            _PendingLevel = null;
            if (!Levels.Contains(level))
            {
                Debug.LogError("Level '" + level + "' couldn't be loaded because it has not been added to the build settings.");
                return;
            }
            foreach (GameObject go in Objects.ToArray())
                if (go.transform.parent == null && !go._Kept)
                    Object.Destroy(go);
            Application.loadedLevelName = level;
            Application.loadedLevel = Levels.IndexOf(level);
            _BuildingScene = true;
            try { BuildScene(level); }
            finally { _BuildingScene = false; }
            List<Component> pending = new List<Component>(_PendingAwake);
            _PendingAwake.Clear();
            foreach (Component component in pending)
                if (component != null)
                    Call(component, "Awake");
        }

        private static List<MonoBehaviour> Behaviours()
        {
            List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
            foreach (GameObject go in Objects.ToArray())
                behaviours.AddRange(go._Components.OfType<MonoBehaviour>());
            return behaviours;
        }

        private static bool Running(MonoBehaviour behaviour)
        {
            return !behaviour._Destroyed && behaviour.enabled && behaviour.gameObject.activeInHierarchy;
        }

        /// <summary>Calls the named method, private ones too, as the engine's messages do; false when there is none.</summary>
        internal static bool Call(Component target, string method, params object[] args)
        {
            string key = target.GetType().FullName + "." + method + "/" + args.Length;
            MethodInfo info;
            if (!_Methods.TryGetValue(key, out info))
            {
                for (Type type = target.GetType(); info == null && type != typeof(Component); type = type.BaseType)
                    info = type.GetMethods(Members).FirstOrDefault(m => m.Name == method && m.GetParameters().Length == args.Length);
                _Methods[key] = info;
            }
            if (info == null)
                return false;
            try
            {
                info.Invoke(target, args);
            }
            catch (Exception ex)
            {
                Debug.LogException(ex is TargetInvocationException ? ex.InnerException : ex);
            }
            return true;
        }
    }

    public static class Application
    {
        public static string loadedLevelName = string.Empty;
        public static int loadedLevel = -1;
        /// <summary>
        /// This is a plain field that Step never reads, unlike Unity, where setting targetFrameRate
        /// caps the frame rate.
        /// </summary>
        public static int targetFrameRate;

        /// <summary>Loads the level at the end of the frame.</summary>
        public static void LoadLevel(string name) { Engine._PendingLevel = name; }
    }

    public static class Time
    {
        /// <summary>
        /// These are writable fields set by Engine.Step, whereas Unity's time, deltaTime and
        /// realtimeSinceStartup are read-only.
        /// </summary>
        public static float time;
        public static float deltaTime;
        public static float realtimeSinceStartup;
        public static float timeScale = 1;
    }

    public static class PlayerPrefs
    {
        /// <summary>
        /// Values live only in memory and are gone when the process ends, unlike Unity's
        /// PlayerPrefs, which persist between runs.
        /// </summary>
        internal static Dictionary<string, object> _Values = new Dictionary<string, object>();

        public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
        public static float GetFloat(string key, float defaultValue = 0) { return Get(key, defaultValue); }
        public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
        public static void SetInt(string key, int value) { _Values[key] = value; }
        public static void SetFloat(string key, float value) { _Values[key] = value; }
        public static void SetString(string key, string value) { _Values[key] = value; }

        private static T Get<T>(string key, T defaultValue)
        {
            object value;
            return _Values.TryGetValue(key, out value) && value is T ? (T)value : defaultValue;
        }
    }

    public static class Resources
    {
        public static Object Load(string path) { return Load(path, typeof(Object)); }

        /// <summary>A registered prefab (or the component of that type on it), else a file under Resources/.</summary>
        public static Object Load(string path, Type type)
        {
            GameObject prefab;
            if (Engine._Prefabs.TryGetValue(path, out prefab))
                return type.IsInstanceOfType(prefab) ? prefab : prefab.GetComponent(type);
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            Object asset = null;
            if (File.Exists(file + ".txt"))
                asset = new TextAsset { text = File.ReadAllText(file + ".txt") };
            else if (File.Exists(file + ".wav"))
            {
                byte[] wav = File.ReadAllBytes(file + ".wav");
                // Canonical header: byte rate at 28, data size at 40.
                asset = new AudioClip { length = BitConverter.ToInt32(wav, 40) / (float)BitConverter.ToInt32(wav, 28) };
            }
            else if (File.Exists(file + ".png"))
            {
                byte[] png = File.ReadAllBytes(file + ".png");
                asset = new Texture { width = BigEndian(png, 16), height = BigEndian(png, 20) };
            }
            // Files other than .txt, .wav and .png are never found here, unlike Unity, which loads
            // any asset type kept under Resources.
            if (asset == null || !type.IsInstanceOfType(asset))
                return null;
            asset.name = Path.GetFileName(path);
            return asset;
        }

        /// <summary>
        /// Only registered prefabs are searched, never files, unlike Unity, which also returns the
        /// folder's other assets such as text assets.
        /// </summary>
        public static Object[] LoadAll(string path, Type type)
        {
            return Engine._Prefabs.Where(p => p.Key.StartsWith(path + "/")).Select(p => Load(p.Key, type)).Where(o => o != null).ToArray();
        }

        /// <summary>Nothing is cached between loads, so there is nothing to unload.</summary>
        public static void UnloadUnusedAssets()
        {
        }

        private static int BigEndian(byte[] bytes, int offset)
        {
            return bytes[offset] << 24 | bytes[offset + 1] << 16 | bytes[offset + 2] << 8 | bytes[offset + 3];
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
    }
}
