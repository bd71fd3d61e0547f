/*
 * Collects paths on a linked stack that several threads can push to without locks, then hands the
 * whole chain to one consumer at once.
 */
using System.Collections.Generic;
using System.Collections;
using Pathfinding;
using Pathfinding.Util;
using System.Threading;

#region Stack Path Solution

namespace Pathfinding.Util
{
    /* Lock free stack of paths */
    public class LockFreeStack
    {
        public Path head;

        public LockFreeStack()
        {
            head = null;
        }

        public void Push(Path p)
        {
            while (true)
            {
                // Reads head into p.next; CompareExchange installs p only if head is still that
                // value, otherwise another push intervened and the loop retries.
                p.next = head;
                var oldHead = Interlocked.CompareExchange(ref head, p, p.next);
                if (oldHead == p.next)
                    break;
            }
        }

        public Path PopAll()
        {
            // Atomically takes the whole chain, newest first and linked through next, and leaves
            // the stack empty.
            return Interlocked.Exchange(ref head, null);
        }
    }
}
#endregion
