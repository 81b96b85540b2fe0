/*
 * Samples system-wide CPU and committed-memory percentages from Windows performance counters. Each
 * method opens a counter, reads it twice 50 milliseconds apart and keeps the second reading before
 * disposing the counter. Every call therefore blocks its thread for at least that long.
 */
using System.Diagnostics;
using System.Threading;

namespace Domino.Utility.Helper
{
    public static class SystemStatistics
    {
        public static float CpuUsage()
        {
            var performanceCounter = new PerformanceCounter
            {
                CategoryName = "Processor",
                CounterName = "% Processor Time",
                InstanceName = "_Total"
            };

            float usage = 0;
            using (performanceCounter)
            {
                // A rate counter's first NextValue has no earlier sample to compare with and
                // returns 0, so only the second reading is kept.
                usage = performanceCounter.NextValue();
                Thread.Sleep(50);
                usage = performanceCounter.NextValue();
            }
            return usage;
        }

        public static float MemoryUsage()
        {
            float usage = 0;
            var performanceCounter = new PerformanceCounter
            {
                CategoryName = "Memory",
                CounterName = "% Committed Bytes In Use"
            };

            using (performanceCounter)
            {
                // Same two-read pattern as CpuUsage, with the second value returned.
                usage = performanceCounter.NextValue();
                Thread.Sleep(50);
                usage = performanceCounter.NextValue();
            }

            return usage;
        }
    }
}
