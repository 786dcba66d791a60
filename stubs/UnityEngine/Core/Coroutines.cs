// Stands in for the Unity engine's coroutines: YieldInstruction, Coroutine, AsyncOperation, and the
// scheduler that resumes them each frame. A nested IEnumerator runs as a coroutine of its own that the outer one
// waits for; any other yielded value waits for the next frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    // Operations here finish at once.
    public class AsyncOperation : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait
        {
            NextFrame,
            Routine
        }

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal bool m_Done;
        internal Wait m_Wait;
        internal long m_Stamp;
        internal int m_Frame;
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
            Coroutine other = y as Coroutine;
            IEnumerator nested = y as IEnumerator;
            if (other != null && !other.m_Done)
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

        // Resumes the routines waiting for the next frame (not those that yielded during this one).
        internal static void Resume()
        {
            long passStamp = s_Stamp;
            foreach (Coroutine c in s_All.ToArray())
            {
                if (!c.m_Done && c.m_Stamp <= passStamp && c.m_Wait == Coroutine.Wait.NextFrame && c.m_Frame < Time.frameCount)
                {
                    Step(c);
                }
            }
            s_All.RemoveAll(x => x.m_Done);
        }
    }
}
