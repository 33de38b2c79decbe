namespace Agilent.SA.Application
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.IO;
  using Agilent.SA.Eventing;
  using Agilent.SA.Eventing.Eventables;
  using Agilent.SA.InstInterfaces;
  using Agilent.SA.Measurements;
  using Agilent.SA.Serialize;
  using Agilent.SA.Types;
  using Keysight.Ccl.Api.UI.Scpi;

  /// <summary>
  /// Enumerates the states of this application
  /// </summary>
  public enum AppStateType
  {
    /// <summary>
    /// App is running
    /// </summary>
    Running,
    /// <summary>
    /// App is in an exited state. Not running.
    /// </summary>
    Stopped
  }

  /// <summary>
  /// Interface for Applications in the Agilent Analyzer framework.
  /// </summary>
  public interface IApplication : IDataContainer, Agilent.SA.Serialize.IDataSerializerContainer
  {
    /// <summary>
    /// Event to indicate Preset is being performed.
    /// </summary>
    event EventHandler Presetting;

    /// <summary>
    /// Event to indicate Preset is completed.
    /// </summary>
    event EventHandler Presetted;

    /// <summary>
    /// Event to indicate PresetAfterFirstLoading is completed.
    /// Only notified once.
    /// </summary>
    event EventHandler PresetAfterFirstLoadComplete;

    /// <summary>
    /// Event to indicate recall is in progress for this App.
    /// </summary>
    event EventHandler StateRecalling;

    /// <summary>
    /// Event to indicate saving is in progress of this App.
    /// </summary>
    event EventHandler StateSaving;

    /// <summary>
    /// Event to indicate recall completed.
    /// </summary>
    event EventHandler StateRecalled;

    /// <summary>
    /// Event to indicate save completed.
    /// </summary>
    event EventHandler StateSaved;

    /// <summary>
    /// Event to indicate the Measurement has changed.
    /// Awaiting removal: stop using this!!!
    /// </summary>
    event EventHandler PostMeasurementSwitch;

    /// <summary>
    /// Event to indicate the Measurement is changing.
    /// Awaiting removal: stop using this!!!
    /// </summary>
    event EventHandler PreMeasurementSwitch;

    /// <summary>
    /// Indicates that the current (active) measurement has been successfully changed.
    /// </summary>
    event EventHandler MeasurementSwappedEvent;

    /// <summary>
    /// Indicates that a request has been made to change the current (active) measurement, but the switch has not occurred yet.
    /// </summary>
    event EventHandler MeasurementSwappingEvent;

    /// <summary>
    /// Indicates that the set of disabled measurements for this application has changed.
    /// </summary>
    event EventHandler DisabledMeasurementsChanged;

    /// <summary>
    /// Gets the Framework internal value representing standalone or remote operation
    /// </summary>
    /// <value>True if the app standlone, false if remote</value>
    bool IsStandalone { get; }

    /// <summary>
    /// Name of this App
    /// </summary>
    string Name { get; set; }

    /// <summary>
    /// Used for responding to *OPC?
    /// Must wait for all measurements to complete. 
    /// </summary>
    /// <param name="status">Out parameter. Only used to return pending operations error </param>
    void OperationComplete(out int status);

    ///<summary>Trigger action for this app.</summary>
    void TriggerAction();

    /// <summary>
    /// Function to add a measurement against its unique name
    /// </summary>
    /// <param name="key">Measurement's unique nickname</param>
    /// <param name="measurement">Measurement object</param>
    void AddMeasurement(string key, IMeasurement measurement);

    /// <summary>
    /// Remove a measurement from the app parent
    /// </summary>
    /// <param name="key">Key</param>
    void RemoveMeasurement(string key);

    /// <summary>
    /// Function to remove the input measurement.
    /// </summary>
    /// <param name="measurement">The measurement that is to be removed</param>
    void RemoveMeasurement(IMeasurement measurement);

    /// <summary>Issue a Continuous measurement</summary>
    void ContMeas();

    /// <summary>Issue a Single measurement</summary>
    void SingleMeas();

    /// <summary>RestartMeas actives tasks for soft keys Restart.</summary>
    void RestartMeas();

    /// <summary> Returns the Current Measurement map that the App is supporting</summary>
    /// <value>Measurements</value>
    Dictionary<string, IMeasurement> Measurements { get; }

    /// <summary>
    /// Get a reference to the current measurement. Note, setting the current measurement using the CurrentMeasurement property does NOT cause the MeasurementSwappedEvent to be thrown.
    /// </summary>
    IMeasurement CurrentMeasurement { get; set; }

    /// <summary>
    /// Call the function to make the selected measurement current
    /// </summary>
    /// <param name="info">Pass the measurement id that need to be selected</param>
    void SelectMeasurement(IMeasurementInfo info);

    /// <summary>
    /// Gets or sets the default measurement of this application.
    /// </summary>
    IMeasurement DefaultMeasurement { get; set; }

    /// <summary>
    /// Get a reference to the active ScpiTree for this application. All scpi needs to be defined from this object.
    /// </summary>
    /// <returns>The ScpiTree reference from CCL</returns>
    ScpiTree ApplicationTree { get; }

    /// <summary>
    /// Gets the ApplicationInfo instance, which must be implemented for each App.
    /// </summary>
    /// <returns>The IApplicationInfo object</returns>
    IApplicationInfo ApplicationInfo { get; }

    /// <summary>
    /// Preset this application
    /// </summary>
    /// <param name="ieee">IEEE488 command</param>
    void Preset(bool ieee);

    /// <summary>
    /// Preform a preset at first load. Note, one could virtualize this method to remove
    /// additional overhead.
    /// </summary>
    void PresetAtFirstLoading();

    /// <summary>
    /// Begin recalling the state for this application
    /// </summary>
    /// <param name="data">Hashtable containing the data loaded from file</param>
    void RecallState(Hashtable data);

    /// <summary>Save the state of the unit to a file.</summary>
    /// <param name="dic">Data dictionary of objects to save</param>
    /// <param name="flag">Integer saying whether to do Meas and/or Source objects:  Meas=1, Source=2 and Both = Meas_and_Source = 3</param>
    /// <param name="path">The full file path to save the state to</param>
    /// <param name="ftype">The file type that the state is to be saved to</param>
    /// <returns>true if saved success, false if not</returns>
    bool SaveState(IDataDictionary dic, int flag, string path, FileType ftype);

    /// <summary>
    /// Save the state of the unit to a file. This saves the full machine state, that is, the state for all measuements
    /// and the VirtualView state
    /// </summary>
    /// <param name="srfype">Integer saying whether to do Meas and/or Source objects:  Meas=1, Source=2 and Both = Meas_and_Source = 3 </param>
    /// <param name="path">The full file path to save the state to</param>
    /// <param name="ftype">The file type that the state is to be saved to</param>
    /// <returns>true if saved success, false if not</returns>
    bool SaveState(int srfype, string path, FileType ftype);

    /// <summary>Saves the state to the given stream.</summary>
    /// <param name="srfype">Integer saying whether to do Meas and/or Source objects:  Meas=1, Source=2 and Both = Meas_and_Source = 3 </param>
    /// <param name="stream">The stream to serialize to.</param>
    /// <param name="ftype">The file type that the state is to be saved to</param>
    void SaveState(int srfype, Stream stream, FileType ftype);

    /// <summary>
    /// Re-init application objects to their defaults
    /// </summary>
    /// <param name="dictionary">containing database objects used</param>
    /// <param name="type">Agilent.SA.Serialize.SaveRecallType</param>
    void PresetDataObjects(IDataDictionary dictionary, SaveRecallType type);

    /// <summary>Called to recall the state of the application.</summary>
    /// <remarks>This should only be called from SAServer RecallState().</remarks>
    /// <param name="dictionary">Data Dictionary of objects to recall into</param>
    /// <param name="data">Hashtable containing the data loaded from file</param>
    void RecallState(IDataDictionary dictionary, Hashtable data);

    /// <summary>
    /// Recalls the virtual view state.
    /// </summary>
    /// <param name="data">VirtualView Hashtable</param>
    void RecallVirtualViewState(Hashtable data);

    /// <summary>Restores Default Limits for all Measurements in this app</summary>
    void RestoreLimits();

    /// <summary>Load a sequence file</summary>
    /// <param name="path">full file path of sequence file</param>
    /// <param name="hasSource">true if source present</param>
    /// <param name="hasAnalyzer">true if analyzer present</param>
    void ImportSequence(string path, bool hasSource, bool hasAnalyzer);

    /// <summary>Save a sequence file</summary>
    /// <param name="parth">full file path of sequence file</param> 
    /// <param name="hasSource">true if source present</param>
    /// <param name="hasAnalyzer">true if analyzer present</param>
    void ExportSequence(string parth, bool hasSource, bool hasAnalyzer);

    /// <summary>Call App object resolve method.</summary>
    /// <param name="type">what type of resolve is being resolved</param>
    /// <example>DependencyResolve(DependencyResolveType.External);</example>
    /// <example>DependencyResolve(DependencyResolveType.Local);</example>
    /// <example>DependencyResolve(DependencyResolveType.View);</example>
    void DependencyResolve(DependencyResolveType type);

    /// <summary>Use if you want to update dependent objects deferred way.
    /// It is usually called after DependencyResolve is done from
    /// each app.</summary>
    void DependencyDeferResolve();

    /// <summary>Load app data from Non volatile memory in the instrument.</summary>
    void LoadPonPersistents();

    /// <summary>Gets the IsSelected flag.</summary>
    bool IsSelected { get; }

    /// <summary>Gets the current AppState flag.</summary>
    AppStateType AppState { get; }

    /// <summary>Gets the IsStateRecalling flag.</summary>
    bool IsStateRecalling { get; }

    /// <summary>Gets the IsMeasurementChange flag.</summary>
    bool IsMeasurementChangeInProcess { get; }

    /// <summary>Gets the IsSequenceRecalling flag.</summary>
    bool IsSequenceRecalling { get; }

    /// <summary>Gets or sets the LastStatePath.</summary>
    string LastStatePath { get; set; }

    /// <summary>Gets or sets the LastScreenPath.</summary>
    string LastScreenPath { get; set; }

    /// <summary>Gets the list of disabled measurements.</summary>
    ArrayList DisabledMeasurements { get; }

    /// <summary>
    /// Return the instance of the measurement whose key(nickname) is provided
    /// </summary>
    /// <param name="key">Measurement key</param>
    /// <returns>Measurement object</returns>
    IMeasurement GetMeasurement(string key);
  }

  /// <summary>
  /// This interface needs to be implemented by any Application which supports
  /// IQ Capture.
  /// </summary>
  public interface IIQCaptureApplication
  {
    /// <summary>
    /// Gets or Sets the capture buffer for IQ data
    /// </summary>
    Keysight.NativeMemory.Arrays.SingleArray CaptureBuffer { get; set; }

    /// <summary>
    /// This is a table used to store IQ Capture data for each measurement and sub-measurement
    /// </summary>
    Hashtable IQDataTable { get; set; }

    /// <summary>
    /// This function copies CaptureBuffer to CaptureData for the current measurement
    /// </summary>
    void DoCurrentMeasToCaptureBuffer();

    /// <summary>
    /// Performs the needed work after IQ Capture has completed.
    /// </summary>
    void UpdateStatusForCaptureBuffer();
  }

  /// <summary>
  /// This interface needs to be implemented by any Measurement which supports
  /// IQ Capture.
  /// </summary>
  public interface IIQCaptureMeasurement
  {
    /// <summary>
    /// Stores the raw data of the measurement to the capture buffer.
    /// </summary>
    void StoreRawdataToCaptureBuffer();
  }

  /// <summary>
  /// Provides abort state and various measurement complete status for
  /// the measurement state machine
  /// </summary>
  public interface IMeasStateMachine
  {
    /// <summary>
    ///  True if a pending measurement has been seen by the state machine
    /// </summary>
    bool RestartPending
    {
      // Getter only, so a caller can watch this flag but cannot clear it; only the implementing
      // state machine changes it.
      get;
    }

    /// <summary>
    /// Number of acquisitions completed since the last initCatalog
    /// </summary>
    long AcquisitionsCompleted
    {
      // Counts from the last initCatalog, so it can read zero after a reset even when earlier runs
      // finished. It is a long, so very long continuous runs do not wrap it.
      get;
    }

    /// <summary>
    /// Number of acquisitions aborted since the last initCatalog
    /// </summary>
    long AcquisitionsAborted
    {
      // Counted from the same initCatalog reset as AcquisitionsCompleted, so the two can be
      // compared, for example 10 completed and 2 aborted within one catalog.
      get;
    }

    /// <summary>
    /// The current state of the measurement state machine
    /// </summary>
    /// <value>State of state machine.</value>        
    /// <seealso cref="Agilent.SA.StateMachine.StateMachine"/>
    string MeasState
    {
      // Exposed as a string. An internal enum such as MeasSteps could not be the type here,
      // because a public interface member cannot expose a type that is less accessible than
      // itself.
      get;
    }

    /// <summary>
    /// Last control event sent to the statemachine.
    /// </summary>
    MeasControlEv LastControlEvent
    {
      // Holds a single MeasControlEv, not a history. A caller that polls this can miss events sent
      // between two reads, such as an AbortMeas that is followed straight away by AbortComplete.
      get;
    }
  }

  /// <summary>This interface specifies methods and properties needed by all measurement classes.</summary>
  public interface IMeasurement : IMeasStateMachine, IDataContainer, Agilent.SA.Serialize.IDataSerializerContainer, IDisposable
  {
    /// <summary>Occurs when side down counter has reached zero ie. 
    /// the  Measurement was allowed to progress through all the 
    /// Setpoints until the Side Down Counter reached zero.</summary>
    event EventHandler CounterSurpassed;

    /// <summary>Aborts a running measurement.</summary>
    void Abort();

    /// <summary>Aborts and restarts the measurement in 
    /// continuous or single acquisition mode depending 
    /// on the ContinuousMode property.</summary>
    /// <param name="forceRestart">if true, will force restart even in single measurement mode</param>
    void AbortAndRestart(bool forceRestart);

    /// <summary>
    /// Aborts and restarts the measurement in 
    /// continuous or single acquisition mode depending 
    /// on the ContinuousMode property.
    /// Same as the overload with forceRestart = false.
    /// </summary>
    void AbortAndRestart();

    /// <summary>Waits for the measurement resoution to be complete. 
    /// The results will be updated only after the measurement is performed.</summary>
    /// <param name="msTimeout">time in milliseconds</param>
    /// <returns>true if the measurement is done</returns>
    bool WaitMeasureDone(int msTimeout);

    /// <summary>
    /// Waits for the measurement resoution to be complete. 
    /// The results will be updated only after the measurement is performed. [Default to timeout = 0 - wait infinitely].
    /// </summary>
    void WaitMeasureDone();

    /// <summary>Detects the need for, and then creates a new Bucket object 
    /// if required, and schedules the first setpoint.</summary>
    void InitiateMeasurement();

    /// <summary>Discovers if a measurement is currently idle.</summary>
    /// <returns> Returns true if a measurement is finished.</returns> 
    bool IsIdle();

    /// <summary>Discovers if a measurement is currently turned off.</summary>
    /// <returns> Returns true if a measurement is currently turned off.</returns> 
    bool IsOff();

    /// <summary>Schedules the first setpoint to syncronize automatically
    /// with Start keys.</summary>
    void Start();

    /// <summary>Turns off the measurement in a predictable state.</summary>
    void Stop();

    /// <summary>Prepares for exit by scheduling future setpoints which will abort 
    /// into no longer scheduling setpoints.</summary>
    void Exit();

    /// <summary>Select CONTinuous mode.</summary>
    /// <param name="contMode">True, to make it continuous mode or
    /// false to make it single mode</param>
    void ContModeChange(bool contMode);

    /// <summary>Issues a measurement pause which may be resumed later</summary>
    void Pause();

    /// <summary>
    /// Resumes a measurement pause which may be resumed later. Result values
    /// are not invalidated.
    /// </summary>
    void Resume();

    /// <summary>Releases all resources.  This method needs not be implemented. It is there for compatibility to OMMP.</summary>
    void ReleaseResources();

    /// <summary>
    /// Clears the Set status bits for the measurement.
    /// </summary>
    void ClearSetStatusBits();

    /// <summary>
    /// Forces clearing all status bits for the measurement.
    /// </summary>
    void ForceClearAllStatusBits();

    /// <summary>
    /// Returns whether the measurement has been prepared.
    /// </summary>
    bool IsPrepared { get; }

    /// <summary>
    /// Prepare for running measurement
    /// </summary>
    void PrepareResources();

    /// <summary>Setup the things that are required for system smart throughput changes.</summary>
    void SetupSystemParamsStepRpgProviders();

    /// <summary>Handles automatic coupling for measurement.</summary>
    /// <param name="option">Indicates which dependency should be resolved.</param>     
    void DoAutoCouple(CoupleType option);

    /// <summary>Gets the string representing the results.</summary>
    /// <returns>String representation of formatted results.</returns>
    string GetResults();

    /// <summary>Gets the results in XML for remote interron.
    /// This method will not return strings so that it can be parsed easily and send
    /// the data in an efficient way.
    /// </summary>   
    /// <returns>sorted list of results.</returns>
    SortedList GetResultsList();

    /// <summary>Initializes all non-preserved measurement state objects to their
    /// default values.</summary>
    /// <param name="type">objects preserve setting
    /// This is normal Preset, System Preset or Meas Preset</param>
    void Preset(SaveRecallType type);

    /// <summary>Init all non-preserved measurement objects to their default values.</summary>
    /// <remarks>Use Preset(SaveRecallType) if you want to preserve some other objects. This 
    /// method will preset everything.</remarks>
    void Preset();

    /// <summary>Prepare measurement for to be state recalled.</summary>
    /// <param name="data">hashtable of state dataobjects</param>
    void RecallingState(Hashtable data);

    /// <summary>Notifies windowing and xmlrpc that this object will be serialized after function call returns.</summary>
    /// <param name="data">hashtable belonging to the data dictionary returned by this class</param>
    void SavingState(Hashtable data);

    /// <summary>Saves the state to the given file.</summary>
    /// <param name="srfype">Integer saying whether to do Meas and/or Source objects:  Meas=1, Source=2 and Both = Meas_and_Source = 3 </param>
    /// <param name="path">Full path name for state file.</param>
    /// <param name="ftype">The type of file to restore the state for </param>
    void SaveState(int srfype, string path, FileType ftype);

    /// <summary>Restore the state of a file to this object.</summary>
    /// <param name="stateFile">Full path name for state file.</param>
    void RecallState(string stateFile);

    /// <summary>Retrieves the ArrayManager in use by the measurement.</summary>
    /// <typeparam name="T">Type of ArrayManager</typeparam>
    /// <returns>Reference to the ArrayManager.</returns>
    Agilent.Common.MemoryManager.ArrayManager<T> GetArrayManager<T>();

    /// <summary>Assign the ArrayManager to be used by the measurement.</summary>
    void SetArrayManager(Agilent.Common.MemoryManager.ArrayManager<float> newArrManFloat, Agilent.Common.MemoryManager.ArrayManager<double> newArrManDouble);

    /// <summary>
    /// Gets or sets a value indicating whether it is a remote measurement.
    /// the else part will be true otherwise mainapp and viewer object is required.
    /// </summary>
    /// <value>remote measurement indicator </value>
    bool IsRemoteMeasurement { get; set; }

    /// <summary>
    /// Gets or sets the measurement name (do not ever publish it!)
    /// </summary>
    /// <value> name of measurement </value>        
    string Name { get; set; }

    /// <summary>
    /// Gets or sets the measurement restart data.
    /// </summary>
    ArrayList RestartDataCollection { get; set; }

    /// <summary>
    /// Gets or sets the measurement name
    /// </summary>
    /// <value>name of measurement without any underscores or  special characters</value>   
    string DisplayName { get; set; }

    /// <summary> Done with measurement proc, update views and finish </summary>     
    void Resolve();

    /// <summary>Set to prevent mainapp resolve from running the measurement Resolve. 
    /// basically prevent everything from going on until something else resolves. 
    /// Mainapp will normally do defer resolve after every measurement resolve which
    /// are deferred.
    /// </summary>    
    void DeferResolve();

    /// <summary>Returns true if deferred resolve is set</summary>
    /// <returns>true if deferred resolve set</returns>
    bool IsDeferResolve();

    /// <summary>
    /// Returns whether OnPause has completed if
    /// the completeOnPause=true. Otherwise always returns true.
    /// This assists measurement classes that have OnPause derived classes,
    /// which can only allow Setup events while paused...under spectrum.
    /// </summary>
    /// <returns>true if OnPause phase done</returns>
    bool WaitOnPauseCompleted();

    /// <summary>
    /// Indicates whether the meaurement is currently Active.
    /// </summary>
    bool IsActive { get; }

    /// <summary>The handle to name tag on SCPI tree used to select a measurement.
    /// It can also be used to switch measurement.</summary>
    /// <value>Usually the same name as the measurement but no special 
    /// characters are allowed and the numeric value of the name 
    /// must match the numeric value of the objects key []#</value>
    string ScpiName { get; set; }

    /// <summary>
    /// Indicates alias names defined for a measurement
    /// </summary>
    string[] ScpiAliasNames { get; }

    /// <summary>This is parent reference for the measurement so that
    /// measurement can do the expected app operations, like process
    /// exit or preset since these are intra app communications</summary>
    IApplication ParentApplication { get; }

    /// <summary>Is the side down counter surpassed?</summary>
    /// <value>True when surpassed</value>
    bool IsCounterSurpassed { get; set; }

    /// <summary>gets the average state data object.</summary>       
    Keysight.SA.Data.IBooleanParameter AverageState { get; }

    /// <summary>gets the average mode data object.</summary>       
    Keysight.SA.Data.IExpRepeatParameter AverageMode { get; }

    /// <summary>gets the average number data object.</summary>
    /// <remarks>called number of setpoints in older apps.</remarks>
    Keysight.SA.Data.IIntParameter AverageNumber { get; }

    /// <summary>gets the average counter data object.</summary>
    /// <remarks>called number of setpoints in older apps.</remarks>
    Keysight.SA.Data.IIntParameter AverageCounter { get; }

    /// <summary>gets the number of setpoints data object.</summary>
    Keysight.SA.Data.IIntParameter NumSetPoints { get; }

    /// <summary>gets the Setpoint counter data object.</summary>
    Keysight.SA.Data.IIntParameter SetPointCounter { get; }

    /// <summary>gets the continuous mode data object.</summary>
    Keysight.SA.Data.IBooleanParameter ContinuousMode { get; }

    /// <summary>gets the is pausing data object.</summary>
    Keysight.SA.Data.IBooleanParameter IsPausing { get; }

    /// <summary>gets the is dirty data object.</summary>
    Keysight.SA.Data.IBooleanParameter IsDirty { get; }

    /// <summary>
    /// Gets a value whether a measurement result is ready.
    /// </summary>
    /// <value>Ready status</value>
    /// <remarks>This flag is set to false at setup and at the
    /// end of averaging or any 1 setpoint cycle. It is only
    /// set to true after a good resolve at which time any clients
    /// can query the results.</remarks>
    bool MeasResultReady { get; }

    /// <summary> 
    /// Gets a flag telling the StateMachine whether to use the standard Physics calls to lock / unlock windows.
    /// Measurements that do not use the standard Physics calls must prevent StateMachine from making those calls on its own.
    /// </summary>        
    bool UseStandardPhysicsLocks { get; }

    /// <summary> 
    /// Gets a flag telling the StateMachine whether to show the wait for trigger OSD warning if no valid trigger is received.
    /// Measurements that do not support the wait for trigger display can set this flag to false.
    /// </summary>
    bool ShowWaitforTriggerWarning { get; }
    /// <summary>
    /// Gets a flag telling the StateMachine whether to wait for display lock, or for the actual OSD warning timeout to display the wait for trigger warning.
    /// If the delay is less then 500ms, set ShowWaitforTriggerWarningImmediate to true, and OSD will show the warning when no trigger is received within 500ms. 
    /// If the delay is longer than 500ms, it should check back after 500ms until it finally timeouts and show OSD warning. (Ex: Spectrum app in TG sweep, sift mode)
    /// </summary>
    int WaitforTriggerWarningDelay { get; }

    /// <summary>
    /// MeasurementInfo instance with info on this measurement instance.
    /// </summary>
    IMeasurementInfo MeasurementInfo { get; }

    /// <summary>Get a reference to the measurement configuration. Measurements
    /// read this only to determine which hardware source this instance maps to 
    /// and the supported components/features on this instance.</summary>
    Xsa.Measurement.Core.IMeasConfig MeasConfig { get; }

  }

  /// <summary>
  /// This interface should be implemented by any Application that supports hot-swap of self-contained physics behaviors between VSA and Pulse Profiler.
  /// </summary>
  public interface IVsaApplication
  {
    /// <summary>Release resources when the VSA app is no longer active.</summary>
    void ReleaseVsaMeasResources();
  }

  /// <summary>Enumeration used to describe what occurred in the
  /// measurement machine.</summary>
  public enum MeasControlEv
  {
    /// <summary>Open measurement</summary>
    OpenMeas,

    /// <summary>Initiate Measurement</summary>
    InitiateMeas,

    /// <summary>A measurement finished the setup, ready for the
    /// measurement</summary>
    SetupComplete,

    /// <summary>Acquisition complete</summary>
    AcquisitionComplete,

    /// <summary>Measurement done</summary>
    ProcResultsComplete,

    /// <summary>Trying to reprocess the measurement</summary>
    Reprocess,

    /// <summary>Measurement is aborted as of now</summary>
    AbortMeas,

    /// <summary>required operations are aborted/canceled/cleared up</summary>
    AbortComplete,

    /// <summary>close the measurement</summary>
    CloseMeas,

    /// <summary>Shutdown the Xsa</summary>
    Shutdown
  };

  /// <summary>
  ///  Wrapper Delegate for calling ScpiCouple from a generic measurement
  /// </summary>
  /// <param name="option"></param>
  public delegate void ScpiCoupleDelegate(CoupleType option);


  /// <summary>
  /// Enum type for Calibration Ports like I_PORT, IBAR_PORT, Q_PORT, QBAR_PORT, ISO(I/Q Isolation)
  /// </summary>
  public enum CalPort
  {
    /// <summary>
    /// Represents I_PORT of BBIQ
    /// </summary>
    IPort,
    /// <summary>
    /// Represents IBAR_PORT of BBIQ
    /// </summary>
    IBarPort,
    /// <summary>
    /// Represents Q_PORT of BBIQ
    /// </summary>
    QPort,
    /// <summary>
    /// Represents QBAR_PORT of BBIQ
    /// </summary>
    QBarPort,
    /// <summary>
    /// Represents ISO(I/Q Isolation) of BBIQ
    /// </summary>
    Isolation,
    /// <summary>
    /// If PortEntity ScpiName is NONE or CALN, None value can be used
    /// </summary>
    None
  }
}
