/*
 * Defines the dependency objects for a measurement's output and I/O settings and registers them
 * with a DependencyResolver. Each DepInfo wraps one data dictionary entry and names, by type, the
 * DepInfos it depends on (its superiors). Adjust overrides derive a value from those superiors.
 * The two half-duplex ports are kept opposite to each other, and the custom IO output integer is
 * packed from eight LISN bits. OutputDepFactory adds the initial set first and then the deferred
 * analog-out entries plus an abort-and-restart monitor, which lists most of these types as
 * superiors and is returned so callers can subscribe to OnAdjust.
 */
using System;
using System.Runtime.InteropServices;
using System.Resources;
using Agilent.SA.Types;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Application;
using Agilent.SA.Utils;
using Keysight.SA.Data;
using Common.DR;
using Agilent.SA.Ccl.Extensions;
using Agilent.SA.Application.ResourceCatalog.files;
using Keysight.Ccl.Api.UI;




// _ This namespace contains all the dependency information used by the Output
// _ subsystem.


namespace Agilent.SA.Measurements
{
	/// <summary>
	///   This class defines the dependency information required by the module
	///   RF Half Duplex Input Port uses.  It's dependencies include: 
	///		"RF Half Duplex Output Port" command and
	/// </summary>
	public class SystemRfHalfDuplexInputPortDepInfo : DataObjDepInfo
	{
		/// <summary>
		/// Other half-duplex port parameter, read on every Adjust to pick this port's value.
		/// </summary>
		private IEnumParameter _rfHalfDuplexOutputPort;

		/// <summary>
		/// Wraps "RF Half Duplex Input Port" with the output-port DepInfo as its only superior; the
		/// output-port class names this class in turn, so the two depend on each other.
		/// </summary>
		public SystemRfHalfDuplexInputPortDepInfo(IDataDictionary data)
			: base(data["RF Half Duplex Input Port"], data, new Type[] { typeof(SystemRfHalfDuplexOutputPortDepInfo) })
		{
			_rfHalfDuplexOutputPort = data.SafeGet<IEnumParameter>("RF Half Duplex Output Port");
		}

		public override void Adjust()
		{
			// This port is set to the opposite of the other port: output Splatter gives input
			// Spectrum, output Spectrum gives input Splatter.
			RfHalfDuplexPort currOtherPort = (RfHalfDuplexPort)_rfHalfDuplexOutputPort.Value;
			if (currOtherPort == RfHalfDuplexPort.Splatter) // switch from Spectrum to splatter, wrkaround
			{
				_externalObj.Value = RfHalfDuplexPort.Spectrum;
			}
			else if(currOtherPort == RfHalfDuplexPort.Spectrum) // switch from splatter to Spectrum, wrkaround
			{
				_externalObj.Value = RfHalfDuplexPort.Splatter;
			}
			else
			{
				// Any other port value leaves this port unchanged and only raises a debug
				// assertion.
				AssertUtil.DebugAssert("UnKnown halfduplex port");
			}
		}
	}
    /// <summary>
    ///   This class defines the dependency information required by the module
    ///   RF Half Duplex Output Port uses.  It's dependencies include: 
    ///		"RF Half Duplex Input Port" command and
    /// </summary>
    public class SystemRfHalfDuplexOutputPortDepInfo : DataObjDepInfo
    {
		/// <summary>
		/// Input-port parameter, read on every Adjust to pick the output port's value.
		/// </summary>
		private IEnumParameter _rfHalfDuplexInputPort;

		/// <summary>
		/// Mirror of the input-port class: wraps the output port with the input-port DepInfo as its
		/// only superior.
		/// </summary>
		public SystemRfHalfDuplexOutputPortDepInfo(IDataDictionary data)
			: base(data["RF Half Duplex Output Port"], data, new Type[] { typeof(SystemRfHalfDuplexInputPortDepInfo) })
		{
			_rfHalfDuplexInputPort = data.SafeGet<IEnumParameter>("RF Half Duplex Input Port");
		}

		public override void Adjust()
		{
			// Same opposite-value rule as the input port: input Splatter gives output Spectrum,
			// and the reverse.
			RfHalfDuplexPort currOtherPort = (RfHalfDuplexPort)_rfHalfDuplexInputPort.Value;
			if (currOtherPort == RfHalfDuplexPort.Splatter) // switch from Spectrum to splatter, wrkaround
			{
				_externalObj.Value = RfHalfDuplexPort.Spectrum;
			}
			else if(currOtherPort == RfHalfDuplexPort.Spectrum) // switch from splatter to Spectrum, wrkaround
			{
				_externalObj.Value = RfHalfDuplexPort.Splatter;
			}
			else
			{
				// Unhandled port values leave the output port unchanged.
				AssertUtil.DebugAssert("UnKnown halfduplex port");
			}
		}
    }

	#region Trig1Out related

	/// <summary>
	/// Trigger output entries have no superiors and no Adjust; each Trig and polarity type is
	/// listed among the superiors of SystemIOPropertiesAbortRestartDepInfo.
	/// </summary>
	public class SystemTrig1OutDepInfo:DataObjDepInfo
	{
		public SystemTrig1OutDepInfo(IDataDictionary data):base(data["Trig1Out"],data,new Type[0])
		{
		}
	}
	
	public class SystemTrig1OutPolarityDepInfo : DataObjDepInfo
	{
		public SystemTrig1OutPolarityDepInfo(IDataDictionary data):
			base(data["Trig1OutPolarity"],data,new Type[0])
		{}
	}

	#endregion

			#region Trig2Out related

	public class SystemTrig2OutDepInfo : DataObjDepInfo
	{
		public SystemTrig2OutDepInfo(IDataDictionary data):base(data["Trig2Out"],data,new Type[0])
		{
		}
	}

	public class SystemTrig2OutPolarityDepInfo : DataObjDepInfo
	{
		public SystemTrig2OutPolarityDepInfo(IDataDictionary data):
			base(data["Trig2OutPolarity"],data,new Type[0])
		{}
	}

#endregion

			#region Trig3Out related

	public class SystemTrig3OutDepInfo : DataObjDepInfo
	{
		public SystemTrig3OutDepInfo(IDataDictionary data):base(data["Trig3Out"],data,new Type[0])
		{
		}
	}

	public class SystemTrig3OutPolarityDepInfo : DataObjDepInfo
	{
		public SystemTrig3OutPolarityDepInfo(IDataDictionary data):
			base(data["Trig3OutPolarity"],data,new Type[0])
		{}
	}

#endregion

			#region Trig4Out related

	public class SystemTrig4OutDepInfo : DataObjDepInfo
	{
		public SystemTrig4OutDepInfo(IDataDictionary data):base(data["Trig4Out"],data,new Type[0])
		{
		}
	}

	public class SystemTrig4OutPolarityDepInfo : DataObjDepInfo
	{
		public SystemTrig4OutPolarityDepInfo(IDataDictionary data):
			base(data["Trig4OutPolarity"],data,new Type[0])
		{}
	}

#endregion

	///<summary>
	///	This class defines the dependency information required by the 
	/// global bandlimit extension bool to force a preselector recalc.
	///		It's dependencies include: UseGlobalExtendBandLimit (not passed in)
	///</summary>
	public class BandLimitExtensionDepInfo : DataObjDepInfo
	{
		/// <summary>
		/// Fetches the boolean with SafeGet and uses the base constructor that takes no superior
		/// list.
		/// </summary>
		public BandLimitExtensionDepInfo(IDataDictionary data) : 
			base(data.SafeGet<IBooleanParameter>("UseGlobalExtendBandLimit"), data)
		{}
	}

	#region LisnData*Dep_Info
	/// <summary>
	/// Each LISN Data class wraps one boolean entry with no superiors; all eight types are the
	/// superiors of IobCustomOutputDepInfo.
	/// </summary>
	public class LisnData0DepInfo:DataObjDepInfo
	{
		public LisnData0DepInfo(IDataDictionary data) : base(data["LISN Data 0"], data, new Type[0]){}
	}

	public class LisnData1DepInfo : DataObjDepInfo
	{
		public LisnData1DepInfo(IDataDictionary data)
			: base(data["LISN Data 1"], data, new Type[0])
		{}
	}

	public class LisnData2DepInfo : DataObjDepInfo
	{
		public LisnData2DepInfo(IDataDictionary data)
			: base(data["LISN Data 2"], data, new Type[0])
		{}
	}

	public class LisnData3DepInfo : DataObjDepInfo
	{
		public LisnData3DepInfo(IDataDictionary data)
			: base(data["LISN Data 3"], data, new Type[0])
		{}
	}

	public class LisnData4DepInfo : DataObjDepInfo
	{
		public LisnData4DepInfo(IDataDictionary data)
			: base(data["LISN Data 4"], data, new Type[0])
		{}
	}

	public class LisnData5DepInfo : DataObjDepInfo
	{
		public LisnData5DepInfo(IDataDictionary data)
			: base(data["LISN Data 5"], data, new Type[0])
		{}
	}
	
	public class LisnData6DepInfo : DataObjDepInfo
	{
		public LisnData6DepInfo(IDataDictionary data)
			: base(data["LISN Data 6"], data, new Type[0])
		{}
	}

	public class LisnData7DepInfo : DataObjDepInfo
	{
		public LisnData7DepInfo(IDataDictionary data)
			: base(data["LISN Data 7"], data, new Type[0])
		{}
	}

	#endregion

	public class IobCustomOutputDepInfo:DataObjDepInfo
	{
		private IIntParameter m_iobCustomOutput;
		/// <summary>
		/// m_sups is static, so it is initialized before this constructor runs even though it is
		/// declared below.
		/// </summary>
		public IobCustomOutputDepInfo(IDataDictionary data)
			:base(data["IobCustomOutput"],data,m_sups)
		{
			m_iobCustomOutput = data.SafeGet<IIntParameter>("IobCustomOutput");
		}
		public override void Adjust()
		{
			UpdateIobCustomOutput();
		}

		/// <summary>
		/// Re-reads all eight LISN booleans and IobCustomOutput from _data on each call and packs
		/// them as bits, LISN Data n adding 2^n; for example Data 0, 2 and 7 set give 1 + 4 + 128 =
		/// 133, and the range is 0 to 255.
		/// </summary>
		private void UpdateIobCustomOutput()
		{
			IBooleanParameter lisnData0 = _data.SafeGet<IBooleanParameter>("LISN Data 0");
			IBooleanParameter lisnData1 = _data.SafeGet<IBooleanParameter>("LISN Data 1");
			IBooleanParameter lisnData2 = _data.SafeGet<IBooleanParameter>("LISN Data 2");
			IBooleanParameter lisnData3 = _data.SafeGet<IBooleanParameter>("LISN Data 3");
			IBooleanParameter lisnData4 = _data.SafeGet<IBooleanParameter>("LISN Data 4");
			IBooleanParameter lisnData5 = _data.SafeGet<IBooleanParameter>("LISN Data 5");
			IBooleanParameter lisnData6 = _data.SafeGet<IBooleanParameter>("LISN Data 6");
			IBooleanParameter lisnData7 = _data.SafeGet<IBooleanParameter>("LISN Data 7");
			IIntParameter iobCustomOutput = _data.SafeGet<IIntParameter>("IobCustomOutput");
			NondecimalValue nondecValue;
			UInt64  value=0;
			if (lisnData0.Value) value++;
			if (lisnData1.Value) value+=2;
			if (lisnData2.Value) value+=4;
			if (lisnData3.Value) value+=8;
			if (lisnData4.Value) value+=16;
			if (lisnData5.Value) value+=32;
			if (lisnData6.Value) value+=64;
			if (lisnData7.Value) value+=128;
			// The packed value goes through NondecimalValue, and its element 0 is converted to int
			// and written to IobCustomOutput.
			nondecValue=new NondecimalValue(value);
			iobCustomOutput.Value = Convert.ToInt32(nondecValue[0]);
		}
		/// <summary>
		/// The eight LISN DepInfos, so a change to any LISN bit leads to Adjust recomputing the
		/// packed output.
		/// </summary>
		private static Type[] m_sups = {typeof(LisnData0DepInfo),
					   typeof(LisnData1DepInfo),
					   typeof(LisnData2DepInfo),
               typeof(LisnData3DepInfo),
               typeof(LisnData4DepInfo),
               typeof(LisnData5DepInfo),
               typeof(LisnData6DepInfo),
               typeof(LisnData7DepInfo)};
	}

	/// <summary>
	/// This class defines the dependency information required by the System IO Properties 
	/// and establishes that it's superiors are:
	/// </summary>
	/*
	 *	!!!!!!!!!!!!!!!!  Read before modifying!!
	 *
	 *	This class has a fairly long list of superior dependencies, so please be sure to carefully
	 *	regression test your modifications before putting the code into a diff. 
	 * 
	 *	Another workaround in this class is to ignore AbortAndRestart requests from these commands
	 *  when either the application is Sequence Analyzer
	 *	or if the hw doesn't support MPA (even if we are supposedly in application mode).
	 */

	public class SystemIOPropertiesAbortRestartDepInfo : GeneralAbortAndRestartDepInfo
	{
		/// <summary>
		/// Taken from the system-wide data dictionary, not the measurement's, and read only for the
		/// MPA instigator check in Adjust.
		/// </summary>
		private IBooleanParameter _MPAdapterUsed;

		/// <summary>
		/// Public delegate raised at the start of every Adjust, before any early return, with the
		/// instigating DepInfo in OnAdjustEventArgs.
		/// </summary>
		public EventHandler OnAdjust;
		/// <summary>
		/// Carries the DepInfo that started the current dependency pass to OnAdjust subscribers.
		/// </summary>
		public class OnAdjustEventArgs : EventArgs
		{
			private DependencyInfo _Instigator;
			public OnAdjustEventArgs(DependencyInfo instigator)
			{
				_Instigator = instigator;
			}
			public DependencyInfo Instigator
			{
				get { return _Instigator; }
			}
		}
		
		/// <summary>
		/// Superiors come from the static _superiors list; the "as" cast leaves _MPAdapterUsed null
		/// if the entry is not a boolean parameter.
		/// </summary>
		public SystemIOPropertiesAbortRestartDepInfo(IMeasurement meas)
			: base(meas, _superiors)
		{
			ISystemDataService sds = InstrumentServiceProvider.GetService<ISystemDataService>();
			_MPAdapterUsed = sds.DataDictionary["Multiport Adapter Used"] as IBooleanParameter;
		}
        
		/// <summary>
		/// Notifies OnAdjust subscribers, then skips the base abort-and-restart when a
		/// multiport-adapter DepInfo instigated the pass and either the current application is
		/// "SequenceAnalyzer" or the adapter is unused.
		/// </summary>
		public override void Adjust()
        {
            #region Sanitize DataTouched will cause recreate sweep point
            if (OnAdjust != null)
            {
                //this vent indicate systemIOProperties is deamed to be touched..
                OnAdjust(this, new OnAdjustEventArgs(_dependencyResolver.Instigator));
			}
			#endregion
			// Only the three MPA instigators can reach the early returns; every other instigator
			// goes straight to base.Adjust.
			if ((_dependencyResolver.Instigator is MPAdapterPreampDepInfo
				|| _dependencyResolver.Instigator is MPAdapterInputPortDepInfo
				|| _dependencyResolver.Instigator is MPAdapterUsedDepInfo))
			{
				var appContainer = InstrumentServiceProvider.GetService<IApplicationContainer>();
				var app = appContainer.CurrentApplication;
				if (app != null)
				{
					// A direct cast, so an application that is not an ApplicationBase throws
					// InvalidCastException here.
					var ada = (ApplicationBase)app;
					if (ada != null)
					{
						// For Sequence Analyzer, all three MPA instigators are ignored.
						if (ada.ApplicationName == "SequenceAnalyzer")
						{
							return;
						}
						else if ((_dependencyResolver.Instigator is MPAdapterPreampDepInfo
							|| _dependencyResolver.Instigator is MPAdapterInputPortDepInfo)
							&& _MPAdapterUsed.Value == false)
						{
							//MPA PRE AMP
							//MPA PORT
							//If driver didn't send IO Properties, 
							//and app name is not SA, this abort restart action
							//will prevent running measurement.
							return;
						}
					}
				}
			}
			base.Adjust();
			

        }

		/// <summary>
		/// AnalogOut and AnalogOutConflict appear here, and AddDeferredDeps adds them to the
		/// resolver before this monitor. The LISN bits are not listed; they reach this monitor only
		/// through IobCustomOutputDepInfo.
		/// </summary>
		private static Type[] _superiors = {typeof(AuxIfFreqDepInfo),
											   typeof(CombinedIfOutDepInfo),
											   typeof(AnalogOutDepInfo),
											   typeof(AnalogOutConflictDepInfo),
											   typeof(SystemDCCoupledDepInfo),
											   typeof(SystemRFSignalInputDepInfo),
											   typeof(SystemRFInputPortDepInfo),
					                           typeof(SystemRfHalfDuplexInputPortDepInfo),
											   typeof(SystemRfHalfDuplexOutputPortDepInfo),
											   typeof(SystemRefOscDepInfo),
											   typeof(SystemExtRefFreqDepInfo),
											   typeof(SystemDepExtRefLockBWInfo),
											   typeof(SystemTrig1OutDepInfo),
											   typeof(SystemTrig1OutPolarityDepInfo),
											   typeof(SystemTrig2OutDepInfo),
											   typeof(SystemTrig2OutPolarityDepInfo),
											   typeof(SystemTrig3OutDepInfo),
											   typeof(SystemTrig3OutPolarityDepInfo),
											   typeof(SystemTrig4OutDepInfo),
											   typeof(SystemTrig4OutPolarityDepInfo),
											   typeof(RFPreselStateDepInfo),
											   typeof(RFPreselBandLockDepInfo),
											   typeof(RFPreselCalTypeDepInfo),
											   typeof(RFPreselDDSFrequencyDepInfo),
											   typeof(RFPreselTunedFrequencyDepInfo),
											   typeof(MPAdapterInputPortDepInfo),
											   typeof(MPAdapterUsedDepInfo),
											   typeof(MPAdapterPreampDepInfo),
											   typeof(IobCustomOutputDepInfo)};
											   
		
	}

	#region System OutputDepFactory

	/// <summary>
	/// Add dependencies for output command/properties to the dependency management system.
	/// </summary>
	public class OutputDepFactory
	{
		/// <summary>
		/// Makes sure an "AnalogOutSupported" table exists in the measurement dictionary, adding an
		/// empty one if the key is absent, then adds the fixed set of output DepInfos.
		/// </summary>
		public static void AddInitialDeps(IMeasurement meas, DependencyResolver resolver, INoResultsStatusBitsManager noResultsMgr)
		{
			IDataDictionary dict = meas.DataDictionary;
			MeasEnumSupportTable<AnalogOutMode> supTable;
			if (!dict.Contains("AnalogOutSupported"))
			{
				supTable = new MeasEnumSupportTable<AnalogOutMode>();
				dict.Add("AnalogOutSupported", supTable);
			}
			else
			{
				supTable = dict["AnalogOutSupported"] as MeasEnumSupportTable<AnalogOutMode>;
			}
			// Some DepInfos take the measurement or the no-results manager instead of only the
			// dictionary.
			resolver.Add(new AuxIfOutDepInfo(dict));
			resolver.Add(new AuxIfFreqDepInfo(dict));
			resolver.Add(new CombinedIfOutDepInfo(meas));
			resolver.Add(new ExtIfOutDepInfo(dict,meas,noResultsMgr));
			resolver.Add(new ModeMeasSwitchEventDepInfo(meas));
			resolver.Add(new IF2OutDepInfo(dict,meas,noResultsMgr));
			resolver.Add(new AnalogOutAutoDepInfo(dict));
			resolver.Add(new SystemDCCoupledDepInfo(dict));
			resolver.Add(new SystemCalSourStateDepInfo(dict));
			resolver.Add(new SystemInputPortDepInfo(dict));
			resolver.Add(new SystemInputArefDepInfo(dict));
			resolver.Add(new SystemRFSignalInputDepInfo(dict));
			resolver.Add(new SystemRFInputPortDepInfo(dict));
			resolver.Add(new SystemRfHalfDuplexInputPortDepInfo(dict));
			resolver.Add(new SystemRfHalfDuplexOutputPortDepInfo(dict));
			resolver.Add(new SystemRfioLossDepInfo(dict));
			resolver.Add(new SystemRefOscDepInfo(dict));
			resolver.Add(new SystemExtRefFreqDepInfo(dict));
			resolver.Add(new SystemDepExtRefLockBWInfo(dict));
			resolver.Add(new SystemTrig1OutDepInfo(dict));
			resolver.Add(new SystemTrig1OutPolarityDepInfo(dict));
			resolver.Add(new SystemTrig2OutDepInfo(dict));
			resolver.Add(new SystemTrig2OutPolarityDepInfo(dict));
			resolver.Add(new SystemTrig3OutDepInfo(dict));
			resolver.Add(new SystemTrig3OutPolarityDepInfo(dict));
			resolver.Add(new SystemTrig4OutDepInfo(dict));
			resolver.Add(new SystemTrig4OutPolarityDepInfo(dict));
			resolver.Add(new RFPreselStateDepInfo(dict));
			resolver.Add(new RFPreselBandLockDepInfo(dict));
			resolver.Add(new RFPreselCalTypeDepInfo(dict));
			resolver.Add(new RFPreselDDSFrequencyDepInfo(dict));
			resolver.Add(new RFPreselTunedFrequencyDepInfo(dict));
			resolver.Add(new MPAdapterInputPortDepInfo(dict));
			resolver.Add(new MPAdapterUsedDepInfo(dict));
			resolver.Add(new MPAdapterPreampDepInfo(dict));
			resolver.Add(new IobCustomOutputDepInfo(dict));
			resolver.Add(new LisnData0DepInfo(dict));
			resolver.Add(new LisnData1DepInfo(dict));
			resolver.Add(new LisnData2DepInfo(dict));
            resolver.Add(new LisnData3DepInfo(dict));
			resolver.Add(new LisnData4DepInfo(dict));
			resolver.Add(new LisnData5DepInfo(dict));
			resolver.Add(new LisnData6DepInfo(dict));
			resolver.Add(new LisnData7DepInfo(dict));
		}

		/// <summary>
		/// Adds the initial deps, then the deferred ones, and returns the monitor so the caller can
		/// hook OnAdjust.
		/// </summary>
		public static SystemIOPropertiesAbortRestartDepInfo AddDeps(IMeasurement meas, DependencyResolver resolver, INoResultsStatusBitsManager noResultsMgr, AnalogOutDepInfo analogOutDepInfo)
		{
			AddInitialDeps(meas, resolver, noResultsMgr);
			return AddDeferredDeps(meas, resolver, analogOutDepInfo);
		}

		/// <summary>
		/// Builds the AnalogOutDepInfo with the given auto-mode default and delegates to the main
		/// overload.
		/// </summary>
		public static SystemIOPropertiesAbortRestartDepInfo AddDeps(IMeasurement meas, DependencyResolver resolver, INoResultsStatusBitsManager noResultsMgr, AnalogOutMode autoModeDefault)
		{
			return AddDeps(meas, resolver, noResultsMgr, new AnalogOutDepInfo(meas, autoModeDefault));
		}

		/// <summary>
		/// Same as above, using AnalogOutDepInfo's own default constructor.
		/// </summary>
		public static SystemIOPropertiesAbortRestartDepInfo AddDeps(IMeasurement meas, DependencyResolver resolver, INoResultsStatusBitsManager noResultsMgr)
		{
			return AddDeps(meas, resolver, noResultsMgr, new AnalogOutDepInfo(meas));
		}

		/// <summary>
		/// Supplies a new AnalogOutConflictDepInfo for the measurement.
		/// </summary>
		public static SystemIOPropertiesAbortRestartDepInfo AddDeferredDeps(IMeasurement meas, DependencyResolver resolver, AnalogOutDepInfo analogOutDepInfo)
		{
			return AddDeferredDeps(meas, resolver, analogOutDepInfo, new AnalogOutConflictDepInfo(meas));
		}

		/// <summary>
		/// Supplies a default AnalogOutDepInfo for the measurement.
		/// </summary>
		public static SystemIOPropertiesAbortRestartDepInfo AddDeferredDeps(IMeasurement meas, DependencyResolver resolver, AnalogOutConflictDepInfo analogOutConflictDepInfo)
		{
			return AddDeferredDeps(meas, resolver, new AnalogOutDepInfo(meas), analogOutConflictDepInfo);
		}

		/// <summary>
		/// Adds both analog-out DepInfos, then creates and adds the monitor, whose superior list
		/// names both of their types.
		/// </summary>
		public static SystemIOPropertiesAbortRestartDepInfo AddDeferredDeps(IMeasurement meas,
            DependencyResolver resolver,
			AnalogOutDepInfo analogOutDepInfo, 
			AnalogOutConflictDepInfo analogOutConflictDepInfo)
        {
			resolver.Add(analogOutDepInfo);
			resolver.Add(analogOutConflictDepInfo);
			SystemIOPropertiesAbortRestartDepInfo sysIOPropsMonitor = new SystemIOPropertiesAbortRestartDepInfo(meas);
			resolver.Add(sysIOPropsMonitor);
			return sysIOPropsMonitor;
		}

		/// <summary>
		/// Same two additions without creating the monitor, so nothing is returned for OnAdjust
		/// subscription.
		/// </summary>
		public static void AddDeferredDepsWithoutSystemIOProperties(IMeasurement meas,
            DependencyResolver resolver,
			AnalogOutDepInfo analogOutDepInfo, AnalogOutConflictDepInfo analogOutConflictDepInfo)
		{
			resolver.Add(analogOutDepInfo);
			resolver.Add(analogOutConflictDepInfo);
		}
	}

	#endregion
}
