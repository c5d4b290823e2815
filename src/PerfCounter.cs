/*
 * Measures elapsed microseconds from the Windows performance counter: Start and Stop bracket one
 * interval read through Usec, while StartElapse sets a reference that each Elapse call measures
 * from and then moves to now.
 */
using System.Runtime.InteropServices;

namespace BELNONIA {
	class PerfCounter {
		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceCounter(out long lpPerformanceCount);
		[DllImport("Kernel32.dll")]
		private static extern bool QueryPerformanceFrequency(out long lpFrequency);

		private long start;
		private long stop;
		private long pre;
		private long freq;

		public PerfCounter() {
			start = 0;
			stop = 0;
			pre = 0;
			QueryPerformanceFrequency(out freq);
		}

		public void Start()
		{
			QueryPerformanceCounter(out start);
		}

		public void Stop()
		{
			QueryPerformanceCounter(out stop);
		}

		public double Usec { get { return (stop - start) * 1000000.0 / freq; } }

		public void StartElapse()
		{
			QueryPerformanceCounter(out pre);
		}

		public double Elapse()
		{
			long now;
			QueryPerformanceCounter(out now);
			// Ticks × 1,000,000 / ticks per second gives microseconds.
			double usec = (now - pre) * 1000000.0 / freq;
			pre = now;
			return usec;
		}
	}
}
