using System;
using System.Collections.Generic;
using System.Collections;
using Agilent.SA.Serialize;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Utils;
using Keysight.SA.Data;

namespace Agilent.SA.Application
{

    /// <summary>
    /// Occasionally, it is desirable to share IParameters between all measurements,
    /// yet each measurement is a distinct instance of the measurement and data dictionary class,
    /// and an IParameter can only be ownd by a single data dictionary.  Additionally,
    /// each data dictionary save/recalls its IParameters.
    /// This class provides helper functions to facilitate sharing IParameters between measurements.
    /// Usage notes:
    ///     - create the data objects in CreateAndPreset, 
    ///     then construct an instance of the SharedParameterWrapper with the IParameter object, and
    ///     then call this instance's Configure() function for the measurement that created that IParameter.
    /// </summary>
    public class StateSharingManager
    {
        /// <summary>
        /// Storing by indexer replaces any wrapper already held under the same key.
        /// </summary>
        public IParameter Add (IParameter obj, string key, List<string> exceptionList=null)
        {
            var parm = new SharedParameterWrapper(obj,key,exceptionList);
            this._statesToShare[key] = parm;

            // not returning substitute.  return the orignal parm object.
            // this is because after add/remove a shared parameter, the ScpiParameters and other SCPI SMART objects cannot be accessed from application app/measurement 
            // hence, user can customize the substitue parameter object.
            return parm.Parameter;
        }

        /// <summary>
        /// Keyed by obj.Key, because this overload takes no key argument.
        /// </summary>
        public IParameterArray Add(IParameterArray obj, List<string> exceptionList = null)
        {
            var parm = new SharedParameterArrayWrapper(obj, exceptionList);
            this._statesToShare[obj.Key] = parm;

            // not returning substitute.  return the orignal parm object.
            // this is because after add/remove a shared parameter, the ScpiParameters and other SCPI SMART objects cannot be accessed from application app/measurement 
            // hence, user can customize the substitue parameter object.
            return parm.ParameterArray;
        }

        public ImmediateAction Add(ImmediateAction obj, string key, string scpi)
        {
            var parm = new SharedImmediateActionWrapper(obj, key, scpi);
            this._statesToShare[key] = parm;
            
            // not returning substitute.  return the orignal parm object.
            // this is because after add/remove a shared parameter, the ScpiParameters and other SCPI SMART objects cannot be accessed from application app/measurement 
            // hence, user can customize the substitue parameter object.
            return parm.ImmediateAction;
        }

        /// <summary>
        /// Keyed by the wrapped parameter's own Key.
        /// </summary>
        public void Add(SharedParameterWrapper spw)
        {
            this._statesToShare[spw.Parameter.Key] = spw;
        }

        /// <summary>
        /// Hashtable order is unspecified, so wrappers are wired and synced in no fixed order.
        /// </summary>
        readonly Hashtable _statesToShare = new Hashtable();
        public Hashtable States { get { return this._statesToShare; } }

        /// <summary>
        /// The dictionary the wrappers are wired to now; null means disconnected.
        /// </summary>
        IDataDictionary _currentMeasDic;

        /// <summary>
        /// Set up states sharing. 
        /// App parameter is connected to its associated measurement parameter
        /// </summary>
        /// <param name="measDic"></param>
        public void ConfigEventWiring(IDataDictionary measDic)
        {
            // Wiring the same dictionary again is a no-op.
            if (this._currentMeasDic == measDic)
            {
                return;
            }

            // The sync from common to local happens only when coming from a disconnected state.
            // Switching straight from one dictionary to another skips it.
            if (this._currentMeasDic==null)
            {
                // copy the common object values to the local objects so that values set by SCPI are not lost.
                SynchFromCommonToLocal();            
            }
            
            this._currentMeasDic = measDic;

            foreach (DictionaryEntry entry in this._statesToShare)
            {
                string keyName = entry.Key as string;
                // Entries whose key this dictionary lacks are not touched and stay wired to their
                // previous local object.
                if (measDic.Contains(keyName, false))
                {
                    object valObj = measDic.SafeGet(keyName);
                    try
                    {
                        var prm = entry.Value as SharedParameterWrapper;
                        var prmArr = entry.Value as SharedParameterArrayWrapper;
                        var action = entry.Value as SharedImmediateActionWrapper;
                        if (prm != null)
                        {
                            // Skip configure if exception is set for the measurement
                            if (prm.ExceptionList == null || !prm.ExceptionList.Contains(measDic.Name))
                            {
                                prm.Configure(valObj as IParameter);
                            }
                        }
                        else if (prmArr != null)
                        {
                            // Skip configure if exception is set for the measurement
                            if (prmArr.ExceptionList == null || !prmArr.ExceptionList.Contains(measDic.Name))
                            {
                                prmArr.Configure(valObj as IParameterArray);
                            }
                        }
                        else if (action != null)
                        {
                            action.Configure(valObj as ImmediateAction);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure on one entry is only asserted; the remaining entries are still
                        // wired.
                        AssertUtil.DebugAssert("StateSharingManager.ConfigEventWiring()", false, "failed to configure", string.Format("keyName={0}, Type={1}", keyName, valObj.GetType().ToString()), ex);
                    }
                }
            }
        }

        /// <summary>
        /// Clear states sharing.
        /// App parameter is disconnected to its associated measurement parameter
        /// </summary>
        public void DisconnectEventWiring()
        {
            // Disconnecting when already disconnected is a no-op.
            if (this._currentMeasDic==null)
            {
                return;
            }

            this._currentMeasDic = null;

            // break the distribution to local measurement objects.
            foreach (DictionaryEntry entry in this._statesToShare)
            {
                string keyName = entry.Key as string;
                try
                {
                    var prm = entry.Value as SharedParameterWrapper;
                    var prmArr = entry.Value as SharedParameterArrayWrapper;
                    var action = entry.Value as SharedImmediateActionWrapper;

                    // Every wrapper is cleared, whatever its exclusion list says.
                    if (prm != null)
                    {
                        prm.Configure(null);
                    }else if (prmArr != null)
                    {
                        prmArr.Configure(null);
                    }
                    else if (action != null)
                    {
                        action.Configure(null);
                    }

                }
                catch (Exception ex)
                {
                    AssertUtil.DebugAssert("StateSharingManager.DisconnectEventWiring()", false, "failed to disconnect", string.Format("keyName={0}", keyName), ex);
                }
            }
        }

        /// <summary>
        /// update Enabled property from local object to common object 
        /// </summary>
        /// <param name="dic"></param>
        public void SynchParameterEnabledFromLocalToCommon(IDataDictionary dic)
        {
            // Only Enabled is copied, and ImmediateAction entries are skipped.
            foreach (DictionaryEntry entry in this._statesToShare)
            {
                string keyName = entry.Key as string;
                if(dic.Contains(keyName, false))
                {
                    var prm = entry.Value as SharedParameterWrapper;
                    if (prm != null)
                    {
                        prm.Parameter.Enabled = dic.SafeGet<IParameter>(keyName).Enabled;
                    } 
                    else 
                    {
                        var prmArr = entry.Value as SharedParameterArrayWrapper;
                        if(prmArr != null)
                        {
                            prmArr.ParameterArray.Enabled = dic.SafeGet<IParameterArray>(keyName).Enabled;
                        }
                    }
                }
            }
        }

        // need to sync these properties after a Preset/RST occurs
        // because synching of local->common occurs only when SCPI or UI are used to change values.
        // not when they are changed programmatically (i.e., when a state file is loaded)
        internal void SynchFromCommonToLocal()
        {
            // ImmediateAction entries have nothing to sync and are skipped.
            foreach (DictionaryEntry entry in this._statesToShare)
            {
                var prm = entry.Value as SharedParameterWrapper;
                if (prm != null)
                {
                    prm.CopyDynamicPropertiesToLocal();
                }
                else
                {
                    var prmArr = entry.Value as SharedParameterArrayWrapper;
                    if(prmArr != null)
                    {
                        prmArr.CopyDynamicPropertiesToLocal();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Pairs the application's action with the current measurement's action. Invoking the common
    /// action then runs the wired measurement's callback.
    /// </summary>
    public class SharedImmediateActionWrapper
    {
        protected ImmediateAction _common; // the parameter object application holds.
        protected ImmediateAction _local; // the parameter object a measurement holds.
        protected delegate void CallbackDelegate();
        protected string _key;
        protected string _scpi;

        public void Configure(ImmediateAction obj)
        {
            // Passing the object already wired does nothing.
            if (this._local != obj)
            {
                this._local = obj;
                if (this._local == null)
                {
                    // disconnected: the common action no longer calls the old measurement's callback
                    this._common.CallbackDelegate = null;
                    return;
                }

                // CustomerVisible and Enabled are not copied on rewiring; only CreateClone sets
                // them.
                this._common.IsArray = this._local.IsArray;
                this._common.CallbackDelegate = this._local.CallbackDelegate;
                this._common.MethodParameters = this._local.MethodParameters;
                this._common.ScpiParameters = this._local.ScpiParameters;
            }
        }

        /// <summary>
        /// Create a copy of the specified ImmediateAction.
        /// </summary>
        public static ImmediateAction CreateClone (ImmediateAction obj)
        {
            ImmediateAction a = null;
            // On failure the exception goes to DebugAssert, and whatever a holds at that point is
            // returned.
            try
            {
                a = new ImmediateAction();
                a.CallbackDelegate = obj.CallbackDelegate;
                a.IsArray = obj.IsArray;
                a.MethodParameters = obj.MethodParameters;
                a.ScpiParameters = obj.ScpiParameters;
                a.CustomerVisible = obj.CustomerVisible;
                a.Enabled = obj.Enabled;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SharedImmediateActionWrapper.CreateClone()", false, "failed to CreateClone", string.Format("Type={0}", obj.GetType().ToString()), ex);
            }
            return a;
        }

        /// <summary>
        /// The clone becomes the common object and obj stays as the local one; the clone is built
        /// before _key and _scpi are set.
        /// </summary>
        public SharedImmediateActionWrapper(ImmediateAction obj, string key, string scpi)
            : this(obj, CreateClone(obj))
        {
            this._key = key;
            this._scpi = scpi;
        }

        /// <summary>
        /// Used internally for debugging and in cases where the objects to be shared have already been cloned.
        /// Programs will use the other constructor.
        /// </summary>
        public SharedImmediateActionWrapper (ImmediateAction local, ImmediateAction common)
        {
            // Local and common must be different objects, or rewiring would copy an object onto
            // itself.
            Agilent.SA.Utils.AssertUtil.DebugAssert("SharedImmediateActionWrapper constructor", local != common, "Given local and common parameters wrongly point to the same object.");
            this._local = local;
            this._common = common;
        }

        /// <summary>
        /// The common object; StateSharing puts this one into the application dictionary.
        /// </summary>
        public ImmediateAction ImmediateAction { get { return this._common; } }

    }
}
