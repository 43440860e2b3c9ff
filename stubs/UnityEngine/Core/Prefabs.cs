// Stand-in for the prefab data Unity would deserialize: blank placeholders for a new component's serialized
// references, and Instantiate's copy of an object tree with its serialized field values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    public static partial class Engine
    {
        [ThreadStatic] private static List<Type> typesBeingFilled;

        internal static bool IsSerialized(FieldInfo f)
        {
            return !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false)
                && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                && IsSerializableType(f.FieldType);
        }

        private static bool IsSerializableType(Type t)
        {
            if (t.IsArray)
                return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return IsSerializableElement(t.GetGenericArguments()[0]);
            return IsSerializableElement(t);
        }

        private static bool IsSerializableElement(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)
                || (t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType && !typeof(Delegate).IsAssignableFrom(t) && t.Assembly != typeof(object).Assembly);
        }

        internal static List<FieldInfo> SerializedFields(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            List<FieldInfo> fields = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && !IsEngineBase(t); t = t.BaseType)
                fields.InsertRange(0, Array.FindAll(t.GetFields(flags), IsSerialized));
            return fields;
        }

        private static bool IsEngineBase(Type t)
        {
            return t == typeof(MonoBehaviour) || t == typeof(Behaviour) || t == typeof(Component) || t == typeof(Object);
        }

        private static void FillPrefabData(Component c)
        {
            if (c.GetType().Assembly == typeof(Engine).Assembly)
                return;
            if (typesBeingFilled == null)
                typesBeingFilled = new List<Type>();
            typesBeingFilled.Add(c.GetType());
            try
            {
                foreach (FieldInfo f in SerializedFields(c.GetType()))
                {
                    object value = f.GetValue(c);
                    if (value != null && (!(value is Object o) || o))
                        continue;
                    object filled = BlankValue(c, f);
                    if (filled != null)
                        f.SetValue(c, filled);
                }
            }
            finally
            {
                typesBeingFilled.RemoveAt(typesBeingFilled.Count - 1);
            }
        }

        private static object BlankValue(Component owner, FieldInfo f)
        {
            Type t = f.FieldType;
            if (t == typeof(string))
                return string.Empty;
            string assets;
            if (t.IsArray && PrefabAssets.TryGetValue(f.DeclaringType.Name + "." + f.Name, out assets))
            {
                string[] names = assets.Split(',');
                Array loaded = Array.CreateInstance(t.GetElementType(), names.Length);
                for (int i = 0; i < names.Length; i++)
                    loaded.SetValue(Resources.Load(names[i], t.GetElementType()), i);
                return loaded;
            }
            if (t.IsArray)
                return Array.CreateInstance(t.GetElementType(), 0);
            if (!typeof(Object).IsAssignableFrom(t))
                return t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null
                    ? null : Activator.CreateInstance(t, true);
            if (f.IsDefined(typeof(HideInInspector), false))
                return null;
            string key = owner.GetType().Name + "." + f.Name;
            if (!PrefabFields.Contains(key) && !PrefabComponents.ContainsKey(key))
                key = f.DeclaringType.Name + "." + f.Name;
            Func<Component, object> link;
            if (PrefabLinks.TryGetValue(key, out link))
                return link(owner);
            // An empty object reference is filled here with a new child object, a loaded resource
            // or a new asset. Unity's AddComponent leaves such reference fields as the constructor
            // set them, null unless they have an initializer.
            if (t == typeof(GameObject) || (t == typeof(Object) && PrefabFields.Contains(key))
                || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !typesBeingFilled.Contains(t)))
            {
                GameObject child = new GameObject(f.Name);
                child.isPrefab = PrefabFields.Contains(key);
                child.activeSelfValue = !child.isPrefab;
                child.transform.SetParent(owner.transform, false);
                Component component = typeof(Component).IsAssignableFrom(t) ? child.AddComponent(t) : null;
                AddCarried(child, key);
                return component == null ? (object)child : component;
            }
            string resource;
            if (PrefabAssets.TryGetValue(key, out resource))
                return Resources.Load(resource, t);
            if (!t.IsAbstract && !typeof(Component).IsAssignableFrom(t) && t.GetConstructor(Type.EmptyTypes) != null)
            {
                Object asset = (Object)Activator.CreateInstance(t);
                asset.name = f.Name;
                return asset;
            }
            return null;
        }

        /// <summary>
        /// Adds what the host's table says a prefab object carries: PrefabComponents[key] on it, and for
        /// each "key/Name" entry a child of that name with its own entries. A component's own type name is
        /// the key for the object it is added to.
        /// </summary>
        internal static void AddCarried(GameObject go, string key)
        {
            Type[] extra;
            if (PrefabComponents.TryGetValue(key, out extra))
                foreach (Type e in extra)
                    if (go.GetComponent(e) == null && (typesBeingFilled == null || !typesBeingFilled.Contains(e)))
                        go.AddComponent(e);
            foreach (string childKey in new List<string>(PrefabComponents.Keys))
            {
                if (!childKey.StartsWith(key + "/") || childKey.IndexOf('/', key.Length + 1) >= 0)
                    continue;
                GameObject child = new GameObject(childKey.Substring(key.Length + 1));
                child.transform.SetParent(go.transform, false);
                AddCarried(child, childKey);
            }
        }

        internal static Object Clone(Object original, Transform parent)
        {
            if (original is GameObject || original is Component)
            {
                Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
                GameObject source = original as GameObject ?? ((Component)original).gameObject;
                GameObject root = CopyTree(source, map);
                root.name = source.name + "(Clone)";
                root.activeSelfValue = source.activeSelfValue || source.isPrefab;
                root.isPrefab = false;
                foreach (KeyValuePair<Object, Object> pair in map)
                    if (pair.Key is Component && !(pair.Key is Transform))
                        CopyFields(pair.Key, pair.Value, map);
                if (parent != null)
                    root.transform.AttachRaw(parent);
                List<GameObject> tree = new List<GameObject>();
                CollectTree(root, tree);
                foreach (GameObject go in tree)
                    if (go.activeInHierarchy)
                        Activated(go);
                return map[original];
            }
            Object copy = original.ShallowCopy();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(source.name);
            go.activeSelfValue = source.activeSelfValue;
            go.isPrefab = source.isPrefab;
            go.tag = source.tag;
            go.layer = source.layer;
            map[source] = go;
            RectTransform from = (RectTransform)source.transform, to = (RectTransform)go.transform;
            map[from] = to;
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            to.sizeDelta = from.sizeDelta;
            foreach (Component c in source.components)
            {
                if (c is Transform || c.destroyed)
                    continue;
                Component copy = CreateComponent(go, c.GetType());
                if (c is Behaviour b)
                    ((Behaviour)copy).enabledValue = b.enabledValue;
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children)
                CopyTree(child.gameObject, map).transform.AttachRaw(go.transform);
            return go;
        }

        private static void CopyFields(object from, object to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in CopiedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), f.GetValue(to), map));
        }

        private static IEnumerable<FieldInfo> CopiedFields(Type type)
        {
            if (type.Assembly != typeof(Engine).Assembly)
                return SerializedFields(type);
            List<FieldInfo> fields = new List<FieldInfo>();
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; !IsEngineBase(t); t = t.BaseType)
                fields.AddRange(t.GetFields(flags));
            return fields;
        }

        private static object CopyValue(object value, object existing, Dictionary<Object, Object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType || value is Delegate)
                return value;
            if (value is Object o)
            {
                Object mapped;
                return map.TryGetValue(o, out mapped) ? mapped : o;
            }
            if (value is UnityEngine.Events.UnityEventBase)
                return Activator.CreateInstance(value.GetType());
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                    copy.SetValue(CopyValue(array.GetValue(i), null, map), i);
                return copy;
            }
            if (value is IList list && value.GetType().IsGenericType)
            {
                IList copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (object item in list)
                    copy.Add(CopyValue(item, null, map));
                return copy;
            }
            if (value.GetType().IsDefined(typeof(SerializableAttribute), false) && value.GetType().Assembly != typeof(object).Assembly)
            {
                object copy = existing != null && existing.GetType() == value.GetType() ? existing : Activator.CreateInstance(value.GetType(), true);
                CopyFields(value, copy, map);
                return copy;
            }
            return value;
        }
    }
}
