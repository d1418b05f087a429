/*
 * Wraps an ITimer so that Elapsed handlers do not overlap. Each accepted tick claims the
 * _executing flag under a lock, stops the inner timer and raises Elapsed on a thread-pool task.
 * Afterwards the inner timer is restarted for whatever remains of Interval, but only while the
 * wrapper's own _enable flag and AutoReset are still true.
 */
using System.Threading.Tasks;

namespace System.Timers
{
    public class SingleExecutionTimer:ISingleExecutionTimer
    {
        private readonly ITimer _innerTimer;

        public SingleExecutionTimer(double interval):this(new DefaultTimer(interval))
        {
        }
        public SingleExecutionTimer(ITimer innerTimer)
        {
            Check.NotNull(innerTimer, nameof(innerTimer));
            _innerTimer = innerTimer;
            _innerTimer.Elapsed += InnerTimer_Elapsed;
        }

        public bool AutoReset { get => _innerTimer.AutoReset; set => _innerTimer.AutoReset = value; }

        bool _enable = false;
        public bool Enabled
        {
            get => _enable;
            set
            {
                _innerTimer.Enabled = value;
                _enable = value;
            }
        }

        public double Interval { get => _innerTimer.Interval; set => _innerTimer.Interval = value; }

        public event ElapsedEventHandler? Elapsed;

        readonly object _executeLock = new object();
        /// <summary>
        /// True from the tick that claims the run until the task's finally block; ticks that arrive
        /// meanwhile are dropped, not queued.
        /// </summary>
        bool _executing = false;
        /// <summary>
        /// Restarted at each enabled tick, before the busy check; the finally block subtracts its
        /// elapsed time from Interval.
        /// </summary>
        readonly System.Diagnostics.Stopwatch _stopwatch = new System.Diagnostics.Stopwatch();
        public void Start(double? dueTime = null)
        {
            _innerTimer.Start(dueTime);
            _enable = true;
        }

        public void Stop()
        {
            _innerTimer.Stop();
            _enable = false;
        }

        private void InnerTimer_Elapsed(object? sender, ElapsedEventArgs e)
        {
            if (!Enabled)
            {
                return;
            }
            _stopwatch.Restart();
            lock (_executeLock)
            {
                if (_executing)
                {
                    return;
                }
                else
                {
                    _executing = true;
                }
            }

            
            
            Task.Run(() => {
                try
                {
                    if (!Enabled)
                    {
                        return;
                    }
                    // Stopping the inner timer keeps it from ticking while the handler runs; the
                    // finally block schedules the next tick.
                    _innerTimer.Stop();
                    if (!AutoReset)
                    {
                        // Clearing the flag makes the finally block skip the restart, so a
                        // one-shot timer fires once.
                        _enable = false;
                    }
                    Elapsed?.Invoke(this, e);
                }
                finally
                {
                    if (Enabled && AutoReset)
                    {
                        // For example, Interval 1000 with 300 ms since the tick gives a due time
                        // of 700, while 1500 ms gives -500, which is clamped to 0 so the next tick
                        // comes at once.
                        var dueTime = Interval - _stopwatch.Elapsed.TotalMilliseconds;
                        if (dueTime < 0d)
                        {
                            dueTime = 0d;
                        }
                        _innerTimer.Start(dueTime);
                    }
                    _executing = false;
                }
            });
        }

        private bool disposedValue;
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _innerTimer.Dispose();
                }                

                disposedValue = true;
            }
        }

        ~SingleExecutionTimer()
        {
            Dispose(disposing: false);
        }

        void IDisposable.Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
