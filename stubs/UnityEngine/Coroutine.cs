// Stand-in for UnityEngine.Coroutine (Unity engine): a running coroutine, and the stand-in's coroutine scheduler.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Coroutine : YieldInstruction
    {
        enum Wait { None, NextFrame, Seconds, EndOfFrame, Async, Child, Ready }

        static readonly List<Coroutine> s_All = new List<Coroutine>();
        static bool s_InEndOfFrame;

        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Routine;
        internal readonly string m_MethodName;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        readonly List<Coroutine> m_Waiters = new List<Coroutine>();
        internal bool m_Done;
        Wait m_Wait;
        int m_Frame;
        float m_Until;
        AsyncOperation m_Op;

        Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_Owner = owner;
            m_Routine = routine;
            m_MethodName = methodName;
            m_Stack.Push(routine);
        }

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            if (routine == null) { Debug.LogError("Coroutine couldn't be started: the routine is null"); return null; }
            if (owner.m_Destroyed || owner.m_GameObject == null || !owner.m_GameObject.activeInHierarchy || owner.m_GameObject.IsAsset)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine(owner, routine, methodName);
            s_All.Add(co);
            co.Advance();
            return co;
        }

        internal static void Stop(MonoBehaviour owner, Func<Coroutine, bool> match)
        {
            foreach (Coroutine co in s_All.ToArray())
                if (!co.m_Done && co.m_Owner == (object)owner && match(co)) co.Finish(false);
        }

        internal static void Clear() { s_All.Clear(); }

        // After Update: coroutines waiting a frame, for seconds, on an operation or a custom instruction.
        internal static void RunFramePass() { Run(false); }

        internal static void RunEndOfFramePass()
        {
            s_InEndOfFrame = true;
            try { Run(true); }
            finally { s_InEndOfFrame = false; }
        }

        static void Run(bool endOfFrame)
        {
            int frame = Time.frameCount;
            foreach (Coroutine co in s_All.ToArray())
            {
                if (co.m_Done) continue;
                MonoBehaviour o = co.m_Owner;
                if (o.m_Destroyed || !o.m_GameObject.activeInHierarchy) { co.Finish(false); continue; }
                bool due;
                switch (co.m_Wait)
                {
                    case Wait.EndOfFrame: due = endOfFrame && frame >= co.m_Frame; break;
                    case Wait.NextFrame: due = !endOfFrame && frame > co.m_Frame; break;
                    case Wait.Seconds: due = !endOfFrame && frame > co.m_Frame && Time.time >= co.m_Until; break;
                    case Wait.Async: due = !endOfFrame && co.m_Op.isDone; break;
                    case Wait.Ready: due = !endOfFrame; break;
                    default: due = false; break;
                }
                if (due) co.Advance();
            }
            s_All.RemoveAll(c => c.m_Done);
        }

        void Advance()
        {
            m_Wait = Wait.None;
            while (!m_Done)
            {
                IEnumerator top = m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); Finish(false); return; }
                if (m_Done) return;
                if (!moved)
                {
                    m_Stack.Pop();
                    if (m_Stack.Count == 0) { Finish(true); return; }
                    continue;
                }
                object y = top.Current;
                m_Frame = Time.frameCount;
                switch (y)
                {
                    case IEnumerator nested:   // also CustomYieldInstruction and WWW: runs at once, the caller waits for it
                        m_Stack.Push(nested);
                        continue;
                    case Coroutine child:
                        if (child.m_Done) continue;
                        child.m_Waiters.Add(this);
                        m_Wait = Wait.Child;
                        return;
                    case WaitForSeconds w:
                        m_Wait = Wait.Seconds;
                        m_Until = Time.time + w.m_Seconds;
                        return;
                    case WaitForEndOfFrame _:
                        m_Wait = Wait.EndOfFrame;
                        m_Frame = s_InEndOfFrame ? Time.frameCount + 1 : Time.frameCount;
                        return;
                    case AsyncOperation op:
                        m_Wait = Wait.Async;
                        m_Op = op;
                        return;
                    default:
                        m_Wait = Wait.NextFrame;
                        return;
                }
            }
        }

        // A coroutine waiting on this one goes on at once when this one ends, or next frame when it was stopped.
        void Finish(bool completed)
        {
            if (m_Done) return;
            m_Done = true;
            m_Stack.Clear();
            foreach (Coroutine w in m_Waiters)
            {
                if (w.m_Done || w.m_Wait != Wait.Child) continue;
                MonoBehaviour o = w.m_Owner;
                if (o.m_Destroyed || !o.m_GameObject.activeInHierarchy) w.Finish(false);
                else if (completed) w.Advance();
                else { w.m_Wait = Wait.Ready; }
            }
            m_Waiters.Clear();
        }
    }
}
