/*
 * Checks SingleExecutionTimer both with real timing and with a hand-driven inner timer. Timing
 * tests await SemaphoreSlim signals released by the Elapsed handler, then use fixed delays to
 * confirm no unwanted runs follow.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Xunit;

namespace EvlatixKintai.Timer.Tests
{
    public class SingleExecutionTimerTests
    {
        /// <summary>
        /// Bounds every semaphore wait so a timer that never fires fails instead of hanging.
        /// </summary>
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        [Fact]
        public async Task RunsPeriodicallyOneAtATimeAndNotAfterStop()
        {
            var timer = new SingleExecutionTimer(50);
            int runs = 0, active = 0, maxActive = 0;
            object? sender = null;
            var stopped = new SemaphoreSlim(0);
            // Each run sleeps 150 ms, three 50 ms intervals, so an overlapping run would lift
            // maxActive above 1; the third run stops the timer from inside the handler.
            timer.Elapsed += (s, e) =>
            {
                sender = s;
                maxActive = Math.Max(maxActive, Interlocked.Increment(ref active));
                if (Interlocked.Increment(ref runs) == 3)
                {
                    timer.Stop();
                    stopped.Release();
                }
                Thread.Sleep(150);
                Interlocked.Decrement(ref active);
            };
            timer.Start();
            Assert.True(await stopped.WaitAsync(Wait));
            // Several 50 ms periods pass here, so any run after Stop would push runs past 3.
            await Task.Delay(1000);
            Assert.Equal(3, runs);
            Assert.Equal(1, maxActive);
            Assert.Same(timer, sender);
        }

        [Fact]
        public async Task EnabledStartsAndStops()
        {
            using var timer = new SingleExecutionTimer(20);
            int runs = 0;
            var ran = new SemaphoreSlim(0);
            timer.Elapsed += (s, e) => { Interlocked.Increment(ref runs); ran.Release(); };
            timer.Enabled = true;
            Assert.True(await ran.WaitAsync(Wait));
            timer.Enabled = false;
            // Lets a run already under way finish before counting; the next 500 ms must add none.
            await Task.Delay(300);
            int stoppedAt = runs;
            await Task.Delay(500);
            Assert.Equal(stoppedAt, runs);
        }

        [Fact]
        public async Task StartWithDueTimeRunsBeforeInterval()
        {
            // The 60 s interval outlasts Wait, so only the 10 ms due time can fire in time.
            using var timer = new SingleExecutionTimer(60000);
            var ran = new SemaphoreSlim(0);
            timer.Elapsed += (s, e) => ran.Release();
            timer.Start(10);
            Assert.True(await ran.WaitAsync(Wait));
        }

        [Fact]
        public async Task IntervalSetWhileRunningTakesEffect()
        {
            using var timer = new SingleExecutionTimer(60000);
            var ran = new SemaphoreSlim(0);
            timer.Elapsed += (s, e) => ran.Release();
            timer.Start();
            // Setting Interval after Start must reschedule the pending run; a 60 s first period
            // would outlast Wait.
            timer.Interval = 20;
            Assert.True(await ran.WaitAsync(Wait));
        }

        [Fact]
        public async Task AutoResetFalseRunsOncePerStart()
        {
            using var timer = new SingleExecutionTimer(300) { AutoReset = false };
            int runs = 0;
            var ran = new SemaphoreSlim(0);
            timer.Elapsed += (s, e) => { Interlocked.Increment(ref runs); ran.Release(); };
            timer.Start();
            Assert.True(await ran.WaitAsync(Wait));
            // 800 ms exceeds two 300 ms intervals, so an automatic repeat would show in runs.
            await Task.Delay(800);
            Assert.Equal(1, runs);
            Assert.False(timer.Enabled);
            timer.Start();
            Assert.True(await ran.WaitAsync(Wait));
            await Task.Delay(800);
            Assert.Equal(2, runs);
        }

        [Fact]
        public async Task WrapsCallersTimer()
        {
            Assert.Equal("innerTimer", Assert.Throws<ArgumentNullException>(() => new SingleExecutionTimer((System.Timers.ITimer)null!)).ParamName);
            var inner = new ManualTimer { Interval = 1000 };
            var timer = new SingleExecutionTimer(inner);
            var started = new SemaphoreSlim(0);
            inner.Started += () => started.Release();
            timer.Elapsed += (s, e) => inner.Calls.Add("run");
            // A tick before Start must not run the handler.
            inner.Tick();
            Assert.Empty(inner.Calls);
            timer.Start();
            Assert.True(await started.WaitAsync(Wait));
            inner.Tick();
            Assert.True(await started.WaitAsync(Wait));
            // Index 0 holds the start from timer.Start(); the tick must then stop the inner timer,
            // run the handler and start it again.
            Assert.Equal(new[] { "stop", "run", "start" }, inner.Calls.GetRange(1, 3));
            // The restart passes a due time within the 1000 ms interval; ?? -1 makes a missing one
            // fail.
            Assert.InRange(inner.DueTime ?? -1, 0, 1000);
        }

        [Fact]
        public void DisposeDisposesInnerTimer()
        {
            var inner = new ManualTimer();
            ((IDisposable)new SingleExecutionTimer(inner)).Dispose();
            Assert.True(inner.Disposed);
        }

        /// <summary>
        /// Hand-driven ITimer: Tick raises Elapsed on the caller's thread, Calls logs stop and
        /// start in order, and Started signals each Start.
        /// </summary>
        class ManualTimer : System.Timers.ITimer
        {
            public readonly List<string> Calls = new List<string>();
            public double? DueTime;
            public bool Disposed;
            public event Action? Started;
            public bool AutoReset { get; set; } = true;
            public bool Enabled { get; set; }
            public double Interval { get; set; }
            public event ElapsedEventHandler? Elapsed;

            public void Tick() => Elapsed?.Invoke(this, null!);

            public void Start(double? dueTime = null)
            {
                Calls.Add("start");
                DueTime = dueTime;
                Started?.Invoke();
            }

            public void Stop() => Calls.Add("stop");

            public void Dispose() => Disposed = true;
        }
    }
}
