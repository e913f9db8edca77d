// Stand-in for Unity's coroutines and yield instructions (headless engine): null, WaitForSeconds, WaitForEndOfFrame, CustomYieldInstruction, nested routines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityStub;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    // Run as a nested routine, as Unity does: it yields a frame while keepWaiting holds.
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal readonly List<IEnumerator> stack = new List<IEnumerator>();
        internal object waitFor;
        internal float until;
        internal int frame;
        internal bool endOfFrame, done;
        internal Coroutine() { }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { owner = owner };
            co.stack.Add(routine);
            running.Add(co);
            Advance(co);
            return co;
        }

        internal static List<Coroutine> Of(MonoBehaviour owner)
        {
            return running.FindAll(c => ReferenceEquals(c.owner, owner));
        }

        internal static void Stop(Coroutine co)
        {
            if (co.done) return;
            co.done = true;
            running.Remove(co);
            ResumeWaiters(co);
        }

        // All of one behaviour's routines end together: none of them resumes as another ends.
        internal static void StopAll(MonoBehaviour owner)
        {
            var mine = Of(owner);
            foreach (var co in mine)
            {
                co.done = true;
                running.Remove(co);
            }
            foreach (var co in mine) ResumeWaiters(co);
        }

        // Whatever waits on a finished routine goes on.
        static void ResumeWaiters(Coroutine co)
        {
            foreach (var waiter in running.ToArray())
                if (!waiter.done && ReferenceEquals(waiter.waitFor, co)) Advance(waiter);
        }

        internal static void Clear() { running.Clear(); }

        // Runs the routine until it yields something that has to wait.
        static void Advance(Coroutine co)
        {
            co.waitFor = null;
            co.endOfFrame = false;
            for (int guard = 0; !co.done; guard++)
            {
                // After 100000 steps with no wait, this throws out of Advance to whoever called
                // it, where Unity would stall the frame.
                if (guard > 100000) throw new InvalidOperationException("Coroutine never yields a wait: " + co.stack[0]);
                var top = co.stack[co.stack.Count - 1];
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Engine.Report(e);
                    Stop(co);
                    return;
                }
                if (co.done) return;
                if (!more)
                {
                    co.stack.RemoveAt(co.stack.Count - 1);
                    if (co.stack.Count == 0)
                    {
                        Stop(co);
                        return;
                    }
                    continue;
                }
                var yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    co.stack.Add(nested);
                    continue;
                }
                if (yielded is Coroutine other && other.done) continue;
                co.frame = Time.frameCount;
                co.waitFor = yielded;
                if (yielded is WaitForSeconds w) co.until = Time.time + w.seconds;
                co.endOfFrame = yielded is WaitForEndOfFrame;
                return;
            }
        }

        static bool Ready(Coroutine co)
        {
            switch (co.waitFor)
            {
                case Coroutine other: return other.done;
                case WaitForSeconds _: return co.frame < Time.frameCount && Time.time >= co.until - 1e-5f;
                case null: return co.frame < Time.frameCount;
                default:
                    // Async operations (asset bundle requests...) are waited on through their isDone.
                    var isDone = co.waitFor.GetType().GetProperty("isDone", BindingFlags.Instance | BindingFlags.Public);
                    // Here any yielded object with a public bool isDone is waited on until isDone
                    // is true. Unity does this only for its own AsyncOperation types and waits a
                    // single frame for any other object.
                    if (isDone != null && isDone.PropertyType == typeof(bool)) return (bool)isDone.GetValue(co.waitFor);
                    return co.frame < Time.frameCount;
            }
        }

        // After Update (endOfFrame false) and at the end of the frame (true).
        internal static void Resume(bool endOfFrame)
        {
            foreach (var co in running.ToArray())
            {
                if (co.done || co.endOfFrame != endOfFrame) continue;
                if (endOfFrame ? co.frame <= Time.frameCount : Ready(co)) Advance(co);
            }
        }
    }
}
