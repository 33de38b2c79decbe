/*
 * Reacts to changes of the DUT custom command string, on its first change and on each adjustment,
 * by having the DTM control send the command and then emptying the string. Both paths share one
 * helper that checks the serial COM port state before anything is sent.
 */
using Agilent.SA.ApplicationFramework;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Common.DR;

namespace Agilent.SA.Measurements
{
    public class DtmDutCustomCommandDepInfo : DataObjDepInfo
    {
        private IDutDtmControl _dtmCtrl;
        private IBooleanParameter _dtmScomState;
        private IStringParameter _dtmCustCmd;
        /// <summary>
        /// Fetched once per instance from the service provider when the object is built.
        /// </summary>
        private IMessageService _messageService = InstrumentServiceProvider.GetService<IMessageService>();

        public DtmDutCustomCommandDepInfo(IDataDictionary data, IDutDtmControl dtmCtrl)
            : base(data.SafeGet<IStringParameter>("DtmBtDutCustomCommand"), data)
        {
            _dtmCtrl = dtmCtrl;
            _dtmScomState = data.SafeGet<IBooleanParameter>("DtmSerialComPortState");
            _dtmCustCmd = data.SafeGet<IStringParameter>("DtmBtDutCustomCommand");
        }

        public override void FirstChange()
        {
            base.FirstChange();
            sendDutCustomCommand();
        }

        public override void Adjust()
        {
            base.Adjust();
            sendDutCustomCommand();
        }

        /// <summary>
        /// Send DUT custom command only if DUT COM port is on. Report error if DUT
        /// COM port is off.
        /// </summary>
        private void sendDutCustomCommand()
        {
            if (_dtmScomState.Value)
            {
                _dtmCtrl.SendDutCustomCommand();
                // Only the send path clears the text; with the port off, the entered command stays
                // in the parameter.
                _dtmCustCmd.Value = string.Empty;
            }
            else
            {
                _messageService.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.SettingsConflict_221, "Cannot communicate with DUT when the serial COM port is off");
            }
        }
    }
}
