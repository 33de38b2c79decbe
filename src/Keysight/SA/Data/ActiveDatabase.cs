/*
 * Keeps a single shared table of named values, seeded from the platform database, and keeps it
 * current by re-running registered query functions whenever a watched IParameter raises
 * ValueChanged. Subscriptions are held globally, per application name and per measurement name.
 * SwitchCurrentApplication and CurrentMeasurement_Swapped choose which per-application and
 * per-measurement tables are active, and then force a full refresh. Each refresh goes through
 * NotifyValueChanged: it collects the changed keys, copies coupled hardware keys onto their UI
 * keys, recomputes relative keys, and then raises ValueChanged and FinishValueChanged to the
 * handlers registered for the current application. While the application recalls state, events are
 * held back, and one full snapshot is sent when the recall ends.
 */
using System;
using System.Collections.Generic;
using Agilent.SA.InstInterfaces;

namespace Keysight.SA.Data
{
    /// <summary>
    /// Implements IApplicationContainerEvents so the container can call OnApplicationLoaded and
    /// PostApplicationSwitched, the two events that Initialize advises.
    /// </summary>
    public class ActiveDatabase : IActiveDatabase, IApplicationContainerEvents
    {
        /// <summary>
        /// The one shared instance created by CreateActiveDatabase; later calls return it
        /// unchanged.
        /// </summary>
        private static ActiveDatabase _adb;
        private IApplicationContainer _appContainer;
        private Agilent.SA.Application.IApplication _currentApplication;
        /// <summary>
        /// Set between the current application's StateRecalling and StateRecalled events. While it
        /// is true, NotifyValueChanged still writes _innerTable but raises no events.
        /// </summary>
        private volatile bool _stateRecalling;
        /// <summary>
        /// Parameters whose subscriptions are refreshed whatever application or measurement is
        /// current; each parameter maps to every key and query pair registered for it.
        /// </summary>
        private Dictionary<IParameter, List<ActiveDataInfo>> _globalaActiveDataInfoTable = new Dictionary<IParameter, List<ActiveDataInfo>>();
        /// <summary>
        /// The _appLocalParamTable entry of the current application, or null when that application
        /// registered nothing; set by SwitchCurrentApplication.
        /// </summary>
        private Dictionary<IParameter, List<ActiveDataInfo>> _currentAppLocalTable;
        /// <summary>
        /// The _appLocalRelativeParamTable entry of the current application. It is always selected
        /// together with the keys table below under the same application name.
        /// </summary>
        private Dictionary<IParameter, List<ActiveDataInfo>> _currentAppLocalRelativeParamTable;
        /// <summary>
        /// Maps each relative-from key of the current application to the targets recomputed when
        /// that key is among the changed keys. A coupled hardware key listed here is left out of
        /// the hardware-to-UI copy.
        /// </summary>
        private Dictionary<string, List<TargetKeyInfo>> _cuurentAppLocalRelativeKeysTable;
        /// <summary>
        /// Table for the current measurement, chosen in CurrentMeasurement_Swapped; null when that
        /// measurement has no subscriptions.
        /// </summary>
        private Dictionary<IParameter, List<ActiveDataInfo>> _currentMeasLocalTable;
        /// <summary>
        /// Current value of every key. A query can only target a key already present here with a
        /// non-null value, because reads use the indexer and then call Equals on the stored value.
        /// </summary>
        protected Dictionary<string, object> _innerTable = new Dictionary<string, object>();
        /// <summary>
        /// Reused for every notification. It is cleared at the start of NotifyValueChanged and
        /// passed to ValueChanged handlers as the same instance, so its contents change at the next
        /// notification.
        /// </summary>
        private Dictionary<string, object> _changedValueTable = new Dictionary<string, object>();
        /// <summary>
        /// Holds the full copy of _innerTable sent after a state recall, so handlers get every key
        /// rather than only the changed ones.
        /// </summary>
        private Dictionary<string, object> _copyOfInnerTable = new Dictionary<string, object>();
        private Dictionary<string, Dictionary<IParameter, List<ActiveDataInfo>>> _appLocalParamTable = new Dictionary<string, Dictionary<IParameter, List<ActiveDataInfo>>>();
        private Dictionary<string, Dictionary<IParameter, List<ActiveDataInfo>>> _appLocalRelativeParamTable = new Dictionary<string, Dictionary<IParameter, List<ActiveDataInfo>>>();
        private Dictionary<string, Dictionary<string, List<TargetKeyInfo>>> _appLocalRelativeKeysTable = new Dictionary<string, Dictionary<string, List<TargetKeyInfo>>>();
        /// <summary>
        /// Maps a hardware key to the UI key that takes its value whenever the hardware key
        /// changes; filled in the constructor.
        /// </summary>
        private Dictionary<string, string> _couplingTable = new Dictionary<string, string>();
        private Dictionary<string, Dictionary<IParameter, List<ActiveDataInfo>>> _measLocalParamTable = new Dictionary<string, Dictionary<IParameter, List<ActiveDataInfo>>>();
        /// <summary>
        /// Handlers kept per application name. SwitchCurrentApplication moves them on and off
        /// ValueChanged, so only the current application's handlers are attached.
        /// </summary>
        protected Dictionary<string, List<EventHandler<ActiveDatabaseEventArgs>>> _valueChangedHandlerTable = new Dictionary<string, List<EventHandler<ActiveDatabaseEventArgs>>>();
        /// <summary>
        /// Same per-application scheme for FinishValueChanged.
        /// </summary>
        protected Dictionary<string, List<EventHandler>> _finishValueChangedHandlerTable = new Dictionary<string, List<EventHandler>>();
        /// <summary>
        /// Last band read from CurrentCfHwClipMin and CurrentCfHwClipMax when each application was
        /// switched away from; the next switch into that application compares against it.
        /// </summary>
        private Dictionary<IApplicationInfo, FrequencyBandInfo> _frequencyBandTable = new Dictionary<IApplicationInfo, FrequencyBandInfo>();
        /// <summary>
        /// Only handlers from the per-application tables are attached here, and only through
        /// SwitchCurrentApplication.
        /// </summary>
        private event EventHandler<ActiveDatabaseEventArgs> ValueChanged;
        private event EventHandler FinishValueChanged;
        /// <summary>
        /// Seeds the keys from platform database entries. Both keys of every coupling pair start
        /// from the same entry, so hardware and UI values begin equal.
        /// </summary>
        protected ActiveDatabase(Agilent.SA.PlatformDatabase.IPlatformDatabase pdb)
        {
            _innerTable.Add(NameStrings.CurrentCfHwClipMax, pdb["FreqMax"]);

            _innerTable.Add(NameStrings.CurrentCfHwClipMin, pdb["FreqMin"]);

            _innerTable.Add(NameStrings.CurrentCfHwMax, pdb["FreqMax"]);

            _innerTable.Add(NameStrings.CurrentCfHwMin, 0);

            _innerTable.Add(NameStrings.RfCfHwClipMax, pdb["FreqMax"]);

            _innerTable.Add(NameStrings.RfCfHwClipMin, pdb["FreqMin"]);

            _innerTable.Add(NameStrings.ExmCfHwClipMax, pdb["ExtMixExtendMaxFreq"]);

            _innerTable.Add(NameStrings.ExmCfHwClipMin, pdb["ExtMixExtendMinFreq"]);

            _innerTable.Add(NameStrings.ExmCfHwMax, pdb["ExtMixExtendMaxFreq"]);

            _innerTable.Add(NameStrings.ExmCfHwMin, pdb["ExtMixExtendMinFreq"]);

            _innerTable.Add(NameStrings.CurrentCfUiClipMax, pdb["FreqMax"]);

            _innerTable.Add(NameStrings.CurrentCfUiClipMin, pdb["FreqMin"]);

            _innerTable.Add(NameStrings.RfCfUiClipMax, pdb["FreqMax"]);

            _innerTable.Add(NameStrings.RfCfUiClipMin, pdb["FreqMin"]);

            _innerTable.Add(NameStrings.ExmCfUiClipMax, pdb["ExtMixExtendMaxFreq"]);

            _innerTable.Add(NameStrings.ExmCfUiClipMin, pdb["ExtMixExtendMinFreq"]);

            _innerTable.Add(NameStrings.ExmCfUiMax, pdb["ExtMixExtendMaxFreq"]);

            _innerTable.Add(NameStrings.ExmCfUiMin, pdb["ExtMixExtendMinFreq"]);

            _innerTable.Add(NameStrings.AdditionalRfLoss, 0.0);

            // Couplings run from hardware key to UI key. CurrentCfHwMax and CurrentCfHwMin have no
            // pair, so changes to them stay on those keys alone.
            _couplingTable.Add(NameStrings.CurrentCfHwClipMax, NameStrings.CurrentCfUiClipMax);

            _couplingTable.Add(NameStrings.CurrentCfHwClipMin, NameStrings.CurrentCfUiClipMin);

            _couplingTable.Add(NameStrings.RfCfHwClipMax, NameStrings.RfCfUiClipMax);

            _couplingTable.Add(NameStrings.RfCfHwClipMin, NameStrings.RfCfUiClipMin);

            _couplingTable.Add(NameStrings.ExmCfHwClipMax, NameStrings.ExmCfUiClipMax);

            _couplingTable.Add(NameStrings.ExmCfHwClipMin, NameStrings.ExmCfUiClipMin);

            _couplingTable.Add(NameStrings.ExmCfHwMax, NameStrings.ExmCfUiMax);

            _couplingTable.Add(NameStrings.ExmCfHwMin, NameStrings.ExmCfUiMin);
        }

        /// <summary>
        /// Returns the one shared instance; pdb is read only on the first call and ignored
        /// afterwards.
        /// </summary>
        public static ActiveDatabase CreateActiveDatabase(Agilent.SA.PlatformDatabase.IPlatformDatabase pdb)
        {
            if (_adb == null)
            { _adb = new ActiveDatabase(pdb); }
            return _adb;
        }

        /// <summary>
        /// The container is stored before advising because SwitchCurrentApplication reads its
        /// CurrentApplication when these events arrive.
        /// </summary>
        public void Initialize(IApplicationContainer appContainer)
        {
            _appContainer = appContainer;
            _appContainer.Advise(this, ContainerEventType.ApplicationLoaded);
            _appContainer.Advise(this, ContainerEventType.PostApplicationSwitched);
        }

        /// <summary>
        /// Read-only access to current values; an unknown key throws KeyNotFoundException.
        /// </summary>
        public object this[string key]
        {
            get { return _innerTable[key]; }
        }

        /// <summary>
        /// Adds a key and query pair for param to the global table, hooking param.ValueChanged the
        /// first time param is seen. It then runs a refresh at once, so the key holds the current
        /// value and attached handlers hear of any change.
        /// </summary>
        public void SubscribeToGlobalParameter<T>(IParameter param, string targetKey, Func<T> queryAction)
        {
            if (_globalaActiveDataInfoTable.ContainsKey(param))
            {
                _globalaActiveDataInfoTable[param].Add(new ActiveDataInfo(param, targetKey, queryAction));
            }
            else
            {
                CreateListAndAddToDictionary(_globalaActiveDataInfoTable, param, targetKey, queryAction);
            }

            ValueChangedHandler(param, EventArgs.Empty);
        }

        /// <summary>
        /// Records the pair under appName only and does no refresh. The table takes effect when
        /// SwitchCurrentApplication selects it, so a table first created while that application is
        /// already current is not used until the next switch.
        /// </summary>
        public void SubscribeToAppLocalParameter<T>(IParameter param, string targetKey, Func<T> queryAction, string appName)
        {
            if (_appLocalParamTable.ContainsKey(appName))
            {
                var localTable = _appLocalParamTable[appName];
                if (localTable.ContainsKey(param))
                {
                    localTable[param].Add(new ActiveDataInfo(param, targetKey, queryAction));
                }
                else
                {
                    CreateListAndAddToDictionary(localTable, param, targetKey, queryAction);
                }
            }
            else
            {
                var localTable = new Dictionary<IParameter, List<ActiveDataInfo>>();
                CreateListAndAddToDictionary(localTable, param, targetKey, queryAction);
                _appLocalParamTable.Add(appName, localTable);
            }
        }

        /// <summary>
        /// Registers targetKey twice. Under param, a change of param recomputes it directly. Under
        /// relativeFromKey, it is also recomputed whenever relativeFromKey is among the keys
        /// changed in a notification. Both tables gain an entry for appName together, which
        /// SwitchCurrentApplication relies on.
        /// </summary>
        public void SubscribeToAppLocalRelativeParameter<T>(IParameter param, string targetKey, string relativeFromKey, Func<T> queryAction, string appName)
        {
            if (_appLocalRelativeParamTable.ContainsKey(appName))
            {
                var localTable = _appLocalRelativeParamTable[appName];
                if (localTable.ContainsKey(param))
                {
                    localTable[param].Add(new ActiveDataInfo(param, targetKey, queryAction));
                }
                else
                {
                    CreateListAndAddToDictionary(localTable, param, targetKey, queryAction);
                }
            }
            else
            {
                var localTable = new Dictionary<IParameter, List<ActiveDataInfo>>();
                CreateListAndAddToDictionary(localTable, param, targetKey, queryAction);
                _appLocalRelativeParamTable.Add(appName, localTable);
            }

            if (_appLocalRelativeKeysTable.ContainsKey(appName))
            {
                var localKeysTable = _appLocalRelativeKeysTable[appName];
                if (localKeysTable.ContainsKey(relativeFromKey))
                {
                    localKeysTable[relativeFromKey].Add(new TargetKeyInfo(targetKey, queryAction));
                }
                else
                {
                    var list = new List<TargetKeyInfo>();
                    list.Add(new TargetKeyInfo(targetKey, queryAction));
                    localKeysTable.Add(relativeFromKey, list);
                }
            }
            else
            {
                var localKeysTable = new Dictionary<string, List<TargetKeyInfo>>();
                var list = new List<TargetKeyInfo>();
                list.Add(new TargetKeyInfo(targetKey, queryAction));
                localKeysTable.Add(relativeFromKey, list);
                _appLocalRelativeKeysTable.Add(appName, localKeysTable);
            }
        }

        /// <summary>
        /// Same pattern keyed by measurement name; CurrentMeasurement_Swapped selects the table and
        /// refreshes it.
        /// </summary>
        public void SubscribeToMeasLocalParameter<T>(IParameter param, string targetKey, Func<T> queryAction, string measName)
        {
            if (_measLocalParamTable.ContainsKey(measName))
            {
                var localTable = _measLocalParamTable[measName];
                if (localTable.ContainsKey(param))
                {
                    localTable[param].Add(new ActiveDataInfo(param, targetKey, queryAction));
                }
                else
                {
                    CreateListAndAddToDictionary(localTable, param, targetKey, queryAction);
                }
            }
            else
            {
                var localTable = new Dictionary<IParameter, List<ActiveDataInfo>>();
                CreateListAndAddToDictionary(localTable, param, targetKey, queryAction);
                _measLocalParamTable.Add(measName, localTable);
            }

        }

        /// <summary>
        /// Stores the handler for appName. It is attached to ValueChanged only when
        /// SwitchCurrentApplication makes that application current, so registering for the
        /// application already current has no effect until the next switch.
        /// </summary>
        public void SubscriveToValueChangedEvent(EventHandler<ActiveDatabaseEventArgs> handler, string appName)
        {
            if (!_valueChangedHandlerTable.ContainsKey(appName))
            {
                _valueChangedHandlerTable.Add(appName, new List<EventHandler<ActiveDatabaseEventArgs>>());
            }
            _valueChangedHandlerTable[appName].Add(handler);
        }

        /// <summary>
        /// Same as SubscriveToValueChangedEvent, but for FinishValueChanged.
        /// </summary>
        public void SubscriveToFinishValueChangedEvent(EventHandler handler, string appName)
        {
            if (!_finishValueChangedHandlerTable.ContainsKey(appName))
            {
                _finishValueChangedHandlerTable.Add(appName, new List<EventHandler>());
            }
            _finishValueChangedHandlerTable[appName].Add(handler);
        }

        /// <summary>
        /// Starts a new list for param in dic and hooks param.ValueChanged. The hook is added once
        /// per table, so a parameter present in several tables calls ValueChangedHandler once for
        /// each of them.
        /// </summary>
        private void CreateListAndAddToDictionary<T>(Dictionary<IParameter, List<ActiveDataInfo>> dic, IParameter param, string targetKey, Func<T> queryAction)
        {
            List<ActiveDataInfo> list = new List<ActiveDataInfo>();
            list.Add(new ActiveDataInfo(param, targetKey, queryAction));
            dic.Add(param, list);
            param.ValueChanged += ValueChangedHandler;
        }
        /// <summary>
        /// Parameter-driven updates report only values that differ, and always pass
        /// isFreqBandChanged as true.
        /// </summary>
        private void ValueChangedHandler(object sender, EventArgs args)
        {
            NotifyValueChanged(sender, false, true);
        }

        /// <summary>
        /// Refreshes every key tied to sender in the global, current application, current relative
        /// and current measurement tables, in that order, collecting changes in _changedValueTable.
        /// With doNotifyAllParams, every visited key counts as changed even if its value is the
        /// same. Coupled and relative keys are then derived from the changes, and events are raised
        /// only when at least one key changed.
        /// </summary>
        private void NotifyValueChanged(object sender, bool doNotifyAllParams = false, bool isFreqBandChanged = false)
        {
            IParameter instigator = (IParameter)sender;
            _changedValueTable.Clear();

            UpdateActiveValues(instigator, _globalaActiveDataInfoTable, _changedValueTable, doNotifyAllParams);

            if (_currentAppLocalTable != null)
            {
                UpdateActiveValues(instigator, _currentAppLocalTable, _changedValueTable, doNotifyAllParams);
            }
            if (_currentAppLocalRelativeParamTable != null)
            {
                UpdateActiveValues(instigator, _currentAppLocalRelativeParamTable, _changedValueTable, doNotifyAllParams);
            }
            if (_currentMeasLocalTable != null)
            {
                UpdateActiveValues(instigator, _currentMeasLocalTable, _changedValueTable, doNotifyAllParams);
            }
            // With nothing changed, no coupling runs and no event is raised.
            if (_changedValueTable.Count != 0)
            {
                // Example: CurrentCfHwClipMax changes from 100 to 50 while CurrentCfUiClipMax
                // still holds 100. CurrentCfUiClipMax is then set to 50 and added to the changed
                // keys, so handlers see both.
                foreach (var pair in _couplingTable)
                {
                    // Skipped when the hardware key is a relative-from key of the current
                    // application; that key's targets are then recomputed by their queries in the
                    // next loop instead of copied.
                    if (_cuurentAppLocalRelativeKeysTable == null || (!_cuurentAppLocalRelativeKeysTable.ContainsKey(pair.Key)))
                    {
                        if (_changedValueTable.ContainsKey(pair.Key))
                        {
                            object oldValue = _innerTable[pair.Value];
                            object newValue = _innerTable[pair.Key];
                            if (!oldValue.Equals(newValue) || doNotifyAllParams)
                            {
                                _innerTable[pair.Value] = newValue;
                                 _changedValueTable[pair.Value] = newValue;
                            }
                        }
                    }
                }

                // Runs after coupling, so a UI key written by the copy above can itself act as a
                // relative-from key here.
                if (_cuurentAppLocalRelativeKeysTable != null)
                {
                    foreach (var pair in _cuurentAppLocalRelativeKeysTable)
                    {
                        if (_changedValueTable.ContainsKey(pair.Key))
                        {
                            foreach (var info in pair.Value)
                            {
                                object oldValue = _innerTable[info.TargetKey];
                                // DynamicInvoke runs the stored Func<T> with no arguments and
                                // returns its result boxed.
                                object newValue = info.QueryAction.DynamicInvoke();
                                if (!oldValue.Equals(newValue) || doNotifyAllParams)
                                {
                                    _innerTable[info.TargetKey] = newValue;
                                    _changedValueTable[info.TargetKey] = newValue;
                                }
                            }
                        }
                    }
                }

                // During a recall, values are still written to _innerTable but handlers are not
                // told; CurrentApplication_StateRecalled sends them the whole table afterwards.
                if (!_stateRecalling)
                {
                    if (ValueChanged != null)
                    {
                        // IsRecalling is false here, and the args hold _changedValueTable itself,
                        // not a copy.
                        this.ValueChanged(this, new ActiveDatabaseEventArgs(_changedValueTable, false, isFreqBandChanged, instigator));
                    }

                    // FinishValueChanged comes after ValueChanged, so its handlers run once every
                    // ValueChanged handler has seen the changes.
                    if (FinishValueChanged != null)
                    {
                        FinishValueChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Runs each query registered for param in dataInfoTable and writes the result into
        /// _innerTable under that pair's key. The key is recorded in changedValueTable when the
        /// result differs from the stored value or when doUpdateAllValues is set. A param absent
        /// from the table changes nothing.
        /// </summary>
        private void UpdateActiveValues(
            IParameter param, Dictionary<IParameter, List<ActiveDataInfo>> dataInfoTable, Dictionary<string, object> changedValueTable, bool doUpdateAllValues)
        {
            if (dataInfoTable.ContainsKey(param))
            {
                foreach (var info in dataInfoTable[param])
                {
                    object oldValue = _innerTable[info.CorresPondingKey];
                    object newValue = info.QueryAction.DynamicInvoke();
                    // Equals compares boxed values by their own type, so a stored int 0 and a
                    // returned double 0.0 are unequal and the key is reported as changed.
                    if (!oldValue.Equals(newValue) || doUpdateAllValues)
                    {
                        _innerTable[info.CorresPondingKey] = newValue;
                        changedValueTable[info.CorresPondingKey] = newValue;
                    }
                }
            }
        }

        /// <summary>
        /// One subscription: the watched parameter, the _innerTable key it updates, and the query
        /// whose result becomes that key's value.
        /// </summary>
        public struct ActiveDataInfo
        {
            public IParameter TargetParameter { get { return _param; } }
            public string CorresPondingKey { get { return _correspondingKey; } }
            /// <summary>
            /// Typed as Delegate so subscriptions for any Func&lt;T&gt; share one list; it is
            /// called with DynamicInvoke.
            /// </summary>
            public Delegate QueryAction { get { return _queryAction; } }

            private IParameter _param;
            private string _correspondingKey;
            private Delegate _queryAction;

            public ActiveDataInfo(IParameter param, string correspondingKey, Delegate queryAction)
            {
                _param = param;
                _correspondingKey = correspondingKey;
                _queryAction = queryAction;
            }
        }
        /// <summary>
        /// Relative subscription entry, stored under its relative-from key: the key to recompute
        /// and the query that computes it.
        /// </summary>
        public struct TargetKeyInfo
        {
            public string TargetKey { get { return _targetKey; } }
            public Delegate QueryAction { get { return _queryAction; } }
            private string _targetKey;
            private Delegate _queryAction;

            public TargetKeyInfo(string targetKey, Delegate queryAction)
            {
                _targetKey = targetKey;
                _queryAction = queryAction;
            }
        }

        /// <summary>
        /// Payload of ValueChanged: the changed keys with their new values, whether it follows a
        /// state recall, whether a band change is reported, and the parameter that started it,
        /// which is null after a recall.
        /// </summary>
        public class ActiveDatabaseEventArgs : EventArgs
        {
            public Dictionary<string, object> ChangedKeysValues { get; private set; }
            public bool IsRecalling { get; private set; }
            public bool IsFreqBandChanged { get; private set; }
            public IParameter Instigator { get; private set; }
 
            public ActiveDatabaseEventArgs(Dictionary<string, object> changedKeysValues, bool isRecalling, bool isFreqBandChanged, IParameter instigator)
            {
                this.ChangedKeysValues = changedKeysValues;
                this.IsRecalling = isRecalling;
                this.IsFreqBandChanged = isFreqBandChanged;
                this.Instigator = instigator;

            }
        }

        #region Implementation of IApplicationContainerEvents

        /// <summary>
        /// Loading an application and switching to one both rebind the current application and
        /// refresh all its values.
        /// </summary>
        public void OnApplicationLoaded(object sender, ContainerEventArgs args)
        {
            SwitchCurrentApplication(args);
        }

        public void PreApplicationSwitched(object sender, ContainerEventArgs args)
        {

        }

        public void PostApplicationSwitched(object sender, ContainerEventArgs args)
        {
            SwitchCurrentApplication(args);
        }

        public void OnApplicationRemoved(object sender, ContainerEventArgs args)
        { }

        #endregion


        #region Private Members

        /// <summary>
        /// Order matters here. The outgoing band is read before anything changes, and the old
        /// application's events and handlers are detached. The new application's handlers are
        /// attached before any refresh so they receive it. Then the tables are selected, every
        /// global, app-local and relative parameter is refreshed with all keys reported, and the
        /// measurement tables come last.
        /// </summary>
        private void SwitchCurrentApplication(ContainerEventArgs args)
        {
            lock (DataObject.SyncRoot)
            {
                // Find if the frequency band will change. We have to take the previous frequency band before switching the current algorithm.
                FrequencyBandInfo freqBand = new FrequencyBandInfo((double)_innerTable[NameStrings.CurrentCfHwClipMin], (double)_innerTable[NameStrings.CurrentCfHwClipMax]);

                //Remove previous algorithm dependent cache and recent event.
                if (_currentApplication != null)
                {
                    _currentApplication.MeasurementSwappedEvent -=  CurrentMeasurement_Swapped;
                    _currentApplication.StateRecalling -= CurrentApplication_StateRecalling;
                    _currentApplication.StateRecalled -= CurrentApplication_StateRecalled;

                    // Only handlers registered under the outgoing application's name are removed;
                    // each removal takes off one matching entry.
                    if (_valueChangedHandlerTable.ContainsKey(_currentApplication.Name))
                    {
                        var previousDependentEvents = _valueChangedHandlerTable[_currentApplication.Name];
                        foreach (var dependentEvent in previousDependentEvents)
                        {
                            ValueChanged -= dependentEvent;
                        }
                    }

                    if (_finishValueChangedHandlerTable.ContainsKey(_currentApplication.Name))
                    {
                        var previousDependentEvents = _finishValueChangedHandlerTable[_currentApplication.Name];
                        foreach (var dependentEvent in previousDependentEvents)
                        {
                            FinishValueChanged -= dependentEvent;
                        }
                    }

                    // Remembers the band the outgoing application leaves. Example: leaving A with
                    // min 10 and max 100 stores (10, 100) for A. Returning to A later while the
                    // keys still hold (10, 100) gives isFreqBandChanged false.
                    _frequencyBandTable[_currentApplication.ApplicationInfo] = freqBand;
                }

                // The new application comes from the container; args is used below only for its
                // name.
                _currentApplication = (Agilent.SA.Application.IApplication)_appContainer.CurrentApplication;

                //Add algorithm dependent cache and recent event.
                bool isFreqBandChanged = true;
                // An application seen for the first time always reports a band change.
                if (_frequencyBandTable.ContainsKey(_currentApplication.ApplicationInfo))
                {
                    isFreqBandChanged = !(_frequencyBandTable[_currentApplication.ApplicationInfo].Equals(freqBand));
                }

                _currentApplication.MeasurementSwappedEvent += CurrentMeasurement_Swapped;
                _currentApplication.StateRecalling += CurrentApplication_StateRecalling;
                _currentApplication.StateRecalled += CurrentApplication_StateRecalled;

                // Attaching before the refresh loops lets the new application's handlers receive
                // the values recomputed below.
                if (_valueChangedHandlerTable.ContainsKey(_currentApplication.Name))
                {
                    var dependentEvents = _valueChangedHandlerTable[_currentApplication.Name];
                    foreach (var dependentEvent in dependentEvents)
                    {
                        ValueChanged += dependentEvent;
                    }
                }

                if (_finishValueChangedHandlerTable.ContainsKey(_currentApplication.Name))
                {
                    var dependentEvents = _finishValueChangedHandlerTable[_currentApplication.Name];
                    foreach (var dependentEvent in dependentEvents)
                    {
                        FinishValueChanged += dependentEvent;
                    }
                }

                // Looked up by the name in args. An application with no subscriptions sets these
                // tables to null, so only global and measurement tables are refreshed.
                if (_appLocalParamTable.ContainsKey(args.m_applicationInfo.Name))
                {
                    _currentAppLocalTable = _appLocalParamTable[args.m_applicationInfo.Name];
                }
                else
                {
                    _currentAppLocalTable = null;
                }

                if (_appLocalRelativeParamTable.ContainsKey(args.m_applicationInfo.Name))
                {
                    _currentAppLocalRelativeParamTable = _appLocalRelativeParamTable[args.m_applicationInfo.Name];
                    // The indexer finds an entry here because SubscribeToAppLocalRelativeParameter
                    // adds both relative tables for a name together.
                    _cuurentAppLocalRelativeKeysTable = _appLocalRelativeKeysTable[args.m_applicationInfo.Name];
                }
                else
                {
                    _currentAppLocalRelativeParamTable = null;
                    _cuurentAppLocalRelativeKeysTable = null;
                }

                // doNotifyAllParams as true makes every key reachable from each parameter count as
                // changed, so handlers get the full state of the new application and not just the
                // differences.
                foreach (var pair in _globalaActiveDataInfoTable)
                {
                    NotifyValueChanged(pair.Key, true, isFreqBandChanged);
                }

                if (_currentAppLocalTable != null)
                {
                    foreach (var pair in _currentAppLocalTable)
                    {
                        NotifyValueChanged(pair.Key, true, isFreqBandChanged);
                    }
                }

                if (_currentAppLocalRelativeParamTable != null)
                {
                    foreach (var pair in _currentAppLocalRelativeParamTable)
                    {
                        NotifyValueChanged(pair.Key, true, isFreqBandChanged);
                    }
                }
                // Called directly so the table for the new application's current measurement is
                // chosen and refreshed within the same lock.
                CurrentMeasurement_Swapped(this, EventArgs.Empty);
            }
        }

        private void CurrentApplication_StateRecalling(object sender, EventArgs e)
        {
            _stateRecalling = true;
        }

        /// <summary>
        /// Clears the flag first, then sends one ValueChanged with a copy of every key, with
        /// IsRecalling and IsFreqBandChanged set and no instigator. FinishValueChanged follows, so
        /// handlers catch up on updates held back during the recall.
        /// </summary>
        private void CurrentApplication_StateRecalled(object sender, EventArgs e)
        {
            _stateRecalling = false;
            if (this.ValueChanged != null)
            {
                // The snapshot dictionary is reused: it is cleared and refilled on each recall.
                _copyOfInnerTable.Clear();
                foreach (var pair in _innerTable)
                {
                    _copyOfInnerTable.Add(pair.Key, pair.Value);
                }
                this.ValueChanged(this, new ActiveDatabaseEventArgs(_copyOfInnerTable, true, true, null));
            }

            if (this.FinishValueChanged != null)
            {
                FinishValueChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Selects the table registered under the current measurement's name and refreshes each of
        /// its parameters with all keys reported. A measurement without subscriptions sets the
        /// table to null, so later notifications skip it.
        /// </summary>
        private void CurrentMeasurement_Swapped(object sender, EventArgs e)
        {
            if (_measLocalParamTable.ContainsKey(_currentApplication.CurrentMeasurement.Name))
            {
                _currentMeasLocalTable = _measLocalParamTable[_currentApplication.CurrentMeasurement.Name];
                foreach (var pair in _currentMeasLocalTable)
                {
                    NotifyValueChanged(pair.Key, true, true);
                }
            }
            else
            {
                _currentMeasLocalTable = null;
            }
        }

        #endregion  


        /// <summary>
        /// Structure to keep the minimum and maximum frequency of the current frequency band.
        /// </summary>
        private struct FrequencyBandInfo
        {
            public double MinimumFrequency { get; private set; }
            public double MaximumFrequency { get; private set; }

            public FrequencyBandInfo(double minimumFrequency, double maximumFrequency)
                : this()
            {
                MinimumFrequency = minimumFrequency;
                MaximumFrequency = maximumFrequency;
            }

            public override string ToString()
            {
                return string.Format("Min = {0}, Max = {1}", this.MinimumFrequency, this.MaximumFrequency);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                {
                    return false;
                }
                return obj is FrequencyBandInfo && this.Equals((FrequencyBandInfo)obj);
            }

            /// <summary>
            /// Exact comparison with no tolerance, so 1e9 and 1.0000001e9 count as different bands.
            /// </summary>
            public bool Equals(FrequencyBandInfo other)
            {
                return this.MinimumFrequency.Equals(other.MinimumFrequency)
                    && this.MaximumFrequency.Equals(other.MaximumFrequency);
            }

            /// <summary>
            /// Multiplication binds before XOR, so the hash is the min hash times 397, XOR the max
            /// hash; bands equal under Equals give equal hashes.
            /// </summary>
            public override int GetHashCode()
            {
                return this.MinimumFrequency.GetHashCode() * 397 ^ this.MaximumFrequency.GetHashCode();
            }
        }


        #region member variables: _innerTable key strings

        /// <summary>
        /// Key strings for _innerTable; each value is spelled the same as its constant's name.
        /// </summary>
        public class NameStrings
        {
            public const string
                CurrentCfHwClipMax = "CurrentCfHwClipMax",
                CurrentCfHwClipMin = "CurrentCfHwClipMin",
                CurrentCfHwMax = "CurrentCfHwMax",
                CurrentCfHwMin = "CurrentCfHwMin",
                RfCfHwClipMax = "RfCfHwClipMax",
                RfCfHwClipMin = "RfCfHwClipMin",
                ExmCfHwClipMax = "ExmCfHwClipMax",
                ExmCfHwClipMin = "ExmCfHwClipMin",
                ExmCfHwMax = "ExmCfHwMax",
                ExmCfHwMin = "ExmCfHwMin",
                CurrentCfUiClipMax = "CurrentCfUiClipMax",
                CurrentCfUiClipMin = "CurrentCfUiClipMin",
                RfCfUiClipMax = "RfCfUiClipMax",
                RfCfUiClipMin = "RfCfUiClipMin",
                ExmCfUiClipMax = "ExmCfUiClipMax",
                ExmCfUiClipMin = "ExmCfUiClipMin",
                ExmCfUiMax = "ExmCfUiMax",
                ExmCfUiMin = "ExmCfUiMin",
                AdditionalRfLoss = "AdditionalRfLoss";
        }
        #endregion
    }
}
