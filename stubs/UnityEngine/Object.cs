// Stand-in for the engine (UnityEngine): objects, components and game objects with their lifecycle.
// It renders and simulates nothing; it only lets the plug-in's own code run as it does in the game.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        int id = ++nextId;
        string objectName = "";
        internal bool destroyed;

        public virtual string name { get { return objectName; } set { objectName = value; } }

        public int GetInstanceID()
        {
            return id;
        }

        public override bool Equals(object other)
        {
            return ReferenceEquals(this, other);
        }

        public override int GetHashCode()
        {
            return RuntimeHelpers.GetHashCode(this);
        }

        // A destroyed object compares equal to null, as in the engine.
        static bool Missing(Object value)
        {
            return ReferenceEquals(value, null) || value.destroyed;
        }

        public static bool operator ==(Object a, Object b)
        {
            if (Missing(a) || Missing(b)) return Missing(a) && Missing(b);
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static void Destroy(Object obj, float t = 0f)
        {
            EngineHost.QueueDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // The engine honours this only on a root object and warns for a child. Here a child,
            // or a component on one, marks its whole root instead.
            GameObject owner = target as GameObject ?? (target as Component)?.gameObject;
            if (owner != null) owner.transform.root.gameObject.keepOnLoad = true;
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)original.Copy(null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return Instantiate(original, position, rotation, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)original.Copy(copy =>
            {
                copy.transform.SetParent(parent, false);
                copy.transform.position = position;
                copy.transform.rotation = rotation;
            });
        }

        // Components on objects active in the scene, subclasses included.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are collected here, so asking for GameObject gives an empty array,
            // whereas the engine returns the active game objects.
            List<T> found = new List<T>();
            foreach (GameObject item in EngineHost.objects.ToArray())
            {
                if (!item.activeInHierarchy) continue;
                foreach (Component component in item.components)
                    if (component is T match) found.Add(match);
            }
            return found.ToArray();
        }

        /// <summary>
        /// A lone component copied this way is cloned by itself here: the copy keeps the same owner
        /// but is not in its component list. The engine's Instantiate of a component clones its
        /// whole game object and returns the matching component.
        /// </summary>
        internal virtual Object Copy(Action<GameObject> place)
        {
            Object copy = (Object)MemberwiseClone();
            copy.id = ++nextId;
            return copy;
        }
    }

    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }
        public override string name { get { return owner.name; } set { owner.name = value; } }

        public T GetComponent<T>()
        {
            return owner.GetComponent<T>();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return owner.GetComponentInChildren<T>(includeInactive);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return owner.GetComponentsInChildren<T>(includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            return owner.GetComponentInParent<T>();
        }
    }

    public class Behaviour : Component
    {
        internal bool isEnabled = true, awoken, live, started;

        public bool enabled
        {
            get { return isEnabled; }
            set
            {
                if (isEnabled == value) return;
                isEnabled = value;
                if (owner != null) EngineHost.Refresh(owner);
            }
        }

        public bool isActiveAndEnabled { get { return live; } }
    }

    public class MonoBehaviour : Behaviour
    {
        /// <summary>
        /// Returns nothing here, whereas the engine's StartCoroutine returns a Coroutine handle.
        /// </summary>
        public void StartCoroutine(IEnumerator routine)
        {
            EngineHost.StartRoutine(this, routine);
        }
    }

    public enum PrimitiveType
    {
        Sphere,
        Cylinder,
        Cube
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool keepOnLoad;
        bool selfActive = true;
        public int layer;

        public GameObject(string name)
        {
            this.name = name;
            Attach(typeof(Transform));
            EngineHost.objects.Add(this);
        }

        public Transform transform { get { return (Transform)components[0]; } }
        public bool activeSelf { get { return selfActive; } }

        public bool activeInHierarchy
        {
            get { return !destroyed && selfActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
        }

        public void SetActive(bool value)
        {
            if (selfActive == value) return;
            selfActive = value;
            EngineHost.Refresh(this);
        }

        public T AddComponent<T>() where T : Component
        {
            Component component = Attach(typeof(T));
            // The engine gives every particle system its renderer.
            if (component is ParticleSystem) Attach(typeof(ParticleSystemRenderer));
            EngineHost.Refresh(this);
            return (T)component;
        }

        // Runs the constructor and attaches the component without any message.
        Component Attach(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type, true);
            component.owner = this;
            components.Add(component);
            if (component is MonoBehaviour behaviour) EngineHost.behaviours.Add(behaviour);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (Component component in components)
                if (component is T match) return match;
            return default(T);
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            T[] found = GetComponentsInChildren<T>(includeInactive);
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> found = new List<T>();
            Collect(found, includeInactive);
            return found.ToArray();
        }

        void Collect<T>(List<T> found, bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (Component component in components)
                if (component is T match) found.Add(match);
            foreach (Transform child in transform.children.ToArray())
                child.gameObject.Collect(found, includeInactive);
        }

        public T GetComponentInParent<T>()
        {
            // Parents are searched here whether or not they are active, whereas the engine's
            // overload without includeInactive returns only components on active game objects.
            for (Transform step = transform; step != null; step = step.parent)
            {
                T found = step.gameObject.GetComponent<T>();
                if (found != null) return found;
            }
            return default(T);
        }

        /// <summary>
        /// The cylinder gets a BoxCollider here, whereas the engine's cylinder primitive carries a
        /// CapsuleCollider.
        /// </summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject primitive = new GameObject(type.ToString());
            primitive.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            primitive.AddComponent<MeshRenderer>();
            // Cube and sphere are 1 across; the cylinder is 1 across and 2 tall, boxed by its collider.
            if (type == PrimitiveType.Sphere) primitive.AddComponent<SphereCollider>();
            else primitive.AddComponent<BoxCollider>().size = type == PrimitiveType.Cube ? Vector3.one : new Vector3(1f, 2f, 1f);
            return primitive;
        }

        // Copies the hierarchy while its root is held inactive, so nothing runs until it is placed.
        internal override Object Copy(Action<GameObject> place)
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = Clone(map);
            copy.selfActive = false;
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is Component source && !(source is Transform)) CopyFields(source, (Component)pair.Value, map);
            place?.Invoke(copy);
            copy.SetActive(selfActive);
            return copy;
        }

        GameObject Clone(Dictionary<Object, Object> map)
        {
            // The copy keeps the source's name here, whereas the engine appends "(Clone)" to the
            // name of the instantiated root.
            GameObject copy = new GameObject(name) { layer = layer, selfActive = false };
            map[this] = copy;
            map[transform] = copy.transform;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            for (int index = 1; index < components.Count; index++)
                map[components[index]] = copy.Attach(components[index].GetType());
            foreach (Transform child in transform.children)
                child.gameObject.Clone(map).transform.SetParent(copy.transform, false);
            copy.selfActive = selfActive;
            return copy;
        }

        // Public fields are copied, and every field of the stand-ins' own types; references into
        // the copied hierarchy point at the copies.
        static void CopyFields(Component source, Component target, Dictionary<Object, Object> map)
        {
            if (source is Behaviour behaviour) ((Behaviour)target).isEnabled = behaviour.isEnabled;
            for (Type type = source.GetType(); type != typeof(MonoBehaviour) && type != typeof(Behaviour) && type != typeof(Component); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Private fields marked [SerializeField] on the plug-in's own types are
                    // skipped here, and public fields the engine cannot serialise, such as a
                    // dictionary, are copied by reference. The engine copies the former and leaves
                    // the latter out.
                    if (!field.IsPublic && type.Assembly != typeof(Object).Assembly) continue;
                    object value = field.GetValue(source);
                    Object mapped;
                    if (value is Object reference && map.TryGetValue(reference, out mapped)) value = mapped;
                    field.SetValue(target, value);
                }
            }
        }
    }
}
