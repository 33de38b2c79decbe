/*
 * Hosts a set of measurements keyed by name and manages which one is current: a switch stops,
 * exits and releases the outgoing measurement, then prepares it, wires state sharing and starts
 * the incoming one when the application is selected. Start, Stop, preset and state recall run
 * under one control lock. They bracket their work with the dependency resolvers' defer and resolve
 * calls and with copies between application and global shared parameters. The class builds the
 * application's SCPI commands, including the CONFigure, INITiate and FORMat nodes, and maps format
 * settings onto the list-query output. Power-on persistent parameters are watched and saved from a
 * background thread that merges bursts of changes into one write.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

using Agilent.Common.MemoryManager;
using Agilent.Physics;
using Agilent.SA.AppCommon;
using Agilent.SA.Application;
using Agilent.SA.Application.ResourceCatalog.files.Common;
using Agilent.SA.Instrument.Shared;
using Agilent.SA.Instrument.Shared.Utils;
using Agilent.SA.MAC;
using Agilent.SA.MacUtilities;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Serialize;
using Agilent.SA.SystemInternal;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Agilent.SA.WindowsAPI;
using Agilent.SASCPIShared.CdfExtensions;
using Common.DR;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;
using Keysight.SA.AppCommon;
using Keysight.SA.Data;
using Keysight.SA.Data.CdfExtensions;
using Keysight.SA.InstConfInterfaces;
using Keysight.SA.Utilities;
using StringParameter = Keysight.Ccl.Api.UI.Scpi.StringParameter;


namespace Agilent.SA.Application
{
    ///<summary>
    ///ApplicationBase class is designed for FSC application developpers who would like
    ///to share similar behaviors with SSA or WLAN application.
    ///Some measurement related behaviors/attributes are defined such as IBW definitation.
    ///ApplicationBase class also provide common class framework which can be used in SCPI Y generation etc.
    ///</summary>
    public class ApplicationBase : DisposableMarshalByRefBase, IApplication, IDataContainer, IDataSerializerContainer, IHostedApplication
    {
        /// <summary>
        /// Gates every info-level Trace.WriteLineIf call in this class; DebugSwitch hands the same
        /// switch to derived applications.
        /// </summary>
        private static TraceSwitch _traceSwitch = new DiagTraceSwitch("Application", "ApplicationBase");
        /// <summary>
        /// TraceSwitch for applications.
        /// This switch can be controlled by setting environment variable.
        /// The name of the evnironment variable must be "Xsa.Core.Trace.Application".
        /// </summary>
        protected internal static TraceSwitch DebugSwitch { get { return _traceSwitch; } }

        /// <summary>
        /// The registration lets a static reset run StaticReset, which puts _anyAppLoaded back to
        /// false. IncludeSourcePreset then again treats the next preset as the very first one in
        /// the process.
        /// </summary>
        static ApplicationBase()
        {
            // Call the following method to connect with SystemApplcation static reset handler for unit tests
            Agilent.SA.InstInterfaces.StaticResetHandler.Register(typeof(ApplicationBase), new Agilent.SA.InstInterfaces.StaticResetDelegate(StaticReset));
        }

        /// <summary>
        /// Clears only _anyAppLoaded; the per-instance fields are not touched by a static reset.
        /// </summary>
        private static void StaticReset()
        {
            _anyAppLoaded = false;
        }

        /// <summary>
        /// Holds the name until ApplicationName or Name is assigned. The constructor creates
        /// DataDictionary with this value, so the dictionary keeps the placeholder name until the
        /// Name setter renames it.
        /// </summary>
        private string _applicationName = "appName";
        /// <summary>
        /// Serializes measurement switches, Start, preset, recall and initiate. Monitor locks are
        /// re-entrant, so the CurrentMeasurement setter can hold this lock and still call Stop and
        /// Start, whose DoStart takes it again on the same thread.
        /// </summary>
        private object _ctrlSynch = new object();
        /// <summary>
        /// Stays -1 until a caller or derived class assigns HelpContext.
        /// </summary>
        private int _helpContext = -1;
        /// <summary>
        /// Guards only _appState and _isStateRecalling. Each property getter or setter takes and
        /// releases it around a single read or write with an infinite timeout.
        /// </summary>
        private ReaderWriterLock _rwlForState = new ReaderWriterLock();
        /// <summary>
        /// Starts as Stopped, so the first Start call goes on to DoStart.
        /// </summary>
        private AppStateType _appState = AppStateType.Stopped;
        /// <summary>
        /// Written to a binary file by SavePrivateData and replaced wholesale by RecallPrivateData,
        /// both only when HasPrivateData is true.
        /// </summary>
        private Hashtable _privateData = new Hashtable();
        /// <summary>
        /// Protects _needSave and _savingActive, which OnPonPersistentChanged and the deferred save
        /// thread both read and write.
        /// </summary>
        protected object _ponSaveLock = new Object();

        /// <summary>
        /// Maps each device type to the data container that holds its data. AddDeviceDataSerializer
        /// fills it, and CopyDevice returns at once while it is empty.
        /// </summary>
        private Dictionary<DeviceDataType, DataContainerType> _deviceDataContainerTypes = new Dictionary<DeviceDataType, DataContainerType>();

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ApplicationBase()
        {
            // May be null; each later use of _remoteManager is guarded by a null check.
            _remoteManager = Agilent.SA.InstInterfaces.InstrumentServiceProvider.GetService<IRemoteConnectionInfoManager>();
            // Handlers registered with this manager (FormatData and ByteOrder in
            // InitializeComponent) are attached only when ConnectEvents calls
            // EventsManager.ConnectEvents.
            EventsManager = new EventConnectionManager(false, false);
            StateSharingManager = new StateSharingManager();
            GlobalStateSharingManager = new Xsa.Measurement.Core.GlobalStateSharingManager(this);
            // Name still returns the placeholder here, so the dictionary is renamed later through
            // the Name setter once the real name is known.
            DataDictionary = new DataDictionary(Name);

            // Must follow the creation of EventsManager and DataDictionary. InitializeComponent
            // fills the dictionary through a state factory, reads parameters from it and registers
            // handlers with EventsManager.
            InitializeComponent();

            // Read once; later changes to the configuration are not reflected in IsStandalone.
            IsStandalone = XsaConfigUtil.IsStandalone;

            // ContinuousMode is only assigned inside InitializeComponent, so this subscription has
            // to come after that call.
            ContinuousMode.ValueChanged += new EventHandler(contModeChanged);

            _measurementContainer = new Dictionary<string, IMeasurement>();
            _sharingTable = new Hashtable();

            // Application-level resolver. DependencyResolve and DependencyDeferResolve call it
            // first and then each MeasurementBase's own resolver.
            DependencyResolver = new DependencyResolver();

            DependencyResolver.DefaultResolveType = DependencyResolveType.Defer;
            // Shares the global data-object lock, so resolving is serialized with other code that
            // locks DataObject.SyncRoot.
            DependencyResolver.StateLock = Keysight.SA.Data.DataObject.SyncRoot;

            DisabledMeasurements = new ArrayList();

            _timer = InstrumentServiceProvider.GetService<CodeTimer.Timer>();

            ISystemDataService systemDataService = InstrumentServiceProvider.GetService<ISystemDataService>();

            // The system dictionary is shared between applications, so only the first application
            // constructed adds the "ResourceLock" entry; later ones find it already present.
            if (!systemDataService.DataDictionary.Contains("ResourceLock"))
            {
                systemDataService.DataDictionary.Add("ResourceLock", Guid.Empty);
            }

            // The observer registers the provider as its parent. PrepareResources and
            // ReleaseResources act on the provider, and the observer's allocate event is routed to
            // OnAllocateArraySegments.
            _arrManProvider = new ArrayManagerProvider();
            _arrManObserver = new ArrayManagerObserver();
            _arrManObserver.AllocateArraySegments += OnAllocateArraySegments;
            _arrManObserver.AddParentArrayManagerProvider(_arrManProvider);

            _viewAdapter = new ApplicationViewAdapter(this);

            // Null when the system dictionary has no "SequencerState" entry or it is not a
            // BooleanParameter. The CurrentMeasurement setter and SetCurrentMeasurement check for
            // null before reading it.
            _sequencerState = systemDataService.DataDictionary["SequencerState"] as BooleanParameter;

            _sequencer = Agilent.SA.InstInterfaces.InstrumentServiceProvider.GetService<IMultiMeasurementSequencer>();
        }

        /// <summary>
        /// Captured once in the constructor from XsaConfigUtil.IsStandalone.
        /// </summary>
        public bool IsStandalone { get; private set; }

        /// <summary>
        /// To indicate app implements private data collection
        /// </summary>
        [DefaultValue(false)]
        protected bool HasPrivateData { get; set; }

        /// <summary>
        /// Exposes the live table, so a reference taken before RecallPrivateData still points at
        /// the table that call replaced.
        /// </summary>
        protected Hashtable PrivateData { get { return _privateData; } }

        /// <summary>
        /// This object used for locking synchronize method calling about app controlling.
        /// </summary>
        protected object CtrlSynch { get { return _ctrlSynch; } }

        //----properties from Application----

        /// <summary>
        /// HelpContext of the application.
        /// </summary>
        public virtual int HelpContext
        {
            get { return _helpContext; }
            set { _helpContext = value; }
        }

        /// <summary>
        /// Scpi Extender of the application.
        /// </summary>
        [Browsable(false)]
        public ScpiExtender ScpiExtender
        {
            get { return _scpiExtender; }
        }

        /// <summary>
        /// Named of the application.
        /// </summary>
        [Browsable(false)]
        public string ApplicationName
        {
            get
            {
                return _applicationName;
            }

            // Name shares the same backing field, and its setter also renames DataDictionary, so
            // both names stay equal after either setter runs.
            set
            {
                _applicationName = value;
                Name = value;
            }
        }

        /// <summary>
        /// Name of the application in legacy mode.
        /// SSA has three applications:SSA, BASIC, and SPECTUM.
        /// In non-legacy environment, each application has seperated
        /// applicaiton interface, while in legacy environemnt, all of
        /// BASIC, SPECTUM and SSA applications share the same
        /// SSA application interface.
        /// </summary>
        [Browsable(false)]
        public string LegacyApplicationName
        {
            get { return this._applicationLegacyName; }
            set { this._applicationLegacyName = value; }
        }

        /// <summary>
        /// The measurements' resolvers are separate objects; this one only covers the application's
        /// own dependencies.
        /// </summary>
        [Browsable(false)]
        public DependencyResolver DependencyResolver { get; private set; }

        /// <summary>
        /// Its wiring is reconfigured for the current measurement's dictionary on every swap and in
        /// DoStart. After preset and recall it pushes enabled states from the measurement's locals
        /// to the common parameters.
        /// </summary>
        [Browsable(false)]
        public StateSharingManager StateSharingManager { get; private set; }

        /// <summary>
        /// Direction of copying depends on the caller. DoStart copies global to application when
        /// starting from Stopped, DoStop, preset and RecallState copy application to global, and
        /// RecallVirtualViewState copies global to application.
        /// </summary>
        [Browsable(false)]
        public Xsa.Measurement.Core.GlobalStateSharingManager GlobalStateSharingManager { get; private set; }

        /// <summary>
        /// Bound to the "Continuous Mode" parameter; each value change runs contModeChanged, which
        /// forwards the mode to the current measurement and recomputes process priority.
        /// </summary>
        public IBooleanParameter ContinuousMode { get; private set; }

        /// <summary>
        /// Null until AddScpi stores the tree it was given.
        /// </summary>
        public ScpiTree ApplicationTree
        {
            get { return this._scpiTree; }
        }

        [Browsable(false)]
        internal DiagCommands DiagCommands { get; private set; }

        //----event hanlder definations----
        
        /// <summary>
        /// Event raised after the current measurement is swapped to a new measurement, but prior to the
        /// new measurement being started.
        /// </summary>
        public event EventHandler MeasurementSwappedEvent;
        /// <summary>
        /// Raised by ReleaseMeasurement while _currentMeas still refers to the outgoing
        /// measurement.
        /// </summary>
        public event EventHandler MeasurementSwappingEvent;
        /// <summary>
        /// Raised in SetCurrentMeasurement before the outgoing measurement is stopped, and only
        /// when there is one.
        /// </summary>
        public event EventHandler PreMeasurementSwitch;
        /// <summary>
        /// Raised after the incoming measurement has been started, and only when the application is
        /// selected.
        /// </summary>
        public event EventHandler PostMeasurementSwitch;
        /// <summary>
        /// EnableMeasurement raises it only when something was removed; EnableMeasurements,
        /// DisableMeasurements and EnableAllMeasurements raise it even when the list did not
        /// change. Preset clears the list without raising it.
        /// </summary>
        public event EventHandler DisabledMeasurementsChanged;
        /// <summary>
        /// Raised by PresetDataObjects with the SaveRecallType as the sender and null event args;
        /// Presetted follows the same convention.
        /// </summary>
        public event EventHandler Presetting;
        public event EventHandler Presetted;
        /// <summary>
        /// Raised at the end of PresetAtFirstLoading, after the active view has been restored.
        /// </summary>
        public event EventHandler PresetAfterFirstLoadComplete;
        /// <summary>
        /// Raised by InvokeRecallingEvents with the recalled table wrapped in
        /// SaveRecallValuesTableArgs.
        /// </summary>
        public event EventHandler StateRecalling;
        /// <summary>
        /// Raised by RestoreLimits with SerializeService.RecalledInfo as the event args.
        /// </summary>
        public event EventHandler StateRecalled;
        /// <summary>
        /// StateSaving and StateSaved bracket both SaveState overloads that take a dictionary.
        /// </summary>
        public event EventHandler StateSaving;
        public event EventHandler StateSaved;
        /// <summary>
        /// Raised by LoadPonPersistents with null event args.
        /// </summary>
        public event EventHandler PonPersRecalled;
        
        //----REMOTE MEASUREMENT----
        public event ScpiCoupleDelegate ScpiCoupleEv;  // Used for auto coupling

        /// <summary>
        /// Holds the current remote measurement's control handler while it is attached to the
        /// remote connection manager; it is reset to null when that wiring is removed.
        /// </summary>
        public event EventHandler AppMeasControlEventHandler;  // Used to connect MeasurementBase event with IRemoteConnectionInfoManager event.
        
        public List<string> UnlicensedMeasurements { get; set; }

        /// <summary>
        /// Manager of connection request events between an event sender and a database node.
        /// </summary>
        protected EventConnectionManager EventsManager { get; private set; }

        /// <summary>
        /// Flag to indicate if device copy is supported.
        /// </summary>
        protected virtual bool SupportDeviceCopy { get { return false; } }

        #region Base Overrides

        /// <summary>
        /// Disposes and clears every measurement, then detaches the handlers added in the
        /// constructor, InitializeComponent and Initialize. Each detach is null-guarded because
        /// Initialize may never have run. _arrManObserver is dropped whether or not disposing is
        /// true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Trace.WriteLineIf(_traceSwitch.TraceInfo, "ApplicationBase.Dispose(true) called");

                if (this._measurementContainer != null)
                {
                    foreach (KeyValuePair<string, IMeasurement> kvp in this._measurementContainer)
                    {
                        kvp.Value.Dispose();
                    }

                    this._measurementContainer.Clear();
                }

                if (this.ContinuousMode != null)
                {
                    this.ContinuousMode.ValueChanged -= new EventHandler(this.contModeChanged);
                }

                if (this._arrManObserver != null)
                {
                    this._arrManObserver.AllocateArraySegments -= this.OnAllocateArraySegments;
                }

                if (this.DiagCommands != null && this.DiagCommands.MacTraceLevel != null)
                {
                    this.DiagCommands.MacTraceLevel.ValueChanged -= this.MacTraceLevelChanged;
                }

                this.ScpiCoupleEv -= this.DoAutoCouple;

                // Uses "as", so a missing or differently typed "Active Application" entry is
                // skipped rather than throwing.
                IStringParameter activeAppParam = this.DataDictionary["Active Application"] as IStringParameter;

                if (activeAppParam != null)
                {
                    activeAppParam.ValueChanged -= this.OnActiveValueChanged;
                }

                if (this._displayEnabled != null)
                {
                    this._displayEnabled.AfterValueChanged -= this.OnProcessPriorityRelatedValueChanged;
                }

                if (this._systProcessPriority != null)
                {
                    this._systProcessPriority.ValueChanged -= this.OnProcessPriorityRelatedValueChanged;
                }

                if (this._initConfOffProcessPriority != null)
                {
                    this._initConfOffProcessPriority.ValueChanged -= this.OnProcessPriorityRelatedValueChanged;
                }

                if (this._dispEnabOffProcessPriority != null)
                {
                    this._dispEnabOffProcessPriority.ValueChanged -= this.OnProcessPriorityRelatedValueChanged;
                }
            }

            _arrManObserver = null;

            base.Dispose(disposing);
        }

        #endregion END: Base Overrides

        #region Event Handlers

        /// <summary>
        /// Creates the SCPI extender first, because DiagCommands and the :COUPle action attach to
        /// it. The state factory fills DataDictionary with the base parameters and is disposed
        /// right after. Continuous Mode, Active Measurement, FormatData and ByteOrder are then read
        /// from the dictionary, with the last two registered on EventsManager. The :COUPle
        /// immediate action takes one enum parameter that starts at CoupleOnPowRngTypeOn and calls
        /// ScpiCoupleCmd.
        /// </summary>
        private void InitializeComponent()
        {
            _scpiExtender = new ScpiExtender();

            this.DiagCommands = new DiagCommands();
            this.DiagCommands.ConnectScpi(_scpiExtender);
            this.DiagCommands.MacTraceLevel.ValueChanged += this.MacTraceLevelChanged;

            using (StateFactoryManager stateFactoryMgr = new StateFactoryManager(this.DataDictionary, this.ScpiExtender))
            {
                stateFactoryMgr.Add(new AppBaseStateFactory(), true);
            }

            ContinuousMode = DataDictionary.SafeGet<IBooleanParameter>("Continuous Mode");

            _activeMeas = DataDictionary.SafeGet<IStringParameter>("Active Measurement");

            _dataFormatType = DataDictionary.SafeGet<IEnumParameter>("FormatData");
            EventsManager.Add(_dataFormatType, OnDataFormatTypeChanged);

            _byteOrder = DataDictionary.SafeGet<IEnumParameter>("ByteOrder");
            EventsManager.Add(_byteOrder, OnByteOrderChanged);

            var onPowRngTypeEnumDataElement = new EnumDataElement(CoupleType.CoupleOnPowRngTypeOn);
            _autoCouple = new ImmediateAction
                              {
                                  CallbackDelegate = new ScpiCoupleCmdDelegate(ScpiCoupleCmd),
                                  ScpiParameters =
                                      new[]
                                          {
                                              new EnumParameter(onPowRngTypeEnumDataElement)
                                          },

                                  MethodParameters = new[] { onPowRngTypeEnumDataElement },
                                  IsArray = false
                              };
            _scpiExtender.SetImmediateActionCommand(_autoCouple, @":COUPle");
            ScpiCoupleEv += new ScpiCoupleDelegate(this.DoAutoCouple);
        }

        #endregion END: Event Handlers

        /// <summary>
        /// Does nothing when no measurement is current, so a :COUPle before any selection is
        /// silently ignored.
        /// </summary>
        private void DoAutoCouple(CoupleType option)
        {
            if (this._currentMeas != null)
            {
                this._currentMeas.DoAutoCouple(option);
            }
        }

        /// <summary>
        /// Entry point bound to the :COUPle action; it fans the option out to every ScpiCoupleEv
        /// subscriber, which includes DoAutoCouple.
        /// </summary>
        public void ScpiCoupleCmd(CoupleType option)
        {
            ScpiCoupleEv.Invoke(option);
        }

        /// <summary>
        /// Picks one priority source. With Continuous Mode off it uses the InitContinousOff
        /// priority. With continuous on and the display off it uses the DisplayEnabledOff priority.
        /// Otherwise it uses System Priority, or Normal when that parameter is absent. For example,
        /// continuous on and display off applies _dispEnabOffProcessPriority. If the chosen
        /// parameter is null in the first two branches, the priority is left as it was.
        /// </summary>
        private void SetProcessPriority()
        {
            if (!this.ContinuousMode.Value)
            {
                if (_initConfOffProcessPriority != null)
                {
                    ProcessControl.SetProcessPriority(_initConfOffProcessPriority.Value);
                }
            }
            else if (!this._displayEnabled.Value)
            {
                if (_dispEnabOffProcessPriority != null)
                {
                    ProcessControl.SetProcessPriority(_dispEnabOffProcessPriority.Value);
                }
            }
            else
            {
                if (this._systProcessPriority != null)
                {
                    ProcessControl.SetProcessPriority(_systProcessPriority.Value);
                }
                else
                {
                    ProcessControl.SetProcessPriority(ProcessControl.ProcessPriority.Normal);
                }
            }
        }

        #region IApplication Members

        /// <summary>
        /// The base always reports -1; derived applications override this to report real completion
        /// status.
        /// </summary>
        public virtual void OperationComplete(out int status)
        {
            Trace.WriteLineIf(_traceSwitch.TraceInfo, "ApplicationBase.OperationComplete() called");

            status = -1;
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void TriggerAction()
        {
            Trace.WriteLineIf(_traceSwitch.TraceInfo, "ApplicationBase.TriggerAction() called");

            // Starts a new acquisition on whichever measurement is current.
            this._currentMeas.InitiateMeasurement();
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void PrepareResources()
        {
            // The provider raises its allocate event, and the observer registered with it forwards
            // that to OnAllocateArraySegments.
            _arrManProvider.RaiseAllocateArraySegmentsEvent(false);
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void ReleaseResources()
        {
            // Frees the segment memory through the provider; the counterpart of PrepareResources.
            _arrManProvider.RaiseFreeSegmentMemory();
        }

        /// <summary>
        /// 
        /// </summary>
        public virtual void PrepareMeasurement()
        {
            // Clears PrepareResourcesBaseMethodCalled before the virtual PrepareResources call, so
            // only MeasurementBase's own implementation can set it again. The debug assertion then
            // catches overrides that skip the base call. Arrays are prepared after the switch
            // before the step/RPG providers are set up.
            if (this._currentMeas != null)
            {
                (this._currentMeas as MeasurementBase).PrepareResourcesBaseMethodCalled = false;
                _currentMeas.PrepareResources();
                (this._currentMeas as MeasurementBase).PrepareArraysAfterSwitch();
                List<string> s = ListValueUtil.ListValueDump(this._currentMeas.GetType(), this._currentMeas.DataDictionary);

                AssertUtil.DebugAssert("ApplicationBase.PrepareMeasurement()", (this._currentMeas as MeasurementBase).PrepareResourcesBaseMethodCalled,
                    "Derived class's PrepareResources() must call base class method.");

                _currentMeas.SetupSystemParamsStepRpgProviders();
            }
        }

        //SCV history: one extra call is needed to release arrays because it is added when the new measurement is swapped in. Note that
        //PrepareResources() holds the arrays.
        public virtual void ReleaseMeasurement()
        {
            // MeasurementSwappingEvent fires first, while the outgoing measurement is still
            // current. The release flag is then checked the same way as in PrepareMeasurement, to
            // catch overrides of ReleaseResources that skip the base method.
            if (this._currentMeas != null)
            {
                if (this.MeasurementSwappingEvent != null)
                {
                    this.MeasurementSwappingEvent(this, EventArgs.Empty);
                }

                (this._currentMeas as MeasurementBase).ReleaseResourcesBaseMethodCalled = false;
                _currentMeas.ReleaseResources();

                AssertUtil.DebugAssert("ApplicationBase.ReleaseMeasurement()", (this._currentMeas as MeasurementBase).ReleaseResourcesBaseMethodCalled,
                    "Derived class's ReleaseResources() must call base class method.");
            }
        }

        #endregion END: IApplication Members

        #region Measurement Related

        /// <summary>
        /// Current measurement.
        /// </summary>
        [Browsable(false)]
        public virtual IMeasurement CurrentMeasurement
        {
            get
            {
                return _currentMeas;
            }

            // Whole swap runs under the control lock, with a running sequencer paused around it.
            // When the application is Running and the value differs, it is stopped first, because
            // SetCurrentMeasurement refuses to swap otherwise. It is restarted afterwards.
            // Example: Running with A and B assigned gives Stop, a resolve to connect events, the
            // swap to B, then Start. Assigning A again skips Stop and Start, and
            // SetCurrentMeasurement makes no swap.
            set
            {
                lock (_ctrlSynch)
                {
                    if (_sequencerState != null && _sequencerState.Value)
                        _sequencer.Pause();

                    bool restart = AppState == AppStateType.Running && value != _currentMeas;
                    if (restart)
                    {
                        Stop();
                        // Resolve again at once, so that the switch's "Active Measurement" set instigates its rules.
                        DependencyResolve(DependencyResolveType.ConnectEvents);
                    }
                    SetCurrentMeasurement(value);
                    if (restart) Start();

                    if (_sequencerState != null && _sequencerState.Value)
                        _sequencer.Resume();
                }
            }
        }

        /// <summary>
        /// _isConf is true only during the assignment, so SetCurrentMeasurement does not call Start
        /// on the new measurement; the measurement is then preset instead. When the application was
        /// Running, the setter's own restart still starts it through DoStart.
        /// </summary>
        internal void ExecConfCommand(IMeasurement measurement)
        {
            _isConf = true;
            CurrentMeasurement = measurement;
            _isConf = false;
            CurrentMeasurement.Preset();
        }

        private void SetCurrentMeasurement(IMeasurement value)
        {
            // Runs before the guard below, so the layout is saved or reset even when the swap is
            // then refused.
            SaveOrResetDirtyLayout();

            //only above state, the swapping is allowed
            //1, the app is not started
            //2, it is in IsStateRecalling process
            if (!(this.AppState == AppStateType.Stopped || this.IsStateRecalling) &&
                (this._sequencerState == null || !this._sequencerState.Value))
            {
                // Swapping proceeds only when the application is Stopped, a state recall is in
                // progress, or the sequencer state exists and is true. Example: Running, not
                // recalling and sequencer off returns here silently with the old measurement still
                // current.
                return;
            }

            // Compared by object reference; the exception is thrown before anything has changed,
            // so the old measurement stays current.
            if (DisabledMeasurements.Contains(value))
            {
                throw new InstrumentException(ScpiStatusNumber.SettingsConflict, new Exception("Option not available"));
            }

            IDiagRuntimeData diagRuntimeData = Agilent.SA.InstInterfaces.InstrumentServiceProvider.GetService<Agilent.SA.InstInterfaces.IDiagRuntimeData>();

            if (diagRuntimeData != null)
            {
                diagRuntimeData.AddCodeMarkerIf(TraceLevel.Info, DiagRuntimeCategory.Applications, "CurrentMeasurement starting set", value != null ? value.Name : "<null>");
            }

            Stopwatch swa = new Stopwatch();
            swa.Start();

            // Assigning the measurement that is already current skips the whole switch; only the
            // timing marker is still recorded.
            if (this._currentMeas != value)
            {
                // Stays true across the stop and start phases; both catch blocks and the finally
                // block put it back to false.
                this.IsMeasurementChangeInProcess = true;

                try
                {
                    if (null != this._currentMeas)
                    {
                        if (this.PreMeasurementSwitch != null)
                        {
                            this.PreMeasurementSwitch(this, EventArgs.Empty);
                        }

                        // Order matters: the measurement is stopped, then exited, then its
                        // resources are released. ReleaseMeasurement still sees it as _currentMeas
                        // and raises MeasurementSwappingEvent.
                        _timer.Start(string.Format("Calling Stop measurement {0}", this._currentMeas.Name));
                        this._currentMeas.Stop();
                        this._currentMeas.Exit();
                        ReleaseMeasurement();

                        // ClearStatusBitsOnMeasSwap is false in the base class, so status bits of
                        // the outgoing measurement are left as they are unless a derived class
                        // turns this on.
                        if (this.ClearStatusBitsOnMeasSwap)
                        {
                            this._currentMeas.ForceClearAllStatusBits();
                        }

                        _timer.Stop(string.Format("Done Stop measurement {0}", this._currentMeas.Name));
                    }
                }
                catch (Exception e)
                {
                    IsMeasurementChangeInProcess = false;
                    MessageLogger.Instance.PublishException("Failed stopping", e);
                    // Logged and rethrown as an ExecutionError; _currentMeas still refers to the
                    // old measurement at this point.
                    throw new InstrumentException(ScpiStatusNumber.ExecutionError, e);
                }

                IMessageService messageService = InstrumentServiceProvider.GetService<IMessageService>();

                if (messageService != null)
                {
                    // The measurement-uncalibrated bit is cleared on every real swap, before the
                    // new measurement runs.
                    messageService.ClearStatusBit(StatusQuestionableIntegrityUncal.MeasUncal);
                }

                try
                {

                    // The undo unit is built before _currentMeas is overwritten, so it captures
                    // the outgoing measurement.
                    IUndoRedoManager undoRedoManager = Agilent.SA.InstInterfaces.InstrumentServiceProvider.GetService<Keysight.SA.Data.IUndoRedoManager>();
                    IUndoRedoItem currentUndoRedoItem = undoRedoManager.CurrentUndoRedoItem;

                    if (currentUndoRedoItem != null)
                    {
                        currentUndoRedoItem.Add(new MeasUndoRedoUnit(this, _currentMeas));
                    }

                    this._currentMeas = value;
                    // Keeps the "Active Measurement" parameter in step with the field; recall and
                    // preset later compare the two to decide whether RefreshActiveMeasurement must
                    // run.
                    this._activeMeas.Value = this._currentMeas.ScpiName;

                    // An application that is not selected only records the new measurement;
                    // preparing, wiring, swap events and start are all skipped.
                    if (null != this._currentMeas && this.IsSelected)
                    {
                        PrepareMeasurement();

                        _timer.Start(string.Format("Begin: configure state sharing event wiring {0}", this._currentMeas.Name));
                        // When the measurement's resolver is already deferring, wiring is changed
                        // directly. Otherwise the wiring change is bracketed by DeferResolve and a
                        // Resolve with ConfigStateSharingBasedOnCurrentMeasSwap, so dependent
                        // rules are resolved once after it.
                        if (((MeasurementBase)this._currentMeas).DependencyResolver.IsDeferResolve)
                        {
                            this.StateSharingManager.ConfigEventWiring(((MeasurementBase)this._currentMeas).DataDictionary);
                        }
                        else
                        {
                            ((MeasurementBase)this._currentMeas).DependencyResolver.DeferResolve();
                            this.StateSharingManager.ConfigEventWiring(((MeasurementBase)this._currentMeas).DataDictionary);
                            ((MeasurementBase)this._currentMeas).DependencyResolver.Resolve(
                                    DependencyResolveType.ConfigStateSharingBasedOnCurrentMeasSwap);
                        }
                        _timer.Stop(string.Format("End:  configure state sharing event wiring {0}", this._currentMeas.Name));

                        _timer.Start(string.Format("Begin: Starting Measurement {0}", this._currentMeas.Name));

                        // The virtual hook runs before any swap subscriber is told, so SwappedIn
                        // has already run when handlers look at the new measurement.
                        MeasurementSwappedIn();

                        // RemoteMeasurementSwapped runs only inside this check, right before the
                        // swapped event is raised.
                        if (this.MeasurementSwappedEvent != null)
                        {
                            RemoteMeasurementSwapped();
                            this.MeasurementSwappedEvent(this, EventArgs.Empty);
                        }

                        // Set only by ExecConfCommand, where the measurement is preset rather than
                        // started here.
                        if (!_isConf)
                        {
                            _currentMeas.Start();
                        }
                        
                        if (this.PostMeasurementSwitch != null)
                        {
                            this.PostMeasurementSwitch(this, EventArgs.Empty);
                        }
                    }

                    _timer.Stop(string.Format("End: Starting Measurement {0}", this._currentMeas.Name));
                }
                catch (Exception e)
                {
                    IsMeasurementChangeInProcess = false;
                    MessageLogger.Instance.PublishException("Failed starting", e);
                    throw new InstrumentException(ScpiStatusNumber.ExecutionError, e);
                }
                finally
                {
                    // Runs after success or failure, so the virtual view reflects _currentMeas and
                    // the in-process flag is cleared in every case.
                    UpdateVirtualViewContent();
                    this.IsMeasurementChangeInProcess = false;
                }
            }

            // Elapsed time is recorded also when no swap happened because the value was unchanged.
            swa.Stop();
            if (diagRuntimeData != null)
            {
                diagRuntimeData.AddElapsedMs(DiagRuntimeCategory.Applications, "CurrentMeasurement set complete", 
                    (Name ?? "<null>") + "-" + (value != null ? value.Name : "<null>"), swa.ElapsedMilliseconds);
            }
        }

        public void SelectMeasurement(IMeasurementInfo info)
        {
            // The dictionary indexer throws KeyNotFoundException for an unknown name; the null
            // check only covers a null stored under that key.
            IMeasurement meas = this._measurementContainer[info.Name];

            if (null != meas)
            {
                CurrentMeasurement = meas;
            }
        }

        /// <summary>
        /// Looks up by container key first, then by an exact, case-sensitive ScpiName match; an
        /// unknown name does nothing.
        /// </summary>
        public void PreSelectMeasurement(string measName)
        {
            IMeasurement meas = null;

            if (!this._measurementContainer.ContainsKey(measName))
            {
                meas = this._measurementContainer.Values.FirstOrDefault(item => item.ScpiName == measName);
            }
            else
            {
                meas = this._measurementContainer[measName];
            }

            if (null != meas)
            {
                PreSelectMeasurement(meas);
            }
        }

        // We need this difference between preselect and select for power on/preset recalling states: we do not need to call start on the current 
        // measurement; just load the state. SEM needs this.
        protected virtual void PreSelectMeasurement(IMeasurement meas)
        {
            // Sets the field and the parameter directly, bypassing the state guard, the
            // disabled-list check, stop and start, and the swap events. Null is ignored.
            if (null != meas)
            {
                this._currentMeas = meas;
                this._activeMeas.Value = meas.ScpiName;
                UpdateVirtualViewContent();
            }
        }

        /// <summary>
        /// Called at the start of every SetCurrentMeasurement; the false argument is passed
        /// straight to the presentation service.
        /// </summary>
        private static void SaveOrResetDirtyLayout()
        {
            // This might happened during PonPersistent changed while it is trying to save data data
            IVirtualViewPresentation vvp = InstrumentServiceProvider.GetService<IVirtualViewPresentation>();

            if (vvp != null)
            {
                vvp.SaveOrResetDirtyLayout(false);
            }
        }

        /// <summary>
        /// _remoteMeasInitialized makes attach and detach idempotent, so the control handler is
        /// added to the remote manager at most once. Client-side acquisition buffering stays off
        /// for as long as a remote measurement is wired. DoStart and DoStop apply the same attach
        /// and detach steps.
        /// </summary>
        private void RemoteMeasurementSwapped()
        {
            if (CurrentMeasurement.IsRemoteMeasurement)
            {
                if (!_remoteMeasInitialized)
                {
                    EventHandler reqConn = ((MeasurementBase)CurrentMeasurement).RemoteMeasurementControlEventHandler;
                    AppMeasControlEventHandler = reqConn;
                    if (_remoteManager != null)
                    {
                        _remoteManager.AppMeasControlEventHandler += AppMeasControlEventHandler;
                    }
                    AcqBufferBase.EnableClientSideBuffering = false;
                    _remoteMeasInitialized = true;
                }
            }
            else
            {
                if (_remoteMeasInitialized)
                {
                    if (_remoteManager != null)
                    {
                        _remoteManager.AppMeasControlEventHandler -= AppMeasControlEventHandler;
                    }
                    AppMeasControlEventHandler = null;
                    AcqBufferBase.EnableClientSideBuffering = true;
                    _remoteMeasInitialized = false;
                }
            }
        }

        [Browsable(false)]
        public virtual IMeasurement DefaultMeasurement 
        {
            // Scans the container for a MeasurementBase whose ScpiName equals the Active
            // Measurement default value; null when none matches.
            get
            {
                foreach (KeyValuePair<string, IMeasurement> kvp in this._measurementContainer)
                {
                    MeasurementBase measBase = kvp.Value as MeasurementBase;

                    if (null != measBase && measBase.ScpiName == this._activeMeas.DefaultValue)
                    {
                        return measBase;
                    }
                }

                return null;
            }
        
            // The default is stored only as a ScpiName on the parameter's default value, which
            // RefreshActiveMeasurement falls back to when Active Measurement is empty.
            set
            {
                this._activeMeas.DefaultValue = value.ScpiName;
            }
        }

        /// <summary>
        /// Resolves selectedMeasName by exact key, then by case-insensitive ScpiName equality, then
        /// by case-insensitive ScpiName prefix, else the default. Example: "spec" with no such key
        /// and no equal name matches a ScpiName "SPECtrum" by prefix. With several candidates,
        /// FirstOrDefault takes the first in the dictionary's enumeration order. The result goes
        /// through PreSelectMeasurement, so nothing is started.
        /// </summary>
        protected void SetDefaultOrSelectedMeasurement(IMeasurement defaultMeas, string selectedMeasName)
        {
            AssertUtil.DebugAssert(GetType().Name, defaultMeas != null, "Default measurement cannot be null!");

            DefaultMeasurement = defaultMeas;

            IMeasurement measurement = defaultMeas;

            if (!String.IsNullOrEmpty(selectedMeasName))
            {
                if (!this._measurementContainer.ContainsKey(selectedMeasName))
                {
                    measurement = this._measurementContainer.Values.FirstOrDefault(item => String.Compare(item.ScpiName, selectedMeasName, true) == 0);

                    if (null == measurement)
                    {
                        measurement = this._measurementContainer.Values.FirstOrDefault(item => item.ScpiName.StartsWith(selectedMeasName, true, CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    measurement = this._measurementContainer[selectedMeasName];
                }
            }

            if (null == measurement)
            {
                measurement = defaultMeas;
            }

            PreSelectMeasurement(measurement);
        }

        /// <summary>
        /// The cast requires the concrete ApplicationInfo type. The virtual view manager is updated
        /// after the active measurement info has changed.
        /// </summary>
        private void UpdateVirtualViewContent()
        {
            ((ApplicationInfo)ApplicationInfo).ActiveMeasurement = _currentMeas.MeasurementInfo;
            IVirtualViewManager manager = InstrumentServiceProvider.GetService<IVirtualViewManager>();
            manager.Update();
        }

        #endregion END: Measurement Related

        #region Disabling Measurements

        /// <summary>
        /// Holds measurement objects. SetCurrentMeasurement rejects them by reference, and
        /// AddConfInitNode leaves them out of the CONFigure names by ScpiName when that list is
        /// first built.
        /// </summary>
        public ArrayList DisabledMeasurements { get; private set; }

        protected void EnableAllMeasurements()
        {
            DisabledMeasurements.Clear();

            if (DisabledMeasurementsChanged != null)
            {
                DisabledMeasurementsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raises the change event only when the measurement was actually in the list.
        /// </summary>
        protected void EnableMeasurement(IMeasurement theMeas)
        {
            if (DisabledMeasurements.Contains(theMeas))
            {
                DisabledMeasurements.Remove(theMeas);

                if (DisabledMeasurementsChanged != null)
                {
                    DisabledMeasurementsChanged(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// A null list returns without raising the event; otherwise the event fires even if none of
        /// the entries was disabled.
        /// </summary>
        protected void EnableMeasurements(ArrayList measurements)
        {
            if (measurements == null)
                return;

            for (int i = 0; i < measurements.Count; i++)
            {
                if (DisabledMeasurements.Contains(measurements[i]))
                {
                    DisabledMeasurements.Remove(measurements[i]);
                }
            }

            if (DisabledMeasurementsChanged != null)
            {
                DisabledMeasurementsChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Skips entries already present, so the list never holds duplicates; like
        /// EnableMeasurements, it raises the event for any non-null list.
        /// </summary>
        protected void DisableMeasurements(ArrayList measurements)
        {
            if (measurements == null)
                return;

            for (int i = 0; i < measurements.Count; i++)
            {
                if (!DisabledMeasurements.Contains(measurements[i]))
                {
                    DisabledMeasurements.Add(measurements[i]);
                }
            }

            if (DisabledMeasurementsChanged != null)
            {
                DisabledMeasurementsChanged(this, EventArgs.Empty);
            }
        }

        #endregion END: Disabling Measurements

        #region Adding and Removing Measurements

        /// <summary>
        /// Add measurement into container.
        /// Name will be used as key value.
        /// </summary>
        /// <param name="measurement">measurement object</param>
        public void AddMeasurement(IMeasurement measurement)
        {
            // Uses measurement.Name as the key, so a null measurement throws here rather than
            // being stored.
            AddMeasurement(measurement.Name, measurement);
        }

        /// <summary>
        /// add measurement into container.
        /// key will be used as key value.
        /// </summary>
        /// <param name="key">key</param>
        /// <param name="measurement">measuremnet object</param>
        public virtual void AddMeasurement(string key, IMeasurement measurement)
        {
            Trace.WriteLineIf(_traceSwitch.TraceInfo, "ApplicationBase.AddMeasurement() called");

            // Dictionary.Add throws on a duplicate key before the data dictionary or view adapter
            // is touched. A null measurement can be stored under an explicit key but gets no
            // dictionary or view entry.
            this._measurementContainer.Add(key, measurement);

            if (null != measurement && null != this.DataDictionary)
            {
                this.DataDictionary.Add(measurement.Name, measurement.DataDictionary);
                _viewAdapter.AddMeasurementViewAdapter(measurement);
            }
        }

        /// <summary>
        /// Remove the measurement with the key in the container.
        /// If key not exist, exception will be raised.
        /// </summary>
        /// <param name="key">key</param>
        public virtual void RemoveMeasurement(string key)
        {
            Trace.WriteLineIf(_traceSwitch.TraceInfo, "ApplicationBase.RemoveMeasurement() called");

            // Unlike the other overload, this one does not dispose the measurement it removes.
            IMeasurement meas = this._measurementContainer[key];
            this._measurementContainer.Remove(key);

            if (null != meas)
            {
                this.DataDictionary.Remove(meas.Name);
                _viewAdapter.RemoveMeasurementViewAdapter(meas);
            }
        }

        /// <summary>
        /// Finds the key by reference. Even when the measurement is not in the container, its
        /// dictionary entry and view adapter are still removed and it is disposed.
        /// </summary>
        public virtual void RemoveMeasurement(IMeasurement measurement)
        {
            Trace.WriteLineIf(_traceSwitch.TraceInfo, "ApplicationBase.RemoveMeasurement() called");

            string key = String.Empty;

            foreach (KeyValuePair<string, IMeasurement> temp in _measurementContainer)
            {
                if (temp.Value == measurement)
                {
                    key = temp.Key;
                    break;
                }
            }

            if (key != string.Empty)
            {
                this._measurementContainer.Remove(key);
            }

            if (measurement != null)
            {
                this.DataDictionary.Remove(measurement.Name);

                _viewAdapter.RemoveMeasurementViewAdapter(measurement);

                measurement.Dispose();
            }
        }

        /// <summary>
        /// Measurement container.
        /// </summary>
        [Browsable(false)]
        public virtual Dictionary<string, IMeasurement> Measurements
        {
            // Each call returns a new dictionary, so adding or removing entries in it does not
            // affect the container; the measurement objects themselves are shared.
            get
            {
                Dictionary<string, IMeasurement> tempcontainer = new Dictionary<string, IMeasurement>();

                foreach (KeyValuePair<string, IMeasurement> temp in this._measurementContainer)
                {
                    tempcontainer.Add(temp.Key, temp.Value);
                }
                return tempcontainer;
            }
        }

        #endregion END: Adding and Removing Measurements

        #region Public SCPI Code

        /// <summary>
        /// Restart current measurement.
        /// </summary>
        public virtual void RestartMeas()
        {
            // Resume runs outside the lock; only the abort-and-restart is serialized with other
            // control operations.
            _currentMeas.Resume();

            lock (this._ctrlSynch)
            {
                _currentMeas.AbortAndRestart(true);
            }
        }

        #endregion END: Public SCPI Code

        #region RECALL / SAVE STATE

        public virtual void RecallState(Hashtable data)
        {
            // These overloads all use GetStateDictionary, so the application, its parent
            // dictionary and the internal source data are included.
            RecallState(GetStateDictionary(), data);
        }

        public virtual bool SaveState(int flag, string path, FileType ftype)
        {
            return SaveState(this.GetStateDictionary(), flag, path, ftype);
        }

        public virtual void SaveState(int flag, Stream stream, FileType ftype)
        {
            SaveState(GetStateDictionary(), flag, stream, ftype);
        }

        protected virtual void RecallPonPersistents()
        {
            // The file is named by SaveRecallHelper.PonPersistentFile inside the default state
            // directory for this application's ScpiName.
            string ponPersFile = Path.Combine(SaveRecallHelper.GetStateDefaultDirectory(this.ApplicationInfo.ScpiName),
                                                SaveRecallHelper.PonPersistentFile);

            Agilent.SA.InstInterfaces.IStateManager stateManager = InstrumentServiceProvider.GetService<IStateManager>();

            if (null != stateManager)
            {
                // Left true here; LoadPonPersistents clears it after binding handlers. With no
                // state manager the flag is not set at all.
                IsStateRecalling = true;
                stateManager.RecallPowerOnPersistents(DataDictionary, ponPersFile);
            }
        }

        /// <summary>
        /// Save power on persistens.
        /// </summary>
        public virtual void SavePowerOnPersistents()
        {
            // Uses the same path as RecallPonPersistents, so a save is what the next power-on
            // recall reads.
            string ponPersFile = Path.Combine(SaveRecallHelper.GetStateDefaultDirectory(this.ApplicationInfo.ScpiName),
                                                SaveRecallHelper.PonPersistentFile);

            Agilent.SA.InstInterfaces.IStateManager stateManager = InstrumentServiceProvider.GetService<IStateManager>();

            if (null != stateManager)
            {
                stateManager.SavePowerOnPersistents(DataDictionary, ponPersFile);
            }
        }

#region PonPersistent
        /// <summary>
        /// Marks a save as pending and starts a worker thread only if none is active, so a burst of
        /// changes shares one thread.
        /// </summary>
        protected virtual void OnPonPersistentChanged(object sender, EventArgs ea)
        {
            lock (this._ponSaveLock)
            {
                _needSave = true;

                if (!_savingActive)
                {
                    _savingActive = true;

                    Thread deferredSave = new Thread(DeferredPowerOnPersistenceSave);
                    deferredSave.Start();
                }
            }
        }

        /// <summary>
        /// Sleeps 500 ms, clears the pending flag, saves unless power-on persistents are being
        /// recalled, then exits only if no change arrived meanwhile. Example: changes at 0 and 300
        /// ms produce one save at about 500 ms. A change at 600 ms, during that save, sets
        /// _needSave again and causes a second pass at about 1100 ms. The thread is a foreground
        /// thread, so it keeps the process alive until the loop exits.
        /// </summary>
        protected void DeferredPowerOnPersistenceSave()
        {
            Thread.CurrentThread.Name = "PowerOnPersistentSave";

            while (true)
            {
                // crude collapsing of changes into one write...
                Thread.Sleep(500);
                _needSave = false;

                Agilent.SA.InstInterfaces.IStateManager stateManager = InstrumentServiceProvider.GetService<IStateManager>();
                if (stateManager != null && !stateManager.RecallingPonPersistent)
                {
                    SavePowerOnPersistents();
                } 

                // seems safer to do this again after we check RecallingPonPersistent, since we exit the thread below.
                lock (this._ponSaveLock)
                {
                    if (!_needSave)
                    {
                        _savingActive = false;
                        break;
                    }
                }
            }
        }
#endregion

        /// <summary>
        /// Receives the analyzer section of an imported sequence file; the base ignores it.
        /// </summary>
        protected virtual void DoImportSequence(List<string> sequenceList)
        {
            
        }

        protected virtual void DoExportSequence(StreamWriter sw)
        {
        }

        /// <summary>
        /// Parses the whole file before dispatching anything, so a malformed file imports nothing.
        /// "### Source ###" and "### Analyzer ###" switch sections, and other lines starting with
        /// "#" or empty lines are skipped. Content before any header throws InvalidDataException.
        /// _isSequenceRecalling is true throughout and cleared in finally.
        /// </summary>
        public virtual void ImportSequence(string path, bool hasSource, bool hasAnalyzer)
        {
            _isSequenceRecalling = true;
            bool startedSource = false;
            bool startedAnalyzer = false;

            IInternalSourceCtrl iSrcCtrl = InstrumentServiceProvider.GetService<IInternalSourceCtrl>();
            List<string> source = new List<string>();
            List<string> analyzer = new List<string>();

            try
            {
                using (StreamReader sr = new StreamReader(path))
                {
                    String line = sr.ReadLine();
                    while (line != null)
                    {
                        // Trim(' ') removes spaces only and TrimEnd removes trailing tabs, so a
                        // tab at the start of a line is kept and such a line is not recognised as
                        // a header or comment.
                        line = line.Trim(' ');
                        line = line.TrimEnd('\t');
                        if (line.StartsWith("### Source ###"))
                        {
                            startedSource = true;
                            startedAnalyzer = false;
                        }
                        else if (line.StartsWith("### Analyzer ###"))
                        {
                            startedAnalyzer = true;
                            startedSource = false;
                        }
                        else if (!line.StartsWith("#") && line != String.Empty)
                        {
                            if (startedSource)
                            {
                                source.Add(line);
                            }
                            else if (startedAnalyzer)
                            {
                                analyzer.Add(line);
                            }
                            else
                            {
                                throw new InvalidDataException("Failed to Import Sequence File");
                            }
                        }

                        line = sr.ReadLine();
                    }
                }

                // The source section goes only to the internal source controller, and only when
                // hasSource is true and that service exists.
                if (iSrcCtrl != null && hasSource)
                {
                    iSrcCtrl.DoImportSequence(source);
                }

                if (hasAnalyzer)
                {
                    DoImportSequence(analyzer);
                }
            }
            finally
            {
                _isSequenceRecalling = false;
            }
        }

        /// <summary>
        /// StreamWriter creates or overwrites the file even when both flags are false. The source
        /// section is written before the analyzer section.
        /// </summary>
        public virtual void ExportSequence(String parth, bool hasSource, bool hasAnalyzer)
        {
            IInternalSourceCtrl iSrcCtrl = InstrumentServiceProvider.GetService<IInternalSourceCtrl>();

            using (StreamWriter sw = new StreamWriter(parth))
            {
                if (hasSource && (iSrcCtrl != null))
                {
                    iSrcCtrl.DoExportSequence(sw);
                }

                if (hasAnalyzer)
                {
                    DoExportSequence(sw);
                }
            }
        }

        /// <summary>
        /// Handlers are bound only after the recall, so values changed by the recall do not
        /// schedule a save through newly bound handlers. The recalling flag set in
        /// RecallPonPersistents is cleared before PonPersRecalled fires.
        /// </summary>
        public virtual void LoadPonPersistents()
        {
            RecallPonPersistents();
            BindPonPersistentHandlers();
            IsStateRecalling = false;

            if (PonPersRecalled != null)
            {
                PonPersRecalled(this, null);
            }
        }

        public virtual void BindPonPersistentHandlers()
        {
            // The dictionary lock is held for the whole recursive walk.
            lock (DataDictionary.SyncRoot)
            {
                BindPonPersistentHandlers(DataDictionary);
            }
        }

        /// <summary>
        /// Walks the dictionary recursively, including nested measurement dictionaries. Every
        /// parameter whose SaveRecallType has the PowerOnPersistent bit gets
        /// OnPonPersistentChanged. For arrays the bit is tested on the array and the handler goes
        /// on each element. Removing before adding keeps repeated binding from attaching the
        /// handler twice, since delegates on the same target and method compare equal.
        /// </summary>
        private void BindPonPersistentHandlers(IDataDictionary dictionary)
        {
            foreach (DictionaryEntry entry in dictionary)
            {
                IParameter param = entry.Value as IParameter;
                if (param != null)
                {
                    if ((param.SaveRecallType & (int)SaveRecallType.PowerOnPersistent) != 0)
                    {
                        EventHandler eventHandler = new EventHandler(OnPonPersistentChanged);
                        param.ValueChanged -= eventHandler;
                        param.ValueChanged += eventHandler;
                    }
                }

                IParameterArray paramArray = entry.Value as IParameterArray;
                if (paramArray != null)
                {
                    if ((paramArray.SaveRecallType & (int)SaveRecallType.PowerOnPersistent) != 0)
                    {
                        EventHandler eventHandler = new EventHandler(OnPonPersistentChanged);

                        foreach (IParameter p in paramArray)
                        {
                            p.ValueChanged -= eventHandler;
                            p.ValueChanged += eventHandler;
                        }
                    }
                }

                IDataDictionary dic = entry.Value as IDataDictionary;
                if (dic != null)
                {
                    BindPonPersistentHandlers(dic);
                }
            }
        }

        public void UnbindPonPersistentHandlers()
        {
            lock (DataDictionary.SyncRoot)
            {
                UnbindPonPersistentHandlers(DataDictionary);
            }
        }

        /// <summary>
        /// Mirrors the bind walk; a new delegate instance removes the equal one added earlier.
        /// </summary>
        private void UnbindPonPersistentHandlers(IDataDictionary dictionary)
        {
            foreach (DictionaryEntry entry in dictionary)
            {
                IParameter param = entry.Value as IParameter;
                if (param != null)
                {
                    if ((param.SaveRecallType & (int)SaveRecallType.PowerOnPersistent) != 0)
                    {
                        EventHandler eventHandler = new EventHandler(OnPonPersistentChanged);

                        param.ValueChanged -= eventHandler;
                    }
                }

                IParameterArray paramArray = entry.Value as IParameterArray;
                if (paramArray != null)
                {
                    if ((paramArray.SaveRecallType & (int)SaveRecallType.PowerOnPersistent) != 0)
                    {
                        EventHandler eventHandler = new EventHandler(OnPonPersistentChanged);

                        foreach (IParameter p in paramArray)
                        {
                            p.ValueChanged -= eventHandler;
                        }
                    }
                }

                IDataDictionary dic = entry.Value as IDataDictionary;
                if (dic != null)
                {
                    UnbindPonPersistentHandlers(dic);
                }
            }
        }

        /// <summary>
        /// The collected table holds the application's sub-table under Name, alongside its parent
        /// and source entries. The SavingState hook and each measurement's SavingState receive
        /// their own sub-table by name, which is null when missing.
        /// </summary>
        private Hashtable StartSavingState(IDataDictionary dic, int flag)
        {
            Hashtable stateTable = ((ISaveRecallable)dic).GetDataCollection(flag);

            Hashtable applicationBaseTable = stateTable[this.Name] as Hashtable;
            SavingState(applicationBaseTable);

            if (null != applicationBaseTable)
            {
                foreach (KeyValuePair<string, IMeasurement> temp in this._measurementContainer)
                {
                    IMeasurement measurement = temp.Value;
                    measurement.SavingState(applicationBaseTable[measurement.Name] as Hashtable);
                }
            }
            return stateTable;
        }

        /// <summary>
        /// StateSaving fires before collection and StateSaved after serialization, regardless of
        /// the returned result. An exception from the serializer skips StateSaved.
        /// </summary>
        public virtual bool SaveState(IDataDictionary dic, int flag, string path, FileType ftype)
        {
            bool returnValue = false;

            IDiagRuntimeData diagRuntimeData = Agilent.SA.InstInterfaces.InstrumentServiceProvider.GetService<Agilent.SA.InstInterfaces.IDiagRuntimeData>();

            if (diagRuntimeData != null)
            {
                diagRuntimeData.AddCodeMarkerIf(TraceLevel.Info, DiagRuntimeCategory.Applications, 
                    "SaveState() starting...", Name);
            }

            Stopwatch swa = new Stopwatch();
            swa.Start();

            InvokeStateSaving();

            Hashtable stateTable = StartSavingState(dic, flag);

            returnValue = Agilent.SA.Serialize.SerializeService.Save(stateTable, path, ftype);

            FireSavedStateEvent();

            swa.Stop();
            if (diagRuntimeData != null)
            {
                diagRuntimeData.AddElapsedMs(DiagRuntimeCategory.Applications, "SaveState() done", Name, 
                    swa.ElapsedMilliseconds);
            }

            return returnValue;
        }

        /// <summary>
        /// Same sequence as the path overload, but the serializer's result is not returned.
        /// </summary>
        public virtual void SaveState(IDataDictionary dic, int flag, Stream stream, FileType ftype)
        {
            IDiagRuntimeData diagRuntimeData = Agilent.SA.InstInterfaces.InstrumentServiceProvider.GetService<Agilent.SA.InstInterfaces.IDiagRuntimeData>();

            if (diagRuntimeData != null)
            {
                diagRuntimeData.AddCodeMarkerIf(TraceLevel.Info, DiagRuntimeCategory.Applications, "SaveState() starting...", Name);
            }

            Stopwatch swa = new Stopwatch();
            swa.Start();

            InvokeStateSaving();

            Hashtable stateTable = StartSavingState(dic, flag);

            Agilent.SA.Serialize.SerializeService.Save(stateTable, stream, ftype);

            FireSavedStateEvent();

            swa.Stop();
            if (diagRuntimeData != null)
            {
                diagRuntimeData.AddElapsedMs(DiagRuntimeCategory.Applications, "SaveState() done", Name,
                    swa.ElapsedMilliseconds);
            }
        }

        public virtual void InvokeStateSaving()
        {
            if (StateSaving != null)
            {
                StateSaving(this, EventArgs.Empty);
            }
        }

        public virtual void FireSavedStateEvent()
        {
            if (StateSaved != null)
            {
                StateSaved(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Called with the application's sub-table before the measurements' hooks; the base does
        /// nothing.
        /// </summary>
        protected virtual void SavingState(Hashtable data)
        {
        }

        /// <summary>
        /// Presets everything from PresetDictionary, restarting a running internal source
        /// afterwards. It then clears the disabled list without raising its event, clears status
        /// bits on all measurements, and has the current measurement recheck input and output.
        /// </summary>
        public virtual void Preset(bool ieee)
        {
            IDiagRuntimeData diagRuntimeData = Agilent.SA.InstInterfaces.InstrumentServiceProvider.GetService<Agilent.SA.InstInterfaces.IDiagRuntimeData>();

            if (diagRuntimeData != null)
            {
                diagRuntimeData.AddCodeMarkerIf(TraceLevel.Info, DiagRuntimeCategory.Applications, "Preset() starting...", Name);
            }

            Stopwatch swa = new Stopwatch();
            swa.Start();

            IInternalSourceCtrl srcCtrl = null;
            SaveRecallType srt = SaveRecallType.Preset;
            // When the source is included, the preset type gains PresetIncludeSource. A running
            // source is stopped and recorded in srcCtrl; an idle one is set to null so it is not
            // started afterwards.
            if (IncludeSourcePreset)
            {
                srt |= SaveRecallType.PresetIncludeSource;

                srcCtrl = InstrumentServiceProvider.GetService<IInternalSourceCtrl>();

                if (srcCtrl != null)
                {
                    if (srcCtrl.IsStarted)
                    {
                        srcCtrl.Stop();
                    }
                    else
                    {
                        srcCtrl = null;
                    }
                }
            }

            // For an IEEE preset the Continuous Mode default is false for the duration of the
            // preset, or true when LegacyRST is on, and then put back. Example: a default of true
            // with LegacyRST off presets Continuous Mode to false while its default stays true.
            if (ieee)
            {
                bool curMode = this.ContinuousMode.DefaultValue;
                this.ContinuousMode.DefaultValue = false;

                IBooleanParameter legacyRST = this.DataDictionary["LegacyRST"] as IBooleanParameter;

                if (legacyRST != null && legacyRST.Value)
                {
                    this.ContinuousMode.DefaultValue = true;
                }

                PresetDataObjects(PresetDictionary, srt);
                this.ContinuousMode.DefaultValue = curMode;
            }
            else
            {
                this.PresetDataObjects(PresetDictionary, srt);
            }

            if (srcCtrl != null)
            {
                srcCtrl.Start();
            }

            this.DisabledMeasurements.Clear();

            ClearStatusRegisterBits();

            ((MeasurementBase)this.CurrentMeasurement).CheckInputOutput();

            swa.Stop();
            if (diagRuntimeData != null)
            {
                diagRuntimeData.AddElapsedMs(DiagRuntimeCategory.Applications, "Preset() done", Name, swa.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// The flag is true only during this call. IncludeSourcePreset and PresetDataObjects read
        /// it, and PresetDataObjects then skips RefreshActiveMeasurement and Start. The active view
        /// info is saved before the preset and reassigned afterwards.
        /// </summary>
        public void PresetAtFirstLoading()
        {
            _isFirstLoadingPreset = true;
            // Do not reset the active view to factory-def; just keep the one most recently chosen, which for FSC is
            // Swept and for SA is FFT.
            Agilent.SA.InstInterfaces.IViewInfo viewInfo = ApplicationInfo.ActiveMeasurement.ActiveViewInfo;

            Preset(false);
            ApplicationInfo.ActiveMeasurement.ActiveViewInfo = viewInfo;

            _isFirstLoadingPreset = false;

            // _anyAppLoaded is static, so after the first application finishes this step, later
            // first-load presets in any application exclude the source.
            if (!_anyAppLoaded)
            {
                _anyAppLoaded = true;
            }

            if (PresetAfterFirstLoadComplete != null)
            {
                PresetAfterFirstLoadComplete(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// False without a system application or on a product family without a mainframe. Otherwise
        /// true before any application has loaded, false during a later first-load preset, and true
        /// in all other cases. Example: a second application's first-load preset returns false.
        /// </summary>
        protected bool IncludeSourcePreset
        {
            get
            {
                ISystemApplication iSA = GetSystemApplication();

                if (iSA == null)
                    return false;

                if (!ProductNames.ProductFamilyHasAttribute(iSA.ProductFamily, XFamilyMarket.HasMainframe))
                    return false;

                if (!_anyAppLoaded)
                    return true;

                if (_isFirstLoadingPreset)
                    return false;

                return true;
            }
        }

        protected virtual bool ClearStatusBitsOnMeasSwap
        {
            get { return false; }
        }

        /// <summary>
        /// Measurements other than the current one get ClearSetStatusBits, while the current one
        /// gets ForceClearAllStatusBits. The measurement-uncalibrated, AC-coupled-unspecified and
        /// tracking-generator-uncalibrated bits are cleared through the message service.
        /// </summary>
        private void ClearStatusRegisterBits()
        {
            foreach (KeyValuePair<string, IMeasurement> pair in this._measurementContainer)
            {
                IMeasurement meas = pair.Value;

                if (this._currentMeas == null || meas != this._currentMeas)
                {
                    meas.ClearSetStatusBits();
                }
            }

            if (this._currentMeas != null)
            {
                _currentMeas.ForceClearAllStatusBits();
            }

            IMessageService messageService = InstrumentServiceProvider.GetService<IMessageService>();

            if (messageService != null)
            {
                messageService.ClearStatusBit(StatusQuestionableIntegrityUncal.MeasUncal);
                messageService.ClearStatusBit(StatusQuestionableIntegrityUncal.ACCoupledUnspec);
                messageService.ClearStatusBit(StatusQuestionableIntegrityUncal.TgUncal);
                messageService.PostAdvisoryMsg("");
            }
        }

        #endregion Recall/Save State

        #region "Real" Application Implementations

        /// <summary>
        /// 
        /// </summary>
        public IApplicationInfo ApplicationInfo { get; private set; }

        public bool HasCustomIdn
        {
            get { return _customIdn; }
            protected set { _customIdn = value; }
        }

        public string CustomIdn { get; protected set; }
        public string HelpFileName { get { return this.ApplicationInfo.HelpFileName; } }
        public string HelpWindowTitle { get { return this.ApplicationInfo.HelpWindowTitle; } }

        public void Start()
        {
            // Does nothing unless the application is Stopped, so repeated Start calls are
            // harmless.
            if (AppState == AppStateType.Stopped)
            {
                DoStart();
            }
        }

        protected virtual void DoStart()
        {
            // Same remote wiring as RemoteMeasurementSwapped, guarded by _remoteMeasInitialized so
            // it happens once.
            if (CurrentMeasurement.IsRemoteMeasurement)
            {
                // Wire up the application and measurement events if they haven't already been done
                if (!_remoteMeasInitialized)
                {
                    EventHandler reqConn = ((MeasurementBase)CurrentMeasurement).RemoteMeasurementControlEventHandler;
                    AppMeasControlEventHandler = reqConn;
                    if (_remoteManager != null)
                    {
                        _remoteManager.AppMeasControlEventHandler += AppMeasControlEventHandler;
                    }
                    AcqBufferBase.EnableClientSideBuffering = false;
                    _remoteMeasInitialized = true;
                    // Connect measurement event to IRemoteConnectionManager event so that the SCPI command can receive the event
                    // E.g., "ConfigureSpectumRemoteMeasurement" event in measurement will connect to "RequestConfigureSpectrumEvent"
                }
            }

            lock (_ctrlSynch)
            {
                Trace.WriteLineIf(_traceSwitch.TraceInfo, "ApplicationBase.Start() called");

                // Wiring is set up for the current measurement. Events of the application and of
                // every measurement are then connected before dependencies are resolved with
                // ConnectEvents.
                this.StateSharingManager.ConfigEventWiring(((MeasurementBase)this._currentMeas).DataDictionary);
                ConnectEvents();
                DependencyResolve(DependencyResolveType.ConnectEvents);
                
                // AppState is only set to Running after the lock, so when reached through Start
                // this branch runs and global values are copied into the application.
                if (this.AppState == AppStateType.Stopped)
                {
                    this.GlobalStateSharingManager.Enable();
                    this.GlobalStateSharingManager.CopyGlobalParmsToAppParms();
                }

                if (null != _currentMeas)
                {
                    // The list-query output format is set from FormatData before the measurement
                    // starts, so its first results use the current format.
                    IEnumParameter fmtData = this.DataDictionary.SafeGet<IEnumParameter>("FormatData");
                    ScpiListQuery.SetDataFormat((DataFormatType)fmtData.Value);

                    _currentMeas.Start();
                }
            }

            AppState = AppStateType.Running;
        }

        /// <summary>
        /// The extender is used once; after AddScpi it is dropped, so ScpiExtender returns null
        /// from then on.
        /// </summary>
        void IHostedApplication.CreateScpi(ScpiTree theTree)
        {
            AddScpi(theTree);
            this._scpiExtender = null;
        }

        /// <summary>
        /// Builds the application's SCPI nodes in order: abort, initiate-immediate,
        /// initiate-restart and power-range-optimize through AppBaseScpiBuilder, then
        /// INITiate:CONTinuous, CONFigure, the application extender and FORMat. Each measurement's
        /// extender is merged, its AddScpi called and the extender dropped, and view SCPI comes
        /// last. A NullAnchorNodeException is logged and swallowed, leaving the remaining steps
        /// undone.
        /// </summary>
        protected virtual void AddScpi(ScpiTree theTree)
        {
            Trace.WriteLineIf(_traceSwitch.TraceInfo, "ApplicationBase.AddScpi() called");

            try
            {
                SAScpiFactory scpiFactory = new SAScpiFactory();
                scpiFactory.GroupName = this._applicationName;
                this._scpiTree = scpiFactory.ScpiTree = theTree;

                AppBaseScpiBuilder appBaseScpiBuilder = new AppBaseScpiBuilder(theTree);

                appBaseScpiBuilder.AddAbortCommand(this.DoAbort);

                appBaseScpiBuilder.AddInitImmCommand(this.InitImmediate);

                appBaseScpiBuilder.AddInitRestCommand(this.InitRestart);
                
                appBaseScpiBuilder.AddPowRangOptCommand(this.DoPowRangOpt);

                AddInitContCommand();
                AddConfInitNode();
                ScpiUtil.AddScpiExtender(scpiFactory, _scpiExtender, this.Name, "App SCPI");

                this.CreateFormatDataCommand();

                foreach (KeyValuePair<string, IMeasurement> node in this._measurementContainer)
                {
                    MeasurementBase meas = node.Value as MeasurementBase;

                    if (null != meas)
                    {
                        ScpiUtil.AddScpiExtender(scpiFactory, meas.ScpiExtender, Name, meas.Name + " SCPI");
                        meas.AddScpi(theTree);
                        meas.ScpiExtender = null;
                    }
                }

                _viewAdapter.AddScpi();
            }
            catch (NullAnchorNodeException e)
            {
                MessageLogger.Instance.PublishException("ApplicationBase::AddScpi", e);
            }
        }

        /// <summary>
        /// Kept apart from AddScpi so it can be called on its own tree; pause and resume map to
        /// DoPause and DoResume, and a null tree is ignored.
        /// </summary>
        public void AddInitPauResCommands(ScpiTree theTree)
        {
            if (null == theTree)
                return;

            AppBaseScpiBuilder appBaseScpiBuilder = new AppBaseScpiBuilder(theTree);

            appBaseScpiBuilder.AddInitPausCommand(this.DoPause);

            appBaseScpiBuilder.AddInitResCommand(this.DoResume);
        }

        protected virtual void DoPause()
        {
            this._currentMeas.Pause();
        }

        protected virtual void DoResume()
        {
            this._currentMeas.Resume();
        }

        /// <summary>
        /// For the ScpiName and each alias it adds CONFigure:name, which switches and presets, and
        /// CONFigure:name:NDEFault, which switches only. It also adds INITiate:name, which switches
        /// and restarts as an overlapped operation. Example: name ABC with alias XYZ yields six
        /// nodes, three per name.
        /// </summary>
        protected virtual void AddConfInitCmd(ConfMeas _conf, string[] aliasNames, string scpiName)
        {
            CommandUIAction immediateCmdAction = new CommandUIAction(new ImmidiateCommandDelegate(_conf.Configure), null, null);
            ScpiCommand command = new ScpiCommand(null, immediateCmdAction);

            ScpiUtil.CreateOrUpdateNode(this._scpiTree, @"CONFigure:" + scpiName, command, null);
            if (aliasNames != null)
            {
                for (int i = 0; i < aliasNames.Length; i++)
                {
                    ScpiUtil.CreateOrUpdateNode(this._scpiTree, @"CONFigure:" + aliasNames[i], command, null);
                }
            }

            CommandUIAction immediateCmdNoDefaultAction = new CommandUIAction(new ImmidiateCommandDelegate(_conf.ConfigureNoDefault), null, null);
            ScpiCommand commandNoDefault = new ScpiCommand(null, immediateCmdNoDefaultAction);

            ScpiUtil.CreateOrUpdateNode(this._scpiTree, @"CONFigure:" + scpiName + @":NDEFault", commandNoDefault, null);
            if (aliasNames != null)
            {
                for (int i = 0; i < aliasNames.Length; i++)
                {
                    ScpiUtil.CreateOrUpdateNode(this._scpiTree, @"CONFigure:" + aliasNames[i] + @":NDEFault", commandNoDefault, null);
                }
            }

            OverlappedOperationUIAction restartOverlappedAction = new OverlappedOperationUIAction(new DoInitRestartDelegate(_conf.Initiate),
                null, new IScpiSetting[] { OverlappedOperationEventDataElement.Instance });

            ScpiCommand initRestart = new ScpiCommand(null, restartOverlappedAction);

            ScpiUtil.CreateOrUpdateNode(this._scpiTree, @"INITiate:" + scpiName, initRestart, null);

            if (aliasNames != null)
            {
                for (int i = 0; i < aliasNames.Length; i++)
                {
                    ScpiUtil.CreateOrUpdateNode(this._scpiTree, @"INITiate:" + aliasNames[i], initRestart, null);
                }
            }
        }

        /// <summary>
        /// Set and query share one boolean data element: the command calls SetInitCont and the
        /// query returns GetInitCont.
        /// </summary>
        protected void AddInitContCommand()
        {
            BoolParameter paramInitCont = new BoolParameter(new BooleanDataElement(false));
            CommandUIAction setInitContAction = new CommandUIAction(new SetInitContDelegate(SetInitCont), 
                null, new IScpiSetting[] { paramInitCont.DataElement });
            ScpiCommand cmdSetInitCont = new ScpiCommand(new ScpiParameter[] { paramInitCont }, setInitContAction);
            QueryUIAction queryInitContAction = new QueryUIAction(new GetInitContDelegate(GetInitCont), 
                paramInitCont.DataElement, null);

            ScpiQuery queryInitCont = new ScpiQuery(null, queryInitContAction, new ScpiParameter[] { paramInitCont });

            ScpiUtil.CreateOrUpdateNode(this._scpiTree, @"INITiate:CONTinuous", cmdSetInitCont, queryInitCont);
        }

        protected void SetInitCont(bool state)
        {
            // Any pending amplitude-correction group break message is closed before the mode
            // changes, which then runs contModeChanged.
            DisableAmpcorGroupBreakMsg();

            this.ContinuousMode.Value = state;
        }

        protected bool GetInitCont()
        {
            return this.ContinuousMode.Value;
        }

        /// <summary>
        /// The CONFigure name list is built once and reused on later calls, so disabling
        /// measurements afterwards does not change it. It holds the ScpiName of each non-virtual
        /// MeasurementBase not disabled at build time, in container order.
        /// </summary>
        protected virtual void AddConfInitNode()
        {
            ScpiNode node = null;

            if (this._confNames == null)
            {
                this._confNames = new StringCollection();
                ArrayList disabledMeasList = DisabledMeasurements;
                foreach (KeyValuePair<string, IMeasurement> temp in this._measurementContainer)
                {
                    MeasurementBase measure = temp.Value as MeasurementBase;

                    // The VirtualMeasurement appears in the measurement
                    // container in some application, such as GSM. The 
                    // VirtualMeasurement should not appear in the CONF
                    // command.
                    if ((null == measure) || (measure is VirtualMeasurement))
                    {
                        continue;
                    }

                    if (null != measure)
                    {
                        bool isDisabled = false;
                        if ((disabledMeasList != null) && (disabledMeasList.Count > 0))
                        {
                            foreach (object disabledObject in disabledMeasList)
                            {
                                IMeasurement disabledMeas = disabledObject as IMeasurement;
                                if ((disabledMeas != null) && (disabledMeas.ScpiName == measure.ScpiName))
                                {
                                    isDisabled = true;
                                    break;
                                }
                            }
                        }
                        if (!isDisabled)
                        {
                            this._confNames.Add(measure.ScpiName);
                        }
                    }
                }
            }

            // The CONFigure query's enum parameter is built over _confNames, so
            // GetMeasurementName's index maps back to a name in that list.
            if (this._scpiTree != null)
            {
                node = this._scpiTree.FindNode(@"CONFigure");
                if (node == null)
                {
                    SAScpiEnumParameter configParameter = new SAScpiEnumParameter((IList)this._confNames);

                    DataElement confNdeElement = configParameter.DataElement;

                    QueryUIAction theQueryUIAction = new QueryUIAction(new CurrentMeasNameDelegate(this.GetMeasurementName), 
                        null, new IScpiSetting[] { confNdeElement });

                    ScpiQuery thequery = new ScpiQuery(null, theQueryUIAction, new ScpiParameter[] { configParameter });

                    node = new ScpiNode(@"CONFigure", null, thequery);

                    node = this._scpiTree.AddNodeToRoot(node);
                }
            }

            // Commands are added for every non-virtual MeasurementBase, including disabled ones.
            foreach (KeyValuePair<string, IMeasurement> temp in this._measurementContainer)
            {
                MeasurementBase measure = temp.Value as MeasurementBase;

                // The VirtualMeasurement appears in the measurement container 
                // in some application, such as GSM. The VirtualMeasurement
                // should not appear in the CONF command.
                if ((null == measure) || (measure is VirtualMeasurement))
                {
                    continue;
                }

                if (null != measure)
                {
                    ConfMeas confMeas = new ConfMeas(measure, this);
                    string[] aliasName = measure.ScpiAliasNames;
                    // Square brackets are stripped from the elements of the array returned by
                    // ScpiAliasNames before the alias nodes are created.
                    if (aliasName != null)
                    {
                        for (int i = 0; i < aliasName.Length; i++)
                        {
                            aliasName[i] = MakeOptionalNodesFixed(aliasName[i]);
                        }
                    }

                    AddConfInitCmd(confMeas, aliasName, measure.ScpiName);
                }
            }

            //Do CONFigure:CATalog?
            if (this._scpiTree != null)
            {
                // The catalog query is added only once, under the existing CONFigure node, and
                // answers with GetAllMeasurementNames.
                node = this._scpiTree.FindNode(@"CONFigure:CATalog");
                if (node == null)
                {
                    ScpiNode confNode = this._scpiTree.FindNode("CONFigure");
                    AssertUtil.DebugAssert("ApplicationBase.AddConfInitNode()", confNode != null, "confNode variable must be non-null");

                    StringParameter retModeParameter = new StringParameter(new StringDataElement(""));
                    QueryUIAction queryGetAllMeasurementNames = new QueryUIAction(new GetAllMeasurementNamesDelegate(GetAllMeasurementNames),
                        retModeParameter.DataElement, null);

                    ScpiQuery queryModeOnly = new ScpiQuery(null, queryGetAllMeasurementNames, new ScpiParameter[] { retModeParameter });

                    ScpiNode catalogNode = new ScpiNode(@"CATalog", null, queryModeOnly);
                    confNode.AddChild(catalogNode);
                }
            }
        }

        /// <summary>
        /// Removes every '[' and then every ']', making optional parts fixed. Example: "ACP[:RES]"
        /// becomes "ACP:RES".
        /// </summary>
        private static string MakeOptionalNodesFixed(string aName)
        {
            // Remove all square brackets from the name.
            int nIndex = -1;
            while ((nIndex = aName.IndexOf('[')) > -1)
            {
                aName = aName.Remove(nIndex, 1);
            }
            while ((nIndex = aName.IndexOf(']')) > -1)
            {
                aName = aName.Remove(nIndex, 1);
            }

            return aName;
        }

        /// <summary>
        /// The pattern is case-sensitive and removes runs of lowercase letters, leaving the
        /// uppercase short form and digits. Example: names "SANalyzer" and "ACPower" give "SAN,
        /// ACP".
        /// </summary>
        private string GetAllMeasurementNames()
        {
            Regex nonLettersRe = new Regex("[a-z]*", RegexOptions.CultureInvariant);
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < this._confNames.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(@", ");
                }
                string mode = nonLettersRe.Replace(this._confNames[i], string.Empty);
                sb.Append(mode);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the position of the current ScpiName in _confNames, or -1 when there is no
        /// current measurement or it is not listed.
        /// </summary>
        public virtual void GetMeasurementName(out int measIndex)
        {
            if (CurrentMeasurement != null)
            {
                measIndex = this._confNames.IndexOf(this.CurrentMeasurement.ScpiName);
            }
            else
            {
                measIndex = -1;
            }
        }

        /// <summary>
        /// Tries the container key first, then an exact ScpiName match; null when neither exists.
        /// </summary>
        public IMeasurement GetMeasurement(string key)
        {
            if (this._measurementContainer.ContainsKey(key))
            {
                return this._measurementContainer[key];
            }
            else
            {
                return this._measurementContainer.Values.FirstOrDefault(item => item.ScpiName == key);
            }
        }

        public virtual void DoAbort()
        {
            DisableAmpcorGroupBreakMsg();

            CurrentMeasurement.Abort();
        }

        public virtual void DoInit(OverlappedOperationEvent overlappedOperationEvent)
        {
            // Aborts outside the lock, then initiates under it and signals the overlapped event so
            // the SCPI caller is released once initiation is under way. Waiting for completion
            // happens after the lock is released, so other control calls are not blocked while the
            // measurement runs.
            DisableAmpcorGroupBreakMsg();

            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            CurrentMeasurement.Abort();

            lock (_ctrlSynch)
            {
                CurrentMeasurement.InitiateMeasurement();

                if (overlappedOperationEvent != null)
                {
                    overlappedOperationEvent.Set();
                }
            }

            CurrentMeasurement.WaitMeasureDone();

            stopWatch.Stop();
            Trace.WriteLineIf(_traceSwitch.TraceInfo, "DoInit OverlappedOperation Duration: " + stopWatch.ElapsedMilliseconds + " ms", Name);
        }

        /// <summary>
        /// Either flag being true closes the break message; only AmpcorGroupBreakState is reset
        /// afterwards.
        /// </summary>
        private void DisableAmpcorGroupBreakMsg()
        {
            IBooleanParameter breakState = this.DataDictionary.SafeGet<IBooleanParameter>("AmpcorGroupBreakState");
            IBooleanParameter isBreak = this.DataDictionary.SafeGet<IBooleanParameter>("IsAmpcorGroupBreak");

            if (isBreak.Value || breakState.Value)
            {
                AmpcorGroupUtil.CloseBreakMessage(this.DataDictionary, false, false);
                breakState.Value = false;
            }
        }

        /// <summary>
        /// The attenuator-range setting is written only when the dictionary contains it. The
        /// overlapped event is signalled before waiting for the measurement to finish.
        /// </summary>
        private void DoPowRangOpt(OverlappedOperationEvent ooe, PowRfRangeOptCommandType type)
        {
            if (this.DataDictionary.Contains("Optimize Mechanical Atten Range"))
            {
                IEnumParameter etenAtten = this.DataDictionary.SafeGet<IEnumParameter>("Optimize Mechanical Atten Range");

                if (etenAtten != null)
                {
                    etenAtten.Value = type;
                }
            }

            if (ooe != null)
            {
                ooe.Set();
            }

            CurrentMeasurement.WaitMeasureDone();
        }

        //These delegates *shouldn't* be here, but are put here for sa and wlan support
        public virtual void InitImmediate(OverlappedOperationEvent overlappedOperationEvent)
        {
            // In the base class immediate and restart initiation behave the same; derived
            // applications override either one to differ.
            DoInit(overlappedOperationEvent);
        }

        public virtual void InitRestart(OverlappedOperationEvent overlappedOperationEvent)
        {
            DoInit(overlappedOperationEvent);
        }

        /// <summary>
        /// Set this variable to true in the preset dictionaly whose data
        /// should not be collected.
        /// </summary>
        protected bool SkipDataCollect { get; set; }

        /// <summary>
        /// Initialize application information and data directory.
        /// </summary>
        /// <param name="appInfo">application information.</param>
        public virtual void Initialize(IApplicationInfo appInfo, string measName)
        {
            Trace.WriteLineIf(_traceSwitch.TraceInfo, "ApplicationBase.Initialize() called");

            // Assigned first because later steps and IsSelected, ScpiName and the private-data
            // paths read ApplicationInfo.
            ApplicationInfo = appInfo;

            //Force to register the input/output properties.
            SystemInputOutputPropertiesMaster.RegisterWithMAC();

            ((ISaveRecallable)this.DataDictionary).Name = this.Name;

            // Collect App Scpi
            if (!SkipDataCollect)
            {
                // Collection of the application's own SCPI is skipped when SkipDataCollect is
                // true; the common diagnostic commands below are collected regardless.
                DataCollector.Collect(this, this, false, ScpiExtender);
            }

            // Collect common Scpi (*OPC, *STB, *STATus?...)
            DataCollector.Collect(DiagCommands, this, false, ScpiExtender);

            IStringParameter paramActiveApp = this.DataDictionary["Active Application"] as IStringParameter;
            if (paramActiveApp != null)
            {
                paramActiveApp.ValueChanged += this.OnActiveValueChanged;
            }
            ISystemDataService systemDataService = Agilent.SA.InstInterfaces.InstrumentServiceProvider.GetService<ISystemDataService>();

            // Each of the four priority inputs gets OnProcessPriorityRelatedValueChanged when
            // present; Dispose detaches the same handlers.
            if (systemDataService != null)
            {
                _displayEnabled = systemDataService["DisplayEnable"] as IBooleanParameter;
                if (_displayEnabled != null)
                {
                    _displayEnabled.AfterValueChanged += OnProcessPriorityRelatedValueChanged;
                }

                _systProcessPriority = systemDataService["System Priority"] as IIntParameter;
                if (_systProcessPriority != null)
                {
                    _systProcessPriority.ValueChanged += OnProcessPriorityRelatedValueChanged;
                }

                _initConfOffProcessPriority = systemDataService["InitContinousOff ProcessPriority"] as IIntParameter;
                if (_initConfOffProcessPriority != null)
                {
                    _initConfOffProcessPriority.ValueChanged += OnProcessPriorityRelatedValueChanged;
                }

                _dispEnabOffProcessPriority = systemDataService["DisplayEnabledOff ProcessPriority"] as IIntParameter;
                if (_dispEnabOffProcessPriority != null)
                {
                    _dispEnabOffProcessPriority.ValueChanged += OnProcessPriorityRelatedValueChanged;
                }
            }

            Hashtable ht = DataDictionary.Parent.SafeGet<Hashtable>("PlatformDatabase");
            
            // Hashtable.Clone is a shallow copy, so the application gets its own table whose
            // values are shared with the parent's.
            DataDictionary.Add("PlatformDatabase", ht.Clone());

            _arrManProvider.User = "App:" + appInfo.ScpiName;
        }

        /// <summary>
        /// This method is called after application is injected with all input/output properties' anchors' dependency
        /// </summary>
        public virtual void PostInitialize()
        {
            // Forwards to every MeasurementBase in the container, in enumeration order.
            foreach (KeyValuePair<string, IMeasurement> temp in this._measurementContainer)
            {
                MeasurementBase measure = temp.Value as MeasurementBase;
                if (null != measure)
                {
                    measure.PostInitialize();
                }
            }
        }
        
        /// <summary>
        /// stop running.
        /// </summary>
        public void Stop()
        {
            Trace.WriteLineIf(_traceSwitch.TraceInfo, "ApplicationBase.Stop() called");

            // Does nothing when already Stopped.
            if (AppState != AppStateType.Stopped)
            {
                DoStop();
            }
        }

        /// <summary>
        /// Application parameters are copied to global ones before AppState becomes Stopped, then
        /// the measurement is stopped, status bits cleared, and resolving deferred with
        /// DisconnectEvents. Physics resource locks are released next. Remote wiring is torn down
        /// only when this Stop was not requested by preset or recall, and _presetRecallStop is
        /// cleared so it affects just one Stop.
        /// </summary>
        protected virtual void DoStop()
        {
            Trace.WriteLineIf(_traceSwitch.TraceInfo, "ApplicationBase.DoStop() called");

            //To avoid the duplicated triggers.
            if (AppState != AppStateType.Stopped)
            {
                this.GlobalStateSharingManager.CopyAppParmsToGlobalParms();
            }

            AppState = AppStateType.Stopped;

            if (this._currentMeas != null)
            {
                _currentMeas.Stop();
            }

            ClearStatusRegisterBits();

            DependencyDeferResolve(DependencyDeferType.DisconnectEvents);

            ReleasePhysicsLocks();

            if (!_presetRecallStop && CurrentMeasurement.IsRemoteMeasurement)
            {
                if (_remoteMeasInitialized)
                {
                    if (_remoteManager != null)
                    {
                        _remoteManager.AppMeasControlEventHandler -= AppMeasControlEventHandler;
                    }
                    AppMeasControlEventHandler = null;
                    ExitRemoteApplication();
                    AcqBufferBase.EnableClientSideBuffering = true;
                    _remoteMeasInitialized = false;
                }
            }
            _presetRecallStop = false;
        }

        /// <summary>
        /// Called by DoStop only while tearing down remote wiring; the base does nothing.
        /// </summary>
        protected virtual void ExitRemoteApplication()
        {
            // Nothing to do
        }

        /// <summary>
        /// Sets the current measurement to idle.
        /// </summary>
        public void SetCurrentMeasToIdle()
        {
            // Turns continuous mode off and aborts, then polls every 10 ms. It returns only once
            // the state machine reports "MeasOff" or the measurement reports idle.
            this.ContinuousMode.Value = false;

            DoAbort();

            //Wait until it goes to IsIdle
            while (((IMeasStateMachine)this.CurrentMeasurement).MeasState != "MeasOff" && !this.CurrentMeasurement.IsIdle())
            {
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Initialize to the default state prior to playback.
        /// </summary>
        public void InitializeBeforePlayback()
        {
            // IEEE-style preset, so Continuous Mode is preset to false unless LegacyRST is on.
            this.Preset(true);
        }

        /// <summary>
        /// Restores the state saved in the xstate file into the application
        /// and then issues a restart command which issues an INITiate-style
        /// measurement.
        /// </summary>
        /// <param name="table"></param>
        public void Playback(Hashtable table)
        {
            // A null table skips the recall; the current measurement is initiated either way.
            if (table != null)
            {
                RecallState(table);
            }
            CurrentMeasurement.InitiateMeasurement();
        }

        /// <summary>
        /// Single Meas.
        /// </summary>
        public virtual void SingleMeas()
        {
            _currentMeas.Resume();

            // We'd like to simple call CurrentMeasurement.Instance.Single();
            // But in this way, the measurement will restart when you turn
            // the cont mode from On to Single. That is not the normal
            // behavior we expect. If we are in cont mode, we should turn
            // off the cont mode and continue the current measurement.
            if (ContinuousMode.Value)
            {
                this.ContinuousMode.Value = false;
            }
            else
            {
                // In single mode an idle measurement is initiated; a measurement still running is
                // left alone with an advisory message.
                if (this._currentMeas.IsIdle())
                {
                    this._currentMeas.InitiateMeasurement();
                }
                else
                {
                    IMessageService messageService = InstrumentServiceProvider.GetService<IMessageService>();

                    if (messageService != null)
                    {
                        messageService.PostAdvisoryMsg("Already in Single, press Restart to initiate a new sweep or sequence");
                    }
                }
            }
        }

        /// <summary>
        ///  Continuous Meas.
        /// </summary>
        public virtual void ContMeas()
        {
            // Resume runs before continuous mode is set, so a paused measurement continues under
            // the new mode.
            _currentMeas.Resume();

            this.ContinuousMode.Value = true;
        }

        /// <summary>
        /// Does the application support the legacy GPIB interface.
        /// </summary>
        public virtual bool SupportsLegacyGPIB
        {
            // The base reports no legacy GPIB support, and the initialize and uninitialize hooks
            // below do nothing.
            get { return false; }
        }

        public virtual void LegacyGPIBInitialize()
        {
        }

        public virtual void LegacyGPIBUninitialize()
        {
        }

        #region Event Handling

        /// <summary>
        /// Connects the application's registered handlers, then those of every measurement, not
        /// only the current one.
        /// </summary>
        protected void ConnectEvents()
        {
            this.EventsManager.ConnectEvents();

            foreach (KeyValuePair<string, IMeasurement> kvp in this._measurementContainer)
            {
                MeasurementBase measBase = kvp.Value as MeasurementBase;

                if (null != measBase)
                {
                    measBase.ConnectEvents();
                }
            }
        }

        /// <summary>
        /// Mirrors ConnectEvents; OnActiveValueChanged calls it when another application becomes
        /// active.
        /// </summary>
        protected void DisconnectEvents()
        {
            this.EventsManager.DisconnectEvents();

            foreach (KeyValuePair<string, IMeasurement> kvp in this._measurementContainer)
            {
                MeasurementBase measBase = kvp.Value as MeasurementBase;

                if (null != measBase)
                {
                    measBase.DisconnectEvents();
                }
            }
        }

        /// <summary>
        /// Tell the dependency resolver to enable resolve.
        /// </summary>
        public virtual void DependencyDeferResolve()
        {
            // Uses DependencyDeferType.Default for the application and every measurement.
            DependencyDeferResolve(DependencyDeferType.Default);
        }

        /// <summary>
        /// Tell the dependency resolver to enable resolve based on the defer type.
        /// </summary>
        /// <param name="type"> The defer type. </param>
        public virtual void DependencyDeferResolve(DependencyDeferType type)
        {
            // Defers the application resolver first, then each measurement's, with the same defer
            // type.
            if (DependencyResolver != null)
            {
                DependencyResolver.DeferResolve(type);
            }

            // Add resolvers from Measurement
            foreach (KeyValuePair<string, IMeasurement> kvp in this._measurementContainer)
            {
                MeasurementBase measBase = kvp.Value as MeasurementBase;

                if (null != measBase)
                {
                    measBase.DependencyResolver.DeferResolve(type);
                }
            }
        }

        /// <summary>
        /// Tell the dependency resolver to enable resolver based on the resove type.
        /// </summary>
        /// <param name="type">The resolve type.</param>
        public virtual void DependencyResolve(DependencyResolveType type)
        {
            // Resolves the application first and then every measurement with the same type, so
            // measurement rules see resolved application values.
            if (DependencyResolver != null)
            {
                DependencyResolver.Resolve(type);
            }

            // Add resolvers from Measurement
            foreach (KeyValuePair<string, IMeasurement> kvp in this._measurementContainer)
            {
                MeasurementBase measBase = kvp.Value as MeasurementBase;

                if (null != measBase)
                {
                    measBase.DependencyResolver.Resolve(type);
                }
            }
        }

        /// <summary>
        /// A null table raises nothing. Otherwise StateRecalling fires, then the RecallingState
        /// hook, then RecallingState on each measurement whose Name is a key in the table.
        /// </summary>
        private void InvokeRecallingEvents(System.Collections.Hashtable data)
        {
            if (null == data)
            {
                return;
            }

            if (this.StateRecalling != null)
            {
                this.StateRecalling(this, new SaveRecallValuesTableArgs(data));
            }

            RecallingState(data);

            foreach (KeyValuePair<string, IMeasurement> temp in this._measurementContainer)
            {
                IMeasurement measurement = temp.Value;

                if (data.ContainsKey(measurement.Name))
                {
                    measurement.RecallingState(data[measurement.Name] as Hashtable);
                }
            }
        }

        #endregion

        /// <summary>
        /// Fixed at type load as a subfolder of the user's application-data folder.
        /// </summary>
        public static string PrivateDataTopDirectory
        {
            get { return _saAppDataPath; }
        }

        public virtual void SavePrivateData()
        {
            if (!HasPrivateData)
                return;

            // The file is named from the application's ScpiName with a ".bin" extension inside the
            // top directory; the table is cleared once saved.
            String privatedatafile = _saAppDataPath + @"\" + this.ApplicationInfo.ScpiName + @".bin";
            SerializeService.Save(_privateData, privatedatafile, FileType.Binary);
            _privateData.Clear();
        }

        /// <summary>
        /// Recall Private Data
        /// </summary>
        public virtual void RecallPrivateData()
        {
            if (!HasPrivateData)
                return;

            String privatedatafile = _saAppDataPath + @"\" + this.ApplicationInfo.ScpiName + @".bin";
            // Replaces the table rather than merging, so entries not in the file are lost.
            this._privateData = SerializeService.Recall(privatedatafile);
        }

        #region Default Behavior of the data objects in the application

        /// <summary>
        /// Presets only the application's own dictionary without stopping or raising events, unlike
        /// the two-argument overload.
        /// </summary>
        public virtual void PresetDataObjects(SaveRecallType type)
        {
            ((ISaveRecallable) DataDictionary).PresetDataObjects(type);
        }

        void IApplication.RecallVirtualViewState(Hashtable table)
        {
            // Differs from RecallState: the table is applied directly to DataDictionary and passed
            // whole to the recalling events. Global values are copied into the application
            // afterwards, and the enabled-state sync and input-port adjustment are not done.
            var diagTimer = new DiagRuntimeIntervalTimer("RecallVirtualViewState()", 
                DiagRuntimeCategory.Applications, TraceLevel.Info, Name);

            // Stop the current measurement before recall the state
            _presetRecallStop = true;
            // The flag is set before Stop so DoStop keeps any remote measurement wiring in place
            // across the recall.
            Stop();

            lock (this._ctrlSynch)
            {
                try
                {
                    IsStateRecalling = true;
                    // Errors here are logged and swallowed; the finally block still restores the
                    // active measurement, resolves dependencies and restarts.
                    InvokeRecallingEvents(table);
                    ISystemApplication sysApp = GetSystemApplication();
                    if (null != sysApp)
                        sysApp.DependencyDeferResolve();

                    ((ISaveRecallable)DataDictionary).SetDataCollection(table);
                }
                catch (Exception e)
                {
                    MessageLogger.Instance.PublishException("ApplicationBase::SetDataCollection", e);
                }
                finally
                {
                    // Get the correct active measurement after recall action.
                    if (_currentMeas.ScpiName != _activeMeas.Value)
                    {
                        // Recalled Active Measurement may name a different measurement;
                        // RefreshActiveMeasurement switches to it while the application is still
                        // stopped and recalling.
                        RefreshActiveMeasurement();
                    }

                    ISystemApplication sa = GetSystemApplication();

                    if (sa != null)
                    {
                        sa.DependencyResolve(DependencyResolveType.RecallVirtualViewState);
                    }

                    DependencyResolve(DependencyResolveType.RecallVirtualViewState);

                    this.GlobalStateSharingManager.CopyGlobalParmsToAppParms();

                    IsStateRecalling = false;
                    // Marks the current measurement dirty once recalling is over, whether or not
                    // the recall succeeded.
                    this._currentMeas.IsDirty.Value = true;
                    this.RestoreLimits();
                    
                    // Only a selected application is restarted after the recall.
                    if (this.IsSelected)
                    {
                        this.Start();
                    }
                }
            }

            diagTimer.Stop();
        }

        /// <summary>
        /// Stops with _presetRecallStop set, then recalls under the control lock while
        /// IsStateRecalling is true. The recalling events get the application's sub-table, found
        /// under Name. Failures are logged and swallowed, and the finally block reconciles the
        /// active measurement, resolves dependencies, copies application values to global ones and
        /// restarts a selected application.
        /// </summary>
        public virtual void RecallState(IDataDictionary dictionary, System.Collections.Hashtable data)
        {
            IDiagRuntimeData diagRuntimeData = Agilent.SA.InstInterfaces.InstrumentServiceProvider.GetService<Agilent.SA.InstInterfaces.IDiagRuntimeData>();

            if (diagRuntimeData != null)
            {
                diagRuntimeData.AddCodeMarkerIf(TraceLevel.Info, DiagRuntimeCategory.Applications, "RecallState() starting...", Name);
            }

            Stopwatch swa = new Stopwatch();
            swa.Start();

            // Stop the current measreument before recall the state
            _presetRecallStop = true;
            Stop();

            lock (this._ctrlSynch)
            {
                try
                {
                    IsStateRecalling = true;
                    if (data.Contains(Name))
                    {
                        InvokeRecallingEvents(data[Name] as Hashtable);
                    }
                    // The system application's resolver is deferred too, so its rules are not
                    // resolved while recalled values are half applied.
                    ISystemApplication sysApp = GetSystemApplication();
                    if (null != sysApp)
                        sysApp.DependencyDeferResolve();

                    // Virtual step that applies the table; the surrounding defer, resolve and
                    // restart steps run no matter how it is overridden.
                    RecallStateCore(dictionary, data);
                }
                catch (Exception e)
                {
                    MessageLogger.Instance.PublishException("ApplicationBase::SetDataCollection", e);
                }
                finally
                {
                    // Get the correct active measurement after recall action.
                    if (_currentMeas.ScpiName != _activeMeas.Value)
                    {
                        RefreshActiveMeasurement();
                    }

                    // Force push all the common locals.
                    this.StateSharingManager.SynchParameterEnabledFromLocalToCommon(this.DataDictionary[this._currentMeas.Name] as 
                        Agilent.SA.InstInterfaces.IDataDictionary);

                    // The system application is resolved before this application, in the same
                    // order as in PresetDataObjects.
                    ISystemApplication sa = GetSystemApplication();

                    if (sa != null)
                    {
                        sa.DependencyResolve(DependencyResolveType.RecallVirtualViewState);
                    }

                    DependencyResolve(DependencyResolveType.RecallVirtualViewState);

                    this.GlobalStateSharingManager.CopyAppParmsToGlobalParms();

                    IsStateRecalling = false;
                    _currentMeas.IsDirty.Value = true;
                    RestoreLimits();
                    
                    if (IsSelected)
                        Start();

                    // ExtMixerIsLicensed Test
                    if (!IoUtils.ExtMixerIsLicensed)
                    {
                        // Without an external-mixer license, a recalled input port of RfPresel3G
                        // is changed to RfCoupled. This happens after the application has been
                        // restarted.
                        ISystemDataService systemDataService = Agilent.SA.InstInterfaces.InstrumentServiceProvider.GetService<ISystemDataService>();
                        if (systemDataService != null)
                        {
                            IEnumParameter input = systemDataService["Input Port"] as IEnumParameter;
                            if ((SignalInput)input.Value == SignalInput.SignalInputRfPresel3G)
                            {
                                input.Value = SignalInput.SignalInputRfCoupled;
                            }
                        }
                    }
                }
            }

            swa.Stop();
            if (diagRuntimeData != null)
            {
                diagRuntimeData.AddElapsedMs(DiagRuntimeCategory.Applications, "RecallState() done", Name,
                    swa.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Raises StateRecalled with SerializeService.RecalledInfo as the event args; both recall
        /// paths call it after IsStateRecalling is cleared.
        /// </summary>
        public void RestoreLimits()
        {
            if (StateRecalled != null)
            {
                StateRecalled(this, SerializeService.RecalledInfo);
            }
        }

        /// <summary>
        /// Base behavior applies the whole table to the given dictionary; overrides replace only
        /// this step of RecallState.
        /// </summary>
        public virtual void RecallStateCore(IDataDictionary dictionary, System.Collections.Hashtable data)
        {
            ((ISaveRecallable)dictionary).SetDataCollection(data);
        }
        
        /// <summary>
        /// Takes a State snapshot of src, removes the listed top-level keys, then recalls it into
        /// dst through the full RecallState. Example: exception "X" removes only a top-level entry
        /// "X"; nested entries of that name stay.
        /// </summary>
        public void RecallState(IDataDictionary dst, IDataDictionary src, List<string> exceptions)
        {
            System.Collections.Hashtable stateData = ((ISaveRecallable)src).GetDataCollection((int)SaveRecallType.State);
            if (exceptions != null)
            {
                foreach (String exception in exceptions)
                {
                    if (stateData.Contains(exception))
                    {
                        stateData.Remove(exception);
                    }
                }
            }

            RecallState(dst, stateData);
        }

        /// <summary>
        /// Receives the application's sub-table before the measurements' hooks; the base does
        /// nothing.
        /// </summary>
        protected virtual void RecallingState(System.Collections.Hashtable data)
        {
        }

        /// <summary>
        /// Direction comes from which argument parses as a DeviceDataType, ignoring case, with src
        /// checked first. A device src exports its data to a file named dest in the container's
        /// default directory. A device dest imports the file named src and then writes it to the
        /// device. Enum.TryParse also accepts numeric strings, and an unmapped or unparseable pair
        /// does nothing.
        /// </summary>
        public virtual void CopyDevice(string src, string dest)
        {
            if (!SupportDeviceCopy || _deviceDataContainerTypes.Count == 0)
                return;

            bool directionFlag = true;
            DeviceDataType deviceType;
            bool success = Enum.TryParse(src, true, out deviceType);

            if (!success)
            {
                success = Enum.TryParse(dest, true, out deviceType);
                directionFlag = false;
            }

            if (!success)
                return;

            ISaveRecallService service = InstrumentServiceProvider.GetService<ISaveRecallService>();
            IMessageService msgService = InstrumentServiceProvider.GetService<IMessageService>();

            if (this._deviceDataContainerTypes.ContainsKey(deviceType))
            {
                DataContainerType type = this._deviceDataContainerTypes[deviceType];
                if (directionFlag)
                {
                    string path = Path.Combine(service.GetDataDefaultDirectory(type, null), dest);
                    service.DoExportDataToFile(ref path, type, (int)SaveRecallType.Device);
                }
                else
                {
                    string path = Path.Combine(service.GetDataDefaultDirectory(type, null), src);
                    if (service.DoImportDataFromFile(path, type, (int)SaveRecallType.Device))
                    {
                        IDeviceDataServiceContainer container = InstrumentServiceProvider.GetService<IDeviceDataServiceContainer>();

                        // The result is reported as an advisory on success or a communication
                        // error on failure; nothing is reported when the import itself returns
                        // false.
                        if (container.WriteDataToDevice(deviceType))
                        {
                            msgService.PostAdvisoryMsg("Write " + dest + " data completed.");
                        }
                        else
                        {
                            msgService.PostErrorMsg(ScpiStatusNumber.CommunicationError, dest + " data write failure.");
                        }
                    }
                }
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// Get dictionary for save recall.
        /// </summary>
        /// <returns></returns>
        internal virtual DataDictionary GetStateDictionary()
        {
            // Top-level keys are the application under Name, its parent dictionary under the
            // parent's name, and the internal source data when that service exists.
            DataDictionary dic = new DataDictionary("state");
            //for PR "Output/Input type change" test
            dic.Add(this.Name, this);

            IDataDictionary parent = this.DataDictionary.Parent;
            if (parent != null)
            {
                dic.Add(((ISaveRecallable)parent).Name, parent);
            }

            IInternalSourceCtrlDataService srcCtrl = InstrumentServiceProvider.GetService<IInternalSourceCtrlDataService>();
            if (srcCtrl != null)
            {
                dic.Add(((ISaveRecallable)srcCtrl.DataDictionary).Name, srcCtrl.DataDictionary);
            }
            return dic;
        }

        //let it raise the exception. because the error is unexpected.
        internal virtual IDataDictionary PresetDictionary
        {
            // Same as GetStateDictionary except that the source dictionary is left out when its
            // "SourcePresetIndependent" value is true.
            get
            {
                IDataDictionary dic = GetStateDictionary();
                IInternalSourceCtrlDataService srcCtrl = InstrumentServiceProvider.GetService<IInternalSourceCtrlDataService>();
                if (srcCtrl != null && srcCtrl.DataDictionary.SafeGetValue<bool>("SourcePresetIndependent"))
                {
                    if (dic.Contains(((ISaveRecallable)srcCtrl.DataDictionary).Name))
                    {
                        dic.Remove(((ISaveRecallable)srcCtrl.DataDictionary).Name);
                    }
                }
                return dic;
            }
        }

        /// <summary>
        /// Stops the application with _presetRecallStop set and holds "Auto Align Allowed" false
        /// for the whole preset, restoring its earlier value at the end. Under the control lock it
        /// raises Presetting, defers the system resolver and presets the dictionary; errors are
        /// logged and swallowed. The finally block reconciles the active measurement, resolves,
        /// copies to global, raises Presetted and restarts when allowed.
        /// </summary>
        public virtual void PresetDataObjects(IDataDictionary dictionary, SaveRecallType type)
        {
            _presetRecallStop = true;
            Stop();

            bool curAutoAlighAllowedState = true;

            IAlignmentService alignService = InstrumentServiceProvider.GetService<IAlignmentService>();
            if (alignService != null)
            {
                lock (alignService.StateLock)
                {
                    curAutoAlighAllowedState = this.DataDictionary.SafeGet<IBooleanParameter>("Auto Align Allowed").Value;
                    this.DataDictionary.SafeGet<IBooleanParameter>("Auto Align Allowed").Value = false;
                }
            }

            lock (this._ctrlSynch)
            {
                try
                {
                    IsStateRecalling = true;
                    if (Presetting != null)
                    {
                        Presetting(type, null);
                    }

                    ISystemApplication sa = GetSystemApplication();

                    if (sa != null)
                    {
                        sa.DependencyDeferResolve();
                    }

                    // Preset all the data objects based on the preset type.
                    ((ISaveRecallable)dictionary).PresetDataObjects(type);

                    // Saved state and screen paths, including each measurement's, are cleared only
                    // when the preset type carries PresetAutoFilenameInfo.
                    if ((type & SaveRecallType.PresetAutoFilenameInfo) != 0)
                    {
                        PresetAutoFilenameInfo();
                    }
                }
                catch (Exception e)
                {
                    MessageLogger.Instance.PublishException("ApplicationBase::PresetDataObjects, PresetDataObjects: Make sure that there are default values assigned for every parameter type, and try again", e);
                }
                finally
                {
                    // Get the correct active measurement after preset action.
                    if (_currentMeas.ScpiName != _activeMeas.Value)
                    {
                        if (_isFirstLoadingPreset)
                        {
                            _activeMeas.Value = _currentMeas.ScpiName;
                        }
                        else
                        {
                            RefreshActiveMeasurement();
                        }
                    }

                    // Force push all the common locals.
                    this.StateSharingManager.SynchParameterEnabledFromLocalToCommon(this.DataDictionary[this._currentMeas.Name] as
                        Agilent.SA.InstInterfaces.IDataDictionary);

                    ISystemApplication sa = GetSystemApplication();

                    if (sa != null)
                    {
                        sa.DependencyResolve(DependencyResolveType.ConnectPrefactory);
                    }

                    // The application's own resolvers are resolved with ConnectPrefactory only
                    // when it is selected.
                    if (IsSelected)
                    {
                        DependencyResolve(DependencyResolveType.ConnectPrefactory);
                    }

                    this.GlobalStateSharingManager.CopyAppParmsToGlobalParms();

                    IsStateRecalling = false;

                    if (Presetted != null)
                    {
                        Presetted(type, null);
                    }

                    // A first-load preset never restarts the application, even when it is
                    // selected.
                    if (IsSelected && !_isFirstLoadingPreset)
                        Start();
                }
            }

            if (alignService != null)
            {
                lock (alignService.StateLock)
                {
                    this.DataDictionary.SafeGet<IBooleanParameter>("Auto Align Allowed").Value = curAutoAlighAllowedState;
                }
            }
        }

        /// <summary>
        /// To see if the current app container is being controller by front panel.
        /// </summary>
        public bool IsSelected 
        {
            // False when the "Active Application" entry is missing or not a string parameter;
            // otherwise ApplicationInfo decides whether its value names this application.
            get
            {
                IStringParameter activeApp = this.DataDictionary["Active Application"] as IStringParameter;

                if (null != activeApp && this.ApplicationInfo.HasScpiName(activeApp.Value))
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// application state
        /// </summary>
        public AppStateType AppState
        {
            get
            {
                // Each read or write takes the reader-writer lock on its own; a check followed by
                // a set is not covered as one step.
                this._rwlForState.AcquireReaderLock(Timeout.Infinite);
                AppStateType returnstatus = this._appState;
                this._rwlForState.ReleaseReaderLock();
                return returnstatus;
            }
            protected set
            {
                this._rwlForState.AcquireWriterLock(Timeout.Infinite);
                this._appState = value;
                this._rwlForState.ReleaseWriterLock();
            }
        }

        public bool IsStateRecalling
        {
            get
            {
                this._rwlForState.AcquireReaderLock(Timeout.Infinite);
                bool returnstatus = this._isStateRecalling;
                this._rwlForState.ReleaseReaderLock();
                return returnstatus;
            }
            protected set
            {
                this._rwlForState.AcquireWriterLock(Timeout.Infinite);
                this._isStateRecalling = value;
                this._rwlForState.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Unlike AppState and IsStateRecalling, this flag is read and written without the
        /// reader-writer lock.
        /// </summary>
        public bool IsMeasurementChangeInProcess
        {
            get { return this._isMeasurementChangeInProcess; }
            protected set { this._isMeasurementChangeInProcess = value; }
        }

        public bool IsSequenceRecalling
        {
            get
            {
                return this._isSequenceRecalling;
            }
        }

        protected void CoupleParameters()
        {
        }

        protected static void ReleasePhysicsLocks()
        {
            // Releases every system resource lock through the provider; DoStop calls it on each
            // stop.
            IPhysicsResourceLockProvider stateThrottleProvider = Agilent.SA.InstInterfaces.InstrumentServiceProvider.GetService<IPhysicsResourceLockProvider>();
            stateThrottleProvider.ReleaseAllSystemResourceLocks();
        }

        protected void SetAmplitudeCorrectionStates(bool state)
        {
            // The cast unboxes the "AmpcorLLAllowed" value and throws if it is not a bool. When
            // allowed, the apply-corrections switch and each state element get the requested
            // Enabled value and the same disabled-error message, which is set even when enabling.
            bool allowedFlag = (bool)this.DataDictionary["AmpcorLLAllowed"];

            if (allowedFlag)
            {
                string errMsg = ApplicationResourceHelper.GetMessage(CommonResources.RuntimeConfigLocked);
                IBooleanParameter applyCorr = this.DataDictionary.SafeGet<IBooleanParameter>("AmpcorApplyCorrections");
                applyCorr.Enabled = state;
                applyCorr.DisabledErrorMessage = errMsg;
                IBooleanParameterArray state8596 = this.DataDictionary.SafeGet<IBooleanParameterArray>("AmpcorState");

                for (int i = 0; i < state8596.Size; ++i)
                {
                    state8596[i].Enabled = state;
                    state8596[i].DisabledErrorMessage = errMsg;
                }
            }
        }

        public string LastStatePath
        {
            get
            {
                // Cleared when its directory no longer exists. Path.GetDirectoryName returns null
                // for null and an empty string for a bare file name, and Directory.Exists is false
                // for both, so "x.state" becomes null.
                if (!Directory.Exists(Path.GetDirectoryName(_lastStatePath)))
                {
                    _lastStatePath = null;
                }

                return _lastStatePath;
            }

            set { _lastStatePath = value; }
        }

        public string LastScreenPath
        {
            get
            {
                if (!Directory.Exists(Path.GetDirectoryName(_lastScreenPath)))
                {
                    _lastScreenPath = null;
                }

                return _lastScreenPath;
            }

            set { _lastScreenPath = value; }
        }

        /// <summary>
        /// Clears both remembered paths, then each measurement's own auto-filename data.
        /// </summary>
        private void PresetAutoFilenameInfo()
        {
            _lastStatePath = null;
            _lastScreenPath = null;

            foreach (KeyValuePair<string, IMeasurement> temp in this._measurementContainer)
            {
                MeasurementBase measure = temp.Value as MeasurementBase;
                if (null != measure)
                {
                    measure.PresetAutoFilenameInfo();
                }
            }
        }

        /// <summary>
        /// Get dictionary.
        /// </summary>
        public IDataDictionary DataDictionary { get; private set; }

        public virtual System.Collections.Hashtable ScpiTable
        {
            get
            {
                // Reads from the extender, which CreateScpi drops after building the tree.
                return this._scpiExtender.ScpiTable;
            }
        }

        /// <summary>
        /// Name of the application.
        /// </summary>
        public string Name
        {
            get
            {
                return this._applicationName;
            }

            set
            {
                // Renames the data dictionary too, so saved state uses the new name as its key.
                this._applicationName = value;
                ((ISaveRecallable)this.DataDictionary).Name = value;
            }
        }

        public string ScpiName
        {
            get
            {
                // Null until Initialize has supplied ApplicationInfo.
                if (null == this.ApplicationInfo)
                    return null;
                return this.ApplicationInfo.ScpiName;
            }
        }

        #endregion

        #endregion

        #region ArrayManager

        public ArrayManager<T> GetArrayManager<T>()
        {
            // Served by the observer, which is registered with this application's provider.
            return _arrManObserver.GetArrayManager<T>();
        }

        protected ArrayManagerObserver ArrayManagerObserver
        {
            get { return _arrManObserver; }
        }

        public void SetArrayManager(ArrayManager<float> newArrManFloat, ArrayManager<double> newArrManDouble)
        {
            // Hands both managers to the provider that the observer is registered with.
            _arrManProvider.SetArrayManager(newArrManFloat, newArrManDouble);
        }

        /// <summary>
        /// Receives the observer's allocate event, wired in the constructor; the base does nothing.
        /// </summary>
        protected virtual void OnAllocateArraySegments(object sender, EventArgs args)
        {
        }

        #endregion

        protected virtual void contModeChanged(object sender, EventArgs e)
        {
            // The mode is forwarded to the current measurement before the priority is recomputed,
            // since Continuous Mode is one of SetProcessPriority's inputs.
            this._currentMeas.ContModeChange(this.ContinuousMode.Value);
            SetProcessPriority();
        }

        /// <summary>
        /// An empty Active Measurement falls back to its default value. A measurement whose
        /// ScpiName matches becomes current through the full setter, otherwise DefaultMeasurement
        /// does, if any. Recall and preset call this while stopped and recalling, so the swap is
        /// allowed. The swap starts a selected measurement, so it is stopped again right away and
        /// left for the later application Start.
        /// </summary>
        private void RefreshActiveMeasurement()
        {
            if (String.IsNullOrEmpty(_activeMeas.Value))
            {
                _activeMeas.Value = _activeMeas.DefaultValue;
            }
            if (_currentMeas.ScpiName != _activeMeas.Value)
            {
                foreach (KeyValuePair<string, IMeasurement> temp in this._measurementContainer)
                {
                    MeasurementBase measure = temp.Value as MeasurementBase;

                    if (null != measure && measure.ScpiName == this._activeMeas.Value)
                    {
                        CurrentMeasurement = measure;
                        CurrentMeasurement.Stop();
                        return;
                    }
                }

                // If we cannot find active measurement from state, then we reset active measurement to default one.
                if (DefaultMeasurement != null)
                {
                    CurrentMeasurement = DefaultMeasurement;
                    CurrentMeasurement.Stop();
                }
            }
        }

        protected virtual void MacTraceLevelChanged(object sender, EventArgs e)
        {
            // Copies the diagnostic trace level to the MAC trace switch whenever it changes.
            Agilent.SA.MAC.Diagnostics.TraceSwitch.Level = this.DiagCommands.MacTraceLevel.Value;
        }

        private void OnProcessPriorityRelatedValueChanged(object sender, EventArgs e)
        {
            SetProcessPriority();
        }

        private void OnActiveValueChanged(object sender, EventArgs e)
        {
            IStringParameter stringParam = sender as IStringParameter;

            if (null != stringParam)
            {
                // Compared with the exact ScpiName, whereas IsSelected asks
                // ApplicationInfo.HasScpiName.
                bool active = stringParam.Value == this.ApplicationInfo.ScpiName;

                if (active)
                {
                    SetProcessPriority();
                }
                else
                {
                    // When another application becomes active, events of this application and all
                    // its measurements are disconnected.
                    DisconnectEvents();
                }
            }
        }

        /// <summary>
        /// On Radio Standard Parameter changed.
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">event args</param>
        public void OnRadioStandardAfterValueChanged(object sender, EventArgs e)
        {
            // Ignored during a recall, so a recall that changes the radio standard does not load
            // standard data again.
            if (IsStateRecalling)
            {
                return;
            }

            Hashtable dataCollection = StandardPreset.LoadStandardData(this);

            if (null == dataCollection)
            {
                return;
            }

            // The recall below takes other locks and resolves dependencies, which use
            // DataObject.SyncRoot as their state lock, so the caller must not already hold it.
            AssertUtil.DebugAssert("OnRadioStandardAfterValueChanged", !Monitor.IsEntered(DataObject.SyncRoot),
                "The current thread should not hold DataObject.SyncRoot lock.");
            RecallState(GetStateDictionary(), dataCollection);
        }

        /// <summary>
        /// Find a ScpiNode as a child node if it exists, otherwise create a new node
        /// as a child of parentScpiNode.
        /// </summary>
        /// <param name="parentScpiNode"></param>
        /// <param name="mnemonic"></param>
        /// <param name="numericSuffix"></param>
        /// <returns></returns>
        public static ScpiNode FindOrCreateScpiNode(ScpiNode parentScpiNode,
            string mnemonic, NumericSuffixDataElement numericSuffix)
        {
            //Find a node which has been added to parentScpiNode previously.
            //Remove replace removes left brackets and right brackets from the
            //mnemonic.
            ScpiNode scpiNode = parentScpiNode.FindChild(mnemonic.Replace(@"[:", @"").Replace(@"[", @"").Replace(@"]", @""));

            //If the node does not exist, create a new one.
            if (null == scpiNode)
            {
                // The search strips "[:", "[" and "]", but a new node keeps the original mnemonic.
                // Example: "[:SENSe]" is searched as "SENSe". The numeric suffix is applied only
                // to a newly created node, never to one that already exists.
                scpiNode = parentScpiNode.AddChild(mnemonic, (ScpiParameter)null);
                if (null != numericSuffix) 
                {
                    scpiNode.NumericSuffix = numericSuffix;
                }
            }

            return scpiNode;
        }

        public static ScpiNode FindOrCreateScpiNode(ScpiNode parentScpiNode,
            string mnemonic)
        {
            // Same lookup without a numeric suffix.
            return FindOrCreateScpiNode(parentScpiNode,
                mnemonic, null);
        }

        /// <summary>
        /// SCPI format command:<br></br>
        /// :FORMat[:DATA] FORM [,bits]
        /// </summary>
        private void CreateFormatDataCommand()
        {
            // Builds FORMat[:TRACe][:DATA] with a format type and an optional bit count, bound to
            // the inner data elements of FormatDataType and FormatDataBits. The FORMat root node
            // is added when the tree lacks it.
            IEnumParameter formatDataType = this.DataDictionary.SafeGet<IEnumParameter>("FormatDataType");
            INumericParameter formatDataBits = this.DataDictionary.SafeGet<IIntParameter>("FormatDataBits");

            EnumParameter formatDataTypeParam = new EnumParameter(
                formatDataType.DataElement.InnerDataElement);
            DecimalNumericParameter bits = new DecimalNumericParameter(formatDataBits.DataElement.InnerDataElement);
            bits.IsOptional = true;

            SetFormatDelegate formatDataDel = new SetFormatDelegate(SetFormat);
            CommandUIAction formatDataCommandUIAction = new CommandUIAction(formatDataDel,
                null,
                new IScpiSetting[] { formatDataType.DataElement.InnerDataElement, formatDataBits.DataElement.InnerDataElement });
            ScpiCommand formatDataCommand = new ScpiCommand(new ScpiParameter[] { formatDataTypeParam, bits }, formatDataCommandUIAction);

            // Format is write-only (can't return bits from number and can't send form:data correctly
            // to front panel)
            ScpiQuery formatDataQuery = new ScpiQuery(null, QueryUIAction.Empty, new ScpiParameter[] { formatDataTypeParam, bits });
            ScpiNode dataNode = new ScpiNode("[DATA]", formatDataCommand, formatDataQuery);

            // create optional TRACe wrapper node
            ScpiNode traceNode = new ScpiNode("[TRACe]", (ScpiParameter)null);
            traceNode.AddChild(dataNode);

            ScpiNode formatNode = this._scpiTree.FindNode("FORMat");

            if (null == formatNode)
            {
                // MAC doesn't have :FORMat:DATA, so it needs to be added for VXTA
                formatNode = this._scpiTree.AddNodeToRoot(new ScpiNode("FORMat", (ScpiParameter)null));
            }

            formatNode.AddChild(traceNode);
        }

        /// <summary>
        /// Implements setting data format to be UINT, 32, or 8.
        /// </summary>
        /// <param name="formatType">Format: UINT, REAL, or ASC.</param>
        /// <param name="bits">Bits: Default (let FrameworkCore choose), 8, or 32.</param>
        private void SetFormat(FormatType formatType, ref double bits)
        {
            // Normalizes the bit count, which goes back to the caller through ref. ASCii forces 8
            // and Integer forces 32, while Real keeps 32 or 64 and turns anything else into 32.
            // Example: REAL,16 becomes 32 with FormatData Real32. FormatDataBits is written only
            // when it changes, and an unknown type returns with nothing changed.
            IIntParameter formatDataBits = this.DataDictionary.SafeGet<IIntParameter>("FormatDataBits");
            IEnumParameter formatData = this.DataDictionary.SafeGet<IEnumParameter>("FormatData");

            switch (formatType)
            {
                case FormatType.Ascii:
                    if (bits != 8)
                    {
                        bits = 8;
                    }
                    formatData.Value = DataFormatType.Ascii;

                    //if they are changing it while both are the same, the order doesn't matter too much.
                    if (formatDataBits.Value != bits)
                    {
                        formatDataBits.Value = (int) bits;
                    }
                    break;

                case FormatType.Integer:
                    if (bits != 32)
                    {
                        bits = 32;
                    }
                    formatData.Value = DataFormatType.Int32;

                    if (formatDataBits.Value != bits)
                    {
                        formatDataBits.Value = (int) bits;
                    }
                    break;

                case FormatType.Real:
                    if (bits != 32 && bits != 64)
                    {
                        bits = 32;
                    }

                    if (bits == 32)
                    {
                        formatData.Value = DataFormatType.Real32;
                    }
                    else
                    {
                        formatData.Value = DataFormatType.Real64;
                    }

                    if (formatDataBits.Value != bits)
                    {
                        formatDataBits.Value = (int) bits;
                    }
                    break;

                default:
                    return;
            }
        }

        /// <summary>
        /// On format data type changed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">EventArgs.</param>
        private void OnDataFormatTypeChanged(object sender, EventArgs e)
        {
            // Reverse mapping from FormatData to the SCPI type and bit parameters, then the
            // list-query output is updated. A value outside the four handled formats leaves type
            // and bits as they are but is still passed on.
            IEnumParameter dataFormatType = this.DataDictionary.SafeGet<IEnumParameter>("FormatDataType");
            IIntParameter dataFormateBits = this.DataDictionary.SafeGet<IIntParameter>("FormatDataBits");
            IEnumParameter formatData = this.DataDictionary.SafeGet<IEnumParameter>("FormatData");

            switch ((DataFormatType)formatData.Value)
            {
                case DataFormatType.Ascii:
                    dataFormatType.Value = FormatType.Ascii;
                    dataFormateBits.Value = 8;
                    break;

                case DataFormatType.Int32:
                    dataFormatType.DataElement.Value = FormatType.Integer;
                    dataFormateBits.Value = 32;
                    break;

                case DataFormatType.Real32:
                    dataFormatType.DataElement.Value = FormatType.Real;
                    dataFormateBits.Value = 32;
                    break;

                case DataFormatType.Real64:
                    dataFormatType.DataElement.Value = FormatType.Real;
                    dataFormateBits.Value = 64;
                    break;
            }

            ScpiListQuery.SetDataFormat((DataFormatType)formatData.Value);
        }

        /// <summary>
        /// On byte order changed.
        /// </summary>
        /// <param name="sender">Sender object.</param>
        /// <param name="e">EventArgs.</param>
        private void OnByteOrderChanged(object sender, EventArgs e)
        {
            // A sender that is not an enum parameter is ignored.
            IEnumParameter byteOrder = sender as IEnumParameter;

            if (null != byteOrder)
            {
                ScpiListQuery.SetByteOrder((ByteOrderType)byteOrder.Value);
            }
        }

        public virtual void PresetSystemParamsStepRpgProviders()
        {
            // Forwards to the system application when that service is available.
            ISystemApplication sysApp = GetSystemApplication();
            if (sysApp != null)
                sysApp.PresetStepRPGProviders();
        }

        private ISystemApplication GetSystemApplication()
        {
            return InstrumentServiceProvider.GetService<ISystemApplication>();
        }

        /// <summary>
        /// Set current measurment's window status to ZOOM.
        /// </summary>
        private void DoZoom()
        {
            if (CurrentMeasurement == null)
                return;
            IEnumParameter windowState = this.CurrentMeasurement.DataDictionary["WindowState"] as IEnumParameter;
            windowState.Value = WindowState.Maximized;
        }

        /// <summary>
        /// Set current measurment's window status to TILE.
        /// </summary>
        private void DoTile()
        {
            if (CurrentMeasurement == null)
                return;
            IEnumParameter windowState = this.CurrentMeasurement.DataDictionary["WindowState"] as IEnumParameter;
            windowState.Value = WindowState.Normal;
        }

        #region IDataAccessServiceContainer Members

        public DataSerializerDictionary DataSerializers
        {
            // Created on first access and kept for the application's lifetime.
            get { return _dataSerializers ?? (_dataSerializers = new DataSerializerDictionary()); }
        }

        public virtual IDataSerializer FindDataSerializer(DataContainerType type)
        {
            // The current measurement's serializer takes precedence; the application's own
            // registration is a fallback, and null is returned when neither has one.
            IDataSerializer serializer = this.CurrentMeasurement.FindDataSerializer(type);
            if (serializer == null && DataSerializers.Contains(type))
                serializer = DataSerializers[type];
            return serializer;
        }

        /// <summary>
        /// Add a device data serializer.
        /// </summary>
        /// <param name="device"></param>
        /// <param name="containerTyppe"></param>
        /// <param name="serializer"></param>
        protected void AddDeviceDataSerializer(DeviceDataType device, DataContainerType containerTyppe, IDataSerializer serializer)
        {
            // Registers the serializer by container type and remembers which container holds the
            // device's data for CopyDevice. Dictionary.Add throws on a duplicate device even when
            // the debug assertion is compiled out.
            AssertUtil.DebugAssert("Application Base", !this._deviceDataContainerTypes.ContainsKey(device), device + " is already added.");
            DataSerializers.Add(containerTyppe, serializer);
            _deviceDataContainerTypes.Add(device, containerTyppe);
        }
        #endregion

        #region Register to Event

        public ApplicationViewAdapter ViewAdapter
        {
            get { return _viewAdapter; }
        }

        #endregion

        protected virtual void MeasurementSwappedIn()
        {
            // Base hook for a completed swap; MeasurementSwappedIn runs before
            // MeasurementSwappedEvent is raised.
            if (this._currentMeas != null)
            {
                ((MeasurementBase)this._currentMeas).SwappedIn();
            }
        }

        public override string ToString()
        {
            // Example: an application named "App" gives "App,Current Measurement:" followed by the
            // measurement's own ToString.
            StringBuilder appdescriptionsb = new StringBuilder();
            appdescriptionsb.Append(this.Name);
            if (this.CurrentMeasurement != null)
            {
                appdescriptionsb.Append(",Current Measurement:").Append(this.CurrentMeasurement.ToString());
            }
            return appdescriptionsb.ToString();
        }

        [Conditional("DEBUG")]
        private void VerifyArraysAreReleased(IMeasurement meas)
        {
            if (null == meas)
                return;

            ArrayManager<float> floatManager = meas.GetArrayManager<float>();
            ArrayManager<double> doubleManager = meas.GetArrayManager<double>();
            int floatSegCount = floatManager.Segments.Count;
            int doubleSegCount = doubleManager.Segments.Count;
            String context = String.Format("App={0}, Meas={1}: ReleaseMeasurement", ApplicationName, meas.Name);
        }

        #region ConfigureCommandDelegate Members

        /// <summary>
        /// Binds one measurement to its application for the CONFigure and INITiate commands. Each
        /// instance has its own lock, so only calls for the same measurement are serialized here;
        /// calls for different measurements meet only at the application's control lock. The
        /// constructor's cast fails for any IApplication that is not an ApplicationBase.
        /// </summary>
        protected class ConfMeas
        {
            protected IMeasurement _meas;
            protected ApplicationBase _app;
            private readonly object _syncLocker;

            public ConfMeas(IMeasurement meas, IApplication app)
            {
                this._meas = meas;
                this._app = (ApplicationBase)app;
                _syncLocker = new object();
            }

            public virtual void Configure()
            {
                // Switches and presets without starting; see ExecConfCommand.
                lock (_syncLocker)
                {
                    this._app.ExecConfCommand(this._meas);
                }
            }

            public virtual void ConfigureNoDefault()
            {
                // Switches through the normal setter, so a running application is stopped and
                // restarted but nothing is preset.
                lock (_syncLocker)
                {
                    this._app.CurrentMeasurement = this._meas;
                }
            }

            public virtual void Initiate(OverlappedOperationEvent overlappedOperationEvent)
            {
                // Switches first, then restarts with the same overlapped event, so the SCPI caller
                // waits until initiation is under way.
                lock (_syncLocker)
                {
                    this._app.CurrentMeasurement = this._meas;
                    this._app.InitRestart(overlappedOperationEvent);
                }
            }
        }

        #endregion

        #region Private Members

        private string _applicationLegacyName;
        /// <summary>
        /// Set only by SetCurrentMeasurement and PreSelectMeasurement; many methods dereference it
        /// without a null check.
        /// </summary>
        private IMeasurement _currentMeas;
        protected ScpiExtender _scpiExtender;
        protected ScpiTree _scpiTree;
        /// <summary>
        /// Keyed by measurement name or an explicit key. Its enumeration order decides which match
        /// FirstOrDefault picks and the order of the CONFigure names.
        /// </summary>
        protected Dictionary<string, IMeasurement> _measurementContainer;
        protected Hashtable _sharingTable;
        private IBooleanParameter _displayEnabled;
        private IIntParameter _systProcessPriority;
        private IIntParameter _initConfOffProcessPriority;
        private IIntParameter _dispEnabOffProcessPriority;
        /// <summary>
        /// Holds the current measurement's ScpiName; its default value is where DefaultMeasurement
        /// is stored.
        /// </summary>
        private IStringParameter _activeMeas;
        protected IEnumParameter _byteOrder;
        protected IEnumParameter _dataFormatType;
        private string _lastStatePath;
        private string _lastScreenPath;
        private ImmediateAction _autoCouple;
        private bool _isStateRecalling;
        private bool _isMeasurementChangeInProcess;
        private bool _isSequenceRecalling = false; //this does not need locking since only 1 import can happen at a time
        private CodeTimer.Timer _timer;
        /// <summary>
        /// Set to true in PresetAtFirstLoading() and reset to false in
        /// Preset.
        /// </summary>
        private bool _isFirstLoadingPreset = false;

        /// <summary>
        /// Static so that it is shared by every application in the process; IncludeSourcePreset
        /// reads it and StaticReset clears it.
        /// </summary>
        private static bool _anyAppLoaded = false;

        #region Array Observer related

        private ArrayManagerProvider _arrManProvider;
        private ArrayManagerObserver _arrManObserver;
        private static string _appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
        /// <summary>
        /// Fixed subfolder of the user's application-data folder used for the private-data files.
        /// </summary>
        private static string _saAppDataPath = Path.Combine(_appDataPath, @"Agilent\SignalAnalysis");

        #endregion

        #region Multi Stage Save

        /// <summary>
        /// True while a deferred save thread is alive; guarded by _ponSaveLock together with
        /// _needSave.
        /// </summary>
        protected bool _savingActive;
        protected bool _needSave;

        #endregion

        #region Remote Measurment related

        /// <summary>
        /// Set by preset and recall just before they call Stop, and cleared by DoStop, so it
        /// affects only that one stop.
        /// </summary>
        private bool _presetRecallStop;

        private Agilent.SA.InstInterfaces.IRemoteConnectionInfoManager _remoteManager;

        /// <summary>
        /// True while a remote measurement's control handler is attached to the remote manager.
        /// </summary>
        private bool _remoteMeasInitialized;

        protected ApplicationViewAdapter _viewAdapter;

        #endregion
        
        /// <summary>
        /// True only inside ExecConfCommand's assignment.
        /// </summary>
        private bool _isConf = false;

        private bool _customIdn = false;

        /// <summary>
        /// Null until AddConfInitNode first builds it; GetMeasurementName and
        /// GetAllMeasurementNames read it.
        /// </summary>
        protected StringCollection _confNames;
        private DataSerializerDictionary _dataSerializers;

        /// <summary>
        /// Null when the system dictionary has no such boolean entry; checked before pausing or
        /// resuming the sequencer.
        /// </summary>
        private BooleanParameter _sequencerState;
        private IMultiMeasurementSequencer _sequencer;

        #endregion END: Private Members

        #region Delegates

        /// <summary>
        /// Signatures match the methods bound into SCPI actions above; out and ref parameters carry
        /// the query result and the normalized bit count back to the SCPI layer.
        /// </summary>
        private delegate void CurrentMeasNameDelegate(out int theMeasIndex);
        private delegate void DoInitRestartDelegate(OverlappedOperationEvent overlappedOperationEvent);
        private delegate String GetAllMeasurementNamesDelegate();
        private delegate void ImmidiateCommandDelegate();
        private delegate void ScpiCoupleCmdDelegate(CoupleType option);
        private delegate void SetFormatDelegate(FormatType formatType, ref double numBit);
        private delegate bool GetInitContDelegate();
        private delegate void SetInitContDelegate(bool state);

        #endregion END: Delegates
    }
}
