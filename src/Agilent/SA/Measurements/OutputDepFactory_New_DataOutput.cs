/*
 * Defines dependency objects for the digital bus outputs. Mark entries carry empty superior lists.
 * BaseOutputErrDepInfo checks, on first change, that the platform database reports the hardware
 * option; if not, it posts a HardwareMissing error and reverts the value. The LVDS and wideband
 * outputs turn each other off on first change once the hardware check passes. The wideband
 * DepInfo's Adjust also enables or disables the parameter based on hardware and the current
 * measurement's config.
 */
using System.Collections;
using System.Runtime.InteropServices;
using System.Resources;
using Agilent.SA.Types;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Keysight.Ccl.Api;
using Common.DR;
using Xsa.Measurement.Core;
using Agilent.SA.Application;
using Agilent.SA.Application.ResourceCatalog.files.Common;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Uses the base constructor that takes the parameter and superior names but no dictionary.
    /// </summary>
    public class DigitalBusMark1DepInfo : DataObjDepInfo
    {
        public DigitalBusMark1DepInfo(IDataDictionary dict)
            :base(dict.SafeGet<IParameter>("Digital Bus Mark 1"),s_sups)
        {
        }
        static string[] s_sups = {};
    }

    public class DigitalBusMark2DepInfo : DataObjDepInfo
    {
        public DigitalBusMark2DepInfo(IDataDictionary dict)
            : base(dict.SafeGet<IParameter>("Digital Bus Mark 2"),s_sups)
        {
        }
        static string[] s_sups = { };
    }

    public class DigitalBusMark1StateDepInfo : DataObjDepInfo
    {
        public DigitalBusMark1StateDepInfo(IDataDictionary dict)
            : base(dict.SafeGet<IParameter>("Digital Bus Mark 1 State"),s_sups)
        {
        }
        static string[] s_sups = { };
    }

    public class DigitalBusMark2StateDepInfo : DataObjDepInfo
    {
        public DigitalBusMark2StateDepInfo(IDataDictionary dict)
            : base(dict.SafeGet<IParameter>("Digital Bus Mark 2 State"), s_sups)
        {
        }
        static string[] s_sups = {  };
    }

    public class BaseOutputErrDepInfo : DataObjDepInfo
    {
        /// <summary>
        /// Key looked up in the "PlatformDatabase" hashtable by CheckHardware.
        /// </summary>
        protected string _pdbName;
        public BaseOutputErrDepInfo(IParameter parm,
                                IDataDictionary dict, string pdbName, 
                                string name, string[] superiors =null)
             : base(parm, dict, superiors, name)
        {
            _pdbName = pdbName;
            ConnectDataTouchedEvent();
        }
        public override void FirstChange()
        {
            CheckHardware();
        }
        /// <summary>
        /// A missing _pdbName key gives null from the Hashtable, and unboxing null to bool throws
        /// NullReferenceException.
        /// </summary>
        protected bool CheckHardware()
        {
            Hashtable platformDatabase = _data.SafeGet<Hashtable>("PlatformDatabase");
            bool notPresent = !((bool)(platformDatabase[_pdbName]));
            if (notPresent)
            {
                IMessageService msgSvc = InstrumentServiceProvider.GetService<IMessageService>();
                msgSvc.PostErrorMsg(ScpiStatusNumber.HardwareMissing, CommonResources.DevOptionsNotPresent);
                // Reverts the rejected change and returns false, so derived FirstChange overrides
                // skip their follow-up work.
                _externalObj.Value = _externalObj.PreviousValue;
                return false;
            }
            else
            {
                return true;
            }
        }
    }

    public class DigitalBusLvdsOutDepInfo : BaseOutputErrDepInfo
    {
		IBooleanParameter _wbOut;
		public DigitalBusLvdsOutDepInfo(IDataDictionary data)
			:base(data.SafeGet<IParameter>("Digital Bus LVDS Out"), data, "DigBusLvdsAvail", "DigitalBusLvdsOutDepInfo")
		{
			// The "as" cast gives null if the entry is missing or not boolean; FirstChange checks
			// for null before use.
			_wbOut=data["Digital Bus Wideband"] as IBooleanParameter;
		}

		/// <summary>
		/// Replaces the base FirstChange but calls CheckHardware itself; wideband is turned off
		/// only if the hardware exists and wideband is currently on.
		/// </summary>
		public override void FirstChange()
		{
			if (CheckHardware() && _wbOut != null && _wbOut.Value)
			{
				_wbOut.Value = false;
				IMessageService msgSvc = InstrumentServiceProvider.GetService<IMessageService>();
				msgSvc.PostAdvisoryMsg(ApplicationResourceHelper.GetMessage(CommonResources.NarrowbandTakenOver));
			}
		}

    }
    public class DigitalBusWidebandDepInfo : BaseOutputErrDepInfo
    {
		/// <summary>
		/// Captured once from Enabled at construction; if the parameter starts disabled, Adjust
		/// never changes its enabled state.
		/// </summary>
		bool _allowed;
		IBooleanParameter _lvdsBusOut;
		public DigitalBusWidebandDepInfo(IDataDictionary data)
			:base(data.SafeGet<IParameter>("Digital Bus Wideband"),
                    data, "DigBusWidebandAvail", "DigitalBusWidebandDepInfo",s_sups)
		{	
			_allowed=_externalObj.Enabled;
			_lvdsBusOut = data["Digital Bus LVDS Out"] as IBooleanParameter;
		}
		public override void FirstChange()
		{
			if (CheckHardware() && _lvdsBusOut != null && _lvdsBusOut.Value)
			{
				_lvdsBusOut.Value = false;
				IMessageService msgSvc = InstrumentServiceProvider.GetService<IMessageService>();
				msgSvc.PostAdvisoryMsg(ApplicationResourceHelper.GetMessage(CommonResources.WideBandStreamTakenOver));
			}
		}
		public override void Adjust()
		{
			base.Adjust();
			if (!_allowed)
				return;
			IApplicationContainer appContainer=InstrumentServiceProvider.GetService<IApplicationContainer>();
			if(appContainer==null)
				return;
			IApplication app=appContainer.CurrentApplication as IApplication;
			if(app==null)
				return;
			// Reads the current measurement's dictionary rather than _data, since the config and
			// platform database come from the active measurement.
			IDataDictionary appDict = app.CurrentMeasurement.DataDictionary;
			IMeasConfig config = appDict.SafeGet<IMeasConfig>("MeasConfig");

			Hashtable platformDatabase = (Hashtable)appDict["PlatformDatabase"];
			bool notPresent = !((bool)(platformDatabase["DigBusWidebandAvail"]));
			bool newAllowed = false;
			if (!notPresent)
			{
				newAllowed = config.SupportWidebandStreaming;
			}
			// Example: hardware present, config lacking wideband streaming, value true, so the
			// parameter is enabled, set false, then disabled below.
			if (!newAllowed && (bool)_externalObj.Value)
			{
				//just enable it temporarily
				_externalObj.Enabled = true;
				_externalObj.Value = false;
			}
			if (_externalObj.Enabled != newAllowed)
				_externalObj.Enabled = newAllowed;
		}
        /// <summary>
        /// Names "ActiveMeasurement" as a superior, matching the per-measurement config read in
        /// Adjust.
        /// </summary>
        static string[] s_sups = {"ActiveMeasurement"};

    }
    /// <summary>
    /// Shares the wideband availability key but has no mutual-exclusion logic.
    /// </summary>
    public class DigitalBusWidebandDataDepInfo : BaseOutputErrDepInfo
    {
        public DigitalBusWidebandDataDepInfo(IDataDictionary data)
            : base(data.SafeGet<IParameter>("Digital Bus Wideband Data"),
                    data, "DigBusWidebandAvail", "DigitalBusWidebandDataDepInfo")
        {
        }
    }
}
