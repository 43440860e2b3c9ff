// Stand-in for Unity's native object model: the live objects, component creation, life-cycle messages,
// activation, destruction and coroutines that Engine.RunFrame drives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.StandIn
{
    internal enum LifeCycle { Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit }

    public static partial class Engine
    {
        private static readonly List<GameObject> objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<Object> pendingDestroys = new List<Object>();
        private static readonly Dictionary<Type, MethodInfo[]> messageCache = new Dictionary<Type, MethodInfo[]>();

        /// <summary>Root objects of all scenes, in creation order.</summary>
        public static IEnumerable<GameObject> Roots
        {
            get { return objects.FindAll(go => !go.destroyed && go.transform.parent == null); }
        }

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            go.StandInScene = ActiveScene;
        }

        internal static IEnumerable<Object> ActiveObjects(Type type)
        {
            foreach (GameObject go in objects.ToArray())
            {
                if (go.destroyed || !go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    yield return go;
                foreach (Component c in go.components.ToArray())
                    if (!c.destroyed && type.IsInstanceOfType(c))
                        yield return c;
            }
        }

        internal static Component CreateComponent(GameObject go, Type type)
        {
            GameObject previous = Component.constructingFor;
            Component.constructingFor = go;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
            finally
            {
                Component.constructingFor = previous;
            }
            go.components.Add(c);
            if (c is MonoBehaviour mb)
                behaviours.Add(mb);
            return c;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
                return go.transform;
            // Only m_Type0 of each RequireComponent is added here, while Unity also adds the
            // components named by m_Type1 and m_Type2.
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (go.GetComponent(req.m_Type0) == null)
                    AddComponent(go, req.m_Type0);
            Component c = CreateComponent(go, type);
            FillPrefabData(c);
            Action<Component> listeners;
            if (PrefabListeners.TryGetValue(type.Name, out listeners))
                listeners(c);
            AddCarried(go, type.Name);
            if (c is Behaviour b && go.activeInHierarchy)
                Awaken(b);
            return c;
        }

        private static void Awaken(Behaviour b)
        {
            b.awakened = true;
            Call(b, LifeCycle.Awake);
            if (b.enabledValue && !b.destroyed && b.gameObject.activeInHierarchy)
                Call(b, LifeCycle.OnEnable);
        }

        internal static void Call(Behaviour b, LifeCycle message)
        {
            MethodInfo[] methods;
            Type type = b.GetType();
            if (!messageCache.TryGetValue(type, out methods))
            {
                methods = new MethodInfo[Enum.GetValues(typeof(LifeCycle)).Length];
                for (int i = 0; i < methods.Length; i++)
                    methods[i] = FindMessage(type, ((LifeCycle)i).ToString());
                messageCache[type] = methods;
            }
            MethodInfo m = methods[(int)message];
            if (m == null)
                return;
            try
            {
                // The return value is dropped. A Start written as an IEnumerator therefore never
                // runs its body here, unlike Unity, which runs such a Start as a coroutine.
                m.Invoke(b, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        private static MethodInfo FindMessage(Type type, string name)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, flags, null, Type.EmptyTypes, null);
                if (m != null)
                    return m;
            }
            return null;
        }

        internal static void ChangeActivation(GameObject go, Action change)
        {
            List<GameObject> subtree = new List<GameObject>();
            CollectTree(go, subtree);
            bool[] before = subtree.ConvertAll(g => g.activeInHierarchy).ToArray();
            change();
            for (int i = 0; i < subtree.Count; i++)
                if (before[i] && !subtree[i].activeInHierarchy)
                    Deactivated(subtree[i]);
            for (int i = 0; i < subtree.Count; i++)
                if (!before[i] && subtree[i].activeInHierarchy)
                    Activated(subtree[i]);
        }

        private static void CollectTree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform.children)
                CollectTree(child.gameObject, into);
        }

        private static void Activated(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is Behaviour b) || b.destroyed || !go.activeInHierarchy)
                    continue;
                if (!b.awakened)
                    Awaken(b);
                else if (b.enabledValue)
                    Call(b, LifeCycle.OnEnable);
            }
        }

        private static void Deactivated(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is Behaviour b) || b.destroyed)
                    continue;
                if (b.awakened && b.enabledValue)
                    Call(b, LifeCycle.OnDisable);
                if (b is MonoBehaviour mb)
                    StopCoroutines(mb);
            }
        }

        internal static void ScheduleDestroy(Object obj)
        {
            if (obj != null)
                pendingDestroys.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null)
                return;
            if (obj is GameObject go)
                DestroyGameObject(go, go.activeInHierarchy);
            else if (obj is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (obj is Component c)
            {
                DestroyComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.components.Remove(c);
            }
            else
                obj.destroyed = true;
        }

        private static void DestroyGameObject(GameObject go, bool wasActive)
        {
            foreach (Component c in go.components.ToArray())
                if (c is Behaviour b && wasActive && b.awakened && b.enabledValue && !b.destroyed)
                    Call(b, LifeCycle.OnDisable);
            foreach (Transform child in go.transform.children.ToArray())
                DestroyGameObject(child.gameObject, wasActive && child.gameObject.activeSelf);
            foreach (Component c in go.components.ToArray())
                DestroyComponent(c, false);
            go.transform.parent?.children.Remove(go.transform);
            go.destroyed = true;
            objects.Remove(go);
        }

        private static void DestroyComponent(Component c, bool active)
        {
            if (c.destroyed)
                return;
            if (c is Behaviour b)
            {
                if (active && b.awakened && b.enabledValue)
                    Call(b, LifeCycle.OnDisable);
                if (b is MonoBehaviour mb)
                {
                    StopCoroutines(mb);
                    behaviours.Remove(mb);
                }
                if (b.awakened)
                    Call(b, LifeCycle.OnDestroy);
            }
            c.destroyed = true;
        }

        private static void RunMessage(LifeCycle message)
        {
            foreach (MonoBehaviour mb in behaviours.ToArray())
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled)
                    Call(mb, message);
        }

        private static void RunStarts()
        {
            bool ran = true;
            for (int pass = 0; ran && pass < 10; pass++)
            {
                ran = false;
                foreach (MonoBehaviour mb in behaviours.ToArray())
                {
                    if (mb.destroyed || mb.started || !mb.awakened || !mb.isActiveAndEnabled)
                        continue;
                    mb.started = true;
                    ran = true;
                    Call(mb, LifeCycle.Start);
                }
            }
        }

        private static void RunDestroys()
        {
            List<Object> due = new List<Object>(pendingDestroys);
            pendingDestroys.Clear();
            foreach (Object obj in due)
                DestroyNow(obj);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null)
                throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(owner, routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutine(Coroutine co)
        {
            if (co != null)
                co.done = true;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine co in coroutines)
                if (co.owner == (object)owner)
                    co.done = true;
        }

        private static void Step(Coroutine co)
        {
            co.steppedFrame = frameCount;
            co.waitingOn = null;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    return;
                }
                if (co.done)
                    return;
                if (!moved)
                {
                    co.stack.Pop();
                    co.done = co.stack.Count == 0;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                co.waitingOn = current;
                if (current is WaitForSeconds w)
                    co.resumeAt = time + w.seconds;
                return;
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.owner.destroyed)
                    continue;
                object w = co.waitingOn;
                if (endOfFrame != w is WaitForEndOfFrame || (!endOfFrame && co.steppedFrame == frameCount))
                    continue;
                bool ready;
                try
                {
                    ready = w is WaitForSeconds ? time + 1e-6 >= co.resumeAt
                        : w is CustomYieldInstruction custom ? !custom.keepWaiting
                        : w is Coroutine other ? other.done
                        : w is AsyncOperation op ? op.isDone
                        : true;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    continue;
                }
                if (ready)
                    Step(co);
            }
            coroutines.RemoveAll(co => co.done || co.owner.destroyed);
        }
    }
}
