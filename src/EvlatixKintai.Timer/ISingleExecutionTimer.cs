/*
 * Declares the timer contract both timers implement; the derived interface adds no members.
 */
using System;

namespace System.Timers
{
    public interface ITimer:IDisposable
    {
        bool AutoReset { get; set; }
        bool Enabled { get; set; }
        double Interval { get; set; }
        event ElapsedEventHandler? Elapsed;

        /// <summary>
        /// In both implementations, a null dueTime makes the first tick wait one Interval.
        /// </summary>
        void Start(double? dueTime = null);
        void Stop();
    }

    public interface ISingleExecutionTimer:ITimer
    {
    }
}
