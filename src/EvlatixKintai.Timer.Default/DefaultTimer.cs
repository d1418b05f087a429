/*
 * Raises Elapsed every Interval milliseconds from a System.Threading.Timer. Start, Stop and the
 * Enabled setter reschedule through the inner timer's Change call. The _enable flag flips only
 * when Change succeeds, and Interval reads that flag to decide whether to reschedule at once.
 */
namespace System.Timers
{
    internal class DefaultTimer : ITimer, IDisposable
    {
        /// <summary>
        /// Built without a due time or period, so it stays idle until Start calls Change.
        /// </summary>
        readonly System.Threading.Timer _innerTimer;

        double _interval;
        private bool disposedValue;
        public bool AutoReset { get; set; } = true;

        public DefaultTimer(double interval)
        {
            _interval = interval;
            _innerTimer = new System.Threading.Timer(TimerCallback);
        }

        bool _enable = false;
        private readonly object StatusChangedLock = new object();
        /// <summary>
        /// Setting the current value does nothing; otherwise Start or Stop runs under the lock.
        /// </summary>
        public bool Enabled
        {
            get => _enable;
            set
            {
                lock (StatusChangedLock)
                {
                    if (_enable != value)
                    {
                        if (value)
                        {
                            Start();
                        }
                        else
                        {
                            Stop();
                        }
                    }
                }
            }
        }

        public double Interval
        {
            get =>
                _interval;
            // While the timer runs, the new value becomes both due time and period at once,
            // restarting the countdown; while it is stopped, the value waits for the next Start.
            set
            {
                if (_enable)
                {
                    _innerTimer.Change(dueTime: TimeSpan.FromMilliseconds(value), period: TimeSpan.FromMilliseconds(value));
                }
                _interval = value;
            }
        }

        /// <summary>
        /// Without dueTime the first tick waits one Interval, and ticks then repeat every Interval;
        /// for example, Start(0) with Interval 500 fires now, then every 500 ms.
        /// </summary>
        public void Start(double? dueTime = null)
        {
            bool result;

            if (dueTime.HasValue)
            {
                result = _innerTimer.Change(dueTime: TimeSpan.FromMilliseconds(dueTime.Value), period: TimeSpan.FromMilliseconds(Interval));
            }
            else
            {
                result = _innerTimer.Change(dueTime: TimeSpan.FromMilliseconds(_interval), period: TimeSpan.FromMilliseconds(Interval));
            }

            if (result)
            {
                _enable = true;
            }
        }

        public void Stop()
        {
            var result = _innerTimer.Change(System.Threading.Timeout.Infinite, 0);

            if (result)
            {
                _enable = false;
            }
        }

        public event ElapsedEventHandler? Elapsed;

        /// <summary>
        /// With AutoReset off, the timer is stopped before the event is raised, so only one tick is
        /// delivered; Elapsed receives null event args.
        /// </summary>
        void TimerCallback(object? o)
        {
            if (!AutoReset)
            {
                Stop();
            }

            Elapsed?.Invoke(this, null);
        }


        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _innerTimer?.Dispose();
                }
                
                disposedValue = true;
            }
        }

        ~DefaultTimer()
        {
            Dispose(disposing: false);
        }

        public void Dispose()
        {
            Dispose(disposing:true);
            GC.SuppressFinalize(this);
        }
    }
}
