using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Serialize;
using Agilent.SA.Utils;
using Keysight.SA.Data;

namespace Agilent.SA.Application
{
    /// <summary>
    /// Static helper that moves parameters named in a sharing table from the measurements into the
    /// application, so that one application object stands for all of them.
    /// </summary>
    public class StateSharing
    {
        /// <summary>
        /// Records one measurement that holds a shared key, and whether its object is an
        /// ISetParameter, which decides its place in the source list.
        /// </summary>
        private class SharedParameterSourceInfo
        {
            private readonly MeasurementBase _meas;
            private readonly bool _isISetParameter;
            public SharedParameterSourceInfo(MeasurementBase meas, bool isISetParameter)
            {
                _meas = meas;
                _isISetParameter = isISetParameter;
            }

            public MeasurementBase Meas
            {
                get { return _meas; }
            }

            public bool IsISetParameter
            {
                get { return _isISetParameter; }
            }
        }
        /// <summary>
        /// A single static lock, so only one Configure runs at a time across all applications.
        /// </summary>
        private static readonly object _mySync = new object();
        /// <summary>
        /// Runs three passes over sharingTable: collect source measurements, create and adjust the
        /// shared objects, then strip duplicate SCPI. Each pass must finish before the next starts.
        /// A null or empty table returns before DependencyDeferResolve is called.
        /// </summary>
        public static void Configure(ApplicationBase app, Hashtable sharingTable)
        {
            lock (_mySync)
            {
                if (sharingTable == null || sharingTable.Count == 0)
                {
                    return; // nothing to do for sharing.
                }

                IDataDictionary appDic = app.DataDictionary;

                // DependencyDefer/Resolve should surround creating object from CreateScpiAndPreset
                app.DependencyDeferResolve();

                // Keyed by the parameter key; the second pass only visits keys stored here.
                SortedDictionary<string, List<SharedParameterSourceInfo>> paramSourceInfo =
                    new SortedDictionary<string, List<SharedParameterSourceInfo>>();

                // cache sharing object ISetParameter before sharing
                foreach (DictionaryEntry sharingInfo in sharingTable)
                {
                    string key = sharingInfo.Key as string;
                    SharingInfo info = sharingInfo.Value as SharingInfo;
                    // Measurements on a SharingInfo exclusion list, matched by name, are never
                    // added as sources, so they keep their own object.
                    List<SharedParameterSourceInfo> paramSource = new List<SharedParameterSourceInfo>();
                    // First, get all duplicate parameters from all measurements
                    foreach (KeyValuePair<string, IMeasurement> iter in app.Measurements)
                    {
                        IMeasurement meas = iter.Value;
                        IDataDictionary measDic = meas.DataDictionary;
                        if (measDic.Contains(key, false))
                        {
                            if (info != null && info.ExclusionList != null && info.ExclusionList.Contains(meas.Name))
                            {
                                continue;
                            }
                            SharedParameterSourceInfo spsi = new SharedParameterSourceInfo(meas as MeasurementBase, meas.DataDictionary.SafeGet(key, false) is ISetParameter);
                            // If the obj is ISetParameter, we want to add it as the first element, so it will be retrieved
                            // as parent object during the deserialization in ApplicationBase.***BandTable.SerializationBase.FindUnique()
                            if (spsi.IsISetParameter)
                            {
                                // Inserting at the front means the last ISetParameter found ends
                                // up first. For example, A (plain), B (set) and C (set) give the
                                // order C, B, A. The first source is the one that creates the
                                // application object.
                                paramSource.Insert(0, spsi);
                            }
                            else
                            {
                                paramSource.Add(spsi);
                            }
                        }
                    }
                    // Keys that no measurement holds are left out, so the second pass skips them
                    // entirely.
                    if (paramSource.Count > 0)
                    {
                        paramSourceInfo.Add(key, paramSource);
                    }
                }

                // sharing
                foreach (DictionaryEntry sharingInfo in sharingTable)
                {
                    string key = sharingInfo.Key as string;
                    SharingInfo info = sharingInfo.Value as SharingInfo;
                    if (paramSourceInfo.ContainsKey(key))
                    {
                        List<SharedParameterSourceInfo> paramSource = paramSourceInfo[key];

                        // Second, share the parameter among measurements starting from meas[0]
                        foreach (SharedParameterSourceInfo spsi in paramSource)
                        {
                            MeasurementBase meas = spsi.Meas;

                            Utils.AssertUtil.DebugAssert("StateSharing.Configure()", meas.DataDictionary.Contains(key, false), string.Format("measurement dictionary(Name={0}) does not contain key({1})", meas.Name, key));

                            // share by Add SharedParameterWrapper
                            if (!appDic.Contains(key))
                            {
                                AddSharedParameterToApp(app, meas, key, info);
                            }

                            // exception
                            if (meas.ParentApplication.Name == "SCPI Language Compatibility")
                            {
                                if (key == "IsBandZero" || key == "Preselector Adjust")
                                {
                                    object cmnObj = meas.DataDictionary.SafeGet(key, false);
                                    // Whether or not it was in the table,
                                    // AdjustMeasurementParmForSharing is skipped for these keys.
                                    if (!meas.ScpiTable.Contains(cmnObj)) 
                                        continue;
                                    meas.ScpiTable.Remove(cmnObj);  // SCPI Compatibility app has no band table, thus we remove the preset/RST object for the above exceptions
                                    continue;   // not call AdjustMeasurementParmForSharing(...)
                                }
                            }

                            // adjust SaveRecall and ScpiCmd
                            AdjustMeasurementParmForSharing(app, meas, key);
                        }
                        paramSource.Clear();
                        paramSource = null;
                    }
                }
                paramSourceInfo.Clear();
                paramSourceInfo = null;

                // We need to do this loop again because AdjustMeasurementParmForSharing() removes shared parameter from measurement's scpiTable
                // hence we should not remove duplicate SCPI when way through above loop.
                foreach (DictionaryEntry sharingInfo in sharingTable)
                {
                    SharingInfo info = sharingInfo.Value as SharingInfo;
                    string key = sharingInfo.Key as string;
                    // Only keys that really gained an application object are cleaned. The cleanup
                    // covers every measurement, including excluded ones.
                    if (appDic.Contains(key))
                    {
#pragma warning disable 618
                        foreach (KeyValuePair<string, IMeasurement> iter in app.Measurements)
#pragma warning restore 618
                        {
                            RemoveDuplicateCommand(iter.Value as MeasurementBase, info.ScpiString);
                        }
                    }
                }

                // for development mode only---------------------------------
                DebugSanityCheck(app, sharingTable);
                //------------------------------------------------------------
            }
        }

        /// <summary>
        /// Add shared application's parameter object
        /// </summary>
        /// <param name="app"></param>
        /// <param name="meas"></param>
        /// <param name="key"></param>
        /// <param name="info"></param>
        private static void AddSharedParameterToApp(ApplicationBase app, MeasurementBase meas, string key, SharingInfo info)
        {
            #region pseudo code
            /*
             * 1. append parameter object to application dictionary : self sharing
             * 
             * 2. Add SCPI and Alias if info.ScpiString contains scpi.
             *   if source parameter(measurement) has scpi but application parameter(shared state object)
             *   does not have scpi, then add scpi command,query and alias of kept ones to application 
             *   parameter(shared state object).
             *   
             * 3. configure SaveRecall state of application parameter(shared state object)
             * 
             * 
             * data flow of composing App parameter object's scpi
             *      add scpi from user let(info.ScpiString)
             *      on top of REQ-1-(b), set source measurement scpi by using info.ScpiString
             *      finally get source parameter's scpi via IScpiExtender, and add application parameter's scpi accoridingly
             *      if(source parameter contains some scpi strings)                                     <- code section-1
             *      {
             *          1st: get measurement's scpi
             *          2nd: then add measurement's scpi and info.ScpiString to application parameter.
             *      }     
             *      if(another measurement has scpi)
             *      {
             *          REQ-2,3,4.
             *          in this purpose, we retrieve measurement's parameter scpi and add it to app parameter.
             *      }
             * 
             * 
             * 
            */
            #endregion

            IDataDictionary appDic = app.DataDictionary;
            IDataDictionary measDic = meas.DataDictionary;

            #region pseudo code
            /*  If the shared parameter does not exist in application's dictionary yet, then
             *  1. append measurement's parameter object to application dictionary <- self sharing
             *  
             *      
             *  2. Add information from exceptionList to the application's parameter object via IStateSharingManager
             * 
             *  3. What to share
             *  a) Shared parameter's SCPI Command
             *      (1) scpi,query of the last measurement parameter 
             *  b) SCPI Query
             *      (1) scpi,query of the last measurement parameter 
             *      (2) for SCPI Command changing using SCPIControl.app
            */
            #endregion


            #region implementation code
            // ISetParameter
            IParameter obj = measDic.SafeGet(key, false) as IParameter;
            // The type checks run in the order IParameter, IParameterArray, ImmediateAction. An
            // object matching several takes the first branch; one matching none adds nothing to
            // appDic.
            IParameterArray objArr = measDic.SafeGet(key, false) as IParameterArray;
            ImmediateAction immediateAction = measDic.SafeGet(key, false) as ImmediateAction;

            if (obj != null)// sharing obj
            {
                // 2. & 3.
                var appSharedParm = app.StateSharingManager.Add(obj, key, info.ExclusionList);

                // 1.
                if (!string.IsNullOrWhiteSpace(info.ScpiString))// Add Scpi&Alias may accept all empty string for Alias , for example ""
                {
                    string cmdScpiString = meas.ScpiExtender.GetScpiCommand(obj);
                    string queryScpiString = meas.ScpiExtender.GetScpiQuery(obj);
                    // Whether the measurement had a command or a query decides how its aliases are
                    // registered. A measurement with a query only gives query-only aliases.
                    bool existCmdScpiInMeas = !string.IsNullOrWhiteSpace(cmdScpiString);
                    bool existQueryScpiInMeas = !string.IsNullOrWhiteSpace(queryScpiString);

                    // ISetParameter case differs
                    var setParm = appSharedParm as ISetParameter;
                    if (setParm != null)
                    {
                        // Runs before the user-defined command and query are set, so the values
                        // from info are applied last.
                        setParm.CreateScpi(app.ScpiExtender); // creates scpi
                    }

                    // set user defined SCPI
                    if (info.IsCommand)
                    {
                        app.ScpiExtender.SetScpiCommand(appSharedParm, info.ScpiString);
                    }
                    if (info.IsQuery)
                    {
                        app.ScpiExtender.SetScpiQuery(appSharedParm, info.ScpiString);
                    }

                    // set user defined SCPI alias
                    if(info.AliasCommands != null)
                    {
                        foreach (string alias in info.AliasCommands)
                        {
                            app.ScpiExtender.SetScpiAlias(appSharedParm, alias, info.IsCommand, info.IsQuery);
                        }
                    }

                    // set measurement's SCPI alias
                    ArrayList measAlias = meas.ScpiExtender.GetScpiAlias(obj);
                    if(measAlias != null)
                    {
                        foreach (string alias in measAlias)
                        {
                            app.ScpiExtender.SetScpiAlias(appSharedParm, alias, existCmdScpiInMeas, existQueryScpiInMeas);
                        }
                    }
                }

                if (!appDic.Contains(key))
                {
                    appDic.Add(key, appSharedParm);
                }
            } else if (objArr != null)
            {
                // 2. & 3.
                var appSharedParmArr = app.StateSharingManager.Add(objArr, info.ExclusionList);

                // 1.
                if (!string.IsNullOrWhiteSpace(info.ScpiString))// Add Scpi&Alias may accept all empty string for Alias , for example ""
                {
                    string cmdScpiString = meas.ScpiExtender.GetArrayScpiCommand(objArr);
                    string queryScpiString = meas.ScpiExtender.GetArrayScpiQuery(objArr);
                    bool existCmdScpiInMeas = !string.IsNullOrWhiteSpace(cmdScpiString);
                    bool existQueryScpiInMeas = !string.IsNullOrWhiteSpace(queryScpiString);

                    // set user defined SCPI
                    if (info.IsCommand)
                    {
                        app.ScpiExtender.SetArrayScpiCommand(appSharedParmArr, info.ScpiString, false);
                    }
                    if (info.IsQuery)
                    {
                        app.ScpiExtender.SetArrayScpiQuery(appSharedParmArr, info.ScpiString, false);
                    }

                    // set user defined SCPI alias
                    if (info.AliasCommands != null)
                    {
                        foreach (string alias in info.AliasCommands)
                        {
                            app.ScpiExtender.SetArrayScpiAlias(appSharedParmArr, alias, info.IsCommand, info.IsQuery, false);
                        }
                    }

                    // set measurement's SCPI alias
                    ArrayList measAlias = meas.ScpiExtender.GetArrayScpiAlias(objArr);
                    if (measAlias != null)
                    {
                        foreach (string alias in measAlias)
                        {
                            app.ScpiExtender.SetArrayScpiAlias(appSharedParmArr, alias, existCmdScpiInMeas, existQueryScpiInMeas, false);
                        }
                    }

                }

                // KeyedDateTimeParameter case only.
                var objKeyedDT = objArr as KeyedDateTimeParameter;
                if (objKeyedDT != null)
                {
                    if (info.IsCommand)
                    {
                        app.ScpiExtender.SetArrayScpiCommand(objKeyedDT.EpochSecond, objKeyedDT.EpochSecondScpi, false);
                        app.ScpiExtender.SetArrayScpiCommand(objKeyedDT.EpochFraction, objKeyedDT.EpochFractionScpi, false);
                    }
                    if (info.IsQuery)
                    {
                        app.ScpiExtender.SetArrayScpiQuery(objKeyedDT.EpochSecond, objKeyedDT.EpochSecondScpi, false);
                        app.ScpiExtender.SetArrayScpiQuery(objKeyedDT.EpochFraction, objKeyedDT.EpochFractionScpi, false);
                    }
                }

                if (!appDic.Contains(key))
                {
                    appDic.Add(key, appSharedParmArr);
                }
            }
            else if (immediateAction != null)
            {
                var appSharedActionParm = app.StateSharingManager.Add(immediateAction, key, info.ScpiString);

                // register the scpi command ("ScpiParameters") onto SCPI command registry.
                app.ScpiExtender.SetImmediateActionCommand(appSharedActionParm, info.ScpiString);

                if (!appDic.Contains(key))
                {
                    appDic.Add(key, appSharedActionParm);
                }
            }
            #endregion
        }

        /// <summary>
        /// Configure SaveRecall type and SCPI of measurement parameter.
        /// </summary>
        /// <param name="app"></param>
        /// <param name="meas"></param>
        /// <param name="key"></param>
        private static void AdjustMeasurementParmForSharing(ApplicationBase app, MeasurementBase meas, string key)
        {
            IDataDictionary appDic = app.DataDictionary;
            IDataDictionary measDic = meas.DataDictionary;

            object objMeas = measDic.SafeGet(key, false);
            object objApp = appDic.SafeGet(key);

            Utils.AssertUtil.DebugAssert("StateSharing.AdjustMeasurementParmForSharing()", objMeas != objApp, string.Format("Application and measurement(Name={0}) dictionaries contain exactly the same DataObject(key={1})", meas.Name, key));

            // REQ-6-(e.1) Set measurement parameter's SaveRecall type to read only
            IParameter objPrm = objMeas as IParameter;
            IParameterArray objPrmArr = objMeas as IParameterArray;

            // REQ-1-(f)-(2) Only in case of ISetParameter, measurement owns the preset/RST.(Refer to current #5)
            ISetParameter setPrm = objPrm as ISetParameter;
            ISetParameter appPrm = objApp as ISetParameter;
            // Takes this path only when both the measurement and application objects are
            // ISetParameter. It returns early, so SaveRecallType is not set here.
            bool disableSetParm = setPrm != null && appPrm != null;
            if (disableSetParm)
            {
                setPrm.RemoveFromScpiTable(meas.ScpiTable);// also remove SCPI Command referred by Compatibility App. 

                // ask measurement to disable Save, Recall, and Delete operation by measurmement.
                // application framework should do that.
                setPrm.DisableSaveRecall(); // Saving ISetParameter will cause saving its associated Scpi Commands in ScpiTable since adding ISetParameter automatically adds its Scpi to ScpiTable (in CreateScpi). The corresponding command will be restored when the data is loaded.
                return;
            }
            else
            {
                // REQ-1-(h) & REQ-1(i),  All measurement's SCPI for shared parameter object shold be unregistered from scpi space.
                if (meas.ScpiTable.Contains(objMeas))
                {
                    meas.ScpiTable.Remove(objMeas);
                }
            }

            // REQ-3) measurements should not save/recall shared parameter.
            if (objPrm != null)
            {
                objPrm.SaveRecallType = SaveRecallType.DoNothing;
            }else if(objPrmArr != null)
            {
                objPrmArr.SaveRecallType = SaveRecallType.DoNothing;
            }

        }

        // The incoming SCPI command can be registered in the measurement's ScpiTable.
        // This will remove instance that has specified SCPI command.
        private static bool RemoveDuplicateCommand(MeasurementBase meas, string scpi)
        {
            if (string.IsNullOrWhiteSpace(scpi))
            {
                return false;
            }

            // Matches are collected first and removed afterwards, so the Keys enumeration is not
            // changed while it runs.
            List<object> removeList = new List<object>();
            foreach (object cmnScpiObj in meas.ScpiTable.Keys)
            {
                IParameter prm = cmnScpiObj as IParameter;
                IParameterArray prmArr = cmnScpiObj as IParameterArray;
                ImmediateAction action = cmnScpiObj as ImmediateAction;
                if (prm != null)
                {
                    string cmdSCPI = meas.ScpiExtender.GetScpiCommand(prm);
                    string queSCPI = meas.ScpiExtender.GetScpiQuery(prm);
                    // Exact, case-sensitive comparison: "FREQ:CENT" does not match "freq:cent".
                    if (cmdSCPI == scpi || queSCPI == scpi)
                    {
                        removeList.Add(cmnScpiObj);
                    }
                    ArrayList measAlias = meas.ScpiExtender.GetScpiAlias(prm);
                    if (measAlias != null && measAlias.Contains(scpi))
                    {
                        // An object whose command and alias both match is listed twice. It is then
                        // removed and traced twice.
                        removeList.Add(cmnScpiObj);
                    }
                } else if (prmArr != null)
                {
                    string cmdSCPI = meas.ScpiExtender.GetArrayScpiCommand(prmArr);
                    string queSCPI = meas.ScpiExtender.GetArrayScpiQuery(prmArr);
                    if (cmdSCPI == scpi || queSCPI == scpi)
                    {
                        removeList.Add(cmnScpiObj);
                    }
                    ArrayList measAlias = meas.ScpiExtender.GetArrayScpiAlias(prmArr);
                    if (measAlias != null && measAlias.Contains(scpi))
                    {
                        removeList.Add(cmnScpiObj);
                    }
                }
                else if (action != null)
                {
                    string cmdSCPI = meas.ScpiExtender.GetImmidateActionCommand(action);
                    if (cmdSCPI == scpi)
                    {
                        removeList.Add(cmnScpiObj);
                    }
                }
            }
            bool removed = false;
            foreach (object scpiItem in removeList)
            {
                meas.ScpiTable.Remove(scpiItem);
                removed = true;
                Trace.WriteLine(string.Format("Duplicated SCPI was removed: meas={0}, SCPI={1}", meas.Name, scpi), meas.Name);
            }
            return removed;
        }

        [Conditional("DEBUG")]
        private static void DebugVerifyExpectedScpivsActual(string expectedScpiByApp, string actualScpiFromMeas, string appName, string measName, string key, bool isCommand)
        {
        }

        [Conditional("DEBUG")]
        private static void DebugSanityCheck(ApplicationBase app, Hashtable sharingTable)
        {
            IDataDictionary appDic = app.DataDictionary;
            foreach (DictionaryEntry sharingInfo in sharingTable)
            {
                SharingInfo info = sharingInfo.Value as SharingInfo;
                string key = sharingInfo.Key as string;

#pragma warning disable 618
                foreach (KeyValuePair<string, IMeasurement> iter in app.Measurements)
                {
                    MeasurementBase meas = iter.Value as MeasurementBase;
#pragma warning restore 618
                    // Mirrors the exception in Configure, but tests app.Name instead of the
                    // measurement's ParentApplication.Name.
                    if (app.Name == "SCPI Language Compatibility" && (key == "IsBandZero" || key == "Preselector Adjust"))
                        continue; 

                    if (info != null && info.ExclusionList != null && info.ExclusionList.Contains(meas.Name))
                        continue;

                    IDataDictionary measDic = meas.DataDictionary;
                    if (measDic.Contains(key, false))
                    {
                        object objMeas = measDic.SafeGet(key,false);
                        Utils.AssertUtil.DebugAssert("StateSharing.Configure()", appDic.Contains(key), string.Format("Application({0}) does not contain parameter({1}) to share", app.Name, key));
                        Utils.AssertUtil.DebugAssert("StateSharing.Configure()", objMeas != appDic[key], string.Format("Application({0}) and measurement({1}) contain exactly the same parameter({2})", app.Name, meas.Name, key));

                        // consistency check of shared parameter 
                        if(objMeas is IParameter)
                            Utils.AssertUtil.DebugAssert("StateSharing.Configure()", (objMeas as IParameter).SaveRecallType == SaveRecallType.DoNothing, string.Format("Parameter({0})'s SaveRecallType({1}) should be DoNothing", key, (objMeas as IParameter).SaveRecallType));
                        else if (objMeas is IParameterArray)
                            Utils.AssertUtil.DebugAssert("StateSharing.Configure()", (objMeas as IParameterArray).SaveRecallType == SaveRecallType.DoNothing, string.Format("IParameterArray({0})'s SaveRecallType({1}) should be DoNothing", key, (objMeas as IParameterArray).SaveRecallType));
                        else
                            Utils.AssertUtil.DebugAssert("StateSharing.Configure()", objMeas is ImmediateAction, string.Format("Unsupported parameter type({0}).",objMeas.GetType())); 

                        Utils.AssertUtil.DebugAssert("StateSharing.Configure()", !meas.ScpiTable.Contains(objMeas), string.Format("Application({0}): measurement({1}): ScpiTable still contains shared parameter({2}) (detection method-1)", app.Name, meas.Name, key));

                        // second, remove duplicate
                        bool resultSCPIRemoved = RemoveDuplicateCommand(meas, info.ScpiString);
                        if (resultSCPIRemoved)
                        {
                            Utils.AssertUtil.DebugAssert("StateSharing.Configure()", !meas.ScpiTable.Contains(objMeas), string.Format("Application({0}): measurement({1}): ScpiTable still contained SCPI for shared parameter({2}) (SCPI={3}) (detection method-2)", app.Name, meas.Name, key, info.ScpiString));
                        }
                    }
                }
            }
        }
    }
}
