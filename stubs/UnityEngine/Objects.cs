// Stand-in for the Unity engine: Object, GameObject, Component, Behaviour, the Transform hierarchy
// (every transform is a RectTransform), Instantiate/Destroy/Find and the inspector attributes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    /// <summary>
    /// Base of everything the engine owns. A destroyed object compares equal to null, as in Unity.
    /// </summary>
    public class Object
    {
        private string objectName = "";
        internal volatile bool destroyed;

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value ?? ""; }
        }

        /// <summary>Destroys the object at the end of the current frame, after OnDestroy.</summary>
        public static void Destroy(Object obj)
        {
            if (!IsNull(obj)) Engine.QueueDestroy(obj);
        }

        /// <summary>
        /// Copies a GameObject (or a component's GameObject) with its children and components into the
        /// running scene (or under parent) and wakes the copy when it is active. The copy of the root
        /// is named "name(Clone)"; references into the copied hierarchy point to the copies.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent = null) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return (T)original.MemberwiseClone();
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
            }
            copy.name = source.name + "(Clone)";
            Engine.Place(copy, parent);
            return (T)map[original];
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));

        /// <summary>A component of the type on an active object of the running scene, or null.</summary>
        public static Object FindObjectOfType(Type type)
        {
            return Engine.Locked(() => Engine.LiveObjects().Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null));
        }

        internal static bool IsNull(Object obj) => ReferenceEquals(obj, null) || obj.destroyed;

        public static bool operator ==(Object a, Object b) => IsNull(a) || IsNull(b) ? IsNull(a) && IsNull(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object obj) => !IsNull(obj);
        public override bool Equals(object other) => other is Object ? ReferenceEquals(this, other) : other == null && destroyed;
        public override int GetHashCode() => base.GetHashCode();
        public override string ToString() => name + " (" + GetType().FullName + ")";

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, false) { tag = source.tag, activeFlag = source.activeSelf };
            copy.transform.localPosition = source.transform.localPosition;
            copy.transform.localScale = source.transform.localScale;
            map[source] = copy;
            map[source.transform] = copy.transform;
            foreach (Component c in source.Components())
            {
                if (c is Transform) continue;
                Component made = (Component)Activator.CreateInstance(c.GetType(), true);
                made.owner = copy;
                copy.components.Add(made);
                map[c] = made;
            }
            foreach (Transform child in source.transform)
            {
                CopyTree(child.gameObject, map).transform.Attach(copy.transform);
            }
            return copy;
        }

        // Built-in components copy all their fields; scripts copy what Unity serializes: public or
        // [SerializeField] fields that are neither [NonSerialized], readonly nor delegates.
        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour b) ((Behaviour)to).enabledFlag = b.enabledFlag;
            for (Type t = from.GetType(); t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized
                        && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType);
                    if (serialized || t.Assembly == typeof(Object).Assembly) f.SetValue(to, CopyValue(f.GetValue(from), map));
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object o:
                    return map.TryGetValue(o, out Object mapped) ? mapped : o;
                case UnityEvent e:
                    return e.Copy(map);
                case Array a:
                    Array array = (Array)a.Clone();
                    for (int i = 0; a.Rank == 1 && i < array.Length; i++) array.SetValue(CopyValue(a.GetValue(i), map), i);
                    return array;
                case IList list when list.GetType().IsGenericType:
                    IList newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list) newList.Add(CopyValue(item, map));
                    return newList;
                default:
                    return value;
            }
        }
    }

    /// <summary>
    /// A scene object: a name, a tag, an active flag and components, the first its RectTransform.
    /// <c>new GameObject(name, components...)</c> puts it in the running scene as a root.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal volatile bool activeFlag = true;
        internal bool inScene;
        private readonly RectTransform rect;

        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type type in components) AddComponent(type);
        }

        internal GameObject(string name, bool addToScene)
        {
            this.name = name;
            rect = new RectTransform { owner = this };
            components.Add(rect);
            if (addToScene) Engine.Locked(() => rect.Attach(null));
        }

        public string tag { get; set; } = "Untagged";
        public Transform transform => rect;
        public GameObject gameObject => this;
        public bool activeSelf => activeFlag;

        /// <summary>Active itself, every parent active, and part of the running scene.</summary>
        public bool activeInHierarchy => Engine.Locked(IsActive);

        internal bool IsActive() => activeFlag && !destroyed && (rect.parentLink == null ? inScene : rect.parentLink.owner.IsActive());

        public void SetActive(bool value) => Engine.ChangeHierarchy(this, () => activeFlag = value);
        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
        public Component GetComponent(Type type) => Engine.Locked(() => components.Find(c => !c.destroyed && type.IsInstanceOfType(c)));
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>Adds a component; it wakes at once when the object is active (after the builder while a scene builder runs).</summary>
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.owner = this;
            Engine.Locked(() => components.Add(c));
            Engine.Wake(new[] { c });
            return c;
        }

        public static GameObject FindGameObjectWithTag(string tag) => Engine.Locked(() => Engine.LiveObjects().Find(go => go.tag == tag));

        internal Component[] Components() => Engine.Locked(components.ToArray);

        // This object and everything below it, parents before children.
        internal List<GameObject> Subtree()
        {
            List<GameObject> all = new List<GameObject> { this };
            lock (Engine.Sync)
            {
                for (int i = 0; i < all.Count; i++) all.AddRange(all[i].rect.children.ConvertAll(t => t.owner));
            }
            return all;
        }
    }

    /// <summary>Something attached to a GameObject.</summary>
    public class Component : Object
    {
        internal GameObject owner;
        internal bool awoken;
        internal bool started;
        internal bool enableSent;

        public GameObject gameObject => owner;
        public Transform transform => owner.transform;

        public override string name
        {
            get { return owner.name; }
            set { owner.name = value; }
        }

        public T GetComponent<T>() => owner.GetComponent<T>();
    }

    /// <summary>A component that can be switched on and off (OnEnable/OnDisable; no Update while off).</summary>
    public class Behaviour : Component
    {
        internal volatile bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set { Engine.SetEnabled(this, value); }
        }
    }

    /// <summary>
    /// Position in a hierarchy: a parent, ordered children (foreach gives a snapshot), local position
    /// and scale. World position adds the parents' positions and scales (there is no rotation).
    /// </summary>
    public class Transform : Component, IEnumerable
    {
        internal Transform parentLink;
        internal readonly List<Transform> children = new List<Transform>();

        internal Transform()
        {
        }

        public Transform parent
        {
            get { return parentLink; }
            set { SetParent(value); }
        }

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 lossyScale => parentLink == null ? localScale : Vector3.Scale(parentLink.lossyScale, localScale);

        public Vector3 position
        {
            get { return parentLink == null ? localPosition : parentLink.position + Vector3.Scale(parentLink.lossyScale, localPosition); }
            set { localPosition = parentLink == null ? value : Divide(value - parentLink.position, parentLink.lossyScale); }
        }

        public void SetParent(Transform newParent) => SetParent(newParent, true);

        /// <summary>Moves this object under newParent (null: a root of the running scene), last among its children.</summary>
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (owner.destroyed) return;
            for (Transform t = newParent; t != null; t = t.parentLink)
            {
                if (t == this) throw new ArgumentException(name + " cannot be its own ancestor");
            }
            Vector3 worldPosition = position;
            Vector3 worldScale = lossyScale;
            Engine.ChangeHierarchy(owner, () =>
            {
                Detach();
                Attach(newParent);
                if (!worldPositionStays) return;
                position = worldPosition;
                localScale = newParent == null ? worldScale : Divide(worldScale, newParent.lossyScale);
            });
        }

        /// <summary>Child by name, or by a path of names such as "a/b/c"; null when missing.</summary>
        public Transform Find(string path)
        {
            Transform current = this;
            foreach (string part in path.Split('/'))
            {
                Transform parent = current;
                current = Engine.Locked(() => parent.children.Find(child => child.name == part));
                if (current == null) return null;
            }
            return current;
        }

        public IEnumerator GetEnumerator() => Engine.Locked(children.ToArray).GetEnumerator();

        // Both under Engine.Sync: unlink from the parent (or the scene roots), link under another.
        internal void Detach()
        {
            if (parentLink != null) parentLink.children.Remove(this);
            else Engine.roots.Remove(owner);
            parentLink = null;
            owner.inScene = false;
        }

        internal void Attach(Transform newParent)
        {
            parentLink = newParent;
            if (newParent != null) newParent.children.Add(this);
            else Engine.roots.Add(owner);
            owner.inScene = newParent == null;
        }

        private static Vector3 Divide(Vector3 a, Vector3 b)
        {
            return new Vector3(b.x == 0 ? 0 : a.x / b.x, b.y == 0 ? 0 : a.y / b.y, b.z == 0 ? 0 : a.z / b.z);
        }
    }

    /// <summary>The transform of every object; anchoredPosition is the x and y of localPosition.</summary>
    public class RectTransform : Transform
    {
        internal RectTransform()
        {
        }

        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public readonly string header;

        public HeaderAttribute(string header)
        {
            this.header = header;
        }
    }
}
