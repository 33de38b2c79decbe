/*
 * Copies a shared center frequency and EMC standard, in either direction, between an application's
 * own parameters and the global parameters held in the same data dictionary. The manager wraps one
 * application and does nothing until Enable is called. Each public copy method then fetches the
 * application's data dictionary and passes it to a static worker of the same name. Both workers
 * check whether each setting is supported and coupled to its global value, then pick whichever
 * application parameter name exists through the TryGet helpers. Copying in takes the global value
 * only when it is marked valid, while copying out writes the global value and marks it valid.
 */
using System;
using System.Diagnostics;
using Agilent.SA.ApplicationFramework;
using Agilent.SA.FileUtil;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Utils;
using Agilent.SA.Types;
using Keysight.SA.Data;
using Agilent.SA.Physics ;
using Agilent.SA.Application;

namespace Xsa.Measurement.Core
{
    /// <summary>
    /// Class for managing sharing of GlobalCF, GlobalAttenuation, and GlobalEMCStandard between applications.
    /// Although approximately similar in functionality with has some similarities to theshared gloabal state 
    /// management within the WLAN application (WlanCaptureId.CopyWorldcapProperties()), but these two mechanisms
    /// are largely independent as unique assumptions are made in terms of the configuration mechanism of each application.
    /// This function is used on the IApplication (ie: not Application) so that both Appliation and DLK can be supported.
    /// </summary>
    public class GlobalStateSharingManager
    {
        /// <summary>
        /// The dictionary is read from this application at every copy call rather than being
        /// cached, so each call sees the application's current dictionary.
        /// </summary>
        private Agilent.SA.Application.IApplication _app;
        /// <summary>
        /// False until Enable is called, and nothing shown here clears it again, so enabling is
        /// one-way.
        /// </summary>
        private bool _enabled;
        /// <summary>
        /// Only used to decide whether DebugPrint runs; the copy methods call it only at Verbose
        /// level or higher.
        /// </summary>
        private static TraceSwitch _traceSwitch = new DiagTraceSwitch("GlobalStateSharing", "GlobalStateSharingManager");


        /// <summary>
        /// Constructor for the GlobalStateSharingManager.
        /// </summary>
        /// <param name="thisApp">The application for which this instance will manage the sharing of Global Settings</param>
        public GlobalStateSharingManager(Agilent.SA.Application.IApplication thisApp)
        {
            // The check goes through the project's assertion helper; the constructor stores the
            // argument either way.
            AssertUtil.DebugAssert(GetType().FullName, (thisApp != null), "thisApp is null");

            _app = thisApp;
        }

        /// <summary>
        /// Enables this manager.  Simply creating the manager is insufficient to cause any
        /// action relating to CopyGlobalParmsToAppParms or CopyAppParmsToGlobalParms.
        /// </summary>
        public void Enable()
        {
            // Both public copy methods return immediately until this flag is set.
            _enabled = true;
        }

        /// <summary>
        /// Copy global parameters to application parameters.
        /// </summary>
        public void CopyGlobalParmsToAppParms()
        {
            // An unenabled manager neither reads nor writes any parameter.
            if (!_enabled)
                return;

            IDataDictionary dataDict =_app.DataDictionary ;
            // With no dictionary there is nothing to copy, so the call is a no-op.
            if (dataDict == null)
                return;
            CopyGlobalParmsToAppParms(dataDict);
            // Printing comes after the copy here, so it shows the values just pulled in; the
            // opposite method prints before copying, showing the values about to be published.
            if (_traceSwitch.Level >= TraceLevel.Verbose)
            {
            	DebugPrint("CopyGlobalParmsToAppParms", _app);
            }
        }

        /// <summary>
        /// Copy application parameters to global parameters.
        /// </summary>
        public void CopyAppParmsToGlobalParms()

        {
            if (!_enabled)
                return;

            IDataDictionary dataDict = _app.DataDictionary ;
            if (dataDict == null)
                return;
            if (_traceSwitch.Level >= TraceLevel.Verbose)
            {
            	DebugPrint("CopyAppParmsToGlobalParms", _app);
            }
            CopyAppParmsToGlobalParms(dataDict);
        }
      
        /// <summary>
        /// Pulls the global values into the application, center frequency first and then EMC
        /// standard; each part is skipped independently if its conditions fail.
        /// </summary>
        private static void CopyGlobalParmsToAppParms(IDataDictionary appData)
        {
            //! GlobalCenterFrequency
            IBooleanParameter globCenterFreqSupported = appData["GlobalCenterFrequencySupported"] as IBooleanParameter;
            // The center frequency is copied only if the support flag exists and is true and the
            // application's UseGlobalCF is also true.
            if (globCenterFreqSupported != null &&
                globCenterFreqSupported.Value &&
                appData.SafeGetValue<bool>("UseGlobalCF"))
            {
                string appCenterFreqName;
                // The UI name is preferred over the plain one, so applications with both get the
                // UI parameter updated.
                if (TryGetAppCenterFrequencyName(appData, out appCenterFreqName))
                {
                    IFrequencyParameter appCenterFreq = appData[appCenterFreqName] as IFrequencyParameter;
                    IFrequencyParameter freqOffset = appData["Frequency Offset"] as IFrequencyParameter;
                    InputFreqSetParameter globalFreq = appData.SafeGet<InputFreqSetParameter>("Global Center Frequency");
                    // Validity is read as a plain value; if the global was never published as
                    // valid, the application keeps its own frequency.
                    bool globalFreqValid = appData.SafeGetValue<bool>("Global Center Frequency Valid");

                    // assume that all applications contain the same input ports associated with the Global Frequency
                    if (appCenterFreq != null && globalFreq != null && globalFreqValid)
                    {
                        // if app specifies a frequency offset, apply it to the global frequency
                        if (freqOffset != null && freqOffset.Value != 0.0)  // freqOffset.Value!=0.0 to avoid variations when comparing 0 and -0
                        {
                            // apply the signed offset
                            IFrequencyParameter parm = globalFreq.GetFreqParm(SignalInput.RF1);
                            parm.Value = parm.Value + freqOffset.Value;
                        }
                        // simple case of independent parms
                        InputFreqSetParameter appCenterFrequency = appCenterFreq as InputFreqSetParameter;
                        // A per-input application parameter takes every entry of the global set; a
                        // single-value parameter gets only the RF1 value below.
                        if (appCenterFrequency != null)
                        {
                            appCenterFrequency.SetAllValues(globalFreq);
                        }
                        else
                        {
                            appCenterFreq.Value = globalFreq.GetFreqParm(SignalInput.RF1).Value;
                        }
                        if (freqOffset != null && freqOffset.Value != 0.0)  // the offset is the app's: take it out of the global frequency again
                            globalFreq.GetFreqParm(SignalInput.RF1).Value -= freqOffset.Value;
                    }
                }
            }

            //! GlobalEMCStandard
            IBooleanParameter globalEmcStandardSupported = appData["GlobalEMCStandardSupported"] as IBooleanParameter;
            // Here only the presence of the support parameter is checked, not its value, and the
            // coupling parameter must equal UsingGlobal for the copy to happen.
            if (globalEmcStandardSupported != null &&
                (CoupleType)((IParameter)appData["Couple EMC Standard"]).Value == CoupleType.UsingGlobal)
            {
                string emcStandardName;
                if (TryGetAppEMCStandardName(appData, out emcStandardName))
                {
                    IEnumParameter appEmcStandard = appData[emcStandardName] as IEnumParameter;
                    IEnumParameter globalEmcStandard = appData.SafeGet<IEnumParameter>("Global EMC Standard");
                    bool globalEmcStandardValid = appData.SafeGetValue<bool>("Global EMC Standard Valid");

                    // As with frequency, the application's standard is overwritten only when the
                    // global one is marked valid.
                    if (appEmcStandard != null && globalEmcStandard != null && globalEmcStandardValid)
                    {
                        appEmcStandard.Value = globalEmcStandard.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Publishes the application's values to the globals. Unlike the copy-in path, it writes
        /// without checking the current global validity, then marks the global valid.
        /// </summary>
        private static void CopyAppParmsToGlobalParms(IDataDictionary appData)
        {
            //! GlobalCenterFrequency
            IBooleanParameter globCenterFreqSupported = appData["GlobalCenterFrequencySupported"] as IBooleanParameter;
            if (globCenterFreqSupported != null &&
                globCenterFreqSupported.Value &&
                appData.SafeGetValue<bool>("UseGlobalCF"))
            {
                string appCenterFreqName;
                if (TryGetAppCenterFrequencyName(appData, out appCenterFreqName))
                {
                    IFrequencyParameter appCenterFreq = appData[appCenterFreqName] as IFrequencyParameter;
                    InputFreqSetParameter globalFreq = appData.SafeGet<InputFreqSetParameter>("Global Center Frequency");
                    // Fetched as a parameter, not a value, because this direction sets it to true
                    // after writing.
                    IBooleanParameter globalFreqValid = appData.SafeGet<IBooleanParameter>("Global Center Frequency Valid");
                    IFrequencyParameter freqOffset = appData["Frequency Offset"] as IFrequencyParameter;

                    // assume that all applications contain the same input ports associated with the Global Frequency
                    if (appCenterFreq != null && globalFreq != null)
                    {
                        InputFreqSetParameter appCenterFrequency = appCenterFreq as InputFreqSetParameter;
                        // simple case of independent parms
                        if (appCenterFrequency != null)
                        {
                            // The loop walks the inputs known to the global set, matching each one
                            // against the application's entry for the same input.
                            foreach (SignalInput key in globalFreq.GetKeys())
                            {
                                IFrequencyParameter appFreq = appCenterFrequency.GetFreqParm(key);
                                IFrequencyParameter globFreq = globalFreq.GetFreqParm(key);
                                // An input is handled if either side has an entry; an input
                                // present in neither is skipped.
                                if (appFreq != null || globFreq != null)
                                {
                                    //if we are copying from the center freq entry,
                                    if (key.Equals(SignalInput.RF1) &&
                                        appCenterFreqName == "Center Frequency UI" &&
                                        freqOffset != null &&
                                        freqOffset.Value != 0)
                                    {
                                        // When the application is edited through "Center Frequency
                                        // UI" with a nonzero offset, RF1 is published from the
                                        // "Center Frequency" entry instead. Example: if the UI
                                        // shows 1.010 GHz and "Center Frequency" holds 1.000 GHz,
                                        // global RF1 becomes 1.000 GHz. This mirrors the copy-in
                                        // path, which adds the offset back.
                                        IFrequencyParameter origCenterFreq = (IFrequencyParameter)appData["Center Frequency"];

                                        //if we are introducing an offset to the glorbalFreq value, then remove the offset when copying
                                        //to the global freq.
                                        if (globFreq.Value != origCenterFreq.Value)
                                        {
                                            globFreq.Value = origCenterFreq.Value; // correct to remove freq offset
                                        }

                                        // The global is marked valid even when no value changed,
                                        // so a later copy-in accepts it.
                                        globalFreqValid.Value = true;
                                    }
                                    else if (appFreq != null)
                                    {
                                        // Inputs other than the offset RF1 case copy the
                                        // application's entry directly; when the application lacks
                                        // that input, nothing is written.
                                        if (globFreq.Value != appFreq.Value)
                                        {
                                            globFreq.Value = appFreq.Value;
                                        }
                                        globalFreqValid.Value = true;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // A single-value application frequency sets only the RF1 entry of the
                            // global set.
                            globalFreq.GetFreqParm(SignalInput.RF1).Value = appCenterFreq.Value;
                            globalFreqValid.Value = true;
                        }
                    }
                }
            }

            //! GlobalEMCStandard
            IBooleanParameter globalEmcStandardSupported = appData["GlobalEMCStandardSupported"] as IBooleanParameter;
            // Same gate as the copy-in path: the support parameter must exist and the coupling
            // must be UsingGlobal.
            if (globalEmcStandardSupported != null &&
                (CoupleType)((IParameter)appData["Couple EMC Standard"]).Value == CoupleType.UsingGlobal)
            {
                string emcStandardName;
                if (TryGetAppEMCStandardName(appData, out emcStandardName))
                {
                    IEnumParameter appEmcStandard = appData[emcStandardName] as IEnumParameter;
                    IEnumParameter globalEmcStandard = appData.SafeGet<IEnumParameter>("Global EMC Standard");
                    IBooleanParameter globalEmcStandardValid = appData.SafeGet<IBooleanParameter>("Global EMC Standard Valid");

                    if (appEmcStandard != null && globalEmcStandard != null)
                    {
                        // The application's standard becomes the global one and is marked valid
                        // for other applications to pull.
                        globalEmcStandard.Value = appEmcStandard.Value;
                        globalEmcStandardValid.Value = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first existing name in preference order, UI name first; when neither exists,
        /// name is empty and the result is false, so callers skip the frequency copy.
        /// </summary>
        private static bool TryGetAppCenterFrequencyName(IDataDictionary appData, out string name)
        {
            name = string.Empty;
            if (appData.Contains("Center Frequency UI"))
            {
                name = "Center Frequency UI";
                return true;
            }
            if (appData.Contains("Center Frequency"))
            {
                name = "Center Frequency";
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only one candidate name is tried; the result is false when the dictionary lacks it,
        /// which skips the EMC copy.
        /// </summary>
        private static bool TryGetAppEMCStandardName(IDataDictionary appData, out string name)
        {
            name = string.Empty;
            if (appData.Contains(Agilent.SA.Names.EmcStandard))
            {
                name = Agilent.SA.Names.EmcStandard;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the two center-frequency names and the offset when they are present, using each
        /// parameter's runtime type to choose how to read it.
        /// </summary>
        private static void DebugPrint(string category, Agilent.SA.Application.IApplication app)
        {
            IDataDictionary appData = app.DataDictionary;
            
            string[] fName = new string[3] { "Center Frequency UI", "Center Frequency", "Frequency Offset" };
            foreach (string name in fName)
            {
                object o = appData[name];
                if (o != null)
                {
                    Type dataObjType = o.GetType();
                    // The set type is tested first, so a per-input set is read entry by entry
                    // instead of falling into the single-value branch.
                    if (typeof(InputFreqSetParameter).IsAssignableFrom(dataObjType))
                    {
                        InputFreqSetParameter appCenterFrequency = appData.SafeGet<InputFreqSetParameter>(name);
                        foreach (SignalInput key in appCenterFrequency.GetKeys())
                        {
                            double val = appCenterFrequency.GetFreqParm(key).Value ;
                        }
                    }
                    else if (typeof(IFrequencyParameter).IsAssignableFrom(dataObjType))
                    {
                        IFrequencyParameter appCenterFreq = appData.SafeGet<IFrequencyParameter>(name);
                        double val = appCenterFreq.Value;
                    }
                }
            }
        }
   }
}
