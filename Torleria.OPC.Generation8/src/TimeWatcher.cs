/*
 * Fires a callback at most once per interval, but only when an outside caller invokes OnTick
 * repeatedly, since it has no timer of its own. The interval in force is kept apart from the
 * requested one. With UpdateNextCallbackCall, a new Interval takes effect after the next callback
 * fires; with UpdateNow it takes effect at once.
 */
using System;

namespace Torleria.OPC.Generation8
{
    class TimeWatcher
    {
        public delegate void CallbackDelegate(DateTime now);
        private CallbackDelegate exCallbackHandler;

        public enum SetIntervalKind { UpdateNextCallbackCall, UpdateNow };

        /// <summary>
        /// Конструктор таймера
        /// </summary>
        /// <param name="interval">Интервал срабатывания</param>
        /// <param name="callback">Функция, которая будет вызвана при срабатывании таймера</param>
        public TimeWatcher(TimeSpan interval, CallbackDelegate callback, SetIntervalKind setIntervalKind)
        {
            this.setIntervalKind = setIntervalKind;
            Initialize(interval);
            this.exCallbackHandler = callback;
        }

        public TimeWatcher(TimeSpan interval, CallbackDelegate callback)
            : this(interval, callback, SetIntervalKind.UpdateNextCallbackCall)
        {
        }


        private void Initialize(TimeSpan interval)
        {
            this.interval = setInterval = interval;
        }

        private void FireCallback(DateTime now)
        {
            if (exCallbackHandler != null)
                exCallbackHandler(now);
        }

        private TimeSpan interval;
        private TimeSpan setInterval;
        private SetIntervalKind setIntervalKind;

        /// <summary>
        /// Интервал срабатывания
        /// </summary>
        public TimeSpan Interval
        {
            get
            {
                return interval;
            }
            set
            {
                setInterval = value;
                if (setIntervalKind == SetIntervalKind.UpdateNow)
                    ResetInterval();
            }
        }

        public void ResetInterval()
        {
            interval = setInterval;            
        }
        
        /// <summary>
        /// Starting at MinValue makes the first OnTick with a nonzero interval fire immediately,
        /// because now minus MinValue exceeds any usual interval.
        /// </summary>
        private DateTime lastCallback = DateTime.MinValue;

        /// <summary>
        /// Время, в которое случился последний вызов функции таймера
        /// </summary>
        public DateTime LatestCall { get { return lastCallback; } }

        /// <summary>
        /// Эту функцию вызывыает таймер Windows
        /// </summary>
        public void OnTick()
        {
            // A zero interval stops firing, but any pending requested value is still adopted, so a
            // nonzero Interval set later takes effect on the next tick.
            if (Interval == TimeSpan.Zero)
            {
                interval = setInterval;
                return;
            }

            DateTime now = DateTime.Now;

            // The comparison is strict. For example, with a 5 s interval and the last call at
            // 10:00:00, a tick at 10:00:05 does not fire, but one at 10:00:06 does.
            if ((now - lastCallback) > Interval)
            {
                FireCallback(now);
                lastCallback = now;
                interval = setInterval;
            }
        }

    }
}
