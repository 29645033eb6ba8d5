// Stand-in for the Unity engine: the host's frame loop, life-cycle messages, coroutines and Time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        internal static readonly List<Transform> Roots = new List<Transform>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<GameObject> PendingDestroys = new List<GameObject>();
        internal static readonly System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();
        internal static int FrameCount;
        private static readonly Dictionary<(Type, string), MethodInfo> Methods = new Dictionary<(Type, string), MethodInfo>();
        private static string dataPath;

        internal static string DataPath
        {
            get
            {
                if (dataPath == null)
                {
                    SetDataPath("data");
                }
                return dataPath;
            }
        }

        public static void SetDataPath(string path)
        {
            dataPath = Path.GetFullPath(path);
            Directory.CreateDirectory(dataPath);
            PlayerPrefs.Load(Path.Combine(dataPath, "PlayerPrefs.json"));
        }

        /// <summary>
        /// Each frame sends only Start and Update; Unity also sends FixedUpdate and LateUpdate, and
        /// nothing here calls them.
        /// </summary>
        public static void Frame()
        {
            FrameCount++;
            float now = Time.realtimeSinceStartup;
            Time.deltaTime = now - Time.time;
            // Time.time is the unscaled clock read at the start of the frame, and deltaTime is the
            // raw gap since the previous frame; Unity scales both by timeScale and caps deltaTime
            // at maximumDeltaTime, so WaitForSeconds here waits in real time.
            Time.time = now;

            var behaviours = LiveBehaviours();
            foreach (var behaviour in behaviours)
            {
                if (!behaviour.started && behaviour.enabled && IsLive(behaviour))
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
            }
            foreach (var behaviour in behaviours)
            {
                if (behaviour.started && behaviour.enabled && IsLive(behaviour))
                {
                    Send(behaviour, "Update");
                }
            }

            foreach (var coroutine in Coroutines.ToArray())
            {
                if (!coroutine.done && coroutine.frame < FrameCount && coroutine.Ready())
                {
                    coroutine.Step();
                }
            }
            foreach (var coroutine in Coroutines.FindAll(c => c.wait is WaitForEndOfFrame))
            {
                if (!coroutine.done)
                {
                    coroutine.Step();
                }
            }
            Coroutines.RemoveAll(c => c.done);

            while (PendingDestroys.Count > 0)
            {
                var go = PendingDestroys[0];
                PendingDestroys.RemoveAt(0);
                DestroyNow(go);
            }
        }

        public static void Focus(bool focus)
        {
            foreach (var behaviour in LiveBehaviours())
            {
                if (IsLive(behaviour))
                {
                    Send(behaviour, "OnApplicationFocus", focus);
                }
            }
        }

        /// <summary>
        /// Only Awake is sent when a behaviour becomes live; Unity follows Awake with OnEnable and
        /// sends OnDisable on deactivation, and this engine sends neither.
        /// </summary>
        internal static void Awaken(MonoBehaviour behaviour)
        {
            behaviour.awoken = true;
            Send(behaviour, "Awake");
        }

        internal static void HierarchyChanged(GameObject go, bool wasActive)
        {
            bool active = go.activeInHierarchy;
            if (active && !wasActive)
            {
                Activate(go);
            }
            else if (wasActive && !active)
            {
                StopDeadCoroutines();
            }
        }

        internal static void Send(MonoBehaviour target, string message, params object[] args)
        {
            var type = target.GetType();
            if (!Methods.TryGetValue((type, message), out var method))
            {
                var argTypes = Array.ConvertAll(args, a => a.GetType());
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, argTypes, null);
                }
                Methods[(type, message)] = method;
            }
            if (method == null)
            {
                return;
            }
            try
            {
                if (method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null) is IEnumerator routine)
                {
                    target.StartCoroutine(routine);
                }
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
        }

        private static bool IsLive(MonoBehaviour behaviour)
        {
            return behaviour.awoken && !behaviour.gameObject.destroyed && behaviour.gameObject.activeInHierarchy;
        }

        private static List<MonoBehaviour> LiveBehaviours()
        {
            var behaviours = new List<MonoBehaviour>();
            foreach (var root in Roots.ToArray())
            {
                CollectBehaviours(root.gameObject, behaviours, true);
            }
            return behaviours;
        }

        private static void CollectBehaviours(GameObject go, List<MonoBehaviour> behaviours, bool activeOnly)
        {
            if (activeOnly && !go.activeSelf)
            {
                return;
            }
            foreach (var component in go.components)
            {
                if (component is MonoBehaviour behaviour)
                {
                    behaviours.Add(behaviour);
                }
            }
            foreach (var child in go.transform.children)
            {
                CollectBehaviours(child.gameObject, behaviours, activeOnly);
            }
        }

        private static void Activate(GameObject go)
        {
            foreach (var component in go.components.ToArray())
            {
                if (component is MonoBehaviour behaviour && !behaviour.awoken && go.activeInHierarchy && !go.destroyed)
                {
                    Awaken(behaviour);
                }
            }
            foreach (var child in go.transform.children.ToArray())
            {
                if (child.gameObject.activeInHierarchy)
                {
                    Activate(child.gameObject);
                }
            }
        }

        private static void StopDeadCoroutines()
        {
            foreach (var coroutine in Coroutines)
            {
                var go = coroutine.owner.gameObject;
                if (go.destroyed || !go.activeInHierarchy)
                {
                    coroutine.done = true;
                }
            }
        }

        private static void DestroyNow(GameObject go)
        {
            if (go.destroyed)
            {
                return;
            }
            go.transform.Siblings.Remove(go.transform);
            var behaviours = new List<MonoBehaviour>();
            CollectBehaviours(go, behaviours, false);
            MarkDestroyed(go);
            StopDeadCoroutines();
            foreach (var behaviour in behaviours)
            {
                if (behaviour.awoken)
                {
                    Send(behaviour, "OnDestroy");
                }
            }
        }

        private static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (var child in go.transform.children)
            {
                MarkDestroyed(child.gameObject);
            }
        }
    }

    public sealed class Coroutine
    {
        internal readonly MonoBehaviour owner;
        private readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        internal object wait;
        internal float resumeAt;
        internal int frame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            routines.Push(routine);
        }

        internal bool Ready()
        {
            switch (wait)
            {
                case WaitForSeconds _:
                    return Time.time >= resumeAt;
                case WaitForEndOfFrame _:
                    return false;
                case AsyncOperation operation:
                    return operation.isDone;
                case Coroutine other:
                    return other.done;
                default:
                    return true;
            }
        }

        internal void Step()
        {
            frame = Engine.FrameCount;
            while (!done)
            {
                bool more;
                try
                {
                    more = routines.Peek().MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    done = true;
                    return;
                }
                if (done)
                {
                    return;
                }
                if (!more)
                {
                    routines.Pop();
                    done = routines.Count == 0;
                    continue;
                }
                wait = routines.Peek().Current;
                if (wait is IEnumerator nested)
                {
                    routines.Push(nested);
                    continue;
                }
                if (wait is WaitForSeconds delay)
                {
                    resumeAt = Time.time + delay.seconds;
                }
                return;
            }
        }
    }

    public sealed class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame
    {
    }

    /// <summary>
    /// Only isDone exists here; Unity's AsyncOperation also offers progress, priority,
    /// allowSceneActivation and a completed event.
    /// </summary>
    public class AsyncOperation
    {
        public bool isDone { get; internal set; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }

        public static float time { get; internal set; }

        public static float realtimeSinceStartup
        {
            get { return (float)Engine.Clock.Elapsed.TotalSeconds; }
        }
    }
}
