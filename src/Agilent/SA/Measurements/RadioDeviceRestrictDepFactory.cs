/*
 * Enforces a license-driven restriction on an enum parameter such as "Radio Device". The factory
 * checks the license for downlink and uplink restriction flags and, when restricted, picks the
 * matching default. AddDeps then registers a dep info that forces the parameter back to that
 * default, while SetPresetValue writes the default into both the parameter's default and its
 * current value. The dep info posts a settings-conflict error naming the rejected value before
 * replacing it.
 */
using Agilent.SA.InstInterfaces;
using Common.DR;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Agilent.SA.Application;
using Keysight.SA.Data;
using System.ComponentModel;
using Agilent.SA.ApplicationFramework;

namespace Agilent.SA.Measurements
{
    public class GeneralRadioDeviceRestrictDepInfo : DataObjDepInfo
    {
        private System.Enum _defValue;

        /// <summary>
        /// No superiors are passed, and the dep info's name is the key plus "RestrictedDepInfo",
        /// for example "Radio DeviceRestrictedDepInfo".
        /// </summary>
        public GeneralRadioDeviceRestrictDepInfo(IDataDictionary dict, string paramKey, System.Enum defValue)
            : base(dict.SafeGet<IEnumParameter>(paramKey), dict, null, paramKey + "RestrictedDepInfo")
        {
            _defValue = defValue;
        }

        public override void FirstChange()
        {
            base.FirstChange();
            DoAdjust();
        }

        public override void Adjust()
        {
            base.Adjust();
            DoAdjust();
        }


        private void DoAdjust()
        {
            // Example: with default DOWNLINK and a value of UPLINK, it posts the GUI name of
            // UPLINK followed by " is not supported." and sets DOWNLINK back; a value equal to the
            // default does nothing.
            if (!_externalObj.Value.Equals(_defValue))
            {
                IMessageService errLog = InstrumentServiceProvider.GetService<IMessageService>();
                errLog.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.SettingsConflict_221, Agilent.SA.Utils.EnumUtils.GetGuiName((System.Enum)_externalObj.Value) + " is not supported.");
                _externalObj.Value = _defValue;
            }
        }
    }
    public static class RadioDeviceRestrictDepFactory
    {
        public static void AddDeps(IMeasurement meas, DependencyResolver resolver)
        {
            // Radio Device defaults are DOWNLINK for a downlink restriction and UPLINK for an
            // uplink one.
            AddDeps(meas, resolver, "Radio Device", RadioDevice.DOWNLINK, RadioDevice.UPLINK);
        }

        public static void AddDeps(IMeasurement meas, DependencyResolver resolver, string paramKey, System.Enum defDlValue, System.Enum defUlValue)
        {
            IDataDictionary dict = meas.DataDictionary;
            // Measurements without the key, and unrestricted licenses, get no dep info.
            if (dict.Contains(paramKey))
            {
                IEnumParameter radioDevice = dict.SafeGet<IEnumParameter>(paramKey);

                bool dlFlag, ulFlag;
                System.Enum defValue = null;
                if (LicenseUtil.IsRadioDeviceRestricted(out dlFlag, out ulFlag))
                {
                    if (dlFlag)
                    {
                        defValue = defDlValue;
                    }
                    // When both flags are set, the uplink default wins because it is assigned
                    // last.
                    if (ulFlag)
                    {
                        defValue = defUlValue;
                    }

                    resolver.Add(new GeneralRadioDeviceRestrictDepInfo(dict,paramKey,defValue));

                }
            }
        }


        public static void SetPresetValue(IMeasurement meas, string paramKey, System.Enum defDlValue, System.Enum defUlValue)
        {
            IDataDictionary dict = meas.DataDictionary;
            if (dict.Contains(paramKey))
            {
                IEnumParameter radioDevice = dict.SafeGet<IEnumParameter>(paramKey);

                bool dlFlag, ulFlag;
                System.Enum defValue = null;
                // Uses the same selection as AddDeps, so the preset value and the enforced value
                // agree.
                if (LicenseUtil.IsRadioDeviceRestricted(out dlFlag, out ulFlag))
                {
                    if (dlFlag)
                    {
                        defValue = defDlValue;
                    }
                    if (ulFlag)
                    {
                        defValue = defUlValue;
                    }
                    radioDevice.AllowReentrantCalls = true;
                    radioDevice.DefaultValue = defValue;
                    radioDevice.Value = defValue;
                }
            }
        }
    }
}
