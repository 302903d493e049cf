// Part of the service stand-ins (Unity IAP, RemoteSettings): runs their queued answers at the start of the next
// frame, the way a store or a settings server answers asynchronously.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    static class NextFrame
    {
        static readonly List<Action> queue = new List<Action>();

        static NextFrame()
        {
            EngineLoop.FrameStart += Run;
            EngineLoop.Cleared += queue.Clear;
        }

        internal static void Post(Action a) { queue.Add(a); }

        static void Run()
        {
            if (queue.Count == 0) return;
            Action[] due = queue.ToArray();
            queue.Clear();
            foreach (Action a in due)
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
