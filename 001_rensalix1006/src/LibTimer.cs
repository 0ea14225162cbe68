/*
 * Raises two interval events from one System.Threading.Timer that fires every 250 ms on a
 * thread-pool thread. Every tick calls the 250 ms handlers, and every fourth tick also calls the 1
 * s handlers, so handlers run on that pool thread and not the subscriber's. DisposeAll clears both
 * events before it disposes the timer. LibDateTime gives the current local date and time as text.
 */
using System;
using System.Threading;

namespace rensalix
{
    /// <summary>
    /// Library timer: raises the 250 ms and 1 s interval events from a timer of its own until DisposeAll
    /// </summary>
    public class LibTimer
    {
        public delegate void Interval250msExpiredDelegate();
        public event Interval250msExpiredDelegate OnInterval250msExpired;

        public delegate void Interval1sExpiredDelegate();
        public event Interval1sExpiredDelegate OnInterval1sExpired;

        private Timer _tmr250ms;
        private int cnt250ms;
        private LibDateTime _dateTime;

        public LibTimer()
        {
            _dateTime = new LibDateTime();
            cnt250ms = 0;
            _tmr250ms = new Timer(Timer_Elapsed, null, 250, 250);
        }

        public LibDateTime dateTime
        {
            get { return _dateTime; }
        }

        public void DisposeAll()
        {
            OnInterval250msExpired = null;
            OnInterval1sExpired = null;
            _tmr250ms.Dispose();
        }

        private void Timer_Elapsed(object state)
        {
            Interval250msExpiredDelegate on250ms = OnInterval250msExpired;
            if (on250ms != null) on250ms();

            cnt250ms++;
            // Ticks are counted 1, 2, 3, 4, and the fourth resets the count to 0 and raises the 1
            // s event, so it fires once per 1000 ms.
            if (cnt250ms >= 4)
            {
                cnt250ms = 0;
                Interval1sExpiredDelegate on1s = OnInterval1sExpired;
                if (on1s != null) on1s();
            }
        }

        /// <summary>
        /// Current date and time as text
        /// </summary>
        public class LibDateTime
        {
            public string myDate
            {
                get { return DateTime.Now.ToString("yyyy-MM-dd"); }
            }
            public string myTime
            {
                get { return DateTime.Now.ToString("HH:mm:ss"); }
            }
        }
    }
}
