/*
 * Demonstrates a 300 ms SingleExecutionTimer whose handler takes 500 ms. It prints elapsed
 * milliseconds at each run's start and end, at Stop and after Dispose, so the output shows how the
 * runs are spaced.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Timers;

namespace EvlatixKintai.Timer.Example
{
    internal class Program
    {
        static void Main()
        {
            var clock = Stopwatch.StartNew();
            ISingleExecutionTimer timer = new SingleExecutionTimer(300);
            int run = 0;
            timer.Elapsed += (sender, e) =>
            {
                int current = Interlocked.Increment(ref run);
                Console.WriteLine($"{clock.ElapsedMilliseconds,5} ms: run {current} starts");
                Thread.Sleep(500);
                Console.WriteLine($"{clock.ElapsedMilliseconds,5} ms: run {current} ends");
            };
            timer.Start();
            Thread.Sleep(2000);
            timer.Stop();
            Console.WriteLine($"{clock.ElapsedMilliseconds,5} ms: Stop()");
            // Waiting a second after Stop shows whether a run in progress finishes and whether any
            // new one begins.
            Thread.Sleep(1000);
            timer.Dispose();
            Console.WriteLine($"{clock.ElapsedMilliseconds,5} ms: done, {run} runs");
        }
    }
}
