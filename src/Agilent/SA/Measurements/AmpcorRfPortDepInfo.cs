/*
 * Screens changes to the "AmpcorRfPort" array. When an entry is set to a port that IoUtils reports
 * as not available, it posts an error and puts back the entry's previous value. Otherwise the
 * normal first-change handling runs.
 */
using Agilent.SA.Application.ResourceCatalog.files.Common;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Common.DR;
using Keysight.NativeMemory.Arrays;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    public class AmpcorRfPortDepInfo : ParameterArrayDepInfo
    {
        private IEnumParameterArray<RfCorrectionPort> _rfCorrPortArray;

        public AmpcorRfPortDepInfo(IDataDictionary dict)
            : base(dict.SafeGet<IParameterArray>("AmpcorRfPort"), dict, null) 
        {
            _rfCorrPortArray = (IEnumParameterArray<RfCorrectionPort>)_externalObj;
        }
        public override void FirstChange()
        {
            // Only the entry at ChangedIndex is checked; other entries in the array are not looked
            // at.
            IEnumParameter<RfCorrectionPort> rfCorrPortObj = _rfCorrPortArray[ChangedIndex];
            RfCorrectionPort rfCorrPortValue = rfCorrPortObj.Value;
            if (!IoUtils.IsAmpCorrRfPortAvailable(rfCorrPortValue))
            {
                var msgService = InstrumentServiceProvider.GetService<IMessageService>();
                msgService.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.IN_THIS_MODE, CommonResources.RFCorrTypeMismatch);
                // The last accepted port is restored and base.FirstChange is skipped, so the
                // rejected value does not travel on to dependent nodes.
                rfCorrPortObj.Value = rfCorrPortObj.PreviousValue;
            }
            else
                base.FirstChange();
        }
    }
}
