/*
 * Wraps the external USB preamp connected flag. On its first change, it switches the Input Aref
 * enum to PreOutput, writing only when the value differs.
 */
using System;
using Agilent.SA.InstInterfaces;
using Common.DR;
using Keysight.SA.Data;
using Agilent.SA.Types;

namespace Agilent.SA.Measurements
{
    public class UsbPreampConnectionDepInfo : DataObjDepInfo
    {
        private static System.Type[] _superiors = new System.Type[] { };
        private IEnumParameter _rfCalibrator;

        public UsbPreampConnectionDepInfo(IDataDictionary dict)
            : base(dict.SafeGet<IBooleanParameter>("External Usb Preamp Connected"), dict, _superiors)
        {
            _rfCalibrator = dict.SafeGet<IEnumParameter>("Input Aref");
        }

        public override void FirstChange()
        {
            base.FirstChange();

            if ((RFCalibrator)_rfCalibrator.Value != RFCalibrator.PreOutput)
            {
                _rfCalibrator.Value = RFCalibrator.PreOutput;
            }
        }
    }
}
