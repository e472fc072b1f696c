// Stands in for the engine: the frame loop, time, keyboard input and debug output.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Stand-in only: replaces the engine loop. The host or a test calls RunFrame once per frame.
    /// </summary>
    public static class EngineLoop
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();

        /// <summary>
        /// Components of type T on the scene's active objects that pass the filter.
        /// </summary>
        internal static List<T> Live<T>(Func<GameObject, bool> filter = null)
        {
            List<T> found = new List<T>();
            foreach (GameObject g in objects)
            {
                if ((filter == null || filter(g)) && g.activeInHierarchy)
                {
                    found.AddRange(g.components.OfType<T>());
                }
            }
            return found;
        }

        /// <summary>
        /// Start for behaviours not yet started, then FixedUpdate, then Update, then the animators
        /// advance. Only what was active at the start of the frame runs (objects made during the
        /// frame begin next frame); whatever is disabled, deactivated or destroyed meanwhile is
        /// skipped.
        /// </summary>
        public static void RunFrame(float deltaTime = 1f / 60f)
        {
            Time.deltaTime = Time.fixedDeltaTime = deltaTime;
            Time.time += deltaTime;
            Behaviour[] frame = Live<Behaviour>().ToArray();
            MonoBehaviour[] scripts = frame.OfType<MonoBehaviour>().ToArray();
            foreach (MonoBehaviour m in scripts.Where(m => Runs(m) && !m.started))
            {
                m.started = true;
                m.Send("Start");
            }
            Send(scripts, "FixedUpdate");
            Send(scripts, "Update");
            foreach (Animator a in frame.OfType<Animator>().Where(Runs))
            {
                a.Advance(deltaTime);
            }
            Input.EndFrame();
        }

        static bool Runs(Behaviour b) => !b.destroyed && b.enabled && b.gameObject.activeInHierarchy;

        static void Send(MonoBehaviour[] scripts, string message)
        {
            foreach (MonoBehaviour m in scripts)
            {
                if (m.started && Runs(m))
                {
                    m.Send(message);
                }
            }
        }

        /// <summary>
        /// Awake for the behaviours of the object and its children that are first active in the
        /// scene's hierarchy.
        /// </summary>
        internal static void Wake(GameObject g)
        {
            if (!g.inScene || !g.activeInHierarchy)
            {
                return;
            }
            foreach (MonoBehaviour m in g.components.OfType<MonoBehaviour>().ToArray())
            {
                if (!m.awoken && !m.destroyed)
                {
                    m.awoken = true;
                    m.Send("Awake");
                }
            }
            foreach (Transform child in g.transform.children.ToArray())
            {
                Wake(child.gameObject);
            }
        }

        /// <summary>
        /// Stand-in only: destroys every object and prefab, clears input and restarts time.
        /// </summary>
        public static void Reset()
        {
            foreach (GameObject g in objects.ToArray())
            {
                g.LeaveScene(true);
            }
            Resources.Clear();
            Input.Clear();
            Time.time = 0;
            Time.deltaTime = Time.fixedDeltaTime = 1f / 60f;
        }
    }

    public static class Time
    {
        public static float deltaTime = 1f / 60f, fixedDeltaTime = 1f / 60f, time;
    }

    public enum KeyCode
    {
        LeftShift, X
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key) => held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => down.Contains(key);

        /// <summary>
        /// Stand-in only: presses or releases a key; GetKeyDown holds until the frame ends.
        /// </summary>
        public static void SetKey(KeyCode key, bool pressed)
        {
            if (!pressed)
            {
                held.Remove(key);
            }
            else if (held.Add(key))
            {
                down.Add(key);
            }
        }

        internal static void EndFrame() => down.Clear();

        internal static void Clear()
        {
            held.Clear();
            EndFrame();
        }
    }

    public static class Debug
    {
        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0) { }
    }
}
