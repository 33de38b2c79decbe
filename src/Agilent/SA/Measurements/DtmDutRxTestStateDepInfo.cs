/*
 * Guards the DUT RX test state switch on first change and on each adjustment: the serial COM port
 * must be on and the TX test state off before the DTM control's RX test is called. A refused
 * request posts a settings-conflict error and writes back the parameter's previous value, so the
 * switch does not move.
 */
using Agilent.SA.ApplicationFramework;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Common.DR;

namespace Agilent.SA.Measurements
{
    public class DtmDutRxTestStateDepInfo : DataObjDepInfo
    {
        private IDutDtmControl _dtmCtrl;
        private IBooleanParameter _dtmScomState;
        private IBooleanParameter _dutTxTestState;
        private IBooleanParameter _dutRxTestState;
        private IStringParameter _dutResponse;
        private IMessageService _messageService = InstrumentServiceProvider.GetService<IMessageService>();

        public DtmDutRxTestStateDepInfo(IDataDictionary data, IDutDtmControl dtmCtrl)
            : base(data.SafeGet<IBooleanParameter>("DtmBtDutRxTestState"), data)
        {
            _dtmCtrl = dtmCtrl;
            _dtmScomState = data.SafeGet<IBooleanParameter>("DtmSerialComPortState");
            _dutTxTestState = data.SafeGet<IBooleanParameter>("DtmBtDutTxTestState");
            _dutRxTestState = data.SafeGet<IBooleanParameter>("DtmBtDutRxTestState");
            _dutResponse = data.SafeGet<IStringParameter>("DtmBtDutResponse");
        }

        public override void FirstChange()
        {
            base.FirstChange();
            SetDutRxTestState();
        }

        public override void Adjust()
        {
            base.Adjust();
            SetDutRxTestState();
        }

        private void SetDutRxTestState()
        {
            if (!_dtmScomState.Value)
            {
                _messageService.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.SettingsConflict_221, "Cannot communicate with DUT when the serial COM port is off");
                // Restoring PreviousValue undoes the requested change, and the return skips the
                // test call entirely.
                _dutRxTestState.Value = _dutRxTestState.PreviousValue;
                return;
            }

            // RX and TX tests exclude each other, so RX only runs while TX is off.
            if (!_dutTxTestState.Value)
            {
                // Called with no argument for both switch-on and switch-off requests; its reply is
                // read afterwards from the response parameter.
                _dtmCtrl.DutRxTest();

                // API will return "No Response" if testing fails, and we will need to restore back to previous state.
                if (_dutResponse.Value == "No Response" && !_dutRxTestState.PreviousValue)
                {
                    // Example: previous false, requested true and a reply of "No Response" gives
                    // false again; with previous true, the new false value is kept whatever the
                    // reply.
                    _dutRxTestState.Value = _dutRxTestState.PreviousValue;
                    return;
                }
            }
            else
            {
                _dutRxTestState.Value = _dutRxTestState.PreviousValue;
                _messageService.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.SettingsConflict_221, "Cannot start RX test when TX test state is on");
            }
        }
    }
}
