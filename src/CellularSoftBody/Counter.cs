/*
 * Measures elapsed time with the Windows performance counter. Start records the current count,
 * Stop adds the counts elapsed since that Start to a running total, and the properties convert
 * that total to time units by dividing by the counter frequency. Repeated Start/Stop pairs
 * accumulate until Clear resets the total.
 */
using System.Runtime.InteropServices;
using System;

namespace CellularSoftBody
{
    public class Counter
    {
        [DllImport("KERNEL32")]
        private static extern bool QueryPerformanceCounter(
          ref long lpPerformanceCount);

        [DllImport("KERNEL32")]
        private static extern bool QueryPerformanceFrequency(
          ref long lpFrequency);

        private long _elapsed;
        private long _startTime;

        public void Start()
        {
            _startTime = 0;
            QueryPerformanceCounter(ref _startTime);
        }

        public void Stop()
        {
            long stopTime = 0;
            QueryPerformanceCounter(ref stopTime);
            // Adding rather than assigning lets several timed intervals sum; a new Counter starts
            // from 0.
            _elapsed += stopTime - _startTime;
        }

        public void Clear()
        {
            _elapsed = 0;
        }

        public double Seconds
        {
            get { return (double)_elapsed / Counter.Frequency; }
        }

        public double MilliSeconds
        {
            get { return (_elapsed * 1000.0) / Counter.Frequency; }
        }

        public double MicroSeconds
        {
            get { return (_elapsed * 1000000.0) / Counter.Frequency; }
        }

        public double NanoSeconds
        {
            get { return (_elapsed * 1000000000.0) / Counter.Frequency; }
        }

        public override string ToString()
        {
            return String.Format("{0} nanoseconds", Seconds);
        }

        /// <summary>
        /// Read from the system on every conversion rather than stored.
        /// </summary>
        private static long Frequency
        {
            get
            {
                long lpFrequency = 0;
                QueryPerformanceFrequency(ref lpFrequency);
                return lpFrequency;
            }
        }

        private static long Value
        {
            get
            {
                long lpPerformanceCount = 0;
                QueryPerformanceCounter(ref lpPerformanceCount);
                return lpPerformanceCount;
            }
        }
    }

}
