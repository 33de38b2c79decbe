/*
 * Keeps the RFIO Loss parameter in step with the RF input port. Without the RFIO license the loss
 * is forced to 0. With it, OnePort0 maps to 6, TwoPort2, 3, 6 and 7 map to 20, and every other
 * port maps to 0. Adjust writes only when the target differs from the current value.
 */
using System;
using Common.DR;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Agilent.SA.Application.ResourceCatalog;
using Agilent.SA.Utils;
using Agilent.SA.Types;

namespace Agilent.SA.Measurements
{
    public class SystemRfioLossDepInfo : DataObjDepInfo
    {
        private IEnumParameter _rfInputPort = null;
        private IRelativeAmplitudeParameter _rfioLossDb;
        /// <summary>
        /// Unlike the other two classes, which pass empty type arrays, this one names
        /// SystemRFInputPortDepInfo in its type array.
        /// </summary>
        public SystemRfioLossDepInfo(IDataDictionary data)
            : base(data["RFIO Loss"], data,new Type[]{ typeof(SystemRFInputPortDepInfo)}, null)
        {
            _rfInputPort =data["RF Input Port"] as IEnumParameter;
            _rfioLossDb =_externalObj as IRelativeAmplitudeParameter;
        }

        public override void Adjust()
        {
            if (!LicenseUtil.IsFeatureLicensed("RFIO"))
            {
                if (_rfioLossDb.Value != 0)
                {
                    _rfioLossDb.Value = 0;
                    return;
                }
            }
            else
            {
                double newRfioLoss = 0;
                switch((RfInputPort)_rfInputPort.Value)
                {
                    case RfInputPort.OnePort0:
                        newRfioLoss = 6;
                        break;
                    case RfInputPort.TwoPort2:
                    case RfInputPort.TwoPort3:
                    case RfInputPort.TwoPort6:
                    case RfInputPort.TwoPort7:
                        newRfioLoss = 20;
                        break;
                    default:
                        break;
                }
                // Comparing first makes repeated calls do nothing. For example, with TwoPort6
                // selected and the loss already at 20, nothing is written, and the return simply
                // exits.
                if (newRfioLoss != _rfioLossDb.Value)
                {
                    _rfioLossDb.Value = newRfioLoss;
                    return;
                }
            }
        }
    }
}
