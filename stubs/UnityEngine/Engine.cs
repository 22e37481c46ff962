// Stand-in for the Unity engine's player loop: the one scene's objects, scene loading, Instantiate,
// deferred Destroy, the messages found by name, coroutines and the frame in Unity's order.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<BoxCollider> boxes = new List<BoxCollider>();
        internal static readonly List<Camera> cameras = new List<Camera>();
        internal static readonly List<Material> materials = new List<Material>();
        static readonly List<Object> pendingDestroy = new List<Object>();
        static readonly List<Coroutine> routines = new List<Coroutine>();
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly Dictionary<Type, FieldInfo[]> fields = new Dictionary<Type, FieldInfo[]>();
        static bool loading;

        /// <summary>Objects built between BeginLoad and EndLoad wake together, as a loaded scene does.</summary>
        public static void BeginLoad() => loading = true;

        public static void EndLoad()
        {
            loading = false;
            foreach (var go in objects.ToArray())
            {
                if (go.activeInHierarchy)
                {
                    foreach (var c in go.components.ToArray())
                    {
                        Wake(c);
                    }
                }
            }
        }

        /// <summary>Every object of the scene is gone; statics of the scripts stay, as in Unity.</summary>
        public static void Unload()
        {
            // Unloading sends no OnDisable or OnDestroy, unlike Unity, which sends OnDestroy to
            // the scene's behaviours when the scene unloads.
            foreach (var go in objects)
            {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            behaviours.Clear();
            boxes.Clear();
            cameras.Clear();
            materials.Clear();
            pendingDestroy.Clear();
            routines.Clear();
            Input.Reset();
            EventSystems.EventSystem.pointerOverUI = false;
        }

        public static IEnumerable<GameObject> Objects => objects.Where(o => !o.destroyed);

        public static IEnumerable<Material> Materials => materials;

        public static GameObject Find(string name) => objects.FirstOrDefault(o => !o.destroyed && o.name == name);

        /// <summary>The list the frame, the raycasts or Camera.main find this kind of component in.</summary>
        static System.Collections.IList Registry(Component c) => c is MonoBehaviour ? behaviours : c is BoxCollider ? boxes : c is Camera ? cameras : null;

        internal static void Added(Component c)
        {
            Registry(c)?.Add(c);
            if (!loading && c.gameObject.activeInHierarchy)
            {
                Wake(c);
            }
        }

        static void Wake(Component c)
        {
            if (c is MonoBehaviour mb && !mb.destroyed)
            {
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    Send(mb, "Awake");
                }
                if (mb.enabled && mb.gameObject.activeInHierarchy)
                {
                    Send(mb, "OnEnable");
                }
            }
        }

        static IEnumerable<GameObject> Hierarchy(GameObject root, bool activeOnly)
        {
            yield return root;
            foreach (var child in root.transform.children.ToArray())
            {
                if (!activeOnly || child.gameObject.activeSelf)
                {
                    foreach (var go in Hierarchy(child.gameObject, activeOnly))
                    {
                        yield return go;
                    }
                }
            }
        }

        internal static void ActivationChanged(GameObject root, bool nowActive)
        {
            if (loading)
            {
                return;
            }
            foreach (var go in Hierarchy(root, true).ToList())
            {
                foreach (var c in go.components.ToArray())
                {
                    if (nowActive)
                    {
                        Wake(c);
                    }
                    else if (c is MonoBehaviour mb && mb.awoken && mb.enabled)
                    {
                        Send(mb, "OnDisable");
                    }
                }
            }
        }

        internal static GameObject Clone(GameObject original, Vector3? position, Quaternion? rotation)
        {
            var map = new Dictionary<Object, Object>();
            GameObject copy = CloneTree(original, null, map);
            foreach (var pair in map.ToList())
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, (Component)pair.Value, map);
                }
            }
            copy.name = original.name + "(Clone)";
            if (position.HasValue)
            {
                copy.transform.localPosition = position.Value;
                copy.transform.localRotation = rotation.Value;
            }
            foreach (var go in Hierarchy(copy, false))
            {
                foreach (var c in go.components)
                {
                    if (!(c is Transform))
                    {
                        Added(c);
                    }
                }
            }
            return copy;
        }

        static GameObject CloneTree(GameObject original, Transform parent, Dictionary<Object, Object> map)
        {
            var go = new GameObject(original.name) { layer = original.layer, active = original.active };
            map[original] = go;
            foreach (var c in original.components)
            {
                Component clone = c is Transform && !(c is RectTransform) ? go.transform : go.Create(c.GetType());
                map[c] = clone;
            }
            Transform from = original.transform, to = go.transform;
            to.parentTransform = parent;
            parent?.children.Add(to);
            to.localPosition = from.localPosition;
            to.localRotation = from.localRotation;
            to.localScale = from.localScale;
            foreach (var child in from.children)
            {
                CloneTree(child.gameObject, to, map);
            }
            return go;
        }

        /// <summary>
        /// Every instance field is copied here, including private and unserialized ones, and lists
        /// and other non-Unity reference objects are shared rather than duplicated; Unity's
        /// Instantiate copies only serialized fields and gives the clone its own copies of them.
        /// </summary>
        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (var f in FieldsOf(from.GetType()))
            {
                object value = f.GetValue(from);
                if (value is Object o && map.TryGetValue(o, out var mapped))
                {
                    value = mapped;
                }
                else if (value is Array array && !(value is byte[]))
                {
                    var copy = (Array)array.Clone();
                    for (int i = 0; i < copy.Length; i++)
                    {
                        if (copy.GetValue(i) is Object e && map.TryGetValue(e, out var m))
                        {
                            copy.SetValue(m, i);
                        }
                    }
                    value = copy;
                }
                f.SetValue(to, value);
            }
        }

        static FieldInfo[] FieldsOf(Type type)
        {
            if (!fields.TryGetValue(type, out var list))
            {
                var all = new List<FieldInfo>();
                for (Type t = type; t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    all.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                }
                fields[type] = list = all.ToArray();
            }
            return list;
        }

        internal static void DestroyLater(Object obj)
        {
            if (!pendingDestroy.Contains(obj))
            {
                pendingDestroy.Add(obj);
            }
        }

        static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
            {
                return;
            }
            if (obj is GameObject root)
            {
                var all = Hierarchy(root, false).ToList();
                foreach (var go in all)
                {
                    foreach (var c in go.components.ToArray())
                    {
                        if (c is MonoBehaviour mb && mb.awoken)
                        {
                            if (mb.isActiveAndEnabled)
                            {
                                Send(mb, "OnDisable");
                            }
                            Send(mb, "OnDestroy");
                        }
                    }
                }
                root.transform.parentTransform?.children.Remove(root.transform);
                foreach (var go in all)
                {
                    go.destroyed = true;
                    go.components.ForEach(Forget);
                    objects.Remove(go);
                }
            }
            else if (obj is Component c)
            {
                // Destroying a single component sends it neither OnDisable nor OnDestroy here,
                // whereas Unity sends both to a MonoBehaviour that is enabled on an active object.
                Forget(c);
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        static void Forget(Component c)
        {
            c.destroyed = true;
            Registry(c)?.Remove(c);
        }

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner, routine = routine };
            Step(co);
            return co;
        }

        static void Step(Coroutine co)
        {
            routines.Remove(co);
            bool more;
            try
            {
                more = co.routine.MoveNext();
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                return;
            }
            if (more)
            {
                // Only WaitForSeconds delays a routine past the next frame; any other yielded
                // value, including a nested IEnumerator or Coroutine, resumes it on the next
                // frame, where Unity would wait for the nested routine to finish.
                co.resumeAt = co.routine.Current is WaitForSeconds w ? Time.time + w.seconds : 0;
                co.frame = Time.frameCount;
                routines.Add(co);
            }
        }

        /// <summary>Calls a parameterless message by name, private or public; a throw is printed.</summary>
        public static void Send(MonoBehaviour mb, string message)
        {
            var key = (mb.GetType(), message);
            if (!messages.TryGetValue(key, out var method))
            {
                method = null;
                for (Type t = mb.GetType(); t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                }
                messages[key] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                method.Invoke(mb, null);
            }
            catch (TargetInvocationException e)
            {
                Console.WriteLine(e.InnerException);
            }
        }

        static void SendAll(string message)
        {
            foreach (var mb in behaviours.ToArray())
            {
                // A behaviour woken during this frame gets its Start before its first Update.
                if (!mb.destroyed && mb.started && mb.isActiveAndEnabled)
                {
                    Send(mb, message);
                }
            }
        }

        /// <summary>One frame: Start, FixedUpdate, mouse messages, Update, coroutines, LateUpdate, destroys.</summary>
        public static void Frame()
        {
            foreach (var mb in behaviours.ToArray())
            {
                if (!mb.destroyed && !mb.started && mb.isActiveAndEnabled)
                {
                    mb.started = true;
                    Send(mb, "Start");
                }
            }
            // FixedUpdate runs exactly once per frame here, while Unity runs it zero or more times
            // per frame depending on the fixed timestep.
            SendAll("FixedUpdate");
            Camera cam = Camera.main;
            if (cam != null && Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out RaycastHit hit, float.PositiveInfinity, ~(1 << 2)))
            {
                // Only OnMouseDown and OnMouseOver are sent; Unity also sends OnMouseEnter,
                // OnMouseExit, OnMouseUp, OnMouseUpAsButton and OnMouseDrag.
                foreach (var c in hit.collider.gameObject.components.OfType<MonoBehaviour>().ToArray())
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        Send(c, "OnMouseDown");
                    }
                    Send(c, "OnMouseOver");
                }
            }
            SendAll("Update");
            foreach (var co in routines.ToArray())
            {
                // A coroutine stops here only when its owner is destroyed; in Unity, deactivating
                // the owner's GameObject also stops it.
                if (co.owner.destroyed)
                {
                    routines.Remove(co);
                }
                else if (Time.frameCount > co.frame && Time.time >= co.resumeAt)
                {
                    Step(co);
                }
            }
            SendAll("LateUpdate");
            while (pendingDestroy.Count > 0)
            {
                var obj = pendingDestroy[0];
                pendingDestroy.RemoveAt(0);
                DestroyNow(obj);
            }
            Time.Advance();
            Input.EndFrame();
        }
    }
}
