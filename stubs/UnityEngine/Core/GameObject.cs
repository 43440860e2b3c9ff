// Stand-in for Unity's UnityEngine.GameObject: active state, components, tag/layer, Find by name or path.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfValue = true;
        internal bool isPrefab;
        private Transform m_Transform;

        /// <summary>Stand-in only: the scene this root object belongs to (Engine.ActiveScene when it became a root).</summary>
        public string StandInScene;

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            // Every object gets a RectTransform here, unlike Unity, which gives a new GameObject a
            // plain Transform.
            m_Transform = (Transform)Engine.CreateComponent(this, typeof(RectTransform));
            Engine.Register(this);
            foreach (Type t in components)
                AddComponent(t);
        }

        public Transform transform { get { return m_Transform; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return activeSelfValue; } }

        public bool activeInHierarchy
        {
            get
            {
                Transform parent = m_Transform.parent;
                return activeSelfValue && (parent == null || parent.gameObject.activeInHierarchy);
            }
        }

        public string tag { get; set; } = "Untagged";

        public int layer { get; set; }

        public bool CompareTag(string tag) { return this.tag == tag; }

        public void SetActive(bool value)
        {
            if (value == activeSelfValue)
                return;
            Engine.ChangeActivation(this, () => activeSelfValue = value);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        public Component AddComponent(Type componentType) { return Engine.AddComponent(this, componentType); }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> found = new List<T>();
            foreach (Component c in components)
                if (!c.destroyed && c is T t)
                    found.Add(t);
            return found.ToArray();
        }

        public T GetComponentInChildren<T>()
        {
            T[] found = GetComponentsInChildren<T>();
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> found = new List<T>();
            CollectInChildren(this, found);
            return found.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, List<T> found)
        {
            if (!go.activeInHierarchy)
                return;
            found.AddRange(go.GetComponents<T>());
            foreach (Transform child in go.transform.children)
                CollectInChildren(child.gameObject, found);
        }

        public static GameObject Find(string name)
        {
            string path = name.TrimStart('/');
            bool rootOnly = name.StartsWith("/");
            foreach (GameObject root in Engine.Roots)
            {
                Transform found = path.Contains("/") || rootOnly ? FindPath(root, path) : FindByName(root.transform, path);
                if (found != null)
                    return found.gameObject;
            }
            return null;
        }

        private static Transform FindPath(GameObject root, string path)
        {
            int slash = path.IndexOf('/');
            string first = slash < 0 ? path : path.Substring(0, slash);
            if (root.name != first || !root.activeInHierarchy)
                return null;
            Transform t = slash < 0 ? root.transform : root.transform.Find(path.Substring(slash + 1));
            return t != null && t.gameObject.activeInHierarchy ? t : null;
        }

        private static Transform FindByName(Transform t, string name)
        {
            if (!t.gameObject.activeSelf)
                return null;
            if (t.name == name)
                return t;
            foreach (Transform child in t.children)
            {
                Transform found = FindByName(child, name);
                if (found != null)
                    return found;
            }
            return null;
        }
    }
}
