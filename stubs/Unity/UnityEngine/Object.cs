// Stand-in for the Unity engine (UnityEngine): objects, game objects, components and behaviours, as the
// project's scripts call them. Not Unity's code: a plain replacement written from those calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_Destroyed;

        public virtual string name { get; set; }

        // A destroyed object compares equal to null, as in Unity
        public static bool operator ==(Object a, Object b)
        {
            bool aIsNull = a is null || a.m_Destroyed;
            bool bIsNull = b is null || b.m_Destroyed;
            if (aIsNull || bIsNull)
            {
                return aIsNull && bIsNull;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            return other is Object otherObject && this == otherObject;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static void Destroy(Object obj)
        {
            if (obj is GameObject gameObject)
            {
                // Destruction happens at once, OnDestroy included; Unity delays it until after the
                // current Update loop, so the object stays usable until then.
                gameObject.DestroyTree(true);
            }
            else if (obj is Component component)
            {
                component.gameObject.RemoveComponent(component);
            }
            else if (!(obj is null))
            {
                obj.m_Destroyed = true;
            }
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is Mesh mesh)
            {
                return mesh.Copy() as T;
            }
            if (original is GameObject gameObject)
            {
                GameObject copy = gameObject.Clone();
                copy.name = gameObject.name + "(Clone)";
                return copy as T;
            }
            throw new NotSupportedException("The stand-in instantiates meshes and game objects only");
        }

        public static GameObject Instantiate(GameObject original, Vector3 position, Quaternion rotation)
        {
            GameObject copy = Instantiate(original);
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            return copy;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return GameObject.s_Live.Where(g => g.activeInHierarchy).SelectMany(g => g.m_Components.OfType<T>()).ToArray();
        }

        internal Object CloneFields()
        {
            return (Object)MemberwiseClone();
        }
    }

    public sealed class GameObject : Object
    {
        internal static List<GameObject> s_Live = new List<GameObject>();
        internal List<Component> m_Components = new List<Component>();
        private bool m_ActiveSelf = true;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            Attach(new Transform());
            s_Live.Add(this);
        }

        public int layer { get; set; }
        public Transform transform => (Transform)m_Components[0];
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => m_ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            // No OnEnable or OnDisable is sent, unlike Unity.
            m_ActiveSelf = value;
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (require.m_Type == typeof(RectTransform) && !(transform is RectTransform))
                {
                    ReplaceTransform(new RectTransform());
                }
                else if (GetComponent(require.m_Type) == null)
                {
                    AddComponent(require.m_Type);
                }
            }

            Component component = (Component)Activator.CreateInstance(type, true);
            Attach(component);
            // Awake is sent at once even on an inactive object; Unity waits until the object
            // becomes active, and would also send OnEnable.
            Engine.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return m_Components.OfType<T>().FirstOrDefault();
        }

        public Component GetComponent(Type type)
        {
            return m_Components.FirstOrDefault(type.IsInstanceOfType);
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInParent<T>()
        {
            // Inactive parents are searched too; Unity's GetComponentInParent skips inactive
            // objects unless asked to include them.
            for (Transform current = transform; current != null; current = current.parent)
            {
                if (current.gameObject.TryGetComponent(out T component))
                {
                    return component;
                }
            }
            return default;
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> result = new List<T>(m_Components.OfType<T>());
            // Inactive children are included; Unity's GetComponentsInChildren leaves them out by
            // default.
            foreach (Transform child in transform)
            {
                result.AddRange(child.gameObject.GetComponentsInChildren<T>());
            }
            return result.ToArray();
        }

        // Delivers a message, for instance a physics message from the host, to every component that declares it
        public void SendMessage(string methodName, object value)
        {
            // A message nobody declares is dropped silently and an inactive object still receives
            // it; Unity by default logs an error for a missing receiver and sends no messages to
            // inactive objects.
            foreach (Component component in m_Components.ToList())
            {
                Engine.Send(component, methodName, value);
            }
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            // A sphere is stood in by its bounding cube
            GameObject primitive = new GameObject(type.ToString());
            // Every primitive type, not just a sphere, gets the cube mesh and a BoxCollider; Unity
            // gives each its own mesh and matching collider, such as a SphereCollider for a
            // sphere.
            primitive.AddComponent<MeshFilter>().sharedMesh = Mesh.CreateCube();
            primitive.AddComponent<MeshRenderer>().material = new Material(Shader.Find("Universal Render Pipeline/Lit"));
            primitive.AddComponent<BoxCollider>();
            return primitive;
        }

        private void Attach(Component component)
        {
            component.m_GameObject = this;
            m_Components.Add(component);
        }

        private void ReplaceTransform(Transform replacement)
        {
            Transform old = transform;
            replacement.m_GameObject = this;
            replacement.localPosition = old.localPosition;
            replacement.localRotation = old.localRotation;
            replacement.localScale = old.localScale;
            replacement.m_Parent = old.m_Parent;
            replacement.m_Children = old.m_Children;
            if (old.m_Parent != null)
            {
                old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = replacement;
            }
            foreach (Transform child in replacement.m_Children)
            {
                child.m_Parent = replacement;
            }
            m_Components[0] = replacement;
        }

        internal void RemoveComponent(Component component)
        {
            m_Components.Remove(component);
            Engine.Send(component, "OnDestroy");
            component.m_Destroyed = true;
        }

        internal void DestroyTree(bool detach)
        {
            if (m_Destroyed)
            {
                return;
            }
            if (detach && transform.m_Parent != null)
            {
                transform.m_Parent.m_Children.Remove(transform);
                transform.m_Parent = null;
            }
            foreach (Transform child in transform)
            {
                child.gameObject.DestroyTree(false);
            }
            foreach (Component component in m_Components.ToList())
            {
                Engine.Send(component, "OnDestroy");
                component.m_Destroyed = true;
            }
            m_Destroyed = true;
            s_Live.Remove(this);
        }

        internal GameObject Clone()
        {
            GameObject copy = new GameObject(name);
            copy.m_ActiveSelf = m_ActiveSelf;
            copy.layer = layer;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (Component component in m_Components.Skip(1))
            {
                // Components are copied field by field, so references to other objects in the tree
                // still point at the original, and no Awake is sent; Unity remaps such references
                // into the copy and wakes active clones.
                Component componentCopy = (Component)component.CloneFields();
                if (componentCopy is Behaviour behaviour)
                {
                    behaviour.m_Started = false;
                }
                copy.Attach(componentCopy);
            }
            foreach (Transform child in transform)
            {
                Transform childCopy = child.gameObject.Clone().transform;
                childCopy.m_Parent = copy.transform;
                copy.transform.m_Children.Add(childCopy);
            }
            return copy;
        }
    }

    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject.transform;

        public override string name
        {
            get { return m_GameObject.name; }
            set { m_GameObject.name = value; }
        }

        public T GetComponent<T>()
        {
            return m_GameObject.GetComponent<T>();
        }

        public bool TryGetComponent<T>(out T component)
        {
            return m_GameObject.TryGetComponent(out component);
        }

        public T GetComponentInParent<T>()
        {
            return m_GameObject.GetComponentInParent<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return m_GameObject.GetComponentsInChildren<T>();
        }
    }

    public class Behaviour : Component
    {
        internal bool m_Started;

        /// <summary>
        /// Changing this sends no OnEnable or OnDisable, unlike Unity.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(System.Collections.IEnumerator routine)
        {
            // An inactive object starts coroutines here; Unity refuses with an error.
            Coroutine coroutine = new Coroutine(this, routine);
            Engine.s_Coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public void StopCoroutine(Coroutine coroutine)
        {
            coroutine.m_Done = true;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal Type m_Type;

        public RequireComponent(Type requiredComponent)
        {
            m_Type = requiredComponent;
        }
    }
}
