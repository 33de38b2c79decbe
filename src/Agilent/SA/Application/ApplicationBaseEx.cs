/*
 * Lets an application borrow measurements and whole modes that belong to other applications, and
 * lets undo and redo switch the current measurement. Callers register leased names first. These
 * start with null values and are looked up later, from the measurement server and the application
 * container, during AddScpi and PrepareMeasurement. Lookup happens only once a SCPI tree exists,
 * and each successful lookup calls an abstract hook so the subclass can add its commands. The
 * preset mode mask then decides which leased modes, and the internal source entry, are kept in the
 * state dictionary and listed by GetPresetModeMask.
 */
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Keysight.SA.Data;
using Keysight.Ccl.Api.UI.Scpi;
using System;
using System.Collections.Generic;

namespace Agilent.SA.Application
{
    /// <summary>
    /// Holds two measurements and swaps each of them with the application's current measurement, so
    /// repeated Undo and Redo calls move back and forth between them.
    /// </summary>
    internal class MeasUndoRedoUnit : IUndoRedoUnit
    {
        private IApplication _app;
        private IMeasurement _undoMeasurement;
        private IMeasurement _redoMeasurement;
        
        public MeasUndoRedoUnit(IApplication app, IMeasurement meas)
        {
            _app = app;
            _undoMeasurement = meas;
        }

        public void Undo()
        {
            if (_app != null && _undoMeasurement != null)
            {
                // The measurement being replaced becomes the Redo target. Until Undo has run,
                // _redoMeasurement is null and Redo does nothing.
                _redoMeasurement = _app.CurrentMeasurement;
                _app.CurrentMeasurement = _undoMeasurement;
            }
        }

        public void Redo()
        {
            if (_app != null && _redoMeasurement != null)
            {
                // Mirrors Undo: the current measurement is saved as the next Undo target before
                // the Redo measurement is restored.
                _undoMeasurement = _app.CurrentMeasurement;
                _app.CurrentMeasurement = _redoMeasurement;
            }
        }
        
        string IUndoRedoUnit.Name => "";
    }

    public abstract class ApplicationBaseEx : ApplicationBase
    {
        /// <summary>
        /// Keys have the form "app:meas". A value stays null until UpdateLeasedMeasurement finds
        /// the measurement.
        /// </summary>
        private Dictionary<String, IMeasurement> m_leasedMeasurements;
        /// <summary>
        /// Keyed by application name. A null value means the mode has not been resolved yet.
        /// </summary>
        private Dictionary<String, ApplicationBase> m_leasedModes;
        /// <summary>
        /// Application names, plus possibly INTERNAL_SOURCE, that are kept in saved state and
        /// reported by GetPresetModeMask.
        /// </summary>
        private List<String> m_presetModeMask;

        protected const String ALL_MODES = "ALL";
        protected const String INTERNAL_SOURCE = "InternalSourceCtrl";

        public ApplicationBaseEx()
        {
            m_leasedMeasurements = new Dictionary<string, IMeasurement>();
            m_leasedModes = new Dictionary<string, ApplicationBase>();
            m_presetModeMask = new List<String>();
        }

        public void AddLeasedMeasurements(String appName, String measName)
        {
            // Dictionary.Add throws if the same app and measurement pair is registered twice. The
            // mode, however, is added only once, however many of its measurements are leased.
            m_leasedMeasurements.Add(appName + ":" + measName, null);
            if (!m_leasedModes.ContainsKey(appName))
            {
                m_leasedModes.Add(appName, null);
            }
        }

        /// <summary>
        /// Returns null both for a name that was never registered and for one registered but not
        /// yet resolved.
        /// </summary>
        public IMeasurement GetLeasedMeasurement(String appName, String measName)
        {
            IMeasurement iMeas = null;
            String key = appName + ":" + measName;
            if (m_leasedMeasurements.ContainsKey(key))
            {
                iMeas = m_leasedMeasurements[key];
            }

            return iMeas;
        }

        public IDataDictionary GetLeasedDictionary(String appName, String measName)
        {
            IMeasurement iMeas = GetLeasedMeasurement(appName, measName);
            if (iMeas != null)
            {
                return iMeas.DataDictionary;
            }

            return null;
        }

        protected void ClearPresetModeMask()
        {
            m_presetModeMask.Clear();
        }

        /// <summary>
        /// ALL_MODES adds every registered leased mode (resolved or not) plus INTERNAL_SOURCE. Any
        /// other name is added as given, and duplicates are skipped.
        /// </summary>
        protected void AddPresetModeMask(String appName)
        {
            if (appName != ALL_MODES)
            {
                if (!m_presetModeMask.Contains(appName))
                {
                    m_presetModeMask.Add(appName);
                }
            }
            else
            {
                foreach (var mode in m_leasedModes)
                {
                    if (!m_presetModeMask.Contains(mode.Key))
                    {
                        m_presetModeMask.Add(mode.Key);
                    }
                }
                
                //--------------------------------------------------------------
                //  Internal Source is not a mode. So just add it for now.
                //--------------------------------------------------------------
                if (!m_presetModeMask.Contains(INTERNAL_SOURCE))
                {
                    m_presetModeMask.Add(INTERNAL_SOURCE);
                }
            }
        }

        /// <summary>
        /// Every mask entry other than INTERNAL_SOURCE is expected to be a key of m_leasedModes.
        /// The indexer is used without a check, and modes still unresolved are left out of the
        /// result.
        /// </summary>
        protected List<String> GetPresetModeMask()
        {
            List<String> presetModeSCPINames = new List<String>();
            for (int i = 0; i < m_presetModeMask.Count; ++i)
            {
                String modeName = m_presetModeMask[i];
                if (modeName == INTERNAL_SOURCE)
                {
                    presetModeSCPINames.Add(INTERNAL_SOURCE);
                }
                else if (m_leasedModes[modeName] != null)
                {
                    // Reports the resolved mode's SCPI name rather than the application name
                    // stored in the mask.
                    presetModeSCPINames.Add(m_leasedModes[modeName].ApplicationInfo.ScpiName);
                }
            }
            return presetModeSCPINames;
        }

        /// <summary>
        /// The base application resolves first, then each resolved leased mode, so a borrowed mode
        /// receives the same dependency pass as its host.
        /// </summary>
        public override void DependencyDeferResolve(DependencyDeferType type)
        {
            base.DependencyDeferResolve(type);
            foreach (var mode in m_leasedModes)
            {
                if (mode.Value != null)
                {
                    mode.Value.DependencyDeferResolve(type);
                }
            }
        }

        public override void DependencyResolve(DependencyResolveType type)
        {
            base.DependencyResolve(type);
            foreach (var mode in m_leasedModes)
            {
                if (mode.Value != null)
                {
                    mode.Value.DependencyResolve(type);
                }
            }
        }

        internal override DataDictionary GetStateDictionary()
        {
            DataDictionary stateDict = base.GetStateDictionary();
            
            // Remove InternalSource Dictionary: check preset mask
            if (!m_presetModeMask.Contains(INTERNAL_SOURCE) && stateDict.Contains(INTERNAL_SOURCE))
            {
                stateDict.Remove(INTERNAL_SOURCE);
            }

            // Only resolved measurements whose parent application is in the mask are saved. Each
            // one is grouped under "Leased:" plus the parent name. For example, ModeA:Meas1 and
            // ModeA:Meas2 both go into a child dictionary "Leased:ModeA", keyed by their full
            // leased names.
            foreach (var leasedMeas in m_leasedMeasurements)
            {
                if (leasedMeas.Value != null && 
                    m_presetModeMask.Contains(leasedMeas.Value.ParentApplication.Name))
                {
                    String key = "Leased:" + leasedMeas.Value.ParentApplication.Name;
                    DataDictionary leasedDict = null;
                    // The first measurement of a parent creates the group and later ones reuse it.
                    // The cast assumes an existing entry with that key is a DataDictionary.
                    if (stateDict.Contains(key))
                    {
                        leasedDict = stateDict[key] as DataDictionary;
                        leasedDict.Add(leasedMeas.Key, leasedMeas.Value.DataDictionary);
                    }
                    else
                    {
                        leasedDict = new DataDictionary(key);
                        leasedDict.Add(leasedMeas.Key, leasedMeas.Value.DataDictionary);
                        stateDict.Add(key, leasedDict);
                    }
                }
            }
            return stateDict;
        }

        public override void PrepareMeasurement()
        {
            // Leased items are resolved before the base prepares the measurement, so anything
            // registered since the last call is looked up first.
            UpdateLeasedMode();
            UpdateLeasedMeasurement();
            base.PrepareMeasurement();            
        }

        protected override void AddScpi(ScpiTree theTree)
        {
            // The base registration runs first, then any leased items the current tree allows are
            // resolved and their commands added.
            base.AddScpi(theTree);
            UpdateLeasedMode();
            UpdateLeasedMeasurement();
        }

        /// <summary>
        /// Called once per measurement, at the moment it resolves. A resolved entry is never looked
        /// up again.
        /// </summary>
        protected abstract void AddLeasedMeasurementScpiCommands(IMeasurement iMeas);
        protected abstract void AddLeasedModeScpiCommands(ApplicationBase app);

        /// <summary>
        /// Returns only the measurements resolved so far.
        /// </summary>
        protected List<IMeasurement> GetAvailableLeasedMeasurement()
        {
            List<IMeasurement> iMeasList = new List<IMeasurement>();
            foreach (var lmCommand in m_leasedMeasurements)
            {
                if (lmCommand.Value != null)
                {
                    iMeasList.Add(lmCommand.Value);
                }
            }
            return iMeasList;
        }

        private void UpdateLeasedMode()
        {
            IApplicationContainer iAppContainer = InstrumentServiceProvider.GetService<IApplicationContainer>();
            AssertUtil.DebugAssert("UpdateLeasedMode", iAppContainer != null, "", "", null);

            // Unresolved names are collected first so the dictionary is not changed while it is
            // being enumerated.
            List<String> appNames = new List<String>();
            foreach (var mode in m_leasedModes)
            {
                if (mode.Value == null)
                {
                    appNames.Add(mode.Key);
                }
            }

            foreach (var name in appNames)
            {
                ApplicationBase appBase = iAppContainer.GetApplication(name) as ApplicationBase;
                // If the application is missing or there is no SCPI tree yet, the entry stays null
                // and is retried on the next AddScpi or PrepareMeasurement.
                if (appBase != null && _scpiTree != null)
                {
                    m_leasedModes[name] = appBase;
                    AddLeasedModeScpiCommands(appBase);
                }
            }
        }

        private void UpdateLeasedMeasurement()
        {
            IMeasurementServer mServer = InstrumentServiceProvider.GetService<IMeasurementServer>();
            AssertUtil.DebugAssert("UpdateLeasedMeasurement", mServer != null, "", "", null);

            List<String> leasedNames = new List<String>();
            foreach (var meas in m_leasedMeasurements)
            {
                if (meas.Value == null)
                {
                    leasedNames.Add(meas.Key);
                }
            }

            foreach (var name in leasedNames)
            {
                // The full "app:meas" key is passed as the measurement name.
                IMeasurement iMeas = mServer.GetMeasurement(name) as IMeasurement;
                // The same rule applies as for modes: without a measurement or a SCPI tree the
                // entry stays null for a later retry.
                if (iMeas != null && _scpiTree != null)
                {
                    m_leasedMeasurements[name] = iMeas;
                    AddLeasedMeasurementScpiCommands(iMeas);
                }
            }
        }
    }
}
