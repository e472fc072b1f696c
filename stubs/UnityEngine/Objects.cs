// Stands in for the engine: objects, game objects, components, behaviours, transforms and prefabs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        public readonly Type[] types;

        public RequireComponent(params Type[] types) { this.types = types; }
    }

    public class Object
    {
        const BindingFlags AllInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        string objectName;
        internal bool destroyed;

        public virtual string name { get => objectName; set => objectName = value; }

        static bool Dead(Object o) => ReferenceEquals(o, null) || o.destroyed;
        public static implicit operator bool(Object o) => !Dead(o);
        /// <summary>
        /// A destroyed object equals null, as in the engine.
        /// </summary>
        public static bool operator ==(Object a, Object b) => Dead(a) || Dead(b) ? Dead(a) && Dead(b) : ReferenceEquals(a, b);
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object b && this == b;
        public override int GetHashCode() => RuntimeHelpers.GetHashCode(this);

        public static T Instantiate<T>(T original) where T : Object => (T)Copy(original);

        /// <summary>
        /// Copies the whole hierarchy of a game object or component: fresh components, then their
        /// serialized fields, with references into the hierarchy pointed at the copies.
        /// </summary>
        static Object Copy(Object original)
        {
            if (!(original is GameObject) && !(original is Component))
            {
                // Anything other than a game object or component is copied field by field here, so
                // its reference-type fields stay shared with the original and its name is kept as
                // it is. Unity's Instantiate copies such objects through serialization and appends
                // (Clone) to the name.
                return (Object)original.MemberwiseClone();
            }
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component)
                {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            root.name = source.name + "(Clone)";
            EngineLoop.Wake(root);
            return map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name) { layer = source.layer, active = source.active };
            map[source] = copy;
            foreach (Component c in source.components)
            {
                map[c] = c.GetType() == typeof(Transform) ? copy.transform : copy.Attach(c.GetType());
            }
            foreach (Transform child in source.transform.children)
            {
                CloneTree(child.gameObject, map).transform.Attach(copy.transform, false);
            }
            return copy;
        }

        /// <summary>
        /// Serialized fields: public ones not marked NonSerialized, and those marked SerializeField.
        /// </summary>
        static void CopyFields(object source, object copy, Dictionary<Object, Object> map)
        {
            for (Type t = source.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(AllInstance | BindingFlags.DeclaredOnly))
                {
                    if (!f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && Serializable(f.FieldType))
                    {
                        f.SetValue(copy, CopyValue(f.GetValue(source), map));
                    }
                }
            }
        }

        static bool Serializable(Type t)
        {
            // Arrays or lists whose elements are themselves arrays or lists pass this test, and so
            // do multidimensional arrays, so such fields are copied in this stub. Unity serializes
            // none of these, so its Instantiate leaves them uncopied.
            if (t.IsArray || t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Serializable(t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0]);
            }
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || t.IsValueType && t.Assembly == typeof(Object).Assembly
                || t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o)
            {
                return map.TryGetValue(o, out Object mapped) ? mapped : o;
            }
            if (v == null || v is string || v.GetType().IsValueType)
            {
                return v;
            }
            Type t = v.GetType();
            if (v is IList list)
            {
                IList copy = t.IsArray ? Array.CreateInstance(t.GetElementType(), list.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < list.Count; i++)
                {
                    if (t.IsArray)
                    {
                        copy[i] = CopyValue(list[i], map);
                    }
                    else
                    {
                        copy.Add(CopyValue(list[i], map));
                    }
                }
                return copy;
            }
            object c = t.GetConstructor(AllInstance, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
            CopyFields(v, c, map);
            return c;
        }

        /// <summary>
        /// Takes effect at once (the engine waits for the end of the frame): the object leaves the
        /// scene with its children, its awoken behaviours get OnDestroy, and it compares equal to
        /// null from then on.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj is GameObject g && g)
            {
                g.transform.Attach(null, false);
                g.LeaveScene(true);
            }
            else if (obj is Component c && !(obj is Transform) && c)
            {
                // A component destroyed on its own gets no OnDestroy here, and destroying a
                // Transform is silently ignored. Unity sends OnDestroy to an awoken MonoBehaviour
                // however it is destroyed, and logs an error when asked to destroy a Transform.
                c.gameObject.components.Remove(c);
                c.destroyed = true;
            }
        }

        /// <summary>
        /// Components on active objects of the scene (never prefabs).
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => EngineLoop.Live<T>().ToArray();
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool active = true, inScene = true;
        public int layer;

        public Transform transform { get; private set; }
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public GameObject(string name = "New Game Object", params Type[] components)
        {
            this.name = name;
            EngineLoop.objects.Add(this);
            Attach(typeof(Transform));
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        public void SetActive(bool value)
        {
            active = value;
            EngineLoop.Wake(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        /// <summary>
        /// Adds the components the type requires first; Awake runs at once if the object is active.
        /// </summary>
        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type t in r.types.Where(t => t != null && GetComponent(t) == null))
                {
                    AddComponent(t);
                }
            }
            Component c = Attach(type);
            EngineLoop.Wake(this);
            return c;
        }

        /// <summary>
        /// A new component without messages; a Transform subtype replaces the transform.
        /// </summary>
        internal Component Attach(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            if (c is Transform t)
            {
                if (transform != null)
                {
                    t.Replace(transform);
                    components.Remove(transform);
                }
                components.Insert(0, t);
                transform = t;
            }
            else
            {
                components.Add(c);
            }
            return c;
        }

        internal void LeaveScene(bool destroy)
        {
            inScene = false;
            EngineLoop.objects.Remove(this);
            if (destroy)
            {
                components.OfType<MonoBehaviour>().Where(m => m.awoken).ToList().ForEach(m => m.Send("OnDestroy"));
                destroyed = true;
                components.ForEach(c => c.destroyed = true);
            }
            foreach (Transform child in transform.children)
            {
                child.gameObject.LeaveScene(destroy);
            }
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// A plain field in this stub, so setting it only stores the value and sends neither
        /// OnEnable nor OnDisable. In Unity, enabled is a property whose setter sends those
        /// messages.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        internal bool awoken, started;

        /// <summary>
        /// Calls the parameterless method of that name declared nearest to the runtime type, of
        /// any visibility, as the engine does; base declarations it hides are not called.
        /// </summary>
        internal void Send(string message)
        {
            if (!messages.TryGetValue((GetType(), message), out MethodInfo method))
            {
                for (Type t = GetType(); method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[(GetType(), message)] = method;
            }
            method?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }
    }

    public class Transform : Component
    {
        public Vector3 localPosition;
        public Quaternion localRotation = Quaternion.identity;
        public Vector3 localScale = Vector3.one;
        Transform parentTransform;
        internal List<Transform> children = new List<Transform>();

        public Transform parent => parentTransform;

        public Vector3 position
        {
            get => parent == null ? localPosition : parent.TransformPoint(localPosition);
            set => localPosition = parent == null ? value : parent.InverseTransformPoint(value);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 lossyScale => parent == null ? localScale : Vector3.Scale(parent.lossyScale, localScale);

        public Vector3 TransformPoint(Vector3 p)
        {
            p = localPosition + localRotation * Vector3.Scale(localScale, p);
            return parent == null ? p : parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            p = parent == null ? p : parent.InverseTransformPoint(p);
            return Vector3.Scale(Inverse(localScale), Quaternion.Inverse(localRotation) * (p - localPosition));
        }

        static Vector3 Inverse(Vector3 s) => new Vector3(1 / s.x, 1 / s.y, 1 / s.z);

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Attach(newParent, worldPositionStays);
            EngineLoop.Wake(gameObject);
        }

        internal void Attach(Transform newParent, bool worldPositionStays)
        {
            Vector3 p = position, s = lossyScale;
            Quaternion r = rotation;
            parent?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = p;
                rotation = r;
                localScale = newParent == null ? s : Vector3.Scale(s, Inverse(newParent.lossyScale));
            }
        }

        internal void Replace(Transform old)
        {
            (localPosition, localRotation, localScale, children) = (old.localPosition, old.localRotation, old.localScale, old.children);
            children.ForEach(c => c.parentTransform = this);
            parentTransform = old.parent;
            if (parent != null)
            {
                parent.children[parent.children.IndexOf(old)] = this;
            }
            old.destroyed = true;
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 sizeDelta;
    }

    public static class Resources
    {
        static readonly Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

        /// <summary>
        /// Stand-in only: makes the object a prefab loadable by name; it leaves the scene, so it
        /// gets no messages and no query finds it.
        /// </summary>
        public static void Register(string name, GameObject prefab)
        {
            prefabs[name] = prefab;
            prefab.LeaveScene(false);
        }

        public static Object Load(string path) => prefabs.TryGetValue(path, out GameObject g) ? g : null;
        public static T Load<T>(string path) where T : Object => Load(path) is GameObject g ? g as T ?? g.GetComponent<T>() : null;

        internal static void Clear()
        {
            foreach (GameObject g in prefabs.Values)
            {
                g.LeaveScene(true);
            }
            prefabs.Clear();
        }
    }
}
