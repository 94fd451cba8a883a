// Stand-in for the engine's coroutine scheduler, yield instructions, Invoke by name and the calls of
// scripts' messages (Awake, Update, ...) by name; an exception in a script is logged and the loop goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        /// <summary>
        /// The end time is fixed when the object is made, so setting waitTime later has no effect
        /// here. Unity reads waitTime when the wait is first checked.
        /// </summary>
        public WaitForSecondsRealtime(float time) { waitTime = time; until = Time.realtimeSinceStartup + time; }
        public float waitTime { get; set; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    /// <summary>
    /// Step has no case for this type, so a coroutine yielding it resumes on the next frame as with
    /// yield null. In Unity it waits for the next FixedUpdate.
    /// </summary>
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        bool done;
        public bool isDone => done;
        /// <summary>
        /// Progress jumps from 0 to 1 here, while Unity reports values in between.
        /// </summary>
        public float progress => done ? 1f : 0f;
        public int priority { get; set; }
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            if (done) return;
            done = true;
            completed?.Invoke(this);
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal object waitFor;
        internal float resumeAt;
        internal bool endOfFrame;
        internal bool done;
        internal int steppedFrame = -1;
    }

    static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName = null)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, methodName = methodName };
            running.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            c.steppedFrame = Time.frameCount;
            c.waitFor = null;
            c.resumeAt = 0;
            c.endOfFrame = false;
            bool more;
            try
            {
                more = c.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || c.done)
            {
                Finish(c);
                return;
            }
            switch (c.routine.Current)
            {
                case WaitForSeconds w:
                    c.resumeAt = Time.time + w.seconds;
                    break;
                case WaitForEndOfFrame _:
                    c.endOfFrame = true;
                    break;
                case Coroutine other:
                    c.waitFor = other;
                    break;
                case CustomYieldInstruction custom:
                    c.waitFor = custom;
                    break;
                case IEnumerator nested:
                    c.waitFor = Start(c.owner, nested);
                    break;
                case AsyncOperation op:
                    c.waitFor = op;
                    break;
            }
        }

        static void Finish(Coroutine c)
        {
            c.done = true;
            running.Remove(c);
        }

        static bool Ready(Coroutine c, bool endOfFramePhase)
        {
            if (c.endOfFrame) return endOfFramePhase;
            if (endOfFramePhase || c.steppedFrame == Time.frameCount) return false;
            switch (c.waitFor)
            {
                case Coroutine other: return other.done;
                case CustomYieldInstruction custom: return !custom.keepWaiting;
                case AsyncOperation op: return op.isDone;
            }
            return Time.time >= c.resumeAt;
        }

        internal static void Step(bool endOfFramePhase)
        {
            foreach (Coroutine c in running.ToArray())
            {
                if (c.done) continue;
                if (c.owner == null)
                {
                    Finish(c);
                    continue;
                }
                if (Ready(c, endOfFramePhase)) Step(c);
            }
        }

        internal static void Stop(MonoBehaviour owner, Coroutine c)
        {
            if (c != null && c.owner == owner) Finish(c);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine c in running.Where(c => c.owner == owner && c.routine == routine).ToArray()) Finish(c);
        }

        internal static void Stop(MonoBehaviour owner, string methodName)
        {
            foreach (Coroutine c in running.Where(c => c.owner == owner && c.methodName == methodName).ToArray()) Finish(c);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in running.Where(c => ReferenceEquals(c.owner, owner)).ToArray()) Finish(c);
        }

        internal static void Clear() => running.Clear();
    }

    static class Invokes
    {
        sealed class Pending
        {
            public MonoBehaviour owner;
            public string methodName;
            public float at;
            public float repeatRate;
        }

        static readonly List<Pending> pending = new List<Pending>();

        internal static void Add(MonoBehaviour owner, string methodName, float time, float repeatRate)
        {
            pending.Add(new Pending { owner = owner, methodName = methodName, at = Time.time + time, repeatRate = repeatRate });
        }

        internal static void Cancel(MonoBehaviour owner, string methodName)
        {
            pending.RemoveAll(p => ReferenceEquals(p.owner, owner) && (methodName == null || p.methodName == methodName));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string methodName)
        {
            return pending.Any(p => ReferenceEquals(p.owner, owner) && (methodName == null || p.methodName == methodName));
        }

        internal static void Step()
        {
            foreach (Pending p in pending.ToArray())
            {
                if (p.owner == null)
                {
                    pending.Remove(p);
                    continue;
                }
                if (Time.time < p.at || !pending.Contains(p)) continue;
                if (p.repeatRate > 0) p.at += p.repeatRate;
                else pending.Remove(p);
                Messages.Invoke(p.owner, p.methodName, null);
            }
        }

        internal static void Clear() => pending.Clear();
    }

    static class Messages
    {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        static MethodInfo Find(Type type, string name, int arguments)
        {
            var key = (type, name, arguments);
            if (cache.TryGetValue(key, out MethodInfo m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == arguments);
                if (m != null) break;
            }
            cache[key] = m;
            return m;
        }

        internal static bool Has(Type type, string name, int arguments) => Find(type, name, arguments) != null;

        // Calls a script's message by name; an IEnumerator result runs as a coroutine. Tells whether one was found.
        internal static bool Call(Component target, string name, object[] args)
        {
            MethodInfo m = Find(target.GetType(), name, args?.Length ?? 0);
            if (m == null && args != null && args.Length == 1) m = Find(target.GetType(), name, 0);
            if (m == null) return false;
            object result = Run(target, m, m.GetParameters().Length == 0 ? null : args);
            if (result is IEnumerator routine && target is MonoBehaviour mb) Coroutines.Start(mb, routine, name);
            return true;
        }

        internal static object Invoke(MonoBehaviour target, string name, object[] args)
        {
            MethodInfo m = Find(target.GetType(), name, args?.Length ?? 0);
            if (m == null)
            {
                Debug.LogError("Trying to Invoke method: " + target.GetType().Name + "." + name + " couldn't be called.");
                return null;
            }
            return Run(target, m, args);
        }

        static object Run(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
                return null;
            }
        }

        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
