// Stands in for the Unity engine's coroutines: YieldInstruction, Coroutine, WaitForSeconds (scaled time),
// WaitForFixedUpdate, WaitForEndOfFrame, AsyncOperation, and the scheduler that resumes them at the
// engine's points of the frame. A nested IEnumerator runs as a coroutine of its own that the outer one
// waits for; any other yielded value waits for the next frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // Operations here finish at once.
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone
        {
            get { return true; }
        }

        public float progress
        {
            get { return 1f; }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait
        {
            NextFrame,
            Seconds,
            FixedUpdate,
            EndOfFrame,
            Routine
        }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal bool m_Done;
        internal Wait m_Wait;
        internal long m_Stamp;
        internal int m_Frame;
        internal double m_Until;
        internal readonly List<Coroutine> m_Waiters = new List<Coroutine>();

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Routine = routine;
        }
    }

    internal static class Coroutines
    {
        static readonly List<Coroutine> s_All = new List<Coroutine>();
        static long s_Stamp;

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine(owner, routine);
            s_All.Add(c);
            Step(c);
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            c.m_Done = true;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_All)
            {
                if (ReferenceEquals(c.m_Owner, owner))
                {
                    c.m_Done = true;
                }
            }
        }

        internal static void Clear()
        {
            foreach (Coroutine c in s_All)
            {
                c.m_Done = true;
            }
            s_All.Clear();
        }

        // Runs the routine to its next yield and records what it waits for.
        static void Step(Coroutine c)
        {
            bool more;
            try
            {
                more = c.m_Routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (c.m_Done)
            {
                return;
            }
            if (!more)
            {
                Finish(c);
                return;
            }
            object y = c.m_Routine.Current;
            c.m_Stamp = ++s_Stamp;
            c.m_Frame = Time.frameCount;
            WaitForSeconds seconds = y as WaitForSeconds;
            Coroutine other = y as Coroutine;
            IEnumerator nested = y as IEnumerator;
            if (seconds != null)
            {
                c.m_Wait = Coroutine.Wait.Seconds;
                c.m_Until = Time.CurrentTime + seconds.m_Seconds;
            }
            else if (y is WaitForFixedUpdate)
            {
                c.m_Wait = Coroutine.Wait.FixedUpdate;
            }
            else if (y is WaitForEndOfFrame)
            {
                c.m_Wait = Coroutine.Wait.EndOfFrame;
            }
            else if (other != null && !other.m_Done)
            {
                c.m_Wait = Coroutine.Wait.Routine;
                other.m_Waiters.Add(c);
            }
            else if (nested != null)
            {
                c.m_Wait = Coroutine.Wait.Routine;
                Coroutine child = new Coroutine(c.m_Owner, nested);
                child.m_Waiters.Add(c);
                s_All.Add(child);
                Step(child);
            }
            else
            {
                c.m_Wait = Coroutine.Wait.NextFrame;
            }
        }

        // A finished routine wakes the routines waiting for it at once.
        static void Finish(Coroutine c)
        {
            c.m_Done = true;
            foreach (Coroutine waiter in c.m_Waiters.ToArray())
            {
                if (!waiter.m_Done && waiter.m_Wait == Coroutine.Wait.Routine)
                {
                    Step(waiter);
                }
            }
            c.m_Waiters.Clear();
        }

        // Resumes the routines waiting at this point of the frame (not those that yielded during it).
        internal static void Resume(Coroutine.Wait point)
        {
            long passStamp = s_Stamp;
            foreach (Coroutine c in s_All.ToArray())
            {
                if (c.m_Done || c.m_Stamp > passStamp)
                {
                    continue;
                }
                bool ready;
                switch (c.m_Wait)
                {
                    case Coroutine.Wait.NextFrame:
                        ready = point == Coroutine.Wait.NextFrame && c.m_Frame < Time.frameCount;
                        break;
                    case Coroutine.Wait.Seconds:
                        ready = point == Coroutine.Wait.NextFrame && c.m_Frame < Time.frameCount && Time.CurrentTime >= c.m_Until - 1e-6;
                        break;
                    default:
                        ready = c.m_Wait == point;
                        break;
                }
                if (ready)
                {
                    Step(c);
                }
            }
            s_All.RemoveAll(x => x.m_Done);
        }
    }
}
