using System;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.Lxi;
using Keysight.NativeMemory.Arrays;
using Keysight.SA.Ccl.Extensions;
using Keysight.SA.Data;
using Agilent.SA.Api;
using Agilent.SA.Utils;
using Agilent.SA.SystemInternal;


namespace Agilent.SA.Application
{
    /// <summary>
    /// Keeps a Local and a Common parameter in step through change events in both directions.
    /// Parameter exposes Common. When Common is a set parameter, this wrapper subscribes to nothing
    /// itself, and nested wrappers do the syncing for each key.
    /// </summary>
    public class SharedParameterWrapper
    {
        #region Data Members

        private readonly bool _isNumeric;
        private readonly bool _commonIsSetParameter;

        private SharedParameterWrapper[] _setParameterWrappers = null;
        private ICollection _setParameterKeys = null;

        private readonly System.EventHandler _localValueChanged;
        private readonly System.EventHandler _localDefaultValueChanged;
        private readonly System.EventHandler _localMinValueChanged;
        private readonly System.EventHandler _localMaxValueChanged;
        private readonly System.EventHandler _localEnabledChanged;

        public string Key { get; protected set; }
        public IParameter Local { get; protected set; }

        public IParameter Common { get; protected set; }

        public List<string> ExceptionList { get; private set; }
        
        #endregion


        /// <summary>
        /// Recursive. Set-to-set copies only keys that dst has and src also has. A set on one side
        /// only copies to or from that side's default parameter. Plain-to-plain copies by
        /// reflection.
        /// </summary>
        public static void CopyProperties(IParameter src, IParameter dst)
        {
            ISetParameter src_set = src as ISetParameter;
            ISetParameter dst_set = dst as ISetParameter;

            if (src_set != null && dst_set != null)
            {
                foreach (object skey in dst_set.GetKeys()) 
                {
                    IParameter sparam = src_set.GetParameter(skey);
                    IParameter dparam = dst_set.GetParameter(skey);

                    if (sparam != null && dparam != null)
                    {
                        CopyProperties(sparam, dparam);
                    }
                }
                dst_set.Refresh();
            }
            else if (src_set != null)
            {
                // copy default params ... i.e. local params are default vals that you want to share set params with
                IParameter sdef = src_set.GetDefaultParameter();
                CopyProperties(sdef, dst);
            }
            else if (dst_set != null)
            {
                // copy default params ... 
                IParameter ddef = dst_set.GetDefaultParameter();
                CopyProperties(src, ddef);
                dst_set.Refresh();
            }
            else
            {
                // Every public read/write property except FormattedValue is copied. SaveRecallType
                // is copied only when src.ParameterArray is null.
                PropertyInfo[] properties = src.GetType().GetProperties();

                foreach (PropertyInfo pi in properties)
                {
                    if (pi.CanRead && pi.CanWrite && (pi.Name != "FormattedValue"))
                    {
                        // parameters from a global static parameter array (i.e src.ParameterArray == null)
                        // keep their SaveRecallType - ignore these
                        if ((src.ParameterArray == null) || (pi.Name != "SaveRecallType"))
                        {
                            pi.SetValue(dst, pi.GetValue(src, null), null);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Returns null if cloning throws; the failure only raises a debug assert. Other types need
        /// a public parameterless constructor, or Activator throws and the result is null.
        /// </summary>
        public static IParameter CreateClone(IParameter obj)
        {
            IParameter tgt = null;
            try
            {
                Type objType = obj.GetType();

                ISetParameter src_set = obj as ISetParameter;
                if (src_set != null)
                {
                    tgt = (src_set.CreateClone() as ISetParameter).GetParameter();
                }
                else
                {
                    if (typeof(IEnumParameter).IsAssignableFrom(objType))
                    {
                        IEnumParameter src_enum = obj as IEnumParameter;
                        // the factory method can also be used on listparameters, but the default value will not be copied
                        tgt = src_enum.CreateSimilarEnumParameter(false, true, null);
                        tgt.DefaultValue = src_enum.DefaultValue;
                    }
                    else if (typeof(IListParameter).IsAssignableFrom(objType))
                    {
                        // the factory method does not set the default value or the value
                        IListParameter src_list = obj as IListParameter;
                        IListParameter dst_list = new ListParameter();
                        dst_list.ElementType = src_list.ElementType;
                        tgt = dst_list;
                        // New ListValue instances are created, so the clone does not hold the
                        // source's ListValue objects. List clones skip the reflection copy below.
                        tgt.DefaultValue = new ListValue(src_list.DefaultValue.ToArray());
                        tgt.Value = new ListValue(src_list.Value.ToArray());
                        tgt.Key = src_list.Key;
                        tgt.SaveRecallType = src_list.SaveRecallType;
                    }
                    else
                    {
                        // trying to use ReflectUtil.CopyProperties(inst, this, null); doesnt work
                        // because the classes have some read only properties .. they dont have the [readonly] attribute though
                        tgt = Activator.CreateInstance(objType) as IParameter;
                    }

                    // now copy all public get set properties .... 
                    if (!(typeof(IListParameter).IsAssignableFrom(objType)))
                    {
                        CopyProperties(obj, tgt);
                    }
                }

            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert(
                    "SharedParameterWrapper.CreateClone()",
                    false,
                    "failed to CreateClone",
                    string.Format("Type={0}, Key={1}", obj.GetType().ToString(), ((ISetting)obj).Key),
                    ex);
            }

            return tgt;
        }

        // copy constructor cause CreateClone(obj) wont work for Set parameters
        public SharedParameterWrapper(SharedParameterWrapper src) 
            : this(src.Local, src.Common, src.Key, src.ExceptionList)
        {
            // The chained constructor has already subscribed this copy to src.Common. For a plain
            // Common, src's handlers are removed below so only the copy reacts to Common. Local
            // events stay unsubscribed until Configure is called on the copy.
            if (src._setParameterWrappers != null)
            {
                _setParameterWrappers = new SharedParameterWrapper[src._setParameterWrappers.Length];
                // Nested wrappers are deep-copied, but the key collection is shared with src.
                _setParameterKeys = src._setParameterKeys;
                for (int i = 0; i < _setParameterWrappers.Length; i++ )
                    _setParameterWrappers[i] = new SharedParameterWrapper(src._setParameterWrappers[i]);
            }
            else
            {
                src.Common.ValueChanged -= new System.EventHandler(src.OnCommonValueChanged);
                src.Common.DataTouched -= new System.EventHandler(src.OnCommonDataTouched);
                src.Common.EnabledChanged -= new System.EventHandler(src.OnCommonEnabledChanged);
                if (_isNumeric)
                {
                    INumericParameter src_num = src.Common as INumericParameter;
                    src_num.MaxValueChanged -= new System.EventHandler(src.OnCommonMaxValueChanged);
                    src_num.MinValueChanged -= new System.EventHandler(src.OnCommonMinValueChanged);
                }
            }
        }

        /// <summary>
        /// Common becomes a clone of obj. If cloning fails, Common is null and the chained
        /// constructor throws when it subscribes to Common.
        /// </summary>
        public SharedParameterWrapper(IParameter obj, string key = null, List<string> exceptions = null)
            : this(obj, CreateClone(obj), key, exceptions)
        {

        }

        // we have differing physical types ... and need to keep them
        // in synch rather than sharing..
        public SharedParameterWrapper(IParameter local, IParameter common, string key=null, List<string> exceptions=null)
        {
            // A violation only raises a debug assert; construction goes on with the shared object.
            AssertUtil.DebugAssert(
                "SharedParameterWrapper constructor",
                local != common,
                string.Format("Given local and common parameters wrongly point to the same object. (Key={0})", ((ISetting)local).Key),
                "");

            Common = common;
            Local = local;
            ExceptionList = exceptions;

            // With a key, Common is renamed to it. Without one, Key comes from Local and Common
            // keeps its own key.
            if (key != null)
            {
                Key = key;
                // if the key is NOT NULL; modify the common to point to our 
                // preferred key
                ((ISetting)common).Key = key;
            }
            else
            { // the key is may be NULL ...
                Key = ((ISetting)local).Key;
            }

            // configure other variables
            // figure out if the common param we are supposed to be linked to is a 
            // Set Parameter  !!
            _commonIsSetParameter = (this.Common as ISetParameter) != null;

            //
            // these are configured just once ....
            _isNumeric = local as INumericParameter != null;// need to check in case common is setparam

            // ok these do not change
            _localValueChanged = new System.EventHandler(this.OnLocalValueChanged);
            _localDefaultValueChanged = new System.EventHandler(this.OnLocalDefaultValueChanged);
            _localEnabledChanged = new System.EventHandler(this.OnLocalEnabledChanged);

            // Only Common events are hooked here. Local events are hooked in Configure, so a new
            // wrapper does not follow Local until Configure runs.
            if (!_commonIsSetParameter)
            {
                // Note can't do this regardless of the common parameter... .. its broken 
                this.Common.ValueChanged += new System.EventHandler(this.OnCommonValueChanged);
                this.Common.DataTouched += new System.EventHandler(this.OnCommonDataTouched);
                this.Common.EnabledChanged += new System.EventHandler(this.OnCommonEnabledChanged);
            }

            //
            if (_isNumeric)
            {
                // ok these do not change
                _localMinValueChanged = new System.EventHandler(this.OnLocalMinValueChanged);
                _localMaxValueChanged = new System.EventHandler(this.OnLocalMaxValueChanged);

                // can't do these things with a Set Parameter
                if (!_commonIsSetParameter)
                {
                    INumericParameter num = this.Common as INumericParameter;
                    num.MaxValueChanged += new System.EventHandler(this.OnCommonMaxValueChanged);
                    num.MinValueChanged += new System.EventHandler(this.OnCommonMinValueChanged);
                }
            }
        }

        /// <summary>
        /// Removing freshly built delegates works because C# delegate equality compares target and
        /// method.
        /// </summary>
        private void DisconnectEventsFromCommonParams()
        {
            if (!_commonIsSetParameter)
            {
                this.Common.ValueChanged -= new System.EventHandler(this.OnCommonValueChanged);
                this.Common.DataTouched -= new System.EventHandler(this.OnCommonDataTouched);
                this.Common.EnabledChanged -= new System.EventHandler(this.OnCommonEnabledChanged);
            }

            if (_isNumeric && !_commonIsSetParameter)
            {
                INumericParameter num = this.Common as INumericParameter;
                num.MaxValueChanged -= new System.EventHandler(this.OnCommonMaxValueChanged);
                num.MinValueChanged -= new System.EventHandler(this.OnCommonMinValueChanged);
            }
        }

        #region SharedParameterWrapper Methods

        public IParameter Parameter
        {
            get
            {
                return this.Common;
            }
        }

        /// <summary>
        /// Null on either side does nothing. Exceptions in the plain-to-plain copy are logged, not
        /// thrown.
        /// </summary>
        public static void CopyDynamicProperties(IParameter src, IParameter dst)
        {
            if (src == null || dst == null)
                return;

            ISetParameter src_set = src as ISetParameter;
            ISetParameter dst_set = dst as ISetParameter;

            if (src_set != null && dst_set != null)
            {
                foreach (object skey in dst_set.GetKeys())
                {
                    IParameter sparam = src_set.GetParameter(skey);
                    IParameter dparam = dst_set.GetParameter(skey);

                    if (sparam != null && dparam != null)
                    {
                        CopyDynamicProperties(sparam, dparam);
                    }
                }

                // in case this does not implement the refresh param clone interface
                dst_set.Refresh();
                return;
            }
            else if (src_set != null || dst_set != null)
            {
                // copy default params ... 
                if (src_set != null)
                {
                    // copy default params 
                    IParameter sdef = src_set.GetDefaultParameter();
                    // dst is not a set here, so no Refresh is needed.
                    CopyDynamicProperties(sdef, dst);
                }
                else if (dst_set != null)
                {
                    // copy default params ... 
                    IParameter ddef = dst_set.GetDefaultParameter();
                    CopyDynamicProperties(src, ddef);

                    // in case this does not implement the refresh param clone interface
                    dst_set.Refresh();
                }
            }
            else
            {
                // dst is enabled first when src is enabled and disabled only after the values are
                // written. So values are always written before any disabling.
                try
                {
                    // we only want to change our disable / enable when the state is changing ... not
                    // the other way around ..
                    // DONT innocently disable ourselves if the local one is disabled
                    if (src.Enabled)
                        dst.Enabled = true;


                    // numeric parameters need extra props
                    CopyNumericParameterProperties(src, dst);

                    IListParameter src_list = src as IListParameter;
                    if (src_list != null)
                    {
                        IListParameter dst_list = dst as IListParameter;

                        dst_list.DefaultValue = new ListValue(src_list.DefaultValue.ToArray());
                        dst_list.Value = new ListValue(src_list.Value.ToArray());
                        // For lists the Key is copied as well; for other parameters only Value and
                        // DefaultValue are copied.
                        dst_list.Key = src_list.Key;
                    }
                    else
                    {
                        // safe to simply assign values
                        dst.Value = src.Value;
                        dst.DefaultValue = src.DefaultValue;
                    }

                    //
                    // now disable if src was disabled
                    if (!src.Enabled)
                        dst.Enabled = false;
                }
                catch (Exception ex)
                {
                    MessageLogger.Instance.PublishException("StateSharing::CopyDynamicProperties", ex);
                }
            }
        }


        private static void CopyNumericParameterProperties(IParameter src, IParameter dst)
        {
            INumericParameter ssrc = src as INumericParameter;
            if (ssrc == null)
                return;

            INumericParameter sdst = dst as INumericParameter;
            if (sdst == null)
                return;

            // Only double and int parameters get min/max copied. Other numeric types only log a
            // debug message, but the providers below are still copied.
            if (!TryCopyMinMaxProperties<double, IDoubleParameter>(ssrc, sdst) &&
                !TryCopyMinMaxProperties<int, IIntParameter>(ssrc, sdst))
            {
                string message = "Failed to cast parameters to a known numeric parameter type." + Environment.NewLine +
                                $"    Src Type={ssrc.GetType().Name}, Key={ssrc.Key}" + Environment.NewLine +
                                $"    Dst Type={sdst.GetType().Name}, Key={sdst.Key}";
                System.Diagnostics.Debug.WriteLine(message);
            }

            // A null provider on src leaves dst's provider in place.
            if (ssrc.RpgProvider != null)
            {
                sdst.RpgProvider = ssrc.RpgProvider;
            }
            if (ssrc.StepProvider != null)
            {
                sdst.StepProvider = ssrc.StepProvider;
            }
            if (ssrc.EntryQuantizer != null)
            {
                sdst.EntryQuantizer = ssrc.EntryQuantizer;
            }
        }

        /// <summary>
        /// Copies the min/max properties from the source to the destination, if those parameters have the given type.
        /// </summary>
        /// <typeparam name="TVal">The type of value that min/max has.</typeparam>
        /// <typeparam name="TParam">The type of parameter with min/max of the given type.</typeparam>
        /// <param name="src">The source parameter.</param>
        /// <param name="dst">The destination parameter.</param>
        /// <returns>True if the copy is successful; otherwise, false.</returns>
        private static bool TryCopyMinMaxProperties<TVal, TParam>(INumericParameter src, INumericParameter dst)
            where TVal : struct, IComparable, IFormattable, IComparable<TVal>, IEquatable<TVal>
            where TParam : class, INumericParameter<TVal>, IDynamicMinMax<TVal, TParam>
        {
            TParam ssrc = src as TParam;
            if (ssrc == null)
                return false;

            TParam sdst = dst as TParam;
            if (sdst == null)
                return false;

            // copy all settables to the source values
            // in a order that doesnt change the value
            if (sdst.MinValue.CompareTo(ssrc.MaxValue) > 0)
            {
                // Current min value exceeds the ssrc max value so adjust min and max prior to 
                // assigning dynamic min and max.
                sdst.MinValue = ssrc.MinValue;
                sdst.MaxValue = ssrc.MaxValue;
                sdst.DynamicMin = ssrc.DynamicMin;
                sdst.DynamicMax = ssrc.DynamicMax;
            }
            else
            {
                // Current min value is less than or equal to the source max value so set destination max and min
                // and then dynamic max and min in the same order as the source values.
                sdst.MaxValue = ssrc.MaxValue;
                sdst.MinValue = ssrc.MinValue;
                sdst.DynamicMax = ssrc.DynamicMax;
                sdst.DynamicMin = ssrc.DynamicMin;
            }

            return true;
        }

        /// <summary>
        /// This function copies dynamic props from Common to Local
        /// </summary>
        public void CopyDynamicPropertiesToLocal()
        {
            SharedParameterWrapper.CopyDynamicProperties(this.Common, Local);
        }

        /// <summary>
        /// Setter that replaces the Local IParameter with a new one.
        /// This replacement will disconnect old eventhandling and connect 
        /// new event handling.
        /// </summary>
        public virtual void Configure(IParameter tgt)
        {
            // in case we are sharing with our self !!
            if (this.Common == tgt)
            {
                tgt = null;
            }

            // UNCONNECT THE OLD
            // get rid of the nested wrappers (if any)
            if (_setParameterWrappers != null)
            {
                for (int i = 0; i < _setParameterWrappers.Length; i++)
                {
                    // Configure(null) drops each nested wrapper's local handlers; the next call
                    // drops its Common handlers.
                    _setParameterWrappers[i].Configure(null);
                    _setParameterWrappers[i].DisconnectEventsFromCommonParams();
                }
                _setParameterWrappers = null;
            }

            // Get interesting Param
            IParameter old_local = GetLocalSubscribeToParameter();

            // IF IT WAS NOT NULL ... 
            if (old_local != null)
            {
                // then we need to fully unsubscribe
                old_local.ValueChanged -= _localValueChanged;  // _localValueChanged;
                old_local.DefaultValueChanged -= _localDefaultValueChanged;
                old_local.EnabledChanged -= _localEnabledChanged;

                if (_isNumeric) // _isNumeric wont be true for a setParam .. 
                {
                    INumericParameter num = old_local as INumericParameter;
                    num.MaxValueChanged -= _localMaxValueChanged;
                    num.MinValueChanged -= _localMinValueChanged;
                }
            }


            // IMPORTANT UPDATE THE THING - now that old params
            // are dissociated ...
            // THIS SHOULD BE UPDATED BEFORE YOU EVEN THINK OF SUBSCRIBING TO THE NEW PARAM
            Local = tgt;

            // configure this mess
            ConfigureSetParameterWrappers();

            IParameter new_local = GetLocalSubscribeToParameter();

            // CONNECT THE NEW
            if (new_local != null)
            {
                // Configure the local param to match the Common 
                // parameter values - before linking the two together.
                CopyDynamicProperties(this.Common, new_local);

                new_local.ValueChanged += _localValueChanged;  // _localValueChanged;
                new_local.DefaultValueChanged += _localDefaultValueChanged;
                new_local.EnabledChanged += _localEnabledChanged;

                // need to do a "cast" ... using it as a strategy for less pain.
                if (_isNumeric) // _isNumeric wont be true for a setParam .. 
                {
                    INumericParameter num = new_local as INumericParameter;
                    num.MaxValueChanged += _localMaxValueChanged;
                    num.MinValueChanged += _localMinValueChanged;
                }
            }
        }

        /// <summary>
        /// Removes only the local-side handlers, recursively. Common handlers, Local and the nested
        /// wrappers are kept. Removing a handler that is not attached does nothing, so a later
        /// Configure is harmless.
        /// </summary>
        public virtual void UnAdvise()
        {
            IParameter p = GetLocalSubscribeToParameter();
            if (p != null)
            {
                p.ValueChanged -= _localValueChanged;
                p.DefaultValueChanged -= _localDefaultValueChanged;
                p.EnabledChanged -= _localEnabledChanged;

                if (_isNumeric)
                {
                    INumericParameter num = p as INumericParameter;
                    num.MaxValueChanged -= _localMaxValueChanged;
                    num.MinValueChanged -= _localMinValueChanged;
                }
            }

            // get rid of the nested wrappers (if any)
            if (_setParameterWrappers != null)
            {
                for (int i = 0; i < _setParameterWrappers.Length; i++)
                {
                    _setParameterWrappers[i].UnAdvise();
                }
            }
        }
        #endregion

        #region OPTIONAL SET_PARAMETER FUNCTIONALITY       
        // this function only exists to munge values for the Set<XYZ>Parameter objects
        // for SET object we must have nested wrappers 
        protected void ConfigureSetParameterWrappers()
        {
            // This will be called when your local param is changed ... i.e. you 
            // no longer have a Set param you have a normal param
            // set null is handled by the GetSetParameter function
            if (Local == null)
                return;

            ISetParameter src = Local as ISetParameter;
            ISetParameter dst = this.Common as ISetParameter;

            // a "SET" Parameter may also be built around a single parameter
            if (src != null && dst != null)
            {
                _setParameterKeys = dst.GetKeys();

                AssertUtil.DebugAssert(
                    "SharedParameterWrapper.ConfigureSetParameterWrappers()",
                    src.GetKeys().Count == _setParameterKeys.Count,
                    "Trying to share mis-matched Parameters!");

                AssertUtil.DebugAssert(
                    "SharedParameterWrapper.ConfigureSetParameterWrappers()",
                    _setParameterWrappers == null,
                    "Trying to overwrite the existing non-null _setParameterWrappers. Did you forget to unsubscribe and assign null?");

                // create the arrays of param wrappers
                _setParameterWrappers = new SharedParameterWrapper[_setParameterKeys.Count];


                // Wrappers follow Common's key order. Mismatched keys only assert, so a null local
                // or common parameter can reach the nested wrapper.
                int i = 0;
                foreach (object skey in _setParameterKeys)
                {
                    IParameter sparam = src.GetParameter(skey);
                    IParameter dparam = dst.GetParameter(skey);

                    AssertUtil.DebugAssert(
                        "SharedParameterWrapper.ConfigureSetParameterWrappers()",
                        sparam != null && dparam != null,
                        "parameter sets do not have the same keys");

                    _setParameterWrappers[i] = new SharedParameterWrapper(sparam, dparam);
                    _setParameterWrappers[i].Configure(sparam);

                    ++i;
                }
            }
            else if (dst != null)
            {
                // need this for a quick hack with a single wrapper
                _setParameterWrappers = new SharedParameterWrapper[1];
                // A plain Local shared with a set Common is paired with Common's default
                // parameter.
                _setParameterWrappers[0] = new SharedParameterWrapper(Local, dst.GetDefaultParameter());

                _setParameterWrappers[0].Configure(Local);
            }
        }

        /// <summary>
        /// Returns null when Common is a set, which makes every handler on this wrapper a no-op.
        /// </summary>
        protected IParameter GetLocalSubscribeToParameter()
        {
            // For event handling set is not possible ...
            if (_commonIsSetParameter)
                return null;

            ISetParameter set = Local as ISetParameter;
            if (set != null)
            {
                // stick to the strategy of connecting ONLY Default Params
                return set.GetDefaultParameter();
            }

            // what else can we do ??
            return Local;
        }

        #region COMMON EVENT HANDLERS

        // USE THESE TO WRITE eventhandlers so that the two parameter
        // objects remain in synch
        protected virtual void OnLocalValueChanged(object sender, EventArgs e)
        {
            IParameter p = GetLocalSubscribeToParameter();

            // The e param is not useful ... we have to simply mask the event and 
            // decide and assign the value
            if (p != null && !(Common.Value.Equals(p.Value)))
            {
                Common.Value = p.Value;

                // if Set the value of common and had >this< run a
                // recursive equality then Set the value back (to Use
                // common to maintain any alternative clipping and limits 
                if (!(Common.Value.Equals(p.Value)))
                    p.Value = Common.Value;
            }
        }

        // USE THESE TO WRITE eventhandlers so that the two parameter
        // objects remain in synch
        protected virtual void OnCommonValueChanged(object sender, EventArgs e)
        {
            IParameter p = GetLocalSubscribeToParameter();

            // The e param is not useful ... we have to simply mask the event and 
            // decide and assign the value
            if (p != null && !(Common.Value.Equals(p.Value)))
            {
                p.Value = Common.Value;

                // if Set the value of common and had >this< run a
                // recursive equality then Set the value back (to Use
                // common to maintain any alternative clipping and limits 
                if (!(Common.Value.Equals(p.Value)))
                    Common.Value = p.Value;
            }
        }

        // USE THESE TO WRITE eventhandlers so that the two parameter
        // objects remain in synch
        protected virtual void OnCommonDataTouched(object sender, EventArgs e)
        {
            IParameter p = GetLocalSubscribeToParameter();

            // DataTouched copies even when the values are already equal.
            if (p != null)
            {
                p.Value = Common.Value;
            }
        }

        // USE THESE TO WRITE eventhandlers so that the two parameter
        // objects remain in synch
        // in UI, this will always clip and then write junk ... from the variable
        protected virtual void OnLocalDefaultValueChanged(object sender, EventArgs e)
        {
            // Default values flow only from local to Common; no handler copies Common's default
            // back.
            IParameter p = GetLocalSubscribeToParameter();

            if (p != null && Common.DefaultValue != p.DefaultValue)
            {
                // we do a blunt assignments over here, to avoid
                // any contretemps with propertychanged
                Common.DefaultValue = p.DefaultValue;
            }
        }

        // USE THESE TO WRITE eventhandlers so that the two parameter
        // objects remain in synch
        protected virtual void OnLocalEnabledChanged(object sender, EventArgs e)
        {
            IParameter p = GetLocalSubscribeToParameter();

            if (p != null && Common.Enabled != p.Enabled)
            {
                Common.Enabled = p.Enabled;
            }
        }

        protected virtual void OnCommonEnabledChanged(object sender, EventArgs e)
        {
            IParameter p = GetLocalSubscribeToParameter();

            if (p != null && Common.Enabled != p.Enabled)
            {
                p.Enabled = Common.Enabled;
            }
        }

        protected virtual void OnLocalMaxValueChanged(object sender, EventArgs e)
        {
            // Both sides are cast without checks; this runs only when the wrapper is numeric. The
            // inequality test keeps the two max handlers from re-triggering each other.
            IParameter p = GetLocalSubscribeToParameter();

            if (p != null)
            {
                // cast since the common has these numeric parameter members ..
                INumericParameter num = p as INumericParameter;
                INumericParameter cnum = this.Common as INumericParameter;

                if (num.MaxValue != cnum.MaxValue)
                {
                    cnum.MaxValue = num.MaxValue;
                }
            }
        }

        protected virtual void OnCommonMaxValueChanged(object sender, EventArgs e)
        {
            IParameter p = GetLocalSubscribeToParameter();

            if (p != null)
            {
                // cast since the common has these numeric parameter members ..
                INumericParameter num = p as INumericParameter;
                INumericParameter cnum = this.Common as INumericParameter;

                if (num.MaxValue != cnum.MaxValue)
                {
                    num.MaxValue = cnum.MaxValue;
                }
            }
        }

        protected virtual void OnLocalMinValueChanged(object sender, EventArgs e)
        {
            // Same as the max handlers: min changes flow both ways and stop once both sides match.
            IParameter p = GetLocalSubscribeToParameter();

            if (p != null)
            {
                INumericParameter num = p as INumericParameter;
                INumericParameter cnum = this.Common as INumericParameter;

                if (num.MinValue != cnum.MinValue)
                {
                    cnum.MinValue = num.MinValue;
                }
            }
        }

        protected virtual void OnCommonMinValueChanged(object sender, EventArgs e)
        {
            IParameter p = GetLocalSubscribeToParameter();

            if (p != null)
            {
                INumericParameter num = p as INumericParameter;
                INumericParameter cnum = this.Common as INumericParameter;

                if (num.MinValue != cnum.MinValue)
                {
                    num.MinValue = cnum.MinValue;
                }
            }
        }


        #endregion

        #endregion
    }
}
