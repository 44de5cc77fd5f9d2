// Stand-in for the MmTimer of Dongzr.MidiLite, which no package registry serves: a timer that
// ticks on a background thread every Interval milliseconds (Periodic) or once (OneShot).
using System;
using System.Diagnostics;
using System.Threading;

namespace Dongzr.MidiLite
{
	public enum MmTimerMode
	{
		OneShot,
		Periodic
	}

	public class MmTimer
	{
		public int Interval = 1;
		public MmTimerMode Mode = MmTimerMode.Periodic;
		public event EventHandler Tick;

		Thread thread;
		volatile bool running;

		public void Start()
		{
			if(running)
				return;
			running = true;
			thread = new Thread(Run);
			thread.IsBackground = true;
			thread.Start();
		}

		public void Stop()
		{
			running = false;
		}

		void Run()
		{
			Stopwatch clock = Stopwatch.StartNew();
			long next = Interval;
			while(running)
			{
				long wait = next - clock.ElapsedMilliseconds;
				if(wait > 0)
					Thread.Sleep((int)wait);
				if(!running)
					break;
				EventHandler handler = Tick;
				if(handler != null)
					handler(this, EventArgs.Empty);
				if(Mode == MmTimerMode.OneShot)
					running = false;
				// A tick that ran late is not made up, so a slow handler cannot pile up ticks.
				next = Math.Max(next + Interval, clock.ElapsedMilliseconds);
			}
		}
	}
}
