/*
 * Links property descriptions held in an instrument data dictionary to live parameter objects, and
 * gathers the callbacks of immediate actions. GetActionTable scans a SCPI extender's table and
 * returns the callback of each ImmediateAction key it finds. AddProperties and
 * AddPropertiesByGroup read the "PropertyApi" hashtable, whose entries name a dictionary key under
 * "DicKey". For each key that resolves to a parameter, they subscribe the caller's handler and
 * record the property name and its metadata. GetDataObjectValue and SetDataObjectValue look up
 * "DicKey" in that recorded metadata, so a property must be added before it is read or written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Agilent.SA.FPK;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Input;
using Agilent.SA.LocalApi;
using Agilent.SA.PlatformDatabase;
using Agilent.SA.Utils;
using Agilent.SA.Utils.Licensing;
using Keysight.SA.Input;
using Sa.Instrument.Shared;
using Keysight.SA.Data;
using Keysight.SA.AppCommon;

namespace Agilent.SA.Application
{
    class ApiHelper
    {
        #region ActionTable
        /// <summary>
        /// Returns an empty list when the extender or its table is null. Only keys are examined:
        /// values are ignored, as are keys that are not ImmediateAction or that have a null
        /// callback. Order follows the table's own enumeration.
        /// </summary>
        public static List<Delegate> GetActionTable(ScpiExtender extender)
        {
            List<Delegate> delegates = new List<Delegate>();
            if (extender != null && extender.ScpiTable != null)
            {
                foreach (System.Collections.DictionaryEntry d in extender.ScpiTable)
                {
                    ImmediateAction action = d.Key as ImmediateAction;

                    if (action != null)
                    {
                        Delegate actionCb = action.CallbackDelegate;
                        if (actionCb != null)
                        {
                            delegates.Add(actionCb);
                        }
                    }
                }
            }

            return delegates;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Entries whose "DicKey" does not resolve to an IParameter are traced and skipped, so they
        /// get no handler and no metadata. Because propMetaData.Add is a Hashtable add, a property
        /// name that is already recorded throws rather than overwriting.
        /// </summary>
        internal static void AddProperties(Agilent.SA.InstInterfaces.IDataDictionary data, List<string> propTable,
            Hashtable propMetaData, EventHandler eh)
        {
            Hashtable apiPropTable = data.SafeGet<Hashtable>("PropertyApi");
            foreach (string propName in apiPropTable.Keys)
            {
                Hashtable singleProp = (Hashtable)apiPropTable[propName];

                string dataKey = (string)singleProp["DicKey"];
                IParameter para = data[dataKey] as IParameter;
                if (para == null)
                {
                    Trace.WriteLine("Parameter key missing in the dictionary =" + dataKey);
                    continue;
                }

                para.AfterValueChanged += eh;

                propTable.Add(propName);
                propMetaData.Add(propName, singleProp);
            }
        }

        /// <summary>
        /// Works like AddProperties but keeps only entries whose "GroupName" matches groupName
        /// exactly and case-sensitively. Entries with no group never match, so passing a null or
        /// empty groupName adds nothing.
        /// </summary>
        internal static void AddPropertiesByGroup(Agilent.SA.InstInterfaces.IDataDictionary data,
            string groupName, List<string> propTable, Hashtable propMetaData, EventHandler eh)
        {
            Hashtable apiPropTable = data.SafeGet<Hashtable>("PropertyApi");

            foreach (string propName in apiPropTable.Keys)
            {
                Hashtable singleProp = (Hashtable)apiPropTable[propName];

                string gpName = singleProp["GroupName"] as string;
                if (!string.IsNullOrEmpty(gpName) && gpName == groupName)
                {
                    string dataKey = (string)singleProp["DicKey"];
                    IParameter para = data[dataKey] as IParameter;
                    if (para == null)
                    {
                        Trace.WriteLine("Parameter key missing in the dictionary =" + dataKey);
                        continue;
                    }

                    para.AfterValueChanged += eh;

                    propTable.Add(propName);
                    propMetaData.Add(propName, singleProp);
                }
            }
        }

        /// <summary>
        /// Requires propName to be recorded in propMetaData by one of the Add methods. An unknown
        /// name leaves singleProp null, and reading "DicKey" then fails.
        /// </summary>
        internal static T GetDataObjectValue<T>(Agilent.SA.InstInterfaces.IDataDictionary data,
            Hashtable propMetaData, string propName)
        {
            Hashtable singleProp = (Hashtable)propMetaData[propName];
            string dataKey = (string)singleProp["DicKey"];
            
            return data.SafeGetValue<T>(dataKey);
        }

        /// <summary>
        /// Returns true only when something was written. Scalar parameters accept the value
        /// directly, enum parameters parse it as a string, and arrays are written element by
        /// element. Returns false for a rejected enum name, or for a key that is neither a
        /// parameter nor an array receiving an IList.
        /// </summary>
        internal static bool SetDataObjectValue<T>(Agilent.SA.InstInterfaces.IDataDictionary data,
            Hashtable propMetaData, string propName, T val)
        {
            Hashtable singleProp = (Hashtable)propMetaData[propName];
            string dataKey = (string)singleProp["DicKey"];

            object objVal = data.SafeGet(dataKey);

            IParameter param = objVal as IParameter;
            if (param != null)
            {
                IEnumParameter enumParam = param as IEnumParameter;
                //don't allow any illegal string parse operation on IEnumParameter
                if (enumParam != null)
                {
                    try
                    {
                        // The value is converted with as String, so a non-string value reaches
                        // Parse as null.
                        enumParam.Parse(val as String);
                        return true;
                    }
                    catch (ArgumentException ex)
                    {
                        AssertUtil.DebugAssert("SetDataObjectValue",
                            false,
                            "Invalid parameter value",
                            val.ToString() + " is invalid for " + propName,
                            ex);
                        return false;
                    }
                }
                else
                {
                    param.Value = val;
                    return true;
                }
            }

            IParameterArray paramArray = objVal as IParameterArray;
            if (paramArray != null && typeof(System.Collections.IList).IsAssignableFrom(typeof(T)))
            {
                IList thisList = val as IList;
                // Only the overlapping prefix is written. For example, an array of 5 and a list of
                // 3 give count 3: elements 0 to 2 are set, and elements 3 and 4 keep their old
                // values.
                int count = Math.Min(paramArray.Value.Count, thisList.Count);

                IEnumParameterArray enumParamArray = paramArray as IEnumParameterArray;
                if (enumParamArray != null)
                {
                    //don't allow any illegal string parse operation on the IEnumParameter element
                    for (int i = 0; i < count; i++)
                    {
                        try
                        {
                            // Elements parsed before a failing index stay changed, so a false
                            // result can leave the array partly updated.
                            enumParamArray[i].Parse(thisList[i] as String);
                        }
                        catch (ArgumentException ex)
                        {
                            AssertUtil.DebugAssert("SetDataObjectValue",
                                false,
                                "Invalid parameter value",
                                thisList[i].ToString() + " is invalid for " + propName + " index=" + i,
                                ex);
                            return false;
                        }
                    }

                    return true;
                }

                // Non-enum arrays take each list element as is, with no parsing.
                for (int i = 0; i < count; i++)
                {
                    paramArray.Value[i] = thisList[i];
                }
                
                return true;
            }

            return false;
        }
        #endregion

    }
}
