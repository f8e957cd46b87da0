// Stand-in for UnityEngine.MonoBehaviour, Coroutine and the yield instructions (part of the Unity engine, which can't run here).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Base of game scripts: lifecycle messages (found by reflection) and coroutines.</summary>
    public class MonoBehaviour : Behaviour
    {
        /// <summary>Runs the routine to its first yield now, then resumes it on the frame loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            EngineLoop.s_Coroutines.Add(c);
            c.Advance();
            return c;
        }

        /// <summary>Stops the coroutine; its iterators are disposed so their finally blocks run.</summary>
        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in EngineLoop.s_Coroutines.ToArray())
            {
                if (c.m_Owner == this) c.Stop();
            }
        }
    }

    /// <summary>Base of the objects a coroutine can yield.</summary>
    public class YieldInstruction
    {
    }

    /// <summary>Resumes the coroutine after LateUpdate of the current frame.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>Resumes the coroutine once Time.time has advanced by the given seconds.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    /// <summary>A running coroutine: a stack of iterators (nested IEnumerators) driven by the frame loop.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        private readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Done, m_EndOfFrame;
        internal float m_Until;
        internal int m_YieldFrame;
        internal Coroutine m_WaitFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Stack.Push(routine);
        }

        /// <summary>Whether the loop should resume it now (endOfFrame: the pass after LateUpdate).</summary>
        internal bool Ready(bool endOfFrame)
        {
            if (m_Done) return false;
            if (endOfFrame) return m_EndOfFrame;
            if (m_EndOfFrame) return false;
            if (m_WaitFor != null) return m_WaitFor.m_Done;
            return m_YieldFrame < Time.frameCount && Time.time >= m_Until;
        }

        internal void Advance()
        {
            m_EndOfFrame = false;
            m_WaitFor = null;
            m_Until = 0f;
            while (m_Stack.Count > 0 && !m_Done)
            {
                IEnumerator top = m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop();
                    return;
                }
                if (m_Done) return;
                if (!moved)
                {
                    m_Stack.Pop();
                    continue;
                }
                m_YieldFrame = Time.frameCount;
                switch (top.Current)
                {
                    case IEnumerator nested:
                        m_Stack.Push(nested);
                        continue;
                    case WaitForEndOfFrame _:
                        m_EndOfFrame = true;
                        break;
                    case WaitForSeconds w:
                        m_Until = Time.time + w.m_Seconds;
                        break;
                    case Coroutine c:
                        m_WaitFor = c;
                        break;
                }
                return;
            }
            m_Done = true;
        }

        /// <summary>Ends the coroutine, disposing its iterators (innermost first).</summary>
        internal void Stop()
        {
            if (m_Done) return;
            m_Done = true;
            while (m_Stack.Count > 0)
            {
                try
                {
                    (m_Stack.Pop() as IDisposable)?.Dispose();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
