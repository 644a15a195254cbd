// Stand-in for the Unity engine's object model (Object, GameObject, Component, Transform,
// Behaviour, MonoBehaviour, coroutines). Not the engine: a plain loop, driven by Engine.Step,
// that lets the game's scripts run.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal bool _Destroyed;
        private string _Name;

        public virtual string name { get { return _Name; } set { _Name = value; } }

        // As in the engine, a destroyed object compares equal to null.
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a._Destroyed;
            bool bNull = (object)b == null || b._Destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static Object Instantiate(Object original)
        {
            Component component = original as Component;
            GameObject source = component != null ? component.gameObject : (GameObject)original;
            Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
            GameObject copy = Copy(source, copies);
            copy.name = source.name + "(Clone)";
            foreach (Object clone in copies.Values)
            {
                // References inside the copied hierarchy point at the copies.
                for (Type type = clone.GetType(); type != typeof(Object); type = type.BaseType)
                    foreach (var field in type.GetFields(Engine.Members))
                    {
                        Object value = field.GetValue(clone) as Object;
                        if ((object)value != null && copies.ContainsKey(value))
                            field.SetValue(clone, copies[value]);
                    }
            }
            foreach (Object clone in new List<Object>(copies.Values))
                if (clone is MonoBehaviour)
                    Engine.Call((Component)clone, "Awake");
            return copies[original];
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            Object copy = Instantiate(original);
            Transform transform = copy is GameObject ? ((GameObject)copy).transform : ((Component)copy).transform;
            transform.position = position;
            transform.rotation = rotation;
            return copy;
        }

        private static GameObject Copy(GameObject source, Dictionary<Object, Object> copies)
        {
            GameObject copy = new GameObject(source.name);
            copy.layer = source.layer;
            copy._ActiveSelf = source._ActiveSelf;
            Transform from = source.transform, to = copy.transform;
            to.position = from.position;
            to.rotation = from.rotation;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            copies[source] = copy;
            copies[from] = to;
            foreach (Component component in source._Components)
            {
                if (component is Transform)
                    continue;
                Component clone = (Component)component.MemberwiseClone();
                clone._Started = false;
                copy._Components.Add(clone);
                copies[component] = clone;
            }
            foreach (Transform child in from)
                Copy(child.gameObject, copies).transform.parent = to;
            return copy;
        }

        /// <summary>
        /// Unlike Unity, which delays destruction until the end of the current frame and then calls
        /// OnDestroy, this stub marks the object destroyed at once and calls no OnDestroy; a
        /// component is also taken out of its object's list immediately.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null)
                return;
            GameObject go = obj as GameObject;
            if (go == null)
            {
                Component component = (Component)obj;
                component.gameObject._Components.Remove(component);
                component._Destroyed = true;
                return;
            }
            foreach (Transform child in go.transform)
                Destroy(child.gameObject);
            go.transform.parent = null;
            foreach (Component component in go._Components)
                component._Destroyed = true;
            go._Destroyed = true;
            Engine.Objects.Remove(go);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? ((Component)target).gameObject;
            go._Kept = true;
        }

        public static Object FindObjectOfType(Type type)
        {
            Object[] found = FindObjectsOfType(type);
            return found.Length > 0 ? found[0] : null;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Engine.Objects)
            {
                if (!go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    found.Add(go);
                found.AddRange(go._Components.FindAll(type.IsInstanceOfType));
            }
            Array result = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++)
                result.SetValue(found[i], i);
            return (Object[])result;
        }
    }

    public class GameObject : Object
    {
        internal List<Component> _Components = new List<Component>();
        internal bool _ActiveSelf = true;
        internal bool _Kept;
        private Transform _Transform;

        public int layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            _Transform = new Transform();
            _Transform._GameObject = this;
            _Components.Add(_Transform);
            if (!Engine._BuildingAsset)
                Engine.Objects.Add(this);
            foreach (Type type in components)
                AddComponent(type);
        }

        public Transform transform { get { return _Transform; } }

        public Animation animation { get { return GetComponent<Animation>(); } }

        public bool activeInHierarchy
        {
            get { return _ActiveSelf && (_Transform.parent == null || _Transform.parent.gameObject.activeInHierarchy); }
        }

        /// <summary>
        /// Only sets the flag; Unity would also call OnEnable or OnDisable on the object's scripts,
        /// which this stub never does.
        /// </summary>
        public void SetActive(bool value) { _ActiveSelf = value; }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component._GameObject = this;
            _Components.Add(component);
            if (component is MonoBehaviour && !Engine._BuildingAsset)
            {
                if (Engine._BuildingScene)
                    Engine._PendingAwake.Add(component);
                else
                    Engine.Call(component, "Awake");
            }
            return component;
        }

        public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }

        public Component GetComponent(Type type) { return _Components.Find(type.IsInstanceOfType); }

        public static GameObject Find(string name)
        {
            return Engine.Objects.Find(go => go.name == name && go.activeInHierarchy);
        }
    }

    public class Component : Object
    {
        internal GameObject _GameObject;
        internal bool _Started;

        public GameObject gameObject { get { return _GameObject; } }
        public Transform transform { get { return _GameObject.transform; } }
        public override string name { get { return _GameObject.name; } set { _GameObject.name = value; } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }

        public T GetComponent<T>() where T : Component { return _GameObject.GetComponent<T>(); }

        /// <summary>
        /// Unlike Unity, whose default call skips inactive children, this stub collects components
        /// from every child, whether active or not.
        /// </summary>
        public T[] GetComponentsInChildren<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (Component component in _GameObject._Components)
                if (component is T)
                    found.Add((T)component);
            foreach (Transform child in transform)
                found.AddRange(child.GetComponentsInChildren<T>());
            return found.ToArray();
        }

        public void SendMessage(string methodName) { Send(methodName, new object[0]); }

        public void SendMessage(string methodName, object value) { Send(methodName, new[] { value }); }

        private void Send(string methodName, object[] args)
        {
            bool received = false;
            foreach (Component component in _GameObject._Components.ToArray())
                received |= Engine.Call(component, methodName, args);
            if (!received)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Transform : Component, IEnumerable
    {
        private Transform _Parent;
        private List<Transform> _Children = new List<Transform>();

        /// <summary>
        /// Unlike Unity, where position and localPosition are two views of one placement kept in
        /// step through the parent, these are separate fields: setting one does not change the
        /// other, and reparenting changes neither.
        /// </summary>
        public Vector3 position;
        public Quaternion rotation = Quaternion.identity;
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;

        public Transform parent
        {
            get { return _Parent; }
            set
            {
                if (_Parent != null)
                    _Parent._Children.Remove(this);
                _Parent = value;
                if (value != null)
                    value._Children.Add(this);
            }
        }

        public Transform root { get { return _Parent == null ? this : _Parent.root; } }

        /// <summary>
        /// Matches only a direct child's exact name; Unity's Transform.Find also accepts a
        /// slash-separated path, which here finds nothing unless a child carries that whole string
        /// as its name.
        /// </summary>
        public Transform Find(string name) { return _Children.Find(child => child.name == name); }

        public IEnumerator GetEnumerator() { return _Children.ToArray().GetEnumerator(); }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine { _Owner = this, _Routine = routine };
            coroutine.Advance();
            if (!coroutine._Done)
                Engine._Coroutines.Add(coroutine);
            return coroutine;
        }

        public void Invoke(string methodName, float time)
        {
            Engine._Invokes.Add(new Engine.Invocation { Owner = this, Method = methodName, Time = Time.time + time });
        }

        public void CancelInvoke(string methodName)
        {
            Engine._Invokes.RemoveAll(i => i.Owner == this && i.Method == methodName);
        }
    }

    public sealed class Coroutine
    {
        internal MonoBehaviour _Owner;
        internal IEnumerator _Routine;
        internal bool _Done;
        private object _Wait;
        private float _ResumeTime;

        internal void Resume()
        {
            // Here only the owner's destruction ends a coroutine; in Unity, deactivating the
            // owner's GameObject also stops its coroutines.
            if (_Owner._Destroyed)
                _Done = true;
            Coroutine waiting = _Wait as Coroutine;
            if (_Done || waiting != null && !waiting._Done || Time.time < _ResumeTime)
                return;
            Advance();
        }

        internal void Advance()
        {
            try
            {
                _Done = !_Routine.MoveNext();
                _Wait = _Done ? null : _Routine.Current;
                WaitForSeconds seconds = _Wait as WaitForSeconds;
                if (seconds != null)
                    _ResumeTime = Time.time + seconds._Seconds;
            }
            catch (Exception ex)
            {
                _Done = true;
                Debug.LogException(ex);
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal float _Seconds;

        public WaitForSeconds(float seconds) { _Seconds = seconds; }
    }
}
