/*
 * Drives a measurement through its state machine: the machine's Enter events run the derived hooks
 * OnSetup, OnAcquisition, OnProcessResults and OnAbort through RunStep, which signals the matching
 * completion or, on failure, an abort. The public control methods record LastControlEvent and
 * signal the state machine, and several of them do nothing until Start has started it. RunStep and
 * OnMeasureCompleted count failed steps and completed measurements under _completedLock and pulse
 * it, and WaitMeasureDone waits on that same monitor. Parameters such as averaging and continuous
 * mode live in DataDictionary and are copied into the state machine by SyncStateMachineSettings.
 * Trace queries go through the GetTraceData override, and a missing trace becomes a
 * settings-conflict instrument error.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Threading;

using Agilent.Common.MemoryManager;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.Serialize;
using Agilent.SA.StateMachine;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Common.DR;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.AppCommon;
using Keysight.SA.Data;

namespace Agilent.SA.Application
{
    /// <summary>
    /// Base class of measurements: the measurement's data dictionary (nested in its application's), its dependency
    /// resolver, its SCPI and view adapter, and the measurement state machine that runs setup, acquisition and
    /// result processing through the hooks a derived measurement implements.
    /// </summary>
    public abstract class MeasurementBase : IMeasurement
    {
        #region Fields

        /// <summary>
        /// Static, so one switch is shared by every measurement instance.
        /// </summary>
        protected internal static TraceSwitch _debug = new DiagTraceSwitch("Meas", "Measurement");

        private readonly IApplication _parent;
        private readonly MeasStateMachine _stateMachine;
        /// <summary>
        /// GetArrayManager reads through this observer, and SetArrayManager writes into the
        /// provider that the constructor attaches to it.
        /// </summary>
        private readonly ArrayManagerObserver _arrayManagerObserver = new ArrayManagerObserver();
        private readonly ArrayManagerProvider _arrayManagerProvider = new ArrayManagerProvider();
        /// <summary>
        /// Guards _acquisitionsCompleted and _stepsFailed and is the monitor WaitMeasureDone sleeps
        /// on, so every change to either counter must pulse it.
        /// </summary>
        private readonly object _completedLock = new object();
        /// <summary>
        /// The last non-abort step RunStep ran, handed to OnAbort; it stays MeasOff until the first
        /// step runs.
        /// </summary>
        private MeasStateMachine.MeasState _lastState = MeasStateMachine.MeasState.MeasOff;
        private DataSerializerDictionary _dataSerializers;
        /// <summary>
        /// Incremented under _completedLock but read without it through Interlocked.Read in
        /// AcquisitionsCompleted.
        /// </summary>
        private long _acquisitionsCompleted;
        private long _acquisitionsAborted;
        /// <summary>
        /// Only counted, never reset; WaitMeasureDone compares its sum with _acquisitionsCompleted
        /// against a baseline.
        /// </summary>
        private long _stepsFailed;
        /// <summary>
        /// Set once by Start after StartStateMachine, so the machine is started only on the first
        /// Start.
        /// </summary>
        private bool _started;

        #endregion

        #region Inheritance

        protected MeasurementBase(string name, IApplication parent, bool useStandardPhysicsLocks, Xsa.Measurement.Core.IMeasConfig measConfig)
        {
            // All three names start equal; a derived constructor can change them afterwards, but
            // SetMeasurementInfo has already run with these values.
            Name = name;
            ScpiName = name;
            DisplayName = name;
            _parent = parent;
            UseStandardPhysicsLocks = useStandardPhysicsLocks;
            MeasConfig = measConfig;
            RestartDataCollection = new ArrayList();

            DataDictionary = new DataDictionary(name);
            // The configuration is also reachable by key from the dictionary, not only through
            // MeasConfig.
            DataDictionary.Add("MeasConfig", measConfig);
            // ScpiExtender must exist before the factory manager, which takes it along with
            // DataDictionary.
            ScpiExtender = new ScpiExtender();
            using (StateFactoryManager stateFactoryMgr = new StateFactoryManager(DataDictionary, ScpiExtender))
            {
                stateFactoryMgr.Add(new MeasBaseStateFactory(name), true);
            }

            DependencyResolver = new DependencyResolver();
            // The resolver takes DataObject.SyncRoot as its state lock, so resolution and code
            // locking that root exclude each other.
            DependencyResolver.StateLock = DataObject.SyncRoot;

            _arrayManagerObserver.AddParentArrayManagerProvider(_arrayManagerProvider);

            // Handlers are attached here, before Start can start the machine, so no Enter event
            // finds them missing.
            _stateMachine = new MeasStateMachine(this);
            _stateMachine.EnterSetup += (s, e) => RunStep(OnSetup, _stateMachine.SignalSetupComplete, MeasStateMachine.MeasState.Setup);
            _stateMachine.EnterAcquisition += (s, e) => RunStep(OnAcquisition, _stateMachine.SignalAcquisitionComplete, MeasStateMachine.MeasState.Acquisition);
            _stateMachine.EnterProcessResults += (s, e) => RunStep(OnProcessResults, _stateMachine.SignalProcResultsComplete, MeasStateMachine.MeasState.ProcessResults);
            // The abort is counted before its step runs, so AcquisitionsAborted grows even when
            // OnAbort throws.
            _stateMachine.EnterAbort += (s, e) =>
            {
                Interlocked.Increment(ref _acquisitionsAborted);
                // OnAbort gets the step that was running; after a failed acquisition that is
                // Acquisition, because RunStep records the state even on failure.
                RunStep(() => OnAbort(_lastState), _stateMachine.SignalAbortComplete, MeasStateMachine.MeasState.Abort);
            };
            _stateMachine.MeasureCompleted += OnMeasureCompleted;
            // The machine's counter is clamped to the parameter's maximum: with MaxValue 100, a
            // counter of 105 shows as 100.
            _stateMachine.AverageCounterChanged += (s, e) => AverageCounter.Value = Math.Min(_stateMachine.AverageCounter, AverageCounter.MaxValue);

            // A virtual call from the constructor: an override runs before the derived constructor
            // body, so it must not rely on fields that body sets.
            SetMeasurementInfo();
            ViewAdapter = new MeasurementViewAdapter(this);
        }

        /// <summary>
        /// Runs one step of the measurement on the state machine's thread, then signals it complete. A step that throws
        /// posts its error and aborts the measurement instead; a failed abort step still completes the abort. A thread abort
        /// ends the thread and is no failure of the step.
        /// </summary>
        private void RunStep(Action step, Action complete, MeasStateMachine.MeasState state)
        {
            bool failed = false;
            try
            {
                step();
            }
            catch (Exception e) when (!(e is ThreadAbortException))
            {
                AssertUtil.DebugAssert("MeasurementBase." + state, false, "Measurement step failed", e.Message, e);
                // An abort step that throws is not marked failed, so the abort is still signalled
                // complete and cannot loop into another abort.
                failed = state != MeasStateMachine.MeasState.Abort;
                // An InstrumentException keeps its own SCPI status number; any other exception is
                // reported as an execution error.
                Keysight.Ccl.Api.InstrumentException error = e as Keysight.Ccl.Api.InstrumentException;
                IMessageService messages = InstrumentServiceProvider.GetService<IMessageService>();
                // Without a message service the failure is reported only through the debug assert.
                if (messages != null)
                {
                    messages.PostErrorMsg(error != null ? error.StatusNumber : Keysight.Ccl.Api.ScpiStatusNumber.ExecutionError, e.Message);
                }
            }
            finally
            {
                // Abort leaves _lastState as it was, so a later OnAbort still sees the last real
                // step.
                if (state != MeasStateMachine.MeasState.Abort)
                {
                    _lastState = state;
                }
                // A failed step never signals its completion; the machine is sent an abort
                // instead.
                if (failed)
                {
                    _stateMachine.SignalAbortMeas();
                    lock (_completedLock)
                    {
                        // Counting and pulsing the failure wakes a continuous-mode
                        // WaitMeasureDone, so it does not wait for a completion that will not
                        // come.
                        _stepsFailed++;
                        Monitor.PulseAll(_completedLock);
                    }
                }
                else
                {
                    complete();
                }
            }
        }

        /// <summary>
        /// Runs when the state machine reports a finished measurement; counts it and wakes every
        /// WaitMeasureDone waiter.
        /// </summary>
        private void OnMeasureCompleted(object sender, EventArgs e)
        {
            lock (_completedLock)
            {
                _acquisitionsCompleted++;
                Monitor.PulseAll(_completedLock);
            }
        }

        /// <summary>Configures the hardware for the measurement.</summary>
        protected abstract void OnSetup();

        /// <summary>Acquires the measurement's data.</summary>
        protected abstract void OnAcquisition();

        /// <summary>Computes the results from the acquired data.</summary>
        protected abstract void OnProcessResults();

        /// <summary>Stops what the measurement was doing in the given state.</summary>
        protected abstract void OnAbort(MeasStateMachine.MeasState lastState);

        /// <summary>Sets MeasurementInfo: the measurement's views and results.</summary>
        protected virtual void SetMeasurementInfo()
        {
            // Called from the constructor, where Name and DisplayName are both still the
            // constructor's name.
            MeasurementInfo = MeasurementInfo.CreateDefaultMeasInfo(Name, DisplayName);
        }

        #endregion

        #region Properties

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string ScpiName { get; set; }
        public string[] ScpiAliasNames { get; protected set; }
        public IApplication ParentApplication { get { return _parent; } }
        public IDataDictionary DataDictionary { get; private set; }
        public DependencyResolver DependencyResolver { get; private set; }
        public ScpiExtender ScpiExtender { get; set; }
        public MeasurementViewAdapter ViewAdapter { get; private set; }
        public MeasurementInfo MeasurementInfo { get; protected set; }
        public Xsa.Measurement.Core.IMeasConfig MeasConfig { get; private set; }
        public bool UseStandardPhysicsLocks { get; private set; }
        public bool IsRemoteMeasurement { get; set; }
        public ArrayList RestartDataCollection { get; set; }
        public EventHandler RemoteMeasurementControlEventHandler { get; protected set; }
        public bool PrepareResourcesBaseMethodCalled { get; set; }
        public bool ReleaseResourcesBaseMethodCalled { get; set; }
        public bool IsPrepared { get; private set; }
        public virtual bool ShowWaitforTriggerWarning { get { return false; } }
        public virtual int WaitforTriggerWarningDelay { get { return 0; } }

        /// <summary>
        /// The interface sees the same object as the concrete MeasurementInfo property.
        /// </summary>
        IMeasurementInfo IMeasurement.MeasurementInfo
        {
            get { return MeasurementInfo; }
        }

        public Hashtable ScpiTable
        {
            get { return ScpiExtender.ScpiTable; }
        }

        /// <summary>The status bits the measurement publishes; set by the derived measurement.</summary>
        protected IMeasurementStatusBitsManager StatusBitsManager { get; set; }

        protected MeasStateMachine StateMachine
        {
            get { return _stateMachine; }
        }

        /// <summary>True when this is the current measurement of the selected application.</summary>
        public bool IsActive
        {
            // False for a measurement without a parent, and for one that is current in an
            // application that is not selected.
            get { return _parent != null && _parent.IsSelected && _parent.CurrentMeasurement == this; }
        }

        /// <summary>
        /// These parameters are looked up by key on every access, not cached; the keys must match
        /// what the registered state factories add.
        /// </summary>
        public IBooleanParameter AverageState { get { return DataDictionary.SafeGet<IBooleanParameter>("Average State"); } }
        public IExpRepeatParameter AverageMode { get { return DataDictionary.SafeGet<IExpRepeatParameter>("Average Mode"); } }
        public IIntParameter AverageNumber { get { return DataDictionary.SafeGet<IIntParameter>("Average Number"); } }
        public IIntParameter AverageCounter { get { return DataDictionary.SafeGet<IIntParameter>("Average Counter"); } }
        public IIntParameter NumSetPoints { get { return DataDictionary.SafeGet<IIntParameter>("Number of Set Points"); } }
        public IIntParameter SetPointCounter { get { return DataDictionary.SafeGet<IIntParameter>("Set Point Counter"); } }
        public IBooleanParameter ContinuousMode { get { return DataDictionary.SafeGet<IBooleanParameter>("Continuous Mode"); } }
        public IBooleanParameter IsPausing { get { return DataDictionary.SafeGet<IBooleanParameter>("m_isPausing"); } }
        public IBooleanParameter IsDirty { get { return DataDictionary.SafeGet<IBooleanParameter>("IsDirty"); } }

        public bool MeasResultReady
        {
            get { return DataDictionary.SafeGetValue<bool>("MeasResultsReady"); }
        }

        /// <summary>
        /// Reads and writes the "CounterSurpassed" boolean parameter in the dictionary.
        /// </summary>
        public bool IsCounterSurpassed
        {
            get { return DataDictionary.SafeGetValue<bool>("CounterSurpassed"); }
            set
            {
                IBooleanParameter surpassed = DataDictionary.SafeGet<IBooleanParameter>("CounterSurpassed");
                // Computed before the write: the event fires only on a false-to-true change, so
                // setting true twice raises it once, and setting false re-arms it.
                bool raise = value && !surpassed.Value;
                surpassed.Value = value;
                if (raise && CounterSurpassed != null)
                {
                    CounterSurpassed(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler CounterSurpassed;

        #endregion

        #region IMeasStateMachine

        public bool RestartPending { get { return _stateMachine.RestartPending; } }
        public long AcquisitionsCompleted { get { return Interlocked.Read(ref _acquisitionsCompleted); } }
        public long AcquisitionsAborted { get { return Interlocked.Read(ref _acquisitionsAborted); } }
        public string MeasState { get { return _stateMachine.CurStateStr(); } }
        public MeasControlEv LastControlEvent { get; private set; }

        #endregion

        #region Measurement control

        /// <summary>Opens the measurement: its state machine runs and, in continuous mode, measures.</summary>
        public virtual void Start()
        {
            // StartStateMachine is called at most once; later Starts only resync settings and
            // reopen if the measurement is off.
            if (!_started)
            {
                _stateMachine.StartStateMachine();
                _started = true;
            }
            // Settings are pushed on every Start so an open measurement picks up parameter
            // changes.
            SyncStateMachineSettings();
            // An already open measurement is not reopened.
            if (_stateMachine.CurState == MeasStateMachine.MeasState.MeasOff)
            {
                LastControlEvent = MeasControlEv.OpenMeas;
                _stateMachine.SignalOpenMeas();
            }
        }

        /// <summary>Aborts what is running and closes the measurement.</summary>
        public virtual void Stop()
        {
            // Nothing is sent when the machine was never started or is already off.
            if (_started && _stateMachine.CurState != MeasStateMachine.MeasState.MeasOff)
            {
                LastControlEvent = MeasControlEv.CloseMeas;
                _stateMachine.CloseMeas();
            }
        }

        public virtual void Exit()
        {
            Stop();
        }

        /// <summary>Aborts the measurement and waits until the abort is complete.</summary>
        public virtual void Abort()
        {
            if (_started)
            {
                LastControlEvent = MeasControlEv.AbortMeas;
                _stateMachine.Abort();
                // Waits at most 5000 ms and ignores the result, so Abort can return while the
                // machine is still in Abort.
                SpinWait.SpinUntil(() => _stateMachine.CurState != MeasStateMachine.MeasState.Abort, 5000);
            }
        }

        public void AbortAndRestart()
        {
            AbortAndRestart(false);
        }

        /// <summary>Aborts a running measurement and starts it again; forceRestart starts an idle one too.</summary>
        public virtual void AbortAndRestart(bool forceRestart)
        {
            // An off or never-started measurement is left alone even when forceRestart is true.
            if (_started && _stateMachine.CurState != MeasStateMachine.MeasState.MeasOff)
            {
                LastControlEvent = MeasControlEv.AbortMeas;
                _stateMachine.SignalAbortAndRestart(forceRestart);
            }
        }

        public virtual void InitiateMeasurement()
        {
            if (_started && _stateMachine.CurState != MeasStateMachine.MeasState.MeasOff)
            {
                LastControlEvent = MeasControlEv.InitiateMeas;
                // Settings are synced first so the new averaging and continuous values apply to
                // this measurement.
                SyncStateMachineSettings();
                _stateMachine.SignalInitiateMeas();
            }
        }

        public bool IsIdle()
        {
            return _stateMachine.IsIdle;
        }

        public bool IsOff()
        {
            return _stateMachine.CurState == MeasStateMachine.MeasState.MeasOff;
        }

        public void WaitMeasureDone()
        {
            WaitMeasureDone(Timeout.Infinite);
        }

        /// <summary>
        /// Waits until a single measurement is idle again, or, in continuous mode, until the measurement in
        /// progress completes or fails. False on timeout.
        /// </summary>
        public bool WaitMeasureDone(int msTimeout)
        {
            // Nothing to wait for when never started or off, so this counts as done.
            if (!_started || IsOff())
            {
                return true;
            }
            Stopwatch watch = Stopwatch.StartNew();
            lock (_completedLock)
            {
                // Baseline taken under the lock, so a completion or failure that happens after
                // this line is always seen.
                long completed = _acquisitionsCompleted + _stepsFailed;
                while (true)
                {
                    // In continuous mode any completion or failure after the call ends the wait;
                    // otherwise only an idle machine does.
                    if (_stateMachine.ContinuousMode ? _acquisitionsCompleted + _stepsFailed > completed : _stateMachine.IsIdle)
                    {
                        return true;
                    }
                    // Waits in slices of at most 50 ms so the idle check is polled even without a
                    // pulse; with msTimeout 120 it waits about 50, 50 and 20 ms, then the
                    // remainder is 0 and it returns false.
                    int wait = msTimeout == Timeout.Infinite ? 50 : (int)Math.Min(50, msTimeout - watch.ElapsedMilliseconds);
                    if (wait <= 0)
                    {
                        return false;
                    }
                    Monitor.Wait(_completedLock, wait);
                }
            }
        }

        public virtual void ContModeChange(bool contMode)
        {
            _stateMachine.ContinuousMode = contMode;
            // Turning continuous mode on while the started machine is idle starts a measurement at
            // once.
            if (contMode && _started && _stateMachine.IsIdleState)
            {
                _stateMachine.SignalInitiateMeas();
            }
        }

        public virtual void Pause()
        {
            _stateMachine.Pause();
            // The IsPausing parameter mirrors the pause for the rest of the application.
            IsPausing.Value = true;
        }

        public virtual void Resume()
        {
            _stateMachine.Resume();
            IsPausing.Value = false;
        }

        public bool WaitOnPauseCompleted()
        {
            // Returns true at once without waiting for anything.
            return true;
        }

        /// <summary>Hands the measurement's averaging and continuous settings to the state machine.</summary>
        private void SyncStateMachineSettings()
        {
            // A missing Continuous Mode parameter counts as single mode.
            _stateMachine.ContinuousMode = ContinuousMode != null && ContinuousMode.Value;
            _stateMachine.AverageState = AverageState.Value;
            _stateMachine.AverageNumber = AverageNumber.Value;
            // Repeat averaging only when the mode is Repeat; every other value clears RepeatMode.
            _stateMachine.RepeatMode = AverageMode.Value == ExpRepeatParameter.ExpRepeat.Repeat;
            // At least one set point is used: a NumSetPoints of 0 or less gives 1.
            _stateMachine.SetPointNumber = Math.Max(1, NumSetPoints.Value);
        }

        /// <summary>Sets every Auto switch of the measurement on, unless the option is None.</summary>
        public virtual void DoAutoCouple(CoupleType option)
        {
            // Every option except None is handled the same way.
            if (option == CoupleType.None)
            {
                return;
            }
            foreach (DictionaryEntry entry in DataDictionary)
            {
                IBooleanParameter auto = entry.Value as IBooleanParameter;
                // Only enabled boolean parameters whose key ends with "Auto" (ordinal,
                // case-sensitive) are switched on; the key is cast to string, so every key must be
                // a string.
                if (auto != null && auto.Enabled && ((string)entry.Key).EndsWith("Auto", StringComparison.Ordinal))
                {
                    auto.Value = true;
                }
            }
        }

        #endregion

        #region Resources, events, resolve

        public virtual void PrepareResources()
        {
            // The flags record that this base method ran, so a caller can check that an override
            // called it.
            PrepareResourcesBaseMethodCalled = true;
            IsPrepared = true;
        }

        public virtual void ReleaseResources()
        {
            ReleaseResourcesBaseMethodCalled = true;
            IsPrepared = false;
        }

        public virtual void PrepareArraysAfterSwitch()
        {
            _arrayManagerProvider.RaiseAllocateArraySegmentsEvent(true);
        }

        public virtual void SetupSystemParamsStepRpgProviders()
        {
        }

        public virtual void PostInitialize()
        {
        }

        public virtual void ConnectEvents()
        {
        }

        public virtual void DisconnectEvents()
        {
        }

        public virtual void PresetAutoFilenameInfo()
        {
        }

        public virtual void SwappedIn()
        {
        }

        public virtual void CheckInputOutput()
        {
        }

        public void Resolve()
        {
            // Resolves with the MaintainingDependency kind of resolution.
            DependencyResolver.Resolve(DependencyResolveType.MaintainingDependency);
        }

        public void DeferResolve()
        {
            DependencyResolver.DeferResolve();
        }

        public bool IsDeferResolve()
        {
            return DependencyResolver.IsDeferResolve;
        }

        public ArrayManager<T> GetArrayManager<T>()
        {
            return _arrayManagerObserver.GetArrayManager<T>();
        }

        public void SetArrayManager(ArrayManager<float> newArrManFloat, ArrayManager<double> newArrManDouble)
        {
            _arrayManagerProvider.SetArrayManager(newArrManFloat, newArrManDouble);
        }

        #endregion

        #region Status bits

        public virtual void ClearSetStatusBits()
        {
            if (StatusBitsManager != null)
            {
                StatusBitsManager.ClearSetMessages();
            }
        }

        public virtual void ForceClearAllStatusBits()
        {
            if (StatusBitsManager != null)
            {
                StatusBitsManager.ClearStateMessage();
            }
        }

        #endregion

        #region Preset, save and recall

        public void Preset()
        {
            Preset(SaveRecallType.Preset);
        }

        public virtual void Preset(SaveRecallType type)
        {
            ((ISaveRecallable)DataDictionary).PresetDataObjects(type);
        }

        public virtual void SavingState(Hashtable data)
        {
        }

        public virtual void RecallingState(Hashtable data)
        {
        }

        /// <summary>
        /// srfype selects which data collection GetDataCollection returns for saving.
        /// </summary>
        public void SaveState(int srfype, string path, FileType ftype)
        {
            SerializeService.Save(DataDictionary.GetDataCollection(srfype), path, ftype);
        }

        public void RecallState(string stateFile)
        {
            // The file is read before resolution is deferred, so a failed read leaves the resolver
            // untouched.
            Hashtable data = SerializeService.Recall(stateFile);
            // Values are set under deferred resolution and resolved once in finally, even when
            // SetDataCollection throws.
            DeferResolve();
            try
            {
                DataDictionary.SetDataCollection(data);
            }
            finally
            {
                Resolve();
            }
        }

        public DataSerializerDictionary DataSerializers
        {
            // Created on first access.
            get { return _dataSerializers ?? (_dataSerializers = new DataSerializerDictionary()); }
        }

        public IDataSerializer FindDataSerializer(DataContainerType type)
        {
            // Null when no serializer is registered for the type.
            return DataSerializers.Contains(type) ? DataSerializers[type] : null;
        }

        #endregion

        #region Results

        /// <summary>The results as comma-separated values.</summary>
        public virtual string GetResults()
        {
            return string.Empty;
        }

        public virtual SortedList GetResultsList()
        {
            return new SortedList();
        }

        /// <summary>The values of trace n, and in x the x-axis value (frequency, time) of each of their points as the
        /// sweep that measured them had it; null when the measurement has no such trace.</summary>
        protected virtual double[] GetTraceData(int index, out Func<int, double> x)
        {
            // The default maps each point index to itself and returns null, so every trace query
            // fails until a derived measurement overrides this.
            x = point => point;
            return null;
        }

        private double[] TraceData(int index, out Func<int, double> x)
        {
            double[] data = GetTraceData(index, out x);
            if (data == null)
            {
                // The message reads "Settings conflict;No trace " followed by the requested index.
                throw new Keysight.Ccl.Api.InstrumentException(Keysight.Ccl.Api.ScpiStatusNumber.SettingsConflict,
                    "Settings conflict;No trace " + index);
            }
            return data;
        }

        public ListValue GetCalcDataTrace(int index)
        {
            Func<int, double> x;
            return new ListValue(TraceData(index, out x));
        }

        public ListValue GetCalcDataCompTrace(int index, CalcDataCompressType compType, double soffset, double length, double roffset, int rlimit)
        {
            Func<int, double> x;
            double[] data = TraceData(index, out x);
            // The whole trace is passed, with its length, to the compression routine.
            return new ListValue(CalcCompPeakMethod.ExecCompress(compType, soffset, length, roffset, rlimit, data, data.Length, 1.0, false));
        }

        /// <summary>The peaks of trace n: their count, then amplitude and x-axis value of each.</summary>
        public ListValue GetCalcDataPeakTrace(int index, double threshold, double excursion, CalcDataPeakType peakType, CalcDataPeakLineType lineType)
        {
            Func<int, double> x;
            double[] data = TraceData(index, out x);
            double[] peaks = CalcCompPeakMethod.ExecPeaks(threshold, excursion, peakType, data, data.Length, 1.0, false);
            // Slots 2, 4, 6 and so on hold point indices; each becomes its x-axis value, so {2,
            // -10, 37, -20, 80} turns 37 and 80 into x(37) and x(80).
            for (int i = 2; i < peaks.Length; i += 2)
            {
                peaks[i] = x((int)peaks[i]);
            }
            return new ListValue(peaks);
        }

        #endregion

        public virtual void AddScpi(ScpiTree tree)
        {
            // The SCPI commands come from the view adapter.
            ViewAdapter.AddScpi(tree);
        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Stops the state machine only if it was started, waiting up to 1000 ms; with
            // disposing false nothing is done.
            if (disposing && _started)
            {
                _stateMachine.StopStateMachine(1000);
            }
        }

        #endregion

        public override string ToString()
        {
            return Name;
        }
    }
}
