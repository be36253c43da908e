using System;
using System.Threading;

namespace System.Global
    {
    public class Timeout
        {
        private bool ____Timeout__State = false;
        private ManualResetEvent ____Timeout__Event = new ManualResetEvent(true);

        /// <summary>
        /// Returns at once while a success from an earlier report is still held. Otherwise it
        /// blocks until a report or the timeout and returns the reported result, which is false
        /// when the wait timed out.
        /// </summary>
        public bool Timeout___Watching___Synch(Int32 millisecondsTimeout, Boolean exitContext)
            {
            if (____Timeout__State == true) { return true; }

            ____Timeout__State = false;
            ____Timeout__Event.Reset();

            ____Timeout__Event.WaitOne(millisecondsTimeout, exitContext);

            return ____Timeout__State;
            }

        public void Timeout___Report_____State(bool p_IsSuccess)
            {
            // The result is stored before the event is set so the waiting thread reads it after
            // waking.
            ____Timeout__State = p_IsSuccess;
            ____Timeout__Event.Set();
            }
        }
    }
