using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Threading;

/// <summary>
/// Stopwatch built on QueryPerformanceCounter. Duration is meaningful only after Start and then
/// Stop.
/// </summary>
public class HiPerfTimer
{
	[DllImport("Kernel32.dll")]
	private static extern bool QueryPerformanceCounter(
	    out long lpPerformanceCount);

	[DllImport("Kernel32.dll")]
	private static extern bool QueryPerformanceFrequency(
	    out long lpFrequency);

	private long startTime, stopTime;
	private long freq;

	// Constructor
	public HiPerfTimer()
	{
	    startTime = 0;
	    stopTime = 0;

	    // freq is counts per second and is the divisor in Duration, so construction fails rather
	    // than leaving it at zero.
	    if (QueryPerformanceFrequency(out freq) == false)
	    {
	        // high-performance counter not supported
	        throw new Win32Exception();
	    }
	}

	// Start the timer
	public void Start()
	{
	    // lets do the waiting threads their work
	    Thread.Sleep(0);

	    QueryPerformanceCounter(out startTime);
	}

	// Stop the timer
	public void Stop()
	{
	    QueryPerformanceCounter(out stopTime);
	}

	// Returns the duration of the timer (in seconds)
	public double Duration
	{
	    get
	    {
	        // For example, 3,000,000 counts at a 10,000,000 Hz frequency gives 0.3 s. Before Stop
	        // is called, stopTime is 0 and the result is negative.
	        return (double) (stopTime - startTime) / (double) freq;
	    }
	}
}
