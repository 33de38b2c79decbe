/*
 * Exposes an instrument application through the generic Application API. The application's
 * data-dictionary parameters become named properties. Its measurements become per-measurement API
 * objects. Preset, start, stop, save and recall become named actions. The constructor fills the
 * inherited property and action tables once, and after that SetProperty, GetProperty and DoAction
 * dispatch by name. Each measurement is keyed as "Measurement." plus its SCPI name, and that key
 * both selects the active measurement and fetches its API object. Save and recall take their path
 * from the StateFileName property, which must be set before either action does anything.
 */
namespace Agilent.SA.Application
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using System.IO;
    using Keysight.SA.Data;
    using InstInterfaces;
    using Serialize;
    using Common;

    public class ApplicationImpl : Agilent.Instrument.Api.Application
    {
        ApplicationBase _theApp;
        Agilent.SA.InstInterfaces.IDataDictionary _appDataDictionary;
        /// <summary>
        /// Maps "Measurement.&lt;ScpiName&gt;" to the measurement, while _measurementApis maps that
        /// measurement to its API wrapper, so GetMeasurementProperty needs both lookups to reach
        /// the wrapper.
        /// </summary>
        Dictionary<string, IMeasurement> _measurements;
        Dictionary<IMeasurement, Agilent.Instrument.Api.Measurement> _measurementApis;
        const string ActiveMeasurement = "ActiveMeasurement";
        const string Measurements = "Measurements";
        const string ApplicationState = "State";
        const string StateFileName = "Statefile";
        const string StartApplication = "StartApplication";
        const string StopApplication = "StopApplication";
        const string Preset = "Preset";
        const string SaveState = "SaveState";
        const string LoadState = "LoadState";
        /// <summary>
        /// Path used by SaveState and LoadState; it stays null until the StateFileName property is
        /// set, and while null both actions do nothing.
        /// </summary>
        string _stateFile;

        public ApplicationImpl(IApplication app)
        {
            _measurements = new Dictionary<string, IMeasurement>();
            // app must be an ApplicationBase; otherwise the cast yields null and the next line
            // throws a NullReferenceException.
            _theApp = app as ApplicationBase;
            _appDataDictionary = _theApp.DataDictionary;                        
            _measurementApis = new Dictionary<IMeasurement, Agilent.Instrument.Api.Measurement>();
            // Both measurement dictionaries must exist before this call, because AddPropertyApi
            // calls AddMeasurements, which fills them.
            AddPropertyApi();
            AddActions();
        }

        void AddActions()
        {
            _actions.Add(Preset);
            _actions.Add(StartApplication);
            _actions.Add(StopApplication);
            _actions.Add(SaveState);
            var m = new Hashtable();
            m.Add("QualifiedFileName", typeof(string));
            // SaveState and LoadState share this one metadata table, each declaring a single
            // string argument; Save and Recall themselves read _stateFile, not the action
            // arguments.
            _actionsMetadata.Add(SaveState, m);
            _actions.Add(LoadState);
            _actionsMetadata.Add(LoadState, m);

            // Actions from the application's ScpiExtender are added after the built-in ones.
            var actionTable = ApiHelper.GetActionTable(_theApp.ScpiExtender);
            this.ProcessActions(actionTable);
        }

        void AddPropertyApi()
        {
            EventHandler handler = new EventHandler(OnParamAfterValueChanged);
            // Registers the data-dictionary parameters as properties and hooks the handler, so
            // later value changes are reported as property changes.
            ApiHelper.AddProperties(_appDataDictionary, _settables, _propsMetadata, handler);
            AddMeasurements();
            // These names go into _propsMetadata with plain Type values, and
            // OnParamAfterValueChanged only examines Hashtable entries, so it never raises changes
            // for them.
            _settables.Add(ActiveMeasurement);
            _propsMetadata.Add(ActiveMeasurement, typeof(string));
            _settables.Add(ApplicationState);
            _propsMetadata.Add(ApplicationState, typeof(Hashtable));
        }

        void OnParamAfterValueChanged(object sender, EventArgs e)
        {
            IParameter param = sender as IParameter;
            if (param != null)
            {
                // Reverse lookup from a changed parameter to its API property name: an entry "A"
                // whose Hashtable has DicKey "K" turns a change of parameter "K" into a property
                // change for "A". If several entries share one DicKey, each of them raises.
                foreach (DictionaryEntry prop in _propsMetadata)
                    if (prop.Value is Hashtable && (string)((Hashtable)prop.Value)["DicKey"] == param.Key)
                        base.RaisePropertyChanged((string)prop.Key, param.Value);
            }
        }

        void AddMeasurements()
        {            
            foreach (var item in _theApp.Measurements)
            {
                IMeasurement measurement = item.Value;
                // Dictionary.Add throws ArgumentException if two measurements share a ScpiName;
                // for example, ScpiName "SAN" is stored under "Measurement.SAN".
                _measurements.Add ( "Measurement." + measurement.ScpiName, measurement);
                MeasurementImpl api = new MeasurementImpl(measurement);
                _measurementApis.Add(measurement, api);
            }
            
            _settables.Add(Measurements);
            _propsMetadata.Add(Measurements, typeof(List<string>));

            _settables.Add(StateFileName);
            _propsMetadata.Add(StateFileName, typeof(string));
        }
 
        public override bool SetProperty<T>(string propName, T val)
        {
            Type t = typeof(T);

            // Each special name matches only when T is also right; with a different T the call
            // falls through to the _propsMetadata branch, because these names are registered there
            // too.
            if (propName == ActiveMeasurement && t == typeof(string))
            {
                string newMeasScpiName = val as string;
                // The value must be the full key, such as "Measurement.SAN", not the bare SCPI
                // name. An unknown name leaves the if chain and reaches base.SetProperty. A null
                // value makes ContainsKey throw ArgumentNullException.
                if (_measurements.ContainsKey(newMeasScpiName))
                {
                    _theApp.CurrentMeasurement = _measurements[newMeasScpiName];
                    return true;
                }
            }
            else if (propName == ApplicationState && t == typeof(Hashtable))
            {
                _appDataDictionary.SetDataCollection(val as Hashtable);
                return true;
            }
            else if (propName == StateFileName && t == typeof(string))
            {
                // The path is only stored here; it is checked when SaveState or LoadState runs.
                _stateFile = val as string;
                return true;
            }
            else if (_propsMetadata.ContainsKey(propName))
            {
               return ApiHelper.SetDataObjectValue<T>(_appDataDictionary, _propsMetadata, propName, val);
            }

            return base.SetProperty<T>(propName, val);
        }

        public override T GetProperty<T>(string propName)
        {
            Type t = typeof(T);
            if (propName == Measurements && t == typeof(List<string>))
            {
                return (T)(object)GetMeasurements();
            }
            else if (propName == ActiveMeasurement && t == typeof(string))
            {
                return (T)(object)GetActiveMeasurement();
            }
            else if (propName == StateFileName && t == typeof(string))
            {
                return (T)(object)_stateFile;
            }
            else if (propName == ApplicationState && t == typeof(Hashtable))
            {
                return (T)(object)_appDataDictionary.GetDataCollection((int)SaveRecallType.State);
            }
            else if (t == typeof(Agilent.Instrument.Api.Measurement))
            {
                return (T)GetMeasurementProperty(propName);
            }
            else if(_propsMetadata.Contains(propName))
            {
                return ApiHelper.GetDataObjectValue<T>(_appDataDictionary, _propsMetadata, propName);
            }

            return base.GetProperty<T>(propName);
        }

        string GetActiveMeasurement()
        {
            // Linear search by reference; it returns the empty string when no measurement is
            // current or when the current one was not registered by AddMeasurements.
            string name = string.Empty;
            IMeasurement activeMeasurement = _theApp.CurrentMeasurement;
            foreach(var kvPair in _measurements)
            {
                if(kvPair.Value == activeMeasurement)
                {
                    name = kvPair.Key;
                    break;
                }
            }
            return name;
        }

        List<string> GetMeasurements()
        {
            // A new list is built on each call, so callers can change it without touching
            // _measurements.
            List<string> measProps = new List<string>();
            foreach (var kvPair in _measurements)
            {
                measProps.Add(kvPair.Key);
            }
            return measProps;
        }

        object GetMeasurementProperty(string measScpiName)
        {
            Agilent.Instrument.Api.Measurement api = null;
            if(_measurements.ContainsKey(measScpiName))
            {
                var meas = _measurements[measScpiName];
                if(_measurementApis.ContainsKey(meas))
                {
                    api = _measurementApis[meas];
                }
            }
            return api;
        }

        public override void DoAction(string actionName, object[] args)
        {
            if (_theApp == null)
            {
                return;
            }

            // Actions run one at a time under the inherited _syncLock.
            lock (_syncLock)
            {
                if (actionName == Preset)
                {
                    _theApp.Preset(true);
                    return;
                }

                if (actionName == StartApplication)
                {
                    _theApp.Start();
                    return;
                }

                if (actionName == StopApplication)
                {
                    _theApp.Stop();
                    return;
                }

                if (actionName == SaveState)
                {
                    Save();
                    return;
                }

                if (actionName == LoadState)
                {
                    Recall();
                    return;
                }

                // A name that is not built in runs only if a delegate is registered for it; any
                // other name is ignored without error.
                if (_actionDelegates.ContainsKey(actionName))
                {
                    base.DoAction(actionName, args);
                }
            }
        }

        void Save()
        {
            var stateMgr = InstrumentServiceProvider.GetService<IStateManager>();
            // GetFullPath resolves a relative path against the current directory. Saving proceeds
            // only if that directory already exists; otherwise nothing happens and no error is
            // reported.
            if (stateMgr != null && _stateFile != null && Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(_stateFile))))
            {
                stateMgr.SaveState(_stateFile, FileType.SaRegisterState);
            }
        }

        void Recall()
        {
            var stateMgr = InstrumentServiceProvider.GetService<IStateManager>();
            // Unlike Save, this requires the file itself to exist. A missing service, an unset
            // path or a missing file makes the call do nothing.
            if (stateMgr != null && _stateFile != null && File.Exists(_stateFile))
            {
                stateMgr.RecallState(_stateFile);
            }
        }
    }
}
