using System;
using System.Threading;

namespace System.Global
    {
    public class Timeout
        {
        private bool ____Timeout__State = false;
        private ManualResetEvent ____Timeout__Event = new ManualResetEvent(false);
        /// <summary>
        /// Reports still to come for waits that timed out; each is dropped when it comes.
        /// </summary>
        private int ____Timeout__Late = 0;

        /// <summary>
        /// Blocks until a report or the timeout and returns the reported result, which is false
        /// when the wait timed out. A report made before the wait began is kept for it; nothing
        /// is kept for the next wait.
        /// </summary>
        public bool Timeout___Watching___Synch(Int32 millisecondsTimeout, Boolean exitContext)
            {
            ____Timeout__Event.WaitOne(millisecondsTimeout, exitContext);

            lock (____Timeout__Event)
                {
                // Timed out with no report: the report of this wait comes later and is dropped.
                if (!____Timeout__Event.WaitOne(0))
                    {
                    ____Timeout__Late++;
                    }
                // A report that came just after the timeout, before the lock, still counts.
                bool _State = ____Timeout__State;
                ____Timeout__State = false;
                ____Timeout__Event.Reset();
                return _State;
                }
            }

        public void Timeout___Report_____State(bool p_IsSuccess)
            {
            lock (____Timeout__Event)
                {
                if (____Timeout__Late > 0)
                    {
                    ____Timeout__Late--;
                    return;
                    }
                // The result is stored before the event is set so the waiting thread reads it
                // after waking.
                ____Timeout__State = p_IsSuccess;
                ____Timeout__Event.Set();
                }
            }
        }
    }
