// Stand-in for MEC (More Effective Coroutines): Timing runs IEnumerator<float> coroutines in the player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace MEC
{
    // Names one running coroutine; the default handle names none.
    public struct CoroutineHandle : IEquatable<CoroutineHandle>
    {
        internal readonly int id;

        internal CoroutineHandle(int id) { this.id = id; }

        public bool IsValid => id != 0;
        public bool Equals(CoroutineHandle other) => id == other.id;
        public override bool Equals(object obj) => obj is CoroutineHandle h && h.id == id;
        public override int GetHashCode() => id;
        public static bool operator ==(CoroutineHandle a, CoroutineHandle b) => a.id == b.id;
        public static bool operator !=(CoroutineHandle a, CoroutineHandle b) => a.id != b.id;
    }

    // A yielded float is the game time (Time.time) to resume at; float.NegativeInfinity means the next frame.
    // The first step runs at once inside RunCoroutine, later steps once per frame at most.
    public static class Timing
    {
        sealed class Running
        {
            public int id;
            public IEnumerator<float> routine;
            public float resumeAt;
            public int lastFrame;
        }

        public const float WaitForOneFrame = float.NegativeInfinity;

        static readonly List<Running> running = new List<Running>();
        static readonly Action update = Update;
        static int nextId = 1;

        public static float WaitForSeconds(float waitTime)
        {
            if (float.IsNaN(waitTime)) waitTime = 0f;
            return Time.time + waitTime;
        }

        public static CoroutineHandle RunCoroutine(IEnumerator<float> coroutine)
        {
            if (coroutine == null) return default;
            PlayerLoop.AddUpdater(update);
            var r = new Running { id = nextId++, routine = coroutine, lastFrame = Time.frameCount };
            running.Add(r);
            Step(r);
            return new CoroutineHandle(r.id);
        }

        public static int KillCoroutines()
        {
            int count = running.Count;
            running.Clear();
            return count;
        }

        public static int KillCoroutines(CoroutineHandle handle)
        {
            return handle.IsValid ? running.RemoveAll(r => r.id == handle.id) : 0;
        }

        static void Update()
        {
            foreach (Running r in running.ToArray())
            {
                if (r.lastFrame == Time.frameCount || r.resumeAt > Time.time || !running.Contains(r)) continue;
                r.lastFrame = Time.frameCount;
                Step(r);
            }
        }

        static void Step(Running r)
        {
            bool more;
            try
            {
                more = r.routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more)
            {
                running.Remove(r);
                return;
            }
            float at = r.routine.Current;
            // A NaN is taken here as a wait for the next frame, whereas MEC reserves NaN for its
            // replacement-function requests, such as the one WaitUntilDone yields.
            r.resumeAt = float.IsNaN(at) ? float.NegativeInfinity : at;
        }
    }
}
