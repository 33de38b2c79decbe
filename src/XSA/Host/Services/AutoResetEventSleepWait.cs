#define TRACE
using System;
using System.Threading;

namespace Xsa.Host.Services
{
    // This class is needed for certain .NET functionalities as WPF Page.BeginInit() that run locked.
    // When attempting to use the MessageBox.Show() function in that environment, it deadlocks.
    // This class mimics the AutoResetEvent object, but will attempt to lock without incurring the side effect of a deadlock.

    // the various utilities in this class are synchronization points like that in the AutoResetEvent class but it allows
    // the user interface to update and process messages while the UI is waiting ( a thread sleep of about 500ms ).
    public class AutoResetEventSleepWait 
    {

        private bool _signaled;                         // Used to track the state of the sync point.
        private readonly object _syncRoot = new object(); // Guards the check and reset of _signaled.
        /// <summary>
        /// A wait notices Set only at its next check, so it can return up to this long after the
        /// signal.
        /// </summary>
        private const int _sleepPeriodMs = 500;         // The sleep period while waiting for a sync point to be signaled.

        //
        // Summary:
        //     Initializes a new instance of the Xsa.Host.Services.AutoResetEventSleepWait class, specifying
        //     whether the sync point is initially signaled.
        //
        // Parameters:
        //   initialState:
        //     true to set the initial state to signaled; false to set the initial state to
        //     nonsignaled.
        //
        // Returns:
        //     None
        //
        public AutoResetEventSleepWait(bool initialState)
        {
            _signaled = initialState;
        }

        //
        // Summary:
        //     Sets the state of the event to signaled, allowing one or more waiting threads
        //     to proceed.
        //
        // Returns:
        //     true in all cases.
        //
        public bool Set()
        {
            // Nothing waiting is woken here; a waiter sees the flag on its next check. Several
            // Sets before a wait count as one.
            _signaled = true;
            return true;
        }
        // Summary:
        //     Blocks the current thread until it receives a signal. Will not return until the synchronization
        //     point is signaled.
        //
        // Returns:
        //     true in all cases.
        //
        public bool WaitOne()
        {
            // The flag is checked before the first sleep, so a wait that is already signaled
            // returns at once.
            while (!TryReset())
            {
                // Sleep for the sleep period.
                System.Threading.Thread.Sleep(_sleepPeriodMs); 
            }
            return true;
        }
        // Summary:
        //     Blocks the current thread until the current Xsa.Host.Services.AutoResetEventSleepWait
        //     receives a signal, using a 32-bit signed integer to specify the time interval
        //     in milliseconds.
        //
        // Parameters:
        //   millisecondsTimeout:
        //     The number of milliseconds to wait; must be zero or positive.
        //
        // Returns:
        //     
        //     true if the current Xsa.Host.Services.AutoResetEventSleepWait receives a signal
        //     before the time-out interval elapses; otherwise, false.
        //
        // Exceptions:
        //   System.ArgumentOutOfRangeException:
        //     millisecondsTimeout is a negative number.
        //
        public bool WaitOne(int millisecondsTimeout)
        {
            if (millisecondsTimeout < 0) throw new ArgumentOutOfRangeException("millisecondsTimeout (" + millisecondsTimeout + ") must be zero or positive.");
            while (!TryReset())
            {
                // A timeout of 0 checks once without sleeping. The remaining time falls in 500 ms
                // steps: 700 checks at 0, 500 and 1000 ms, then returns false after about 1000 ms.
                if (millisecondsTimeout <= 0) return false;
                // Sleep for the sleep period.
                System.Threading.Thread.Sleep(_sleepPeriodMs);
                millisecondsTimeout -= _sleepPeriodMs;
            }
            return true;
        }

        // Takes the signal, if set, and resets the state in one step, so that one Set releases one wait only.
        private bool TryReset()
        {
            lock (_syncRoot)
            {
                if (!_signaled) return false;
                // Reset the state
                _signaled = false;
                return true;
            }
        }
    }
}
