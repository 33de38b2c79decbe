/*
 * When the platform table reports the second 75-ohm input as available, the first change of the RF
 * input port sets the impedance to match the selected port: 50.0 for OnePort0 and
 * IoUtils.RF2_Impedance for OnePort1. Any other port, or a platform without that input, leaves the
 * impedance as it was.
 */
using System;
using System.Collections;
using Common.DR;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Application.ResourceCatalog;
using Keysight.SA.Data;
using KeysightSata = Keysight.Ccl.Api.ScpiStatusNumber;
using files = Agilent.SA.Application.ResourceCatalog.files;
using Agilent.SA.Utils;
using Agilent.SA.Types;

namespace Agilent.SA.Measurements
{
    public class SystemRFInputPortDepInfo : DataObjDepInfo
    {
        public SystemRFInputPortDepInfo(IDataDictionary data)
            : base(data["RF Input Port"], data, new Type[0], null)
        {

        }

        public override void FirstChange()
        {
            base.FirstChange();
            var sysdataSvc = InstrumentServiceProvider.GetService<ISystemDataService>();
            var platformTableDic = sysdataSvc.DataDictionary.SafeGet<Hashtable>("PlatformDatabase");
            // The unboxing cast needs this key to exist, because a missing Hashtable entry returns
            // null and the cast then throws.
            var twoPortAvailable = (bool)platformTableDic["RFInput2_75ohm_Available"];
            if (twoPortAvailable)
            {
                var impedance = _data.SafeGet<IImpedanceParameter>("Impedance");
                RfInputPort inputPort = (RfInputPort)_externalObj.Value;
                if (inputPort == RfInputPort.OnePort0)
                {
                    impedance.Value = 50.0;
                }
                else if (inputPort == RfInputPort.OnePort1)
                {
                    impedance.Value = IoUtils.RF2_Impedance;
                }
            }
        }
    }
}
