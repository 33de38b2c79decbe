/*
 * Builds dependency infos that connect instrument parameters to the dependency resolver. The base
 * classes subscribe OnChanged to ValueChanged, and optionally DataTouched, on one of three
 * sources: a single parameter, a set of parameters looked up by name, or each element of a
 * parameter array. They detach those handlers again in DisconnectEvents. Concrete subclasses
 * override Adjust to write values, for example forcing an auto flag off or an enum to manual when
 * the instigator's name matches a superior, or copying a default while an auto flag is set.
 * ModeMeasSwitchEventDepInfo raises OnChanged from measurement activation notifications instead of
 * from parameter events.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Agilent.SA.InstInterfaces;
using Agilent.SA.Serialize;
using Agilent.SA.Types;

using Keysight.SA.Data;
using DRDebug=Common.DR.Debug;

namespace Common.DR
{
    /// <summary>
    /// Base for infos that inspect the resolve in progress. All three properties dereference
    /// _dependencyResolver without a null check, so they can only be read while that field is
    /// assigned.
    /// </summary>
    public abstract class SADepInfo : DependencyInfo
    {
        #region Inheritance

        protected SADepInfo(){}
        protected SADepInfo(Type[] superiorList) : base(superiorList) {}
        protected SADepInfo(string[] superiorList, string name) : base(superiorList, name){}
        protected SADepInfo(string[] superiorList) : base(superiorList) {}

        #endregion

        #region Properties

        /// <summary>
        /// The dependency info whose change started the current resolve. AutoSwitchDepInfo and
        /// EnumAutoManSwitchDepInfo read the same value through _dependencyResolver and compare its
        /// Name with their superiors.
        /// </summary>
        protected DependencyInfo Instigator
        {
            get { return _dependencyResolver.Instigator; }
        }

        /// <summary>
        /// The resolve type of the resolve event.
        /// </summary>
        protected DependencyResolveType ResolveType 
        {
            get { return _dependencyResolver.ResolveType; }
        }

        /// <summary>
        /// The defer type of the event.  
        /// Use this to find out whether this was an immediate resolve from an instigator (in which
        /// case the type will be NoDefer), or something else happened.
        /// </summary>
        protected DependencyDeferType DeferType
        {
            get { return _dependencyResolver.DeferType; }
        }
        #endregion
    }

    /// <summary>
    /// Abstract base class for all DataObject independency infos
    /// </summary>
    public abstract class DataObjDepInfo : SADepInfo
    {
        #region DebugFormatter Crap
        /// <summary>
        /// One formatter instance serves every DataObjDepInfo. It takes all per-instance data from
        /// the DependencyInfo passed to each call, so it holds no state of its own.
        /// </summary>
        static DataObjInfoFormatter _dataObjDepInfoDebugFormatter = new DataObjInfoFormatter();       
 public override DRDebug.InfoFormatter DebugFormatter
		{
			get { return _dataObjDepInfoDebugFormatter; }
		}
		#region DataObjInfoFormatter class

		/// <summary>
		/// Names debug entries after the info's dictionary and reports the external parameter's Key
		/// and FormattedValue. It falls back to the base formatter when the info is not a
		/// DataObjDepInfo or has no single external parameter, which includes infos built from a
		/// list of names.
		/// </summary>
		protected class DataObjInfoFormatter : DRDebug.InfoFormatter
		{
			protected override string GetDictName(DependencyInfo depInfo)
			{
				DataObjDepInfo doDepInfo = depInfo as DataObjDepInfo;
				if (doDepInfo != null && doDepInfo._data != null)
				{
					return doDepInfo._data.Name;
				}
				return base.GetDictName(depInfo);
			}

			protected override string GetParamKey(DependencyInfo depInfo, object parameter)
			{
				DataObjDepInfo doDepInfo = depInfo as DataObjDepInfo;
				if (doDepInfo == null || doDepInfo._externalObj == null)
				{
					return base.GetParamKey(depInfo, parameter);	// default to accepted key, values [paramname] and "<NULL>"
				}
				// An exception while reading Key becomes an empty key, so debug formatting never
				// throws out of here.
				try
				{
                    return doDepInfo._externalObj.Key;
                }
				catch
				{
					return String.Empty;
				}
			}

			protected override string GetParamValue(DependencyInfo depInfo, object parameter)
			{
				DataObjDepInfo doDepInfo = depInfo as DataObjDepInfo;
				if (doDepInfo == null || doDepInfo._externalObj == null)
				{
					return base.GetParamValue(depInfo, parameter);	// default to accepted key, values [paramname] and "<NULL>"
				}
				// A failure while formatting the value is reported as null rather than propagated.
				try
				{
					return doDepInfo._externalObj.FormattedValue;
				}
				catch
				{
					return null;
				}
			}

			/// <summary>
			/// List parameters of these six element types are excluded from debug output. Every
			/// other type is decided by the base rule.
			/// </summary>
			public override bool IgnoreType(object param)
			{
				if (param is SAListParameter<float> || param is SAListParameter<double> || param is SAListParameter<bool> || param is SAListParameter<int>
					|| param is SAListParameter<long> || param is SAListParameter<string>)
				{
					return true;
				}
				return base.IgnoreType(param);
			}
		}

		#endregion DataObjInfoFormatter class

		#endregion DebugFormatter Crap

		#region Fields
		/// <summary>
		/// Dictionary the info belongs to. In this class it is read only by the debug formatter for
		/// its name, and it may be null.
		/// </summary>
		protected IDataDictionary _data;
		/// <summary>
		/// The single watched parameter. It stays null for infos built from a list of parameter
		/// names.
		/// </summary>
		protected IParameter _externalObj;
		/// <summary>
		/// Parameters resolved by name in the string[] constructor. They are kept so
		/// DisconnectEvents can detach OnChanged from each one.
		/// </summary>
		private readonly List<IParameter> _parms = new List<IParameter>();
		#endregion

		#region Inheritance

        protected DataObjDepInfo(IParameter param, string[] superiorNames, string name) : this(param, null, superiorNames, name){}

        /// <summary>
        /// Only ValueChanged is attached here. DataTouched is added later by
        /// ConnectDataTouchedEvent or by the ExternalObject setter. A null param gives an info with
        /// nothing to watch.
        /// </summary>
        protected DataObjDepInfo(IParameter param, IDataDictionary dict, Type[] superiors): base(superiors)
		{
			_data = dict;
			_externalObj = param;

			if( param != null )
                _externalObj.ValueChanged +=  OnChanged;
        }
        protected DataObjDepInfo(IParameter param, IDataDictionary dict, string[] superiorNames) : this(param, dict, superiorNames, null) {}
        protected DataObjDepInfo(IParameter param, IDataDictionary dict, string[] superiorNames, string name) : base(superiorNames, name)
		{
			_data = dict;
			_externalObj = param;

			if (param != null)
				_externalObj.ValueChanged += OnChanged;
		}
		protected DataObjDepInfo(IParameter param, Type[] superiors) : this(param, null, superiors){}
		protected DataObjDepInfo(IParameter param, string[] superiorNames) : this(param, null, superiorNames){}
		protected DataObjDepInfo(IParameter param, Type superior) : this(param, null , new[] {superior}){}
		/// <summary>
		/// The cast throws InvalidCastException for a non-null object that is not an IParameter. A
		/// given name replaces whatever _name the base constructor set.
		/// </summary>
		protected DataObjDepInfo(object param, IDataDictionary dict, Type[] superiors, string name = null)
			: this((IParameter)param, dict, superiors)
		{
			if (name != null) _name = name;
		}
		/// <summary>
		/// The (Type[]) cast selects the Type[] overload, passing both a null dictionary and a null
		/// superior list.
		/// </summary>
		protected DataObjDepInfo(IParameter param) : this(param, (Type[])null) {}
		protected DataObjDepInfo(IParameter param, IDataDictionary dict) : this(param, dict, (Type[])null) {}

		/// <summary>
		/// Each name is looked up in dict. Names that are missing, or that do not map to an
		/// IParameter, are skipped silently. Both dict and parms must be non-null because they are
		/// dereferenced. _externalObj stays null, so ExternalObject returns null for such infos.
		/// </summary>
		protected DataObjDepInfo(string[] parms, IDataDictionary dict, Type[] superiors) : base(superiors)
		{
			_data = dict;

			//Using the parameter names, get the objects
			foreach (var param in parms)
			{
				var p = dict[param] as IParameter;

                if (p != null)
                {
                    p.ValueChanged += OnChanged;
                    _parms.Add(p);
                }
			}
		}
		#endregion 

		#region Public methods
        /// <summary>
        /// Makes data touches on the external parameter raise OnChanged as well as value changes.
        /// Nothing happens when there is no external parameter.
        /// </summary>
        public void ConnectDataTouchedEvent()
        {
            if (_externalObj != null)
                _externalObj.DataTouched += OnChanged;
        }
		/// <summary>
		/// Removes both handlers from the single parameter and ValueChanged from every
		/// name-resolved parameter, matching what the constructors and ConnectDataTouchedEvent
		/// attached.
		/// </summary>
		public override void DisconnectEvents()
		{
			if( _externalObj != null )
			{
                _externalObj.DataTouched -= OnChanged;
                _externalObj.ValueChanged -= OnChanged;
			}
			foreach (var p in _parms)
				p.ValueChanged -= OnChanged;
		}
        #endregion

        #region Properties

        public IParameter ExternalObject
        {
            get { return _externalObj; }
            // Swapping the parameter moves both the ValueChanged and the DataTouched
            // subscriptions. The new parameter therefore gets DataTouched even if
            // ConnectDataTouchedEvent was never called. Assigning null just detaches the old one.
            set
            {
                if (_externalObj != null)
                {
                    _externalObj.ValueChanged -= OnChanged; // Disconnect from the old object, regardless of what it is
                    _externalObj.DataTouched -= OnChanged;
                }

                _externalObj = value;
                if (_externalObj != null)
                {
                    _externalObj.ValueChanged += OnChanged; // Append the new object, regardless of what it is
                    _externalObj.DataTouched += OnChanged;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Turns a boolean auto flag off when the resolve was started by one of its superiors. Matching
    /// is by name.
    /// </summary>
    public class AutoSwitchDepInfo : DataObjDepInfo
    {
        IBooleanParameter _autoScaling;
        /// <summary>
        /// Filled only by the Type-based constructors, while _names is filled only by the
        /// string-based ones.
        /// </summary>
        Type[] _superiors;
        string[] _names;

        public AutoSwitchDepInfo(IBooleanParameter param, string[] superiors, string name)
            : base(param, superiors, name)
        {
            _autoScaling = param;
            _names = superiors;
        }

        public AutoSwitchDepInfo(IBooleanParameter param, string[] superiors)
            : base(param, superiors)
        {
            _autoScaling = param;
            _names = superiors;
        }

        public AutoSwitchDepInfo(IBooleanParameter auto, Type[] superiors)
            : base(auto, superiors)
        {
            _autoScaling = auto;
            _superiors = superiors;
        }

        public AutoSwitchDepInfo(IBooleanParameter auto, Type parentDepInfo)
            :this(auto, new[]{parentDepInfo})
        { }

        public AutoSwitchDepInfo(IBooleanParameter auto, Type parent1, Type parent2)
            :this(auto, new[]{parent1,parent2})
        { }

        /// <summary>
        /// With a null instigator nothing matches and the flag is left alone. Type superiors are
        /// compared through Type.Name, the short class name without namespace. For example,
        /// superiors {SpanDepInfo, RbwDepInfo} with an instigator named "RbwDepInfo" set
        /// superiorChanged to true, and the flag is written false. Any non-matching instigator
        /// leaves it unchanged.
        /// </summary>
        public override void Adjust()
        {
            bool superiorChanged = false;
            if (_superiors != null)
            {
                foreach (Type item in _superiors)
                {
                    if (_dependencyResolver.Instigator != null)
                    {
                        superiorChanged |= _dependencyResolver.Instigator.Name == item.Name;
                    }
                }
            }
            else if (_name != null)
            {
                foreach (var s in _names)
                {
                    if (_dependencyResolver.Instigator != null)
                    {
                        superiorChanged |= _dependencyResolver.Instigator.Name == s;
                    }
                }
            }

            if (superiorChanged)
            {
                _autoScaling.Value = false;
            }
        }


    }

    /// <summary>
    /// While the auto flag is true, keeps an int parameter at a default. The default is either a
    /// fixed number or the live value of another int parameter.
    /// </summary>
    public class SetIntDefaultDepInfo : DataObjDepInfo
    {
        IBooleanParameter _isAuto;
        IIntParameter _intParam;
        int _defaultValue;
        IIntParameter _defaultParam;

        /// <summary>
        /// The watched parameter is intParam itself, so its own changes raise OnChanged for this
        /// info.
        /// </summary>
        public SetIntDefaultDepInfo(IBooleanParameter isAuto, IIntParameter intParam, int defaultValue, Type[] superiors )
            :base(intParam, superiors)
        {
            _isAuto = isAuto;
            _intParam = intParam;
            _defaultValue = defaultValue;
            _defaultParam = null;
        }

        public SetIntDefaultDepInfo(IBooleanParameter isAuto, IIntParameter intParam, IIntParameter defaultParam, Type[] superiors)
            : base(intParam, superiors)
        {
            _isAuto = isAuto;
            _intParam = intParam;
            _defaultParam = defaultParam;
        }

        /// <summary>
        /// A default parameter takes priority over the fixed value. For example, isAuto true, no
        /// default parameter and a default of 5 write 5. With isAuto false, nothing is written.
        /// </summary>
        public override void Adjust()
        {
            if (_isAuto.Value)
            {
                if(_defaultParam != null)
                    _intParam.Value = _defaultParam.Value;
                else
                    _intParam.Value = _defaultValue;
            }
        }
    }

    /// <summary>
    /// Double counterpart of SetIntDefaultDepInfo. Each constructor watches doubleParam itself, and
    /// superiors may be given as types, a single type or names.
    /// </summary>
    public class SetDoubleDefaultDepInfo : DataObjDepInfo
    {
        IBooleanParameter _isAuto;
        IDoubleParameter _doubleParam;
        double _defaultValue;
        IDoubleParameter _defaultParam;

        /// <summary>
        /// The int default is widened to double when it is stored.
        /// </summary>
        public SetDoubleDefaultDepInfo(IBooleanParameter isAuto, IDoubleParameter doubleParam, int defaultValue, Type[] superiors )
        :base(doubleParam, superiors)
        {
            _isAuto = isAuto;
            _doubleParam = doubleParam;
            _defaultValue = defaultValue;
            _defaultParam = null;
        }

        public SetDoubleDefaultDepInfo(IBooleanParameter isAuto, IDoubleParameter doubleParam, IDoubleParameter defaultParam, Type[] superiors)
            : base(doubleParam, superiors)
        {
            _isAuto = isAuto;
            _doubleParam = doubleParam;
            _defaultParam = defaultParam;
        }

        public SetDoubleDefaultDepInfo(IBooleanParameter isAuto, IDoubleParameter doubleParam, double defaultValue, Type superior)
        :base(doubleParam, superior)
        {
            _isAuto = isAuto;
            _doubleParam = doubleParam;
            _defaultValue = defaultValue;
            _defaultParam = null;
        }

        public SetDoubleDefaultDepInfo(IBooleanParameter isAuto, IDoubleParameter doubleParam, IDoubleParameter defaultParam, Type superior)
            : base(doubleParam, superior)
        {
            _isAuto = isAuto;
            _doubleParam = doubleParam;
            _defaultParam = defaultParam;
        }

        public SetDoubleDefaultDepInfo(IBooleanParameter isAuto, IDoubleParameter doubleParam, double defaultParam, string[] superior, string name)
            : base(doubleParam, superior, name)
        {
            _isAuto = isAuto;
            _doubleParam = doubleParam;
            _defaultValue = defaultParam;
        }

        /// <summary>
        /// While auto is on, copies the default parameter's current value if one was supplied,
        /// otherwise the fixed default.
        /// </summary>
        public override void Adjust()
        {
            if (_isAuto.Value)
            {
                if (_defaultParam != null)
                    _doubleParam.Value = _defaultParam.Value;
                else
                    _doubleParam.Value = _defaultValue;
            }
        }
    }

    /// <summary>
    /// Abstract base class for all ignorant parameter array DRs.  The base class
    /// tracks changes to the parameter array in terms of which element in the array changes. 
    /// </summary>
    public abstract class ParameterArrayDepInfo : SADepInfo
    {
        #region DebugFormatter Crap
        /// <summary>
        /// Shared, stateless formatter for all array infos. Per-instance data comes from the info
        /// passed to each call.
        /// </summary>
        private static ParamArrayInfoFormatter _paramArrayDepInfoDebugFormatter = new ParamArrayInfoFormatter();
 public override DRDebug.InfoFormatter DebugFormatter
		{
			get { return _paramArrayDepInfoDebugFormatter; }
		}

		/// <summary>
		/// Reports array elements as Key[index], using FindIndex on the parameter being formatted.
		/// For example, Key "Trace" with index 2 gives "Trace[2]". The value shown is that
		/// element's FormattedValue.
		/// </summary>
		protected class ParamArrayInfoFormatter : DRDebug.InfoFormatter
		{
			protected override string GetDictName(DependencyInfo depInfo)
			{
				ParameterArrayDepInfo paramArrayDepInfo = depInfo as ParameterArrayDepInfo;
				if (paramArrayDepInfo != null && paramArrayDepInfo._data != null)
				{
					return paramArrayDepInfo._data.Name;
				}
				return base.GetDictName(depInfo);
			}

			protected override string GetParamKey(DependencyInfo depInfo, object parameter)
			{
				ParameterArrayDepInfo paramArrayDepInfo = depInfo as ParameterArrayDepInfo;
				if (paramArrayDepInfo == null || paramArrayDepInfo._externalObj == null)
				{
					return base.GetParamKey(depInfo, parameter);	// default to accepted key, values [paramname] and "<NULL>"
				}
				try
				{
                    // Any exception from Key or FindIndex yields an empty key instead of escaping.
                    return paramArrayDepInfo._externalObj.Key + '[' +
						   paramArrayDepInfo._externalObj.FindIndex(parameter) + ']';
				}
				catch
				{
					return String.Empty;
				}
			}

			protected override string GetParamValue(DependencyInfo depInfo, object parameter)
			{
				ParameterArrayDepInfo paramArrayDepInfo = depInfo as ParameterArrayDepInfo;
				if (paramArrayDepInfo == null || paramArrayDepInfo._externalObj == null)
				{
					return base.GetParamValue(depInfo, parameter);	// default to accepted key, values [paramname] and "<NULL>"
				}
				try
				{
					// A failed lookup or format returns null rather than throwing.
					int index = paramArrayDepInfo._externalObj.FindIndex(parameter);
					return paramArrayDepInfo._externalObj[index].FormattedValue;
				}
				catch
				{
					return null;
				}
			}

			public override bool IgnoreType(object param)
			{
				if (param is SAListParameter<float> || param is SAListParameter<double> || param is SAListParameter<bool> || param is SAListParameter<int>
					|| param is SAListParameter<long> || param is SAListParameter<string>)
				{
					return true;
				}
				return base.IgnoreType(param);
			}
		}
		#endregion DebugFormatter Crap

        #region Fields
        protected IDataDictionary _data;
        protected IParameterArray _externalObj;
        #endregion

        #region Inheritance
        /// <summary>
        /// One handler is attached to ValueChanged of each element enumerated at construction. A
        /// null array subscribes nothing.
        /// </summary>
        protected ParameterArrayDepInfo(IParameterArray param, IDataDictionary data, Type[] superiors ) 
            : base(superiors)
        {
            _data = data;
            _externalObj = param; 

            if (param != null)
            {
                var handler = new EventHandler(OnChanged);
                foreach (IParameter parm in _externalObj)
                    parm.ValueChanged += handler;
            }
        }
        protected ParameterArrayDepInfo(IParameterArray param, Type[] superiors ) 
			: this (param, null, superiors){}
        protected ParameterArrayDepInfo(IParameterArray param, Type superior)
			: this (param, new[]{superior}){}

        /// <summary>
        /// Uses the parameterless base constructor, so no superiors are passed.
        /// </summary>
        protected ParameterArrayDepInfo(IParameterArray param)
        {
            _data = null;
            _externalObj = param;

            if (param != null)
            {
                var handler = new EventHandler(OnChanged);
                foreach (IParameter parm in _externalObj)
                    parm.ValueChanged += handler;
            }
        }

        /// <summary>
        /// Resolves the array from the dictionary by key through SafeGet. If data is null or the
        /// lookup gives null, no handler is attached and OnChanged returns immediately.
        /// </summary>
        protected ParameterArrayDepInfo(IDataDictionary data, string baseParamKeyName, string[] superiorNames, string name)
            : base(superiorNames, name)
        {
            if (data != null)
            {
                _data = data;
                _externalObj = _data.SafeGet<IParameterArray>(baseParamKeyName);
            }
            if (_externalObj != null)
            {
                var handler = new EventHandler(OnChanged);
                foreach (IParameter parm in _externalObj)
                    parm.ValueChanged += handler;
            }
        }
        #endregion 

		#region Public methods
        /// <summary>
        /// Index of the element that started the latest change. It is updated only while no resolve
        /// is running, so changes raised during a resolve do not replace the index FirstChange
        /// reports.
        /// </summary>
        int _changedIndex;
        public int ChangedIndex { get { return _changedIndex; } }

        /// <summary>
        /// Runs the base first-change handling, then hands the recorded index to
        /// ElementFirstChanged.
        /// </summary>
        public override void FirstChange()
        {
            base.FirstChange();

            ElementFirstChanged(_changedIndex);
        }

        /// <summary>
        /// Sealed so subclasses react through ElementFirstChanged and ElementChanged instead. The
        /// sender's index is stored before base.OnChanged runs, so _changedIndex is current for
        /// whatever the base triggers. ElementChanged then fires for every change, including those
        /// during a resolve, with the local index.
        /// </summary>
        public sealed override void OnChanged(object sender, EventArgs e)
        {
            //In here, capture the index of the item that changed
            //so we can dispatch just that item through the DR
            if (_externalObj == null)
            {
                //Unless its null, then we can't get the type, so we just pass it.
                return;
            }

            int index = _externalObj.FindIndex(sender);
            if (_dependencyResolver == null || !_dependencyResolver.IsResolving)
                _changedIndex = index;

            base.OnChanged(sender, e);

            ElementChanged(index);
        }

        public virtual void ElementFirstChanged(int indexThatChanged) {}
        public virtual void ElementChanged(int indexThatChanged) { }

        /// <summary>
        /// A new delegate built from the same instance and method compares equal to the one
        /// attached earlier. That equality is what lets DisconnectEvents remove handlers without
        /// storing them.
        /// </summary>
        public void ConnectDataTouchedEvent()
        {
            if (_externalObj != null)
            {
                var handler = new EventHandler(OnChanged);
                foreach (IParameter parm in _externalObj)
                    parm.DataTouched += handler;
            }
        }

        /// <summary>
        /// Removes both DataTouched and ValueChanged from each element currently enumerated in the
        /// array.
        /// </summary>
        public override void DisconnectEvents()
        {
            if (_externalObj != null)
            {
                var handler = new EventHandler(OnChanged);
                foreach (IParameter parm in _externalObj)
                {
                    parm.DataTouched -= handler;
                    parm.ValueChanged -= handler;
                }
            }
        }

        #endregion
        #region Properties
        public IParameterArray ExternalObject { get { return _externalObj; } }

        #endregion
    }

    /// <summary>
    /// Restarts its measurement on every Adjust, with no condition. It subscribes to no parameter
    /// events itself.
    /// </summary>
    public class GeneralAbortAndRestartDepInfo :SADepInfo
    {
        public GeneralAbortAndRestartDepInfo(Agilent.SA.Application.IMeasurement meas, Type[] superiors)
            : base(superiors)
        {
            _theMeas = meas;
        }

        public GeneralAbortAndRestartDepInfo(Agilent.SA.Application.IMeasurement meas, string[] superiors)
            : base(superiors)
        {
            _theMeas = meas;
        }

        protected Agilent.SA.Application.IMeasurement _theMeas;
        public override void Adjust()
        {
          
                _theMeas.AbortAndRestart();
            
        }
    }

    /// <summary>
    /// Forces an auto/manual enum to Man when the resolve was started by one of its type superiors,
    /// matching the instigator Name against Type.Name.
    /// </summary>
    public abstract class EnumAutoManSwitchDepInfo : DataObjDepInfo
    {
        private readonly IEnumParameter _enumAutoMan;
        private Type[] _superiors;

        protected EnumAutoManSwitchDepInfo(IEnumParameter enumAutoMan, Type[] superiors) 
            : base(enumAutoMan, superiors)
        {
            _enumAutoMan = enumAutoMan;
            _superiors = superiors;
        }
        
        protected EnumAutoManSwitchDepInfo(IEnumParameter enumAutoMan, Type parentDepInfo)
            :this(enumAutoMan, new[]{parentDepInfo})
        { }
        
        protected EnumAutoManSwitchDepInfo(IEnumParameter enumAutoMan, Type parent1, Type parent2)
            :this(enumAutoMan, new[]{parent1,parent2})
        { }

        /// <summary>
        /// _superiors is iterated without a null check, so it must be non-null. A null instigator
        /// leaves the enum unchanged.
        /// </summary>
        public override void Adjust()
        {
            bool superiorChanged = false;
            foreach (Type item in _superiors)
            {
                if (_dependencyResolver.Instigator != null)
                {
                    superiorChanged |= _dependencyResolver.Instigator.Name == item.Name;
                }
            }
            if (superiorChanged)
            {
                _enumAutoMan.Value = AutoMan.Man;
            }
        }
    }
    
    /// <summary>
    /// Writes each parameter only when the new value differs from the current one, so a same-value
    /// write never reaches the parameter's setter.
    /// </summary>
    public class ParamSetter
    {
        public static void SetIfDifferent(IDoubleParameter dest, double newValue)
        {
            // The comparison is exact. For example, 1.0 against 1.0000001 is written, while NaN
            // always compares unequal and is therefore always written.
            if (dest.Value != newValue)
            {
                dest.Value = newValue;
            }                
        }

        public static void SetIfDifferent(IIntParameter dest, int newValue)
        {
            if (dest.Value != newValue)
            {
                dest.Value = newValue;
            }
        }

        public static void SetIfDifferent(IEnumParameter dest, object newValue)
        {
            // Equals compares by value, so an equal boxed enum is not written again. dest.Value
            // must not be null.
            if (!dest.Value.Equals(newValue))
            {
                dest.Value = newValue;
            }
        }

        public static void SetIfDifferent(IBooleanParameter dest, bool newValue)
        {
            if (dest.Value != newValue)
            {
                dest.Value = newValue;
            }
        }

        public static void SetIfDifferent(IAmplitudeParameter dest, double newValue)
        {
            if (dest.Value != newValue)
            {
                dest.Value = newValue;
            }
        }

        public static void SetIfDifferent(IRelativeAmplitudeParameter dest, double newValue)
        {
            if (dest.Value != newValue)
            {
                dest.Value = newValue;
            }

        }

        public static void SetIfDifferent(IFrequencyParameter dest, double newValue)
        {
            if (dest.Value != newValue)
            {
                dest.Value = newValue;
            }
        }
    }
    
    /// <summary>
    /// A dependency info that cares about one parameter.  This forces deferral to the APC list and is 
    /// essentially a pure superior.  Rather than having to create a one-param Adjust method in an
    /// existing DR to handle this, use this one instead.  Never calls Adjust.
    /// </summary>
    public class PureSuperiorDepInfo : DataObjDepInfo
    {
        /// <summary>
        /// Watches the named parameter under the same name with an empty superior list. A missing
        /// parameter leaves nothing watched. Passing true also routes DataTouched events into
        /// OnChanged.
        /// </summary>
        public PureSuperiorDepInfo(IDataDictionary dict, string name, bool connecToDataTouched = false) 
            : base(dict.SafeGet<IParameter>(name), new string[]{}, name)
        {
            if (connecToDataTouched) // this allows DataTouch events from other parameter to trigger this DR
                ConnectDataTouchedEvent();
        }

        public PureSuperiorDepInfo(IDataDictionary dict, string name, string depInfoName) 
            : base(dict.SafeGet<IParameter>(name), new string[]{}, depInfoName)
        {
           
        }

        /// <summary>
        /// Watches one element of a named array and is named after it. For example, name "X" with
        /// index 3 gives "X[3]".
        /// </summary>
        public PureSuperiorDepInfo(IDataDictionary dict, string name, int index)
            : base(dict.SafeGet<IParameterArray>(name)[index], new string[]{}, name + "[" + index + "]")
        {
           
        }
    }

    /// <summary>
    /// A dependency info that cares about one parameter array.  This forces deferral to the APC list and is 
    /// essentially a pure superior.  Rather than having to create a one-param Adjust method in an
    /// existing DR to handle this, use this one instead.  Never calls Adjust.
    /// </summary>
    public class PureSuperiorArrayDepInfo : ParameterArrayDepInfo
    {
        /// <summary>
        /// Watches every element of the named array under that name with no superiors. A missing
        /// array leaves nothing subscribed.
        /// </summary>
        public PureSuperiorArrayDepInfo(IDataDictionary dict, string name) 
            : base(dict, name, new string[]{}, name)
        {
        }

        public PureSuperiorArrayDepInfo(IDataDictionary dict, string key, string depInfoName) 
            : base(dict, key, new string[]{}, depInfoName)
        {
           
        }
    }

    /// <summary>
    /// Subscribes to mode meas switch events and automatically reevaluates the
    /// DR when a new measurement is selected.
    /// </summary>
    public class ModeMeasSwitchEventDepInfo : DependencyInfo
    {
        private Agilent.SA.Application.IMeasurement _meas;

        /// <summary>
        /// Checks if the supplied meas is the same as the current active meas.
        /// Self-resolving DRs may want to check this before resolving and updating underlying data.
        /// </summary>
        /// <returns>True if the suplied meas is the active meas or can not be found.</returns>
        public static bool IsThisMeasActive(Agilent.SA.Application.IMeasurement meas)
        {
            return !meas.ParentApplication.IsSelected || meas.ParentApplication.CurrentMeasurement == meas;
        }

        /// <summary>
        /// Listens for both measurement activation and deactivation. If the notifier service is
        /// unavailable, no listener is registered and OnModeMeasSwitched is never called.
        /// </summary>
        public ModeMeasSwitchEventDepInfo(Agilent.SA.Application.IMeasurement meas)
        {
            _meas = meas;

            var notifier = InstrumentServiceProvider.GetService<IModeMeasSwitchNotifier>();
            if (notifier != null)
            {
                notifier.AddListener(NotificationCategory.MeasurementActivated, OnModeMeasSwitched);
                notifier.AddListener(NotificationCategory.MeasurementDeactivated, OnModeMeasSwitched);
            }
        }

        /// <summary>
        /// Raises OnChanged with itself as sender and null event args, but only when
        /// IsThisMeasActive holds for its measurement.
        /// </summary>
        public void OnModeMeasSwitched()
        {
            if (IsThisMeasActive(_meas))
            {
                OnChanged(this, null);
            }
        }

        /// <summary>
        /// Fetches the notifier again and removes both listeners added by the constructor.
        /// </summary>
        public override void DisconnectEvents()
        {
            var notifier = InstrumentServiceProvider.GetService<IModeMeasSwitchNotifier>();
            if (notifier != null)
            {
                notifier.RemoveListener(NotificationCategory.MeasurementActivated, OnModeMeasSwitched);
                notifier.RemoveListener(NotificationCategory.MeasurementDeactivated, OnModeMeasSwitched);
            }
        }
    }
}
