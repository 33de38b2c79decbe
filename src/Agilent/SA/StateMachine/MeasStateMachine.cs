using System;
using System.Diagnostics;
using System.Threading;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using System.Text;
using Agilent.SA.Application;
using Agilent.SA.Utils;
using Keysight.Ccl.Api;

namespace Agilent.SA.StateMachine
{
    /// <summary>
    /// This class provides a state machine for scanning.
    /// </summary>
    [SMCodingAttribute(ECodingType.SmcMethods)]
    public class MeasStateMachine : StateMachine
    {
        /// <summary>
        /// Lock order used in this class: MrfLock or _closeSynch before _synchRoot, and _synchRoot
        /// before _dataSynch or the job queue's SyncRoot. Keep it when adding locks.
        /// </summary>
        private readonly object _synchRoot = new object();
        private readonly object _closeSynch = new object();
		/// <summary>
		/// This is the shared DataObject.SyncRoot, so counter and mode writes are serialized with
		/// the data objects that use that lock.
		/// </summary>
		private readonly object _dataSynch = Keysight.SA.Data.DataObject.SyncRoot;
	    private readonly Agilent.SA.Application.IMeasurement _parent;
        // Key information knowing what the current state of the scan machine is
        //  Note: This must be set in the init method, not in the ctor.
        [SMState]
		private volatile MeasState _currentState;
        // Debug Trace Switch
        protected internal new static TraceSwitch m_debug =
            new DiagTraceSwitch("MeasSM","Meas State Machine");

		/// <summary>
		/// Passes no message service, so one is resolved from InstrumentServiceProvider.
		/// </summary>
		public MeasStateMachine( Agilent.SA.Application.IMeasurement parent ) : this( parent, null )
		{
        }

        private volatile int _averageCounter;
        private volatile int _averageCounterNoLimit;
        /// <summary>
        /// The number of averages that have occured in the current scan.
        /// Note:  use a dummy variable _averageCounterNoLimit
        /// to avoid over-flowing beyond 32768 in repetitive meas.
        /// </summary>
        private void IncrementAverageCounter()
        {
            // Stops just below Int32.MaxValue so the counter never wraps to a negative value.
            if (_averageCounterNoLimit < Int32.MaxValue-2)
                _averageCounterNoLimit++;
            // Goes through the property so the continuous-mode clamp and the change event apply.
            // In continuous mode the counter stays at AverageNumber once it is reached.
            AverageCounter = _averageCounter+1;
        }

        /// <summary>
        /// The number of averages that have occured in the current scan.
        /// Note:  set 0 from UI to reset the overflow check variable. 
        /// </summary>
        public virtual int AverageCounter
        {
            get { return _averageCounter; }
            set
            {
                bool passedToEvent = false;
                lock (_dataSynch)
                {
                    // Negative values become 0. A zero also resets the unlimited counter, so
                    // setting AverageCounter to 0 is the only way this setter restarts it.
                    int v = Math.Max(value, 0);
                    if (v == 0)
                    {
                        _averageCounterNoLimit = 0;
                    }
                    // Computed from the raw value before clamping. It is true only when averaging
                    // is on, the mode is continuous and the value exceeds AverageNumber.
                    _parent.IsCounterSurpassed = _averageState && _continuousMode && v > _averageNumber;

                    // In continuous mode the counter is clamped to AverageNumber, e.g.
                    // AverageNumber 10 and value 12 give 10. In single mode a value above
                    // AverageNumber is stored as is, and the early return skips
                    // AverageCounterChanged.
                    if (_continuousMode)
                    {
                        v = Math.Min(v, _averageNumber);
                    }
                    else if (v > _averageNumber)
                    {
                        _averageCounter = v;
                        return;
                    }
                    if (_averageCounter != v)
                    {
                        _averageCounter = v;
                        passedToEvent = true;
                    }
                }
                // Raised after _dataSynch is released, so handlers never run while the data lock
                // is held.
                if (passedToEvent && AverageCounterChanged != null)
                    AverageCounterChanged.Invoke(this, null);
            }
        }

        /// <summary>
        /// This dummy variable is used to avoid over-flowing beyond 32768 in repetitive meas.
        /// Check shoud be done in the task source code around the max average number.
        /// (even in SA UMTS no average version, which use MeasureTimingMeasurement and MeasureCompletedTask)
        /// </summary>
        public virtual int AverageCounterNoLimit
        {
            get { return _averageCounterNoLimit; }
            // Bypasses all clamping and locking, and does not touch AverageCounter.
            set { _averageCounterNoLimit = value; }
        }

        private volatile int _averageNumber = 1;
        /// <summary>
        /// The number of averages to be taken.
        /// </summary>
        public virtual int AverageNumber
        {
            get { return _averageNumber; }
            set
            {
                if (m_debug.TraceInfo)
                {
                    Trace.WriteLine(String.Format("AverageNumber changed.  Cur state: {0} {1}",
                            CurStateStr(), DateTime.Now.TimeOfDay), _name);
                }
                lock (MrfLock)
                {
                    lock (_synchRoot)
                    {
                        int oldAverageNumber;
                        lock ( _dataSynch)
                        {
                            oldAverageNumber = _averageNumber;
                            // Values below 1 are stored as 1.
                            _averageNumber = Math.Max(value, 1);
                        }

                        if (StateMachineProcessor == null)
                            return;

                        // if in appropriate state, tell state machine to get next average
                        if (_averageNumber > _averageCounter && _averageCounter == oldAverageNumber)
                        {
                            if (_currentState == MeasState.Idle || _currentState == MeasState.Done)
                            {
                                if (_averageState && !_isDirty)
                                {
                                    // Cleared before the event is pushed, so
                                    // WaitMeasReadFetchCompleted waits for the added averages and
                                    // does not return the old result.
                                    _isMeasValid = false;
                                    PushEvent(new NextAvgEvent());
                                }
                            }
                        }
                    }
                }
            }
        }

        private volatile int _setPointCounter;
        /// <summary>
        /// The number of points that have occured in the current scan.
        /// </summary>
        public virtual int SetPointCounter
        {
            get { return _setPointCounter; }
            set
            {
                // Compared outside the lock, and the event fires only on a real change.
                if (_setPointCounter != value)
                {
                    lock (_dataSynch)
                    {
                        _setPointCounter = value;
                    }
                    if (SetPointCounterChanged != null)
                    {
                        SetPointCounterChanged.Invoke(this, null);
                    }
                }
            }
        }

        private volatile int _setPointNumber = 1;
        /// <summary>
        /// The number of set points to be taken.
        /// </summary>
        public virtual int SetPointNumber
        {
            get { return _setPointNumber; }
            set
            {
                lock (_dataSynch)
                {
                    // No range check here. Ready_Entry treats any value other than 1 as a
                    // multi-point scan.
                    _setPointNumber = value;
                }
            }
        }


        private volatile bool _continuousMode;
        /// <summary>
        /// Flag to determine if we're performing continuos average measurements.
        /// </summary>
        public virtual bool ContinuousMode
        {
            get { return _continuousMode; }
            set
            {
                lock (_dataSynch)
                {
                    _continuousMode = value;
                }
            }
        }

        private volatile bool _averageState;
        /// <summary>
        /// Flag to determine if averaging should be used.
        /// </summary>
        public virtual bool AverageState
        {
            get { return _averageState; }
            set
            {
                lock (_dataSynch)
                {
                    _averageState = value;
                }
            }
        }

        private volatile bool _repeatMode;
        /// <summary>
        /// Used to determine if averaging should be reset for each set
        /// of scan points, if a number of scans is being taken.
        /// </summary>
        public virtual bool RepeatMode
        {
            get { return _repeatMode; }
            set
            {
                lock (_dataSynch)
                {
                    _repeatMode = value;
                }
            }
        }

        /// <summary>
        /// Read by Idle_Entry, where it suppresses the automatic InitiateMeasEvent in continuous or
        /// restart-pending cases.
        /// </summary>
        private bool _skipInitiate;
        /// <summary>
        /// Method to temporarily block InitiateMeas events.
        /// </summary>
        public virtual bool SkipInitiate
        {
            get { return _skipInitiate; }
            set
            {
                lock (_synchRoot)
                {
                    _skipInitiate = value;
                }
            }
        }

		/// <summary>
		/// Set by SignalAbortAndRestart in single mode. Idle_Entry consumes it to start a new
		/// measurement once the abort reaches Idle.
		/// </summary>
		private volatile bool _restartPending;
        /// <summary>
        /// Used to determine if a restart (abort, then back to setup)
        /// is currently pending.
        /// </summary>
        public virtual bool RestartPending
        {
            get { return _restartPending; }
            set { lock (_synchRoot) _restartPending = value; }
        }
		
        /// <summary>
        /// Set by CloseMeas and cleared on entering or leaving MeasOff. While set, Idle_Entry does
        /// not start a new measurement.
        /// </summary>
        private volatile bool _closing;

        internal object MrfLock { get; private set; }

        private volatile bool _isMeasValid;
        /// <summary>
        /// Returns true when a measurement is complete.
        /// </summary>
        public virtual bool IsMeasValid
        {
            get
            {
                lock (MrfLock)
                {
                    return _isMeasValid;
                }
            }
        }

        /// <summary>
        /// Query to determine if the state machine is currently ready to respond 
        /// to an InitiateMeas event.
        /// </summary>
        public virtual bool IsIdle
        {
            get
            {
                lock (_synchRoot)
                {
                    if (StateMachineProcessor == null)
                        return false;
                    // The queue's SyncRoot is held so the state and the queue count are read as
                    // one snapshot.
                    lock ( StateMachineProcessor.JobQueue.SyncRoot)
                    {
                        // Stays false in continuous mode even while the state is Idle. IsIdleState
                        // below ignores both the running flag and continuous mode.
                        return _currentState == MeasState.Idle
                                && StateMachineProcessor.JobQueue.Count == 0
                                && !StateMachineProcessor.IsRunning
                                && !_continuousMode;
                    }
                }
            }
        }

        public virtual bool IsIdleState
        {
            get
            {
                lock (_synchRoot)
                {
                    if (StateMachineProcessor == null)
                        return false;
                    lock (StateMachineProcessor.JobQueue.SyncRoot)
                    {
                        return _currentState == MeasState.Idle
                                && StateMachineProcessor.JobQueue.Count == 0;
                    }
                }
            }
        }


        private bool _isDirty = true;
        /// <summary>
        /// Returns true if measurment is dirty.
        /// </summary>
        public bool IsDirty
        {
            get 
            {
                lock (_synchRoot)
                {
                    return _isDirty;
                }
            }
            set
            {
                // Compared outside the lock. The event is raised after the lock is released and
                // only when the value changes.
                if (_isDirty != value)
                {
                    lock (_synchRoot)
                    {
                        _isDirty = value;
                    }
                    if (DirtyFlagChanged != null)
                        DirtyFlagChanged.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Returns the current state of the scan as a string.
        ///  (Used for debug only)
        /// </summary>
        public string CurStateStr()
        {
            string curstate = _currentState.ToString();
            return curstate;
        }

        public MeasState CurState
        {
            get { return _currentState; }
        }

		/// In scan states, the flag determines if we need to take care of SCPI status 
	    /// setting. Since i/f meas also uses seca SM, the scpi status setting is not
	    /// necessary.
		/// In Meas states, this will be false too. 
	    private bool _sweepAndMeasure = true;
    	/// <summary>
    	/// When false, no handler in this class sets or clears the SCPI Measuring status bit.
    	/// </summary>
    	public virtual bool SweepingAndMeasuring
	    {
		    get { return _sweepAndMeasure; }
		    set { _sweepAndMeasure = value; }
	    }

	    /// flag to control averaging - if this is set to false, the Average counter won't increment
	    ///  This is used for the "average off" case to maintain a uniform flow with the state machine
	    private bool _averageAutoIncrement = true;
	    public virtual bool AverageAutoIncrement
        {
            get { return _averageAutoIncrement; }
            set { _averageAutoIncrement = value; }
	    }

	    /// <summary>
	    /// When false, an abort from Idle completes at once inside Abort_Entry, and EnterAbort is
	    /// not raised.
	    /// </summary>
	    public bool SignalAbortEntryWhenIdle { get; set; }

	    // added set point event for PNO
	    private class SetPointEvent : StateMachineEvent {}
	    /// <summary>
	    /// Pushed only by the machine itself from Ready_Entry and SetPointArm_Entry.
	    /// </summary>
	    private class BeginAcquisitionEvent : StateMachineEvent {}

	    #region Events
        public event EventHandler EnterMeasOff;
        public event EventHandler LeaveMeasOff;
        public event EventHandler EnterIdle;
        public event EventHandler LeaveIdle;
        public event EventHandler EnterSetup;
        public event EventHandler LeaveSetup;
        public event EventHandler EnterReady;
        public event EventHandler LeaveReady;
        public event EventHandler EnterPointArm;                // added for PNO
        public event EventHandler LeavePointArm;                // added for PNO
        public event EventHandler EnterAcquisition;
        public event EventHandler LeaveAcquisition;
        public event EventHandler EnterProcessResults;
        public event EventHandler LeaveProcessResults;
        public event EventHandler EnterDone;
        public event EventHandler LeaveDone;
        public event EventHandler EnterAbort;
        public event EventHandler LeaveAbort;
        public event EventHandler AverageCounterChanged;
        public event EventHandler SetPointCounterChanged;       // added for PNO
        public event EventHandler MeasureCompleted;
        public event EventHandler MeasurePaused;
        public event EventHandler MeasureResumed;
        public event EventHandler DirtyFlagChanged;
        #endregion

        #region Instance Methods

        #region SM Event Send
        // ==================================
        // Methods called by the scan manager
        //  These provide the scan manager control over the scan state machine
        // ==================================

        /// <summary>
        /// Method to open a scan.
        /// </summary>
        /// <remarks>
        /// Should be called before taking any scans.
        /// </remarks>
        public virtual void SignalOpenMeas()
        {
            if (m_debug.TraceInfo)
            {
                Trace.WriteLine(String.Format("OpenMeas event signaled.  Cur state: {0} {1}",
                    CurStateStr(), DateTime.Now.TimeOfDay), _name);
            }
            OpenMeasEvent e;
            lock (_synchRoot)
            {
                e = new OpenMeasEvent();
                PushEvent(e);
            }
            // Blocks the caller until the state machine has handled the OpenMeas event.
            e.Wait();
        }


        /// <summary>
        /// Method to initiate scanning
        /// or the next average scanning.
        /// </summary>
        /// <remarks>
        /// Should be called to take a single scan, or the next 
        /// average of a current scan.
        /// </remarks>
        internal virtual void InitiateMeas()
        {
            if (m_debug.TraceInfo)
            {
                Trace.WriteLine("InitiateMeas is called.  Cur state: " + CurStateStr(), _name);
            }
            InitiateMeasEvent e;
            lock (_synchRoot)
            {
	            e = new InitiateMeasEvent();
	            PushEvent(e);
            }
            e.Wait();
        }

        /// <summary>
        /// Method to initiate scanning
        /// or the next average scanning.
        /// </summary>
        /// <remarks>
        /// Should be called to take a single scan, or the next 
        /// average of a current scan.
        /// </remarks>
        public virtual void SignalInitiateMeas()
        {
            if (m_debug.TraceInfo)
            {
                Trace.WriteLine("InitiateMeas event signaled.  Cur state: " + CurStateStr(), _name);
            }

            lock (MrfLock)
            {
                lock (_synchRoot)
                {
                    // Validity is cleared before the push, so a waiter in
                    // WaitMeasReadFetchCompleted cannot return the previous result.
                    _isMeasValid = false;
                    PushEvent(new InitiateMeasEvent());
                }
            }
        }

        /// <summary>
        /// Method to signal the end of the Setup state.
        /// </summary>
        public virtual void SignalSetupComplete()
        {
            if (m_debug.TraceInfo)
            {
                Trace.WriteLine("SetupComplete event signaled.  Cur state: " + CurStateStr(), _name);
            }

            lock (_synchRoot)
            {
                PushEvent(new SetupCompleteEvent());
            }
        }

        /// <summary>
        /// Method to signal the end of the Acquisition state.
        /// </summary>
        public virtual void SignalAcquisitionComplete()
        {
            if (m_debug.TraceInfo)
            {
                Trace.WriteLine(String.Format("AcquisitionComplete event signaled.  Cur state: {0} {1}",
                    CurStateStr(), DateTime.Now.TimeOfDay), _name);
            }

            lock (_synchRoot)
            {
                PushEvent(new AcquisitionCompleteEvent());
            }
        }

        /// <summary>
        /// Method to signal the end of the ProcessResults state.
        /// </summary>
        public virtual void SignalProcResultsComplete()
        {
            if (m_debug.TraceInfo)
            {
                Trace.WriteLine(String.Format("ProcResultsComplete event signaled.  Cur state: {0} {1}",
                    CurStateStr(), DateTime.Now.TimeOfDay), _name);
            }

            lock (_synchRoot)
            {
                // Outside ProcessResults the completion signal is dropped without queuing an
                // event.
                if (_currentState == MeasState.ProcessResults)
                    PushEvent(new ProcResultsCompleteEvent());
            }
        }

        /// <summary>
        /// Signal a flag to Reprocess Acquired FetchData from the current state of the Meas.
        /// </summary>
        public virtual void SignalReprocess()
        {
            if (m_debug.TraceInfo)
            {
                Trace.WriteLine(String.Format("Reprocess event signaled.  Cur state: {0} {1}",
                    CurStateStr(), DateTime.Now.TimeOfDay), _name);
            }
            lock (MrfLock)
            {
                lock (_synchRoot)
                {
                    // The reprocess event is queued only for a single measurement sitting idle
                    // with an empty queue. In every other case the pending flag set below makes
                    // the next Done handler route back to ProcessResults.
                    lock (StateMachineProcessor.JobQueue.SyncRoot)
                    {
                        if (_currentState == MeasState.Idle
                            && StateMachineProcessor.JobQueue.Count == 0
                            && !_continuousMode)
                        {
                            // _continuousMode must be false because this is single measurement
                            // we don't want to push another InitiateMeasEvent when measurement is in continuous mode.
                            PushEvent(new ReprocessEvent());
                        }
                    }
                    // Set even when the event was queued. ProcessResults_Entry clears it.
                    _isReprocessPending = true;
                    _isMeasValid = false;
                }
            }
        }

        /// <summary>
        /// Signal to Restart Continuous Measurement.
        /// This should be used to indicate fetching state will proceed in continuous measurement.
        /// </summary>
        public virtual void SignalNextMeasContinuous()
        {
            if (m_debug.TraceInfo)
            {
                Trace.WriteLine(String.Format("Reprocess event signaled.  Cur state: {0} {1}",
                    CurStateStr(), DateTime.Now.TimeOfDay), _name);
            }
            lock (MrfLock)
            {
                lock (_synchRoot)
                {
                    _isMeasValid = false;
                    PushEvent(new NextMeasContinuousEvent());
                }
            }
        }


        /// <summary>
        /// Method to signal that an abort is desired.
        /// </summary>
        /// <remarks>
        /// This is not part of the scanning state machine, per se.  
        /// The abort exists presently so we can get back to the known
        /// IDLE state.
        /// </remarks>
        public virtual void SignalAbortMeas()
        {
            if (m_debug.TraceInfo)
            {
                Trace.WriteLine(String.Format("AbortMeas control event signaled.  Cur state: {0} {1}",
                    CurStateStr(), DateTime.Now.TimeOfDay), _name);
            }

            lock (_synchRoot)
            {
                PushEvent(new AbortMeasEvent());
            }
        }

        /// <summary>
        /// Method to signal that an abort is Complete.
        /// </summary>
        public virtual void SignalAbortComplete()
        {
            if (m_debug.TraceInfo)
            {
                Trace.WriteLine(String.Format("AbortComplete control event signaled.  Cur state: {0} {1}",
                    CurStateStr(), DateTime.Now.TimeOfDay), _name);
            }

            lock (_synchRoot)
            {
                PushEvent(new AbortCompleteEvent());
            }
        }

        /// <summary>
        /// Method to go back to Measurement Off state.
        /// </summary>
        /// <remarks>
        /// It is important that this event arrives to the
        /// statemachine before the measurement object gets freed.
        /// (thus the blocking wait in this method)
        /// </remarks>
        public virtual void CloseMeas()
        {
            if (m_debug.TraceVerbose)
            {
                Trace.WriteLine("CloseMeas():  Cur state: " + CurStateStr(), _name);
            }
            lock (_closeSynch)
            {
                // An already closed machine returns at once, without aborting or waiting.
                if (_currentState != MeasState.MeasOff)
                {
                    bool timedOut;

                    lock (_synchRoot)
                    {
                        // Set before Abort so the Idle state reached by the abort does not start a
                        // new measurement.
                        _closing = true;
                        Abort();
                        CloseMeasEvent e = new CloseMeasEvent(_closeSynch);
                        PushEvent(e);
                    }

                    // Monitor.Wait releases _closeSynch so MeasOff_Entry can take it and pulse. It
                    // returns false only after 180000 ms (3 minutes) without a pulse, which is the
                    // case that throws below.
                    timedOut = Monitor.Wait(_closeSynch, 180000, true);

                    if (!timedOut)
                    {
                        throw new ApplicationException("Time out at closing the StateMachine");
                    }
                }            
            }
        }

        /// <summary>
        /// Method to abort current action.
        /// </summary>
        /// <remarks>
        /// Note:  momentarily disables pause feature to handle abort.
        /// </remarks>
        public virtual void Abort()
		{
            if (m_debug.TraceVerbose)
            {
                Trace.WriteLine("Abort():  Cur state: " + CurStateStr(), _name);
            }
            lock (_synchRoot)
            {
                // Cleared so the Idle state reached after the abort does not restart on its own.
                // AbortAndRestart queues its own InitiateMeasEvent instead.
                _restartPending = false;
				// Resumes a processor suspended in Done_Exit, otherwise it could never handle the
				// abort and the wait below would time out.
				Resume();
            
                AbortMeasEvent e = new AbortMeasEvent(_synchRoot);
                lock (_synchRoot)
                {
                    PushEvent(e);
                }
				do
				{
					// Monitor.Wait releases _synchRoot fully even when callers such as CloseMeas
					// and AbortAndRestart hold it several levels deep. The pulse comes from
					// Abort_OnAbortCompleteEvent, and the loop repeats until this event reports
					// done.
					bool timedOut = Monitor.Wait(_synchRoot, 180000, true);

					if (!timedOut)
					{						
                        var msg = new StringBuilder();
                        msg.AppendLine("Time out at aborting measurement:" + _name);
                        msg.AppendLine("[Troubleshooting]");
                        msg.AppendLine("This is most likely a measurement's issue, not the state machine's.");
                        msg.AppendLine("It was the method at the top of the call stack below that spent more than 180 sec.");
                        msg.AppendLine("Investigate why it took so much time.");
                        msg.AppendLine("Also examine other EventLog records around this record.");
                        msg.AppendLine("[Meas State Machine Thread Call Stack]");
                        msg.Append(StackUtil.GetThreadStackTrace(StateMachineProcessor.Thread));
                        // Raises a debug assertion first, with the state machine thread's stack in
                        // the message, and then throws to the caller.
                        AssertUtil.DebugAssert("MeasStateMachine.Abort()", false, msg.ToString());

                        throw new InstrumentException(ScpiStatusNumber.ExecutionError,
                            new ApplicationException("Time out at aborting measurement:" + _name));
                    }
				}
				while (!e.IsDone);
			}
			if (m_debug.TraceVerbose)
			{
				Trace.WriteLine("Abort Done:  Cur state: " + CurStateStr(), _name);
			}
        }

		private bool _isRestarted = true;
        /// <summary>
        /// Signal to Abort the current measurement and Restart the measurement.
        /// </summary>
        public void AbortAndRestart(bool forceRestart)
        {
            lock (_synchRoot)
            {
                IsDirty = true;

                Abort();
                // Single mode only. In continuous mode Idle_Entry already queues InitiateMeasEvent
                // after the abort.
                if (!ContinuousMode & forceRestart)
                {
                    PushEvent(new InitiateMeasEvent());
                }
            }
        }

        /// <summary>
        /// Signal to Abort the current measurement and Restart the measurement.
        /// </summary>
        public virtual void SignalAbortAndRestart(bool forceRestart)
        {
            lock (MrfLock)
            {
                lock (_synchRoot)
                {
                    IsDirty = true;
                    // A running measurement is aborted without blocking, and a restart is left
                    // pending in single mode only. From Idle or MeasOff a new measurement is
                    // started only if forceRestart is true.
                    if (_currentState != MeasState.Idle
                        && _currentState != MeasState.MeasOff)
                    {
                        if (!ContinuousMode)
                            _restartPending = true;
                        SignalAbortMeas();
                    }
                    else if(forceRestart)
                    {
                        SignalInitiateMeas();
                    }
                }
            }
        }

        // ===========================================================
        // Methods to Pause and Resume a measurement.
        // - Pause is executed by measurement thread itself
        //   when IsPauseRequested flag is raised by another thread
        // - Resume must be executed by a diferent thread while
        //   measurement thread is being suspended.
        // ===========================================================
        public virtual void Pause()
        {
            // Only raises the request flag. The thread suspends itself later in Done_Exit, so a
            // pause takes effect at the end of a cycle.
            if (StateMachineProcessor != null
                && StateMachineProcessor.Thread.IsAlive)
			{
				StateMachineProcessor.IsPauseRequested = true;
			}
        }
        public virtual void Resume()
        {
			if (StateMachineProcessor != null)
			{
				StateMachineProcessor.Resume();            
			}
        }

        #endregion

        #region SM Events Recv
        // =======================================================
        // Methods called to respond to events passed from UIFE. 
        // (Route through FE to via Marker Table)
        // =======================================================

        /// <summary>
        /// Method to cancel a scan after it has been taken.
        /// </summary>
        /// <remarks>
        /// Method only takes the scan out of the idle state.
        /// </remarks>
        public virtual void SignalCloseMeas()
        {
            lock (_synchRoot)
            {
                PushEvent(new CloseMeasEvent());
            }
        }

        public virtual void SignalShutdown()
        {
            Trace.WriteLineIf(m_debug.TraceInfo, "SHUTDOWN event received", _name);
        }

        /// <summary>
        /// Wait for Data acquisition is completed in the current state.
        /// </summary>
        internal void WaitMeasReadFetchCompleted()
        {
            Trace.WriteLineIf(m_debug.TraceVerbose, "WaitMeasReadFetchCompleted()", _name);
            // Monitor.Wait needs the caller to already hold MrfLock, or it throws
            // SynchronizationLockException. Each 50 ms wait releases MrfLock so the Done handlers
            // can take it and set _isMeasValid. There is no overall timeout.
            while (!Monitor.Wait(MrfLock, 50, true))
            {
                if (IsIdle && _isMeasValid)
                {
                    break;
                }
            }
        }
        #endregion

        #region State Machine Framework
        public override void OnSMEntry()
        {
            Trace.WriteLineIf(m_debug.TraceVerbose, "OnSMEntry()", _name);
        }

        protected override int CurrentState { get { return (int)_currentState; } }
        #endregion

        #region StateHandlerMethods
        // ===========
        // StateMachine methods
        // ===========

        [SMStateHandler("MeasOff", EStateHandlerType.Entry)]
        private void MeasOff_Entry(StateMachineEvent ev, MeasState oldState)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("TRANSITION: Enter MeasOff state from " + oldState, _name);
            if (EnterMeasOff != null)
                EnterMeasOff.Invoke(this, null);

            // Reset through the properties, so the change events fire on the state machine thread.
            SetPointCounter = 0;	// added for PNO
            AverageCounter = 0;

            // The counters are reset before the pulse, so CloseMeas returns only after the machine
            // shows zero counts.
            lock (_closeSynch)
            {
                lock (_synchRoot)
                {
                    _closing = false;
                    _isAcqDone = false;
                }
                // Wakes CloseMeas, which waits on _closeSynch.
                Monitor.Pulse(_closeSynch);
            }
        }

        [SMStateHandler("MeasOff", EStateHandlerType.Exit)]
        private void MeasOff_Exit(StateMachineEvent ev)
        {
            lock (_closeSynch)
            {
                lock (_synchRoot)
                {
                    _closing = false;
                }
            }
            if (LeaveMeasOff != null)
                LeaveMeasOff.Invoke(this, null);
        }

        [SMTransitionHandler("MeasOff")]
        private void MeasOff_OnOpenMeasEvent(OpenMeasEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In MeasOff: Handling " + ev.GetType().Name, _name);
            lock (_closeSynch)
            {
                lock (_synchRoot)
                {
                    _currentState = MeasState.Idle;
                }
            }
        }

        [SMTransitionHandler("MeasOff")]
        private void MeasOff_OnAbortMeasEvent(AbortMeasEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In MeasOff: Handling " + ev.GetType().Name, _name);
            lock (_closeSynch)
            {
                lock (_synchRoot)
                {
                    // need to keep current state in meas off if abort called from off
                    _currentState = MeasState.MeasOff;
                }
            }
        }

        [SMStateHandler("Idle", EStateHandlerType.Entry)]
        private void Idle_Entry(StateMachineEvent ev, MeasState oldState)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("TRANSITION: Enter Idle state from " + oldState, _name);
            if (EnterIdle != null)
                EnterIdle.Invoke(this, null);

            if (m_debug.TraceVerbose)
            {
                Trace.WriteLine("IsClosing:" + _closing + " IsRestartPending:" + _restartPending +
                                " IsContinuous:" + _continuousMode, _name);
            }

            // this if statement checks to see if we're in "continuous measurement" mode.
            // If we are, then, we want to start measuring continuously.  If not, the
            // idle state will remained entered.
            lock (_synchRoot)
            {
                // The pending flag is cleared even when _closing or _skipInitiate stops the push,
                // so a suppressed restart is not retried later.
                if (ContinuousMode || RestartPending)
                {
                    _restartPending = false;
                    if (!_closing && !_skipInitiate)
                    {
                        Trace.WriteLineIf(m_debug.TraceVerbose, "PushEvent(new InitiateMeasEvent()) from Idle_Entry", _name);
                        PushEvent(new InitiateMeasEvent());
                    }
                }
            }
        }

        [SMStateHandler("Idle", EStateHandlerType.Exit)]
        private void Idle_Exit(StateMachineEvent ev)
        {
            if (LeaveIdle != null)
                LeaveIdle.Invoke(this, null);
        }

        [SMTransitionHandler("Idle")]
        private void Idle_OnCloseMeasEvent(CloseMeasEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In Idle: Handling " + ev.GetType().Name, _name);
            lock (_closeSynch)
            {
                lock (_synchRoot)
                {
                    _currentState = MeasState.MeasOff;
                }
            }
        }

        [SMTransitionHandler("Idle")]
        private void Idle_OnInitiateMeasEvent(InitiateMeasEvent ev)
        {
            Trace.WriteLineIf(m_debug.TraceInfo, "In Idle: Handling InitiateMeasEvent", _name);
            // AverageCounter = 0 also resets the unlimited counter.
            AverageCounter = 0;								// reset average counter
            SetPointCounter = 0;							// reset setpoint counter
            lock (_synchRoot)
            {
                // Marks the first pass, so SetPointArm_Exit restarts averaging for each set point
                // until Done_OnNextMeasContinuousEvent clears it.
                _isRestarted = true;
                RestartPending = false;
                _currentState = MeasState.Setup;
            }
        }

        [SMTransitionHandler("Idle")]
        private void Idle_OnAbortMeasEvent(AbortMeasEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In Idle: Handling AbortMeasEvent", _name);
            lock (_synchRoot)
            {
                _currentState = MeasState.Abort;
            }
        }

        [SMTransitionHandler("Idle")]
        private void Idle_OnReprocessEvent(ReprocessEvent ev)
        {
            // Nothing has been acquired since MeasOff, so the reprocess request is dropped.
            // _isAcqDone is reset only in MeasOff_Entry.
            if (!_isAcqDone)
                return;

            if (m_debug.TraceVerbose)
                Trace.WriteLineIf(m_debug.TraceVerbose, "In Idle: Handling " + ev.GetType().Name, _name);
            lock (_synchRoot)
            {
                _currentState = MeasState.ProcessResults;
            }
            // Setup is skipped on this path, so the Measuring bit is set here instead.
            if (_sweepAndMeasure)
            {
                SetScpiStatusBit(StatusOperation.Measuring);
            }
        }

        /// <summary>
        /// Queued by the AverageNumber setter when more averages are requested after completion. It
        /// goes straight to Acquisition, so Setup and Ready do not reset the counters.
        /// </summary>
        [SMTransitionHandler("Idle")]
        private void Idle_OnNextAvgEvent(NextAvgEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLineIf(m_debug.TraceVerbose, "In Done: Handling " + ev.GetType().Name, _name);
            lock (_synchRoot)
            {
                _currentState = MeasState.Acquisition;
            }
        }

        [SMTransitionHandler("Idle")]
        private void Idle_OnNextMeasContinuousEvent(NextMeasContinuousEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLineIf(m_debug.TraceVerbose, "In Idle: Handling " + ev.GetType().Name, _name);
            lock (_synchRoot)
            {
                // Setup is skipped, so the Measuring bit that Setup_Entry would set is set below.
                _currentState = MeasState.Ready;
            }
            if (_sweepAndMeasure)
            {
                SetScpiStatusBit(StatusOperation.Measuring);
            }
        }

        [SMStateHandler("Setup", EStateHandlerType.Entry)]
        private void Setup_Entry(StateMachineEvent ev, MeasState oldState)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("TRANSITION: Enter Setup state from " + oldState, _name);

            //============================================
            // Turn on the Meas in progress bit in the SCPI status register
            // The SCPI spec calls this "Measuring".
            // This is called at the beginning of configuration because the SCPI spec
            //  says that the "Measuring" bit should be set from the applying until issuing 
            //  SAR:WAIT command, so we need to turn this on at the Setup state.
            //============================================
            if (_sweepAndMeasure)
            {
                SetScpiStatusBit(StatusOperation.Measuring);
            }

            if (EnterSetup != null)
                EnterSetup.Invoke(this, null);
        }

        [SMStateHandler("Setup", EStateHandlerType.Exit)]
        private void Setup_Exit(StateMachineEvent ev)
        {
            if (LeaveSetup != null)
                LeaveSetup.Invoke(this, null);

        }

        [SMTransitionHandler("Setup")]
        private void Setup_OnSetupCompleteEvent(SetupCompleteEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In Setup: Handling " + ev.GetType().Name, _name);
            lock (_synchRoot)
            {
                _currentState = MeasState.Ready;
            }
        }

        [SMTransitionHandler("Setup")]
        private void Setup_OnAbortMeasEvent(AbortMeasEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In Setup: Handling " + ev.GetType().Name, _name);
            lock (_synchRoot)
            {
                _currentState = MeasState.Abort;
            }
        }

        [SMStateHandler("Ready", EStateHandlerType.Entry)]
        private void Ready_Entry(StateMachineEvent ev, MeasState oldState)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("TRANSITION: Enter Ready state from " + oldState, _name);

            // If SetPointNumber > 1 set the _currentState to SetPoint
            SetPointCounter = 0;
            // Reset the averaging counter if we aren't averaging or we have already completed averaging, and this is a repeat scan
            if (!AverageState)
            {
                AverageCounter = 0;
            }
            else if (RepeatMode)
            {
                AverageCounter = 0;
            }
            if (EnterReady != null)
                EnterReady.Invoke(this, null);

            // Exactly 1 goes straight to acquisition. Any other value goes through SetPointArm
            // first.
            if (SetPointNumber == 1)
            {
                // Queued from the entry handler. If an abort is handled first, OnSMEventDefault
                // drops this event in the Abort state.
                PushEvent(new BeginAcquisitionEvent());
            }
            else
            {
                PushEvent(new SetPointEvent());
            }
        }

        [SMStateHandler("Ready", EStateHandlerType.Exit)]
        private void Ready_Exit(StateMachineEvent ev)
        {
            if (LeaveReady != null)
                LeaveReady.Invoke(this, null);
        }

        [SMTransitionHandler("Ready")]
        private void Ready_OnBeginAcquisitionEvent(BeginAcquisitionEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In Ready: Handling " + ev.GetType().Name, _name);
            lock (_synchRoot)
            {
                _currentState = MeasState.Acquisition;
            }
        }

        [SMTransitionHandler("Ready")]
        private void Ready_OnSetPointEvent(SetPointEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In Ready: Handling " + ev.GetType().Name, _name);
            lock (_synchRoot)
            {
                _currentState = MeasState.SetPointArm;
            }
        }

        [SMTransitionHandler("Ready")]
        private void Ready_OnAbortMeasEvent(AbortMeasEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In Ready: Handling " + ev.GetType().Name, _name);
            lock (_synchRoot)
            {
                _currentState = MeasState.Abort;
            }
        }

        [SMStateHandler("SetPointArm", EStateHandlerType.Entry)]
        private void SetPointArm_Entry(StateMachineEvent ev, MeasState oldState)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("TRANSITION: Enter SetPointArm state from " + oldState,
                                _name);
            if (EnterPointArm != null)
                EnterPointArm.Invoke(this, null);
            lock (_synchRoot)
            {
                PushEvent(new BeginAcquisitionEvent());
            }
        }

        [SMStateHandler("SetPointArm", EStateHandlerType.Exit)]
        private void SetPointArm_Exit(StateMachineEvent ev)
        {
            // Averaging restarts for each set point on the first pass, or on every pass with
            // RepeatMode.
            if (_isRestarted || RepeatMode)
            {
                AverageCounter = 0;                     // reset average counter
            }

            // Incremented on leaving SetPointArm, so it reads 1 during the first point. With 3
            // points Done_Entry requests more until the counter reaches 3.
            SetPointCounter = SetPointCounter + 1;		// increment setpoint counter

            if (LeavePointArm != null)
                LeavePointArm.Invoke(this, null);
        }

        [SMTransitionHandler("SetPointArm")]
        private void SetPointArm_OnBeginAcquisitionEvent(BeginAcquisitionEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In SetPointArm: Handling " + ev.GetType().Name, _name);
            lock (_synchRoot)
            {
                _currentState = MeasState.Acquisition;
            }
        }

        [SMTransitionHandler("SetPointArm")]
        private void SetPointArm_OnAbortMeasEvent(AbortMeasEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In SetPointArm: Handling " + ev.GetType().Name, _name);
            lock (_synchRoot)
            {
                _currentState = MeasState.Abort;
            }
        }

        [SMStateHandler("Acquisition", EStateHandlerType.Entry)]
        private void Acquisition_Entry(StateMachineEvent ev, MeasState oldState)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("TRANSITION: Enter Acquisition state from " + oldState, _name);
            if (m_debug.TraceInfo)
            {
                // Print out " " a blank line to seperate measurements in the trace log.
                Trace.WriteLine(" ");
                Trace.WriteLine("Meas cycle start  " + DateTime.Now.TimeOfDay, _name);
            }
            if (EnterAcquisition != null)
                EnterAcquisition.Invoke(this, null);
        }

        [SMStateHandler("Acquisition", EStateHandlerType.Exit)]
        private void Acquisition_Exit(StateMachineEvent ev)
        {
            if (LeaveAcquisition != null)
                LeaveAcquisition.Invoke(this, null);
        }

        [SMTransitionHandler("Acquisition")]
        private void Acquisition_OnAcquisitionCompleteEvent(AcquisitionCompleteEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In Acquisition: Handling " + ev.GetType().Name, _name);

            // IncrementAverageCounter is called only here, once per completed acquisition.
            if (_averageAutoIncrement)
            {
                IncrementAverageCounter();
            }

            // This is to make acquisition complete, we use this flag to determine when when setting the Single bit.
            // Since we have 2 Done states now we need this
            lock (_synchRoot)
            {
                // Shows that at least one acquisition has completed since MeasOff. It gates
                // _isMeasValid, both completion callbacks and reprocessing from Idle.
                _isAcqDone = true;
                _currentState = MeasState.ProcessResults;
            }
        }

        [SMTransitionHandler("Acquisition")]
        private void Acquisition_OnAbortMeasEvent(AbortMeasEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In Acquisition: Handling " + ev.GetType().Name, _name);
            lock (_synchRoot)
            {
                _currentState = MeasState.Abort;
            }
        }

        [SMStateHandler("ProcessResults", EStateHandlerType.Entry)]
        private void ProcessResults_Entry(StateMachineEvent ev, MeasState oldState)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("TRANSITION: Enter ProcessResults state from " + oldState, _name);

            // Cleared on entry, so a reprocess requested while results are being processed sets it
            // again and Done sends the machine back here.
            _isReprocessPending = false;

            if (EnterProcessResults != null)
                EnterProcessResults.Invoke(this, EventArgs.Empty);

            // Only a fresh acquisition clears the dirty flag. A reprocess leaves it unchanged.
            if (oldState == MeasState.Acquisition)
                IsDirty = false;
        }

        [SMStateHandler("ProcessResults", EStateHandlerType.Exit)]
        private void ProcessResults_Exit(StateMachineEvent ev)
        {
            if (LeaveProcessResults != null)
                LeaveProcessResults.Invoke(this, null);
        }

        [SMTransitionHandler("ProcessResults")]
        private void ProcessResults_OnProcResultsCompleteEvent(ProcResultsCompleteEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In ProcessResults: Handling " + ev.GetType().Name, _name);
            lock (_synchRoot)
            {
                _currentState = MeasState.Done;
            }
        }

        [SMTransitionHandler("ProcessResults")]
        private void ProcessResults_OnAbortMeasEvent(AbortMeasEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In ProcessResults: Handling " + ev.GetType().Name, _name);
            lock (_synchRoot)
            {
                _currentState = MeasState.Abort;
            }
        }

        [SMStateHandler("Done", EStateHandlerType.Entry)]
        private void Done_Entry(StateMachineEvent ev, MeasState oldState)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("TRANSITION: Enter Done state from " + oldState, _name);
            if (EnterDone != null)
                EnterDone.Invoke(this, null);

            // Use the flags to determine what message to set/reset at Done_Entry
            if (AverageState && AverageCounter < AverageNumber)
            {
                PushEvent(new NextAvgEvent());
            }
            else if (SetPointNumber > 1 && SetPointNumber > SetPointCounter)
            {
                PushEvent(new NextSetPointEvent());
            }
            else if (ContinuousMode)
            {
                PushEvent(new NextMeasContinuousEvent());
            }
            else
            {
                PushEvent(new SingleMeasCompleteEvent());
            }
        }


        [SMStateHandler("Done", EStateHandlerType.Exit)]
        private void Done_Exit(StateMachineEvent ev)
        {
			if (m_debug.TraceVerbose)
				Trace.WriteLine("Done_Exit: Meas cycle finish " + DateTime.Now.TimeOfDay, _name);
            if (LeaveDone != null)
                LeaveDone.Invoke(this, null);

            // See if a pause is being requested
            if (StateMachineProcessor.IsPauseRequested)
            {
                if (MeasurePaused != null)
                    MeasurePaused.Invoke(this, EventArgs.Empty);
                if (StateMachineProcessor != null)
                    StateMachineProcessor.Suspend();
                // once we are resumed, send this event

                if (MeasureResumed != null)
                    MeasureResumed.Invoke(this, EventArgs.Empty);
            }
        }

        [SMTransitionHandler("Done")]
        private void Done_OnNextAvgEvent(NextAvgEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In Done: Handling " + ev.GetType().Name, _name);
            lock (_synchRoot)
            {
                _currentState = MeasState.Acquisition;
            }
        }

        [SMTransitionHandler("Done")]
        private void Done_OnNextSetPointEvent(NextSetPointEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In Done: Handling " + ev.GetType().Name, _name);
            lock (_synchRoot)
            {
                _currentState = MeasState.SetPointArm;
            }
        }

        [SMTransitionHandler("Done")]
        private void Done_OnNextMeasContinuousEvent(NextMeasContinuousEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In Done: Handling " + ev.GetType().Name, _name);
            // MrfLock is held while validity is set and MeasReadFetchCompleted runs, so waiters
            // see both together. MeasureCompleted is raised after the lock is released.
            lock (MrfLock)
            {
                lock (_synchRoot)
                {
                    // A pending reprocess sends the machine back to ProcessResults. The
                    // measurement stays invalid and neither completion callback is raised.
                    if (_isReprocessPending)
                    {
                        _currentState = MeasState.ProcessResults;
                        return;
                    }
                    else
                    {
                        _currentState = MeasState.Ready;
                        if (_isAcqDone)
                        {
                            _isMeasValid = true;
                        }
                        // After the first continuous pass, averages carry over between set points
                        // unless RepeatMode is on.
                        _isRestarted = false;
                    }
                }
                if (MeasReadFetchCompleted != null && _isAcqDone)
                    MeasReadFetchCompleted();
            }
            if (MeasureCompleted != null && _isAcqDone)
                MeasureCompleted(this, EventArgs.Empty);

            //============================================
            // Turn off the Meas in progress bit in the FBOP status register
            // The SCPI spec calls this "Measuring".
            // We clear the bit here, because although we're in continuous
            //  measurement mode, we're potentially exiting the measurement
            //  in the Read or Fetch calls - and we should clear the 
            //  "Measuring" bit because the measurement is done (at that iteration).
            // Also note that we're clearing before we re-set the bit - this is because
            //  we want to produce a negative-going edge during continuous measurement
            //  mode.  And of course we clear it here first because the register is a 
            //  Negative Transition Register, not A Condition register.
            //============================================
            if (_sweepAndMeasure)
            {
                ClearScpiStatusBit(StatusOperation.Measuring);
            }
            //============================================
            // in continuous mode, we're starting over again (repeating)
            // so set this bit again so we'll see the negative-going
            // edge if the fetch is done in continuous mode.
            //============================================
            if (_sweepAndMeasure)
            {
                SetScpiStatusBit(StatusOperation.Measuring);
            }
        }

        [SMTransitionHandler("Done")]
        private void Done_OnSingleMeasCompleteEvent(SingleMeasCompleteEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In Done: Handling " + ev.GetType().Name, _name);

            lock (MrfLock)
            {
                lock (_synchRoot)
                {
                    // A pending reprocess sends the machine back to ProcessResults instead of
                    // completing to Idle.
                    if (_isReprocessPending)
                    {
                        _currentState = MeasState.ProcessResults;
                        return;
                    }
                    else
                    {
                        _currentState = MeasState.Idle;
                        if (_isAcqDone)
                        {
                            _isMeasValid = true;
                        }
                    }
                }
                if (MeasReadFetchCompleted != null && _isAcqDone)
                    MeasReadFetchCompleted();
            }
            if (MeasureCompleted != null && _isAcqDone)
                MeasureCompleted(this, EventArgs.Empty);

            //============================================
            // Turn off the Meas in progress bit in the FBOP status register
            // The SCPI spec calls this "Measuring".
            //============================================
            if (_sweepAndMeasure)
            {
                ClearScpiStatusBit(StatusOperation.Measuring);
            }
        }

        [SMTransitionHandler("Done")]
        private void Done_OnAbortMeasEvent(AbortMeasEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In Done: Handling " + ev.GetType().Name, _name);

            lock (_synchRoot)
            {
                _currentState = MeasState.Abort;
            }
        }

        [SMStateHandler("Abort", EStateHandlerType.Entry)]
        private void Abort_Entry(StateMachineEvent ev, MeasState oldState)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("TRANSITION: Enter Abort state from " + oldState, _name);
            // Only an abort from Idle is completed here. Every other abort relies on
            // SignalAbortComplete being called elsewhere, or Abort() times out after 180 s.
            if (oldState == MeasState.Idle && !SignalAbortEntryWhenIdle)
            {
                SignalAbortComplete();
            }
            else
            {
                if (EnterAbort != null)
                    EnterAbort.Invoke(this, null);
            }
        }

        [SMStateHandler("Abort", EStateHandlerType.Exit)]
        private void Abort_Exit(StateMachineEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("Exiting from Abort State", _name);
            if (LeaveAbort != null)
                LeaveAbort.Invoke(this, null);
        }

        [SMTransitionHandler("Abort")]
        private void Abort_OnAbortCompleteEvent(AbortCompleteEvent ev)
        {
            if (m_debug.TraceVerbose)
                Trace.WriteLine("In Abort: Handling " + ev.GetType().Name, _name);
            lock (_synchRoot)
            {
                _currentState = MeasState.Idle;
                // Wakes Abort(), which waits on _synchRoot.
                Monitor.Pulse(_synchRoot);
            }
            //============================================
            // Turn off the Meas in progress bit in the FBOP status register
            // The SCPI spec calls this "Measuring".
            //============================================
            if (_sweepAndMeasure)
            {
                ClearScpiStatusBit(StatusOperation.Measuring);
            }
        }


        #region UnhandledEvent
        /// <summary>
        /// In Abort every unhandled event is dropped. In Idle every unhandled event is dropped
        /// silently, not just aborts. In other states late completion, initiate and reprocess
        /// events are dropped, and anything else throws UnhandledEventException.
        /// </summary>
        protected override void OnSMEventDefault(StateMachineEvent ev)
        {
            //Update Rules : assemble following in an AND condition for this case

            if (_currentState == MeasState.Abort)
            {
                // Update Rule:
                // If we just got an ActeptorComplete Event, then
                // this means that the StateMachine got pushed into
                // the Aborting state.  But right away, the acquisition got
                // completed anyway, so by the time the first abort event
                // was handled, the state machine moved on, and pushed the
                // ReadFetch State into place.  We need to drop the 2 "late"
                // events, or else they will be generated without a null
                // Acceptor pointer.
                if (ev is SetupCompleteEvent)
                {
                    Trace.WriteLineIf(m_debug.TraceInfo, "Received SetupCompleteEvent in Abort state - ignoring it.",
                                      _name);
                }
                else if (ev is BeginAcquisitionEvent)
                {
                    Trace.WriteLineIf(m_debug.TraceInfo, "Received BeginAcquisitionEvent in Abort state - ignoring it.",
                                      _name);
                }
                else if (ev is SetPointEvent)
                {
                    Trace.WriteLineIf(m_debug.TraceInfo, "Received SetPointEvent in Abort state - ignoring it.",
                                      _name);
                }
                else if (ev is AcquisitionCompleteEvent)
                {
                    Trace.WriteLineIf(m_debug.TraceInfo,
                                      "Received AcquisitionCompleteEvent in Abort state - ignoring it.", _name);
                }
                else if (ev is ProcResultsCompleteEvent)
                {
                    Trace.WriteLineIf(m_debug.TraceInfo,
                                      "Received ProcResultsCompleteEvent in Abort state - ignoring it.", _name);
                }
                    //  Also we ignore extra aborts during the Abort state
                else if (ev is AbortMeasEvent)
                {
                    Trace.WriteLineIf(m_debug.TraceInfo, "Received AbortMeasEvent in Abort state - ignoring it.",
                                      _name);
                }
                else
                {
                    Trace.WriteLineIf(m_debug.TraceInfo,
                        String.Format("Received AbortMeasEvent in {0} state - ignoring it.", CurStateStr()), _name);
                }
            }

            else if (_currentState == MeasState.Idle)
            {
                // Update Rule:
                // More aborts may occur bacause we can get an abortEvent several times 
                // since Flm doesn't depend on Mrfs state. 
                // We must drop them.
                if (ev is AbortMeasEvent)
                {
                    Trace.WriteLineIf(m_debug.TraceInfo, "Received AbortMeasEvent in Idle state - ignoring it.",
                                      _name);
                }
            }

            else if (ev is AcquisitionCompleteEvent)
            {
                //Update Rule:
                // Acquisition complete event comes from another thread,
                // so by the time the ACQ complete comes in, 
                // the state machine might've moved on so we
                // need to just drop the event when this happens
                if (m_debug.TraceInfo)
                    Trace.WriteLine("Received AcquisitionCompleteEvent in " + CurStateStr() + " state - ignoring it.",
                                    _name + "." + Thread.CurrentThread.Name);
            }
            else if (ev is ProcResultsCompleteEvent)
            {
                if (m_debug.TraceInfo)
                    Trace.WriteLine("Received ProcResultsCompleteEvent in " + CurStateStr() + " state - ignoring it.",
                                    _name + "." + Thread.CurrentThread.Name);
            }
            else if (ev is InitiateMeasEvent)
            {
                // Don't worry about super quick 2nd init event
                if (m_debug.TraceInfo)
                    Trace.WriteLine("Received InitiateMeasEvent in " + CurStateStr() + " state - ignoring it." ,
                                    _name + "." + Thread.CurrentThread.Name);
            }
            else if (ev is ReprocessEvent)
            {
                if (m_debug.TraceInfo)
                    Trace.WriteLine(String.Format("Received InitiateMeasEvent in {0} state - ignoring it.", 
                        CurStateStr()), _name + "." + Thread.CurrentThread.Name);
            }
            else
            {
                // Unhandled event encountered.  Throw.
                string eventStr = ev.ToString();
                // A nested type's name reads like "Ns.MeasStateMachine+NextAvgEvent" and is cut to
                // "NextAvgEvent". Without a '+', LastIndexOf gives -1 and nothing is removed.
                eventStr = eventStr.Remove(0, 1 + eventStr.LastIndexOf('+'));
                string msg = string.Format("Unhandled event {0} received in {1} state", eventStr, _currentState);
                Trace.WriteLine(msg, _name);
                throw new UnhandledEventException(msg);
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Status bit changes are skipped when no message service is available.
        /// </summary>
        private void SetScpiStatusBit(StatusBit bit)
        {
            if ( _msgService != null )
                _msgService.SetStatusBit( bit );
        }

        private void ClearScpiStatusBit(StatusBit bit)
        {
            if ( _msgService != null )
                _msgService.ClearStatusBit( bit );
        }

    	#endregion // Instance Methods

        /// <summary>
        /// Name of this instance.
        /// </summary>
        private readonly string _name = "MeasSM";
        /// <summary>
        /// Set on the first completed acquisition and cleared only in MeasOff_Entry.
        /// </summary>
        private volatile bool _isAcqDone;
	    /// <summary>
        /// For Reprocessing Measurement
	    /// </summary>
        private volatile bool _isReprocessPending;

	    // Note, enums are Sequenced and should not be moved around randomly
		// otherwise old serialized measurements might get messedup!
		public enum MeasState : int
        {
            MeasOff,
            Idle,
            Setup,
            Ready,
            SetPointArm,
            Acquisition,
            ProcessResults,
            Done,
            Abort
        }

        private class NextAvgEvent : StateMachineEvent {}
        private class NextSetPointEvent : StateMachineEvent {}
        private class NextMeasContinuousEvent : StateMachineEvent { }
        private class SingleMeasCompleteEvent : StateMachineEvent { }

        // Extern Interface to fire events to UI State Machine (MeasMode)
        internal Action MeasReadFetchCompleted;
        private readonly IMessageService _msgService;

        /// <summary>Constructor.</summary>
        /// <param name="parent">context class, held to provide access to the measurement</param>
        /// <param name="msgsvc">message service used for the SCPI status bits</param>
        public MeasStateMachine( Agilent.SA.Application.IMeasurement parent, IMessageService msgsvc)
        {
            // Created first, because IsMeasValid and the Signal methods lock on it.
            MrfLock = new object();
			_parent = parent;
            
			_currentState = MeasState.MeasOff;
    		
            // For example, a parent named "ACP" gives "ACP_SM". A null name keeps "MeasSM".
            if (parent.Name != null)
			{
                _name = parent.Name + "_SM";
            }

            if (msgsvc == null)
            {
                // A null service is resolved from InstrumentServiceProvider, which is always the
                // path for the single-argument constructor.
                _msgService = InstrumentServiceProvider.GetService<IMessageService>();
            }
            else
            {
                _msgService = msgsvc;
            }
        }
    }
}
