// Stands in for the Unity engine: the player loop (messages by name, Start before the first Update,
// physics turning rigidbodies, mouse messages from a camera raycast (to the collider's Rigidbody's
// object when it has one), Destroy and scene loads at the end of the frame), Time,
// Input and Screen.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Object> destroyQueue = new List<Object>();
        internal static int activeScene, sceneToLoad = -1;
        internal static GameObject hovered, pressed;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Method(Type type, string message)
        {
            if (methods.TryGetValue((type, message), out MethodInfo found)) return found;
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
                found = t.GetMethods(flags).FirstOrDefault(m => m.Name == message && m.GetParameters().Length == 0);
            return methods[(type, message)] = found;
        }

        // As in Unity, an exception in a message is logged and the frame goes on.
        static void Invoke(MethodInfo method, Component c, object[] args)
        {
            try { method?.Invoke(c, args); }
            catch (TargetInvocationException e) { Debug.LogError(e.InnerException); }
        }

        internal static void Send(Component c, string message)
        {
            if (c is MonoBehaviour) Invoke(Method(c.GetType(), message), c, null);
        }

        internal static void Send(Component c, string message, params object[] args)
        {
            if (!(c is MonoBehaviour)) return;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            Invoke(c.GetType().GetMethod(message, flags, null, args.Select(a => a?.GetType() ?? typeof(RenderTexture)).ToArray(), null), c, args);
        }

        // Awake once, then OnEnable when enabled, as a component is added to or activated in the hierarchy.
        internal static void Wake(Component c, bool enable)
        {
            if (!(c is Behaviour b)) return;
            if (!b.awoken) { b.awoken = true; Send(c, "Awake"); }
            if (enable && b.enabled && !c.destroyed && c.gameObject.activeInHierarchy) Send(c, "OnEnable");
        }

        internal static void Activation(GameObject go, bool nowActive)
        {
            foreach (Component c in go.components.ToArray())
                if (nowActive) Wake(c, true);
                else if (c is Behaviour b && b.awoken && b.enabled) Send(c, "OnDisable");
            foreach (Transform child in go.transform.Children())
                if (child.gameObject.activeSelf) Activation(child.gameObject, nowActive);
        }

        internal static (T, List<T>) Find<T>(GameObject go, bool includeInactive, bool selfOnly, bool upwards)
        {
            List<T> found = new List<T>();
            for (GameObject g = go; g != null; g = upwards && g.transform.parent ? g.transform.parent.gameObject : null)
            {
                Collect(g, includeInactive || selfOnly, !selfOnly && !upwards, found);
                if (selfOnly || (upwards && found.Count > 0)) break;
            }
            return (found.Count > 0 ? found[0] : default(T), found);
        }

        static void Collect<T>(GameObject go, bool includeInactive, bool deep, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.components)
                if (c is T t && !c.destroyed) found.Add(t);
            if (deep)
                foreach (Transform child in go.transform.Children()) Collect(child.gameObject, includeInactive, true, found);
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            foreach (GameObject go in objects.ToArray())
                foreach (Component c in go.components.ToArray())
                    if (c is MonoBehaviour m && m.isActiveAndEnabled) yield return m;
        }

        internal static void Frame(float dt)
        {
            Time.deltaTime = dt * Time.timeScale;
            Time.clock += Time.deltaTime;
            Time.timeSinceLevelLoad += Time.deltaTime;
            List<MonoBehaviour> live = Live().ToList();
            foreach (MonoBehaviour m in live)
                if (!m.started && m.isActiveAndEnabled) { m.started = true; Send(m, "Start"); }
            foreach (GameObject go in objects.ToArray())
                if (go.activeInHierarchy) go.GetComponent<Rigidbody>()?.Step(Time.deltaTime);
            Mouse();
            foreach (MonoBehaviour m in live)
                if (m.started && m.isActiveAndEnabled) Send(m, "Update");
            foreach (MonoBehaviour m in Live().Where(m => m.GetComponent<Camera>()))
                Send(m, "OnRenderImage", null, null);
            EndOfFrame();
            Input.EndFrame();
        }

        static void ToObject(GameObject go, string message)
        {
            if (!go) return;
            foreach (Component c in go.components.ToArray())
                if (c is MonoBehaviour m && m.isActiveAndEnabled) Send(m, message);
        }

        static void Mouse()
        {
            GameObject over = null;
            if (Camera.main && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit)) over = (hit.collider.GetComponentInParent<Rigidbody>() ?? (Component)hit.collider).gameObject;
            if (Input.GetMouseButton(0) && !Input.wasHeld) { pressed = over; ToObject(over, "OnMouseDown"); }
            if (!Input.GetMouseButton(0) && Input.wasHeld) { ToObject(pressed, "OnMouseUp"); pressed = null; }
            if (over != hovered) { ToObject(hovered, "OnMouseExit"); ToObject(over, "OnMouseEnter"); hovered = over; }
            ToObject(over, "OnMouseOver");
        }

        internal static void EndOfFrame()
        {
            while (destroyQueue.Count > 0)
            {
                Object o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                if (o is GameObject go) DestroyNow(go);
                else if (o is Component c && !(c is Transform) && !c.destroyed)
                {
                    if (c is Behaviour b && b.awoken && b.isActiveAndEnabled) Send(c, "OnDisable");
                    Send(c, "OnDestroy");
                    c.destroyed = true;
                    c.gameObject.components.Remove(c);
                }
                else o.destroyed = true;
            }
            if (sceneToLoad < 0) return;
            int scene = sceneToLoad;
            sceneToLoad = -1;
            foreach (GameObject go in objects.ToArray())
                if (!go.kept && !go.transform.parent) DestroyNow(go);
            activeScene = scene;
            Time.timeSinceLevelLoad = 0;
            EngineDriver.sceneBuilder?.Invoke(scene);
        }

        internal static void DestroyNow(GameObject go)
        {
            if (go.destroyed) return;
            if (go.activeInHierarchy) Activation(go, false);
            DestroyTree(go);
            go.transform.Detach();
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.Children()) DestroyTree(child.gameObject);
            foreach (Component c in go.components)
            {
                if (c is Behaviour b && b.awoken) Send(c, "OnDestroy");
                c.destroyed = true;
            }
            go.destroyed = true;
            objects.Remove(go);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static float timeSinceLevelLoad { get; internal set; }
        internal static float clock;
    }

    public static class Input
    {
        internal static Vector3 mouse;
        internal static bool held, wasHeld;
        internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>(), keysBefore = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get { return mouse; } }
        /// <summary>
        /// Only button 0 can ever read as held; Unity also reports the right and middle buttons.
        /// </summary>
        public static bool GetMouseButton(int button) { return button == 0 && held; }
        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key) && !keysBefore.Contains(key); }

        internal static void EndFrame()
        {
            wasHeld = held;
            keysBefore.Clear();
            keysBefore.UnionWith(keys);
        }
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1080;
        public static int height { get; internal set; } = 1920;
        /// <summary>
        /// Only stored; Unity applies it to the device's screen dimming.
        /// </summary>
        public static int sleepTimeout { get; set; }
    }
}
