// Plain stand-in for the Unity engine's player loop: scene set-ups, lifecycle messages, Invoke, coroutines,
// deferred Destroy, the serializer's defaults and Instantiate's copy. The example drives it one frame at a time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Engine
    {
        internal class Timer { public MonoBehaviour owner; public string method; public float at; }

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<Timer> invokes = new List<Timer>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object target, float at)> destroys = new List<(Object, float)>();
        static readonly List<Behaviour> waitingForSetUp = new List<Behaviour>();
        static readonly Dictionary<int, Action> setUps = new Dictionary<int, Action>();
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();
        static bool settingUp;
        internal static int? sceneToLoad;
        public static bool quitRequested;

        /// <summary>What the build settings hold: the set-up that loading scene <paramref name="buildIndex"/> runs.</summary>
        public static void RegisterScene(int buildIndex, Action setUp) => setUps[buildIndex] = setUp;

        /// <summary>Every live GameObject, roots in creation order and each followed by its children.</summary>
        public static IEnumerable<GameObject> Hierarchy() => objects.Where(g => g.transform.parent == null).ToList().SelectMany(Tree);

        internal static IEnumerable<GameObject> Tree(GameObject root) =>
            new[] { root }.Concat(root.transform.children.ToList().SelectMany(c => Tree(c.gameObject)));

        internal static IEnumerable<T> Find<T>() =>
            components.Where(c => !c.destroyed && c.gameObject.activeInHierarchy).OfType<T>();

        /// <summary>Destroys everything (also what is kept across loads) and forgets timers: a fresh start.</summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.Where(g => g.transform.parent == null).ToList()) DestroyNow(g);
            invokes.Clear();
            coroutines.Clear();
            destroys.Clear();
            Time.time = 0f;
            quitRequested = false;
            sceneToLoad = null;
        }

        /// <summary>One frame of the player loop.</summary>
        public static void Frame()
        {
            Time.time += Time.deltaTime;
            if (sceneToLoad.HasValue) LoadPendingScene();

            foreach (Behaviour b in Live())
            {
                if (b.started) continue;
                b.started = true;
                Send(b, "Start");
            }
            foreach (Behaviour b in Live().Where(b => b.started)) Send(b, "Update");

            foreach (Timer t in invokes.Where(t => t.at <= Time.time).ToList())
            {
                invokes.Remove(t);
                if (t.owner) Send(t.owner, t.method);
            }
            foreach (Coroutine c in coroutines.ToList())
            {
                if (!c.owner || !c.owner.gameObject.activeInHierarchy) coroutines.Remove(c);
                else if (c.resumeAt <= Time.time) Advance(c);
            }

            // Physics advances once per frame, by the frame's delta, after Update, invokes and
            // coroutines; Unity runs its fixed-step physics, possibly several steps or none,
            // before Update.
            Physics.Step(Time.deltaTime);
            foreach (Behaviour b in Live().Where(b => b.started)) Send(b, "LateUpdate");

            foreach (var d in destroys.Where(d => d.at <= Time.time).ToList())
            {
                destroys.Remove(d);
                DestroyNow(d.target);
            }
            Input.EndFrame();
        }

        static List<Behaviour> Live() =>
            components.OfType<Behaviour>().Where(b => !b.destroyed && b.awoken && b.enabled && b.gameObject.activeInHierarchy).ToList();

        internal static void Advance(Coroutine c)
        {
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                more = false;
            }
            if (!more)
            {
                coroutines.Remove(c);
                return;
            }
            // Only WaitForSeconds delays: at time 2.0, WaitForSeconds(0.5) resumes in the first
            // frame whose time reaches 2.5. Any other yielded value, a nested IEnumerator or
            // Coroutine included, just resumes next frame without being run, where Unity would run
            // the nested routine to its end first.
            c.resumeAt = c.routine.Current is WaitForSeconds w ? Time.time + w.seconds : Time.time;
        }

        static void LoadPendingScene()
        {
            int index = sceneToLoad.Value;
            sceneToLoad = null;
            foreach (GameObject g in objects.Where(g => g.transform.parent == null && !g.dontDestroyOnLoad).ToList()) DestroyNow(g);

            settingUp = true;
            try
            {
                // An index that was never registered throws KeyNotFoundException out of Frame
                // after the old scene is already gone; Unity logs an error and keeps the current
                // scene.
                setUps[index]();
            }
            finally
            {
                settingUp = false;
            }
            foreach (Behaviour b in waitingForSetUp.ToList()) Wake(b);
            waitingForSetUp.Clear();
            SceneManager.SceneLoaded(index);
        }

        /// <summary>Calls the method that <paramref name="target"/>'s class declares under this name, with any access.</summary>
        internal static object Send(Component target, string method, params object[] args)
        {
            MethodInfo m = Method(target.GetType(), method);
            if (m == null) return null;
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
            }
            catch (TargetInvocationException e)
            {
                Console.Error.WriteLine(e.InnerException);
                return null;
            }
        }

        /// <summary>SendMessage: every behaviour on the object that has the method.</summary>
        internal static void SendMessage(GameObject target, string method, params object[] args)
        {
            // A missing receiver is silently skipped; Unity's SendMessage by default logs an error
            // when no component has the method.
            foreach (Behaviour b in target.components.OfType<Behaviour>().ToList()) Send(b, method, args);
        }

        static MethodInfo Method(Type type, string name)
        {
            if (methods.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length <= 1);
            }
            return methods[(type, name)] = found;
        }

        internal static void Added(Component c)
        {
            components.Add(c);
            if (c is Behaviour b && c.gameObject.activeInHierarchy)
            {
                if (settingUp) waitingForSetUp.Add(b);
                else Wake(b);
            }
        }

        static void Wake(Behaviour b)
        {
            if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            if (b.awoken)
            {
                if (b.enabled) Send(b, "OnEnable");
                return;
            }
            b.awoken = true;
            Send(b, "Awake");
            if (b.enabled && !b.destroyed) Send(b, "OnEnable");
        }

        internal static void Activated(List<Behaviour> behaviours)
        {
            foreach (Behaviour b in behaviours)
            {
                if (settingUp && !b.awoken) waitingForSetUp.Add(b);
                else Wake(b);
            }
        }

        internal static void Deactivated(List<Behaviour> behaviours)
        {
            foreach (Behaviour b in behaviours.Where(b => b.awoken && b.enabled)) Send(b, "OnDisable");
        }

        internal static void ScheduleDestroy(Object obj, float t) => destroys.Add((obj, Time.time + t));

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                foreach (Transform child in go.transform.children.ToList()) DestroyNow(child.gameObject);
                foreach (Component c in go.components.ToList()) DestroyNow(c);
                go.transform.parent?.children.Remove(go.transform);
                objects.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Behaviour b && b.awoken)
                {
                    if (b.enabled && c.gameObject.activeInHierarchy) Send(b, "OnDisable");
                    Send(b, "OnDestroy");
                }
                c.gameObject.components.Remove(c);
                components.Remove(c);
            }
            obj.destroyed = true;
        }

        internal static GameObject Clone(GameObject original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
        {
            var map = new Dictionary<object, object>();
            GameObject clone = CloneTree(original, parent, map);
            clone.name = original.name + "(Clone)";
            foreach (var pair in map.Where(p => p.Key is Component && !(p.Key is Transform)).ToList())
            {
                Serializer.Copy(pair.Key, pair.Value, map);
            }
            if (placed)
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            foreach (Component c in Tree(clone).SelectMany(g => g.components).Where(c => !(c is Transform)).ToList()) Added(c);
            return clone;
        }

        static GameObject CloneTree(GameObject source, Transform parent, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer, tag = source.tag, activeSelf = source.activeSelf };
            map[source] = go;
            map[source.transform] = go.transform;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = source.transform.localPosition;
            go.transform.localRotation = source.transform.localRotation;
            foreach (Component c in source.components.Where(c => !(c is Transform)))
            {
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children) CloneTree(child.gameObject, go.transform, map);
            return go;
        }
    }

    /// <summary>The engine's serializer, as far as the scripts see it: which fields it keeps, their defaults, and copies.</summary>
    internal static class Serializer
    {
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();

        static FieldInfo[] Fields(Type type)
        {
            if (fields.TryGetValue(type, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly));
            }
            return fields[type] = list.ToArray();
        }

        static bool IsSerializableClass(Type t) => t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Object).IsAssignableFrom(t);

        /// <summary>Fills null serialized fields as the engine does when it creates a component or asset.</summary>
        internal static void FillDefaults(object target)
        {
            foreach (FieldInfo f in Fields(target.GetType()))
            {
                if (f.GetValue(target) != null) continue;
                Type t = f.FieldType;
                if (t == typeof(string)) f.SetValue(target, "");
                else if (t.IsArray) f.SetValue(target, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(t));
                else if (IsSerializableClass(t) && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    object value = Activator.CreateInstance(t);
                    FillDefaults(value);
                    f.SetValue(target, value);
                }
            }
        }

        internal static void Copy(object source, object target, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in Fields(source.GetType()))
            {
                if (TryCopy(f.GetValue(source), f.FieldType, map, out object value)) f.SetValue(target, value);
            }
        }

        static bool TryCopy(object value, Type type, Dictionary<object, object> map, out object copy)
        {
            copy = value;
            // Structs are kept whole, so an object reference inside a serializable struct still
            // points into the original after Instantiate, whereas Unity remaps references within
            // the copied hierarchy wherever they sit.
            if (value == null || type.IsValueType || value is string) return true;
            if (value is Object o)
            {
                copy = map.TryGetValue(o, out object mapped) ? mapped : o;
                return true;
            }
            if (value is Delegate d)
            {
                // Unity does not serialize delegate fields, so its clones keep the constructor's
                // value; here each delegate is copied, with targets inside the copied hierarchy
                // swapped for their clones.
                copy = Delegate.Combine(d.GetInvocationList().Select(x => x.Target != null && map.TryGetValue(x.Target, out object t)
                    ? Delegate.CreateDelegate(x.GetType(), t, x.Method) : x).ToArray());
                return true;
            }
            if (value is Array array)
            {
                Array a = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    TryCopy(array.GetValue(i), type.GetElementType(), map, out object item);
                    a.SetValue(item, i);
                }
                copy = a;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    TryCopy(item, type.GetGenericArguments()[0], map, out object itemCopy);
                    list.Add(itemCopy);
                }
                copy = list;
                return true;
            }
            // The runtime type decides, so a field declared as a base class keeps its derived
            // instance; Unity serializes such a field as its declared type unless it carries
            // [SerializeReference].
            if (IsSerializableClass(value.GetType()))
            {
                Type t = value.GetType();
                copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes) != null
                    ? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
                Copy(value, copy, map);
                return true;
            }
            return false;
        }
    }
}
