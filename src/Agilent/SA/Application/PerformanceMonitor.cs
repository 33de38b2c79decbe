using System.Runtime.InteropServices;

namespace Agilent.SA.Application
{
    ///////////////////////////////////////////////////////////////////////////
    //
    // Utility Class - PerformanceMonitor
    //
    ///////////////////////////////////////////////////////////////////////////
	///<summary>
	///Utility to determine the Performance of the Instrument.
	///</summary>
    public class PerformanceMonitor
    {
        /// <summary>
        /// These are Windows API calls, and their success results are ignored.
        /// </summary>
        [DllImport("kernel32.dll")]
        private static extern short QueryPerformanceCounter(ref long x);

        [DllImport("kernel32.dll")]
        private static extern short QueryPerformanceFrequency(ref long x);

		///<summary>
		///Gets the Current Time 
		///</summary>
		static public double CurrentTime 
		{
			get 
			{ 
				long ticksSinceBoot = 0;
				long ticksPerSecond = 0;
				QueryPerformanceCounter (ref ticksSinceBoot);
				QueryPerformanceFrequency(ref ticksPerSecond);
				// Gives seconds since boot, for example 3,000,000,000 ticks at 10,000,000 per
				// second is 300.0. A zero frequency gives NaN or infinity.
				return ((double) ticksSinceBoot / (double) ticksPerSecond);
			}
		
		}

    };  // PerformanceMonitor
}//namespace
