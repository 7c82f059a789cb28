// Stand-in for the Unity engine (UnityEngine): coroutines and the yield instructions they wait on.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal bool done;
        internal Coroutine() { }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    // Coroutines wait on it while !isDone.
    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public virtual bool isDone { get { return done; } }
        /// <summary>
        /// Progress here is only ever 0 or 1, while Unity reports values in between as the
        /// operation runs.
        /// </summary>
        public virtual float progress { get { return done ? 1f : 0f; } }
    }

    // Coroutines wait on it while keepWaiting.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    // The running coroutines; the frame loop resumes them once per frame after Update.
    static class Coroutines
    {
        sealed class Routine
        {
            public MonoBehaviour owner;
            public IEnumerator root;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Coroutine handle = new Coroutine();
            public int lastFrame = -1;
            public double resumeAt = -1;
            public AsyncOperation op;
            public CustomYieldInstruction custom;
            public Coroutine other;
        }

        static readonly List<Routine> routines = new List<Routine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Routine r = new Routine { owner = owner, root = routine };
            r.stack.Push(routine);
            routines.Add(r);
            Advance(r);
            return r.handle;
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Routine r in routines)
                if (ReferenceEquals(r.owner, owner) && ReferenceEquals(r.root, routine)) Finish(r);
            routines.RemoveAll(r => r.handle.done);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Routine r in routines)
                if (ReferenceEquals(r.owner, owner)) Finish(r);
            routines.RemoveAll(r => r.handle.done);
        }

        internal static void Clear() { routines.Clear(); }

        static void Finish(Routine r) { r.handle.done = true; r.stack.Clear(); }

        internal static void Resume()
        {
            foreach (Routine r in routines.ToArray())
            {
                if (r.handle.done) continue;
                if (r.owner.destroyed || !r.owner.gameObject.activeInHierarchy) { Finish(r); continue; }
                if (r.lastFrame == Time.frameCount) continue;
                if (r.resumeAt >= 0 && World.timeD + 1e-5 < r.resumeAt) continue;
                if (r.op != null && !r.op.isDone) continue;
                if (r.custom != null && r.custom.keepWaiting) continue;
                if (r.other != null && !r.other.done) continue;
                Advance(r);
            }
            routines.RemoveAll(r => r.handle.done);
        }

        // Runs the routine up to its next wait; a nested IEnumerator runs to completion first.
        static void Advance(Routine r)
        {
            r.lastFrame = Time.frameCount;
            r.resumeAt = -1; r.op = null; r.custom = null; r.other = null;
            while (!r.handle.done && r.stack.Count > 0)
            {
                IEnumerator top = r.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { World.LogException(e); Finish(r); return; }
                if (r.handle.done) return;
                if (!more)
                {
                    r.stack.Pop();
                    continue;
                }
                object y = top.Current;
                if (y is WaitForSeconds) { r.resumeAt = World.timeD + ((WaitForSeconds)y).seconds; return; }
                if (y is Coroutine)
                {
                    if (((Coroutine)y).done) continue;
                    r.other = (Coroutine)y;
                    return;
                }
                if (y is AsyncOperation) { r.op = (AsyncOperation)y; return; }
                if (y is CustomYieldInstruction) { r.custom = (CustomYieldInstruction)y; return; }
                if (y is IEnumerator) { r.stack.Push((IEnumerator)y); continue; }
                return;
            }
            if (r.stack.Count == 0) r.handle.done = true;
        }
    }
}
