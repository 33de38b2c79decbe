/*
 * Keeps DTM serial-port and DUT test parameters consistent with the DUT control object. Turning
 * the port state on opens the DUT, and turning it off closes it. While the port is on, changes to
 * port number or baud rate are undone by restoring the previous value and posting a
 * settings-conflict error. The TX test state needs the port on and the RX test state off; it runs
 * the TX test through the control object and reads the DUT response parameter afterwards.
 * DtmSerialComPortState gates every class here, and each posts messages from DtmCtrlInfo.
 */
using Keysight.SA.Data;
using Agilent.SA.InstInterfaces;
using Common.DR;
using Agilent.SA.Application;



namespace Agilent.SA.Measurements
{
    public class DtmCtrlInfo
    {
        /// <summary>
        /// Compared against DtmBtDutResponse after a TX test to tell that the DUT gave no answer;
        /// the other constants are messages posted with status SettingsConflict_221.
        /// </summary>
        public const string NO_RESP = "No Response";
        public const string ERR_MSG_SERIAL_OFF = "Cannot communicate with DUT when the serial COM port is off";
        public const string ERR_MSG_SERIAL_ON = "Cannot change when the serial COM port is on";
        public const string ERR_MSG_DUT_NO_RESP = "No response from DUT";
        public const string ERR_MSG_TX_ON = "Cannot start RX test when TX test state is on";
        public const string ERR_MSG_RX_ON = "Cannot start TX test when RX test state is on";
        public const string ERR_MSG_DUT_TEST_ON = "Cannot change when DUT test is in progress";
        public const string ERR_MSG_SERIAL_CLOSE = "Communication failure. Serial COM port is closed";
    }

    #region DtmConst
    public class DtmSComPortStateDepInfo : DataObjDepInfo
    {
        public DtmSComPortStateDepInfo(IDataDictionary data, IDutDtmControl dtmCtrl) :
            base(data.SafeGet<IBooleanParameter>("DtmSerialComPortState"), data)
        {            
            _dtmCtrl = dtmCtrl;
            _scomPortState = data.SafeGet<IBooleanParameter>("DtmSerialComPortState");            
        }

        /// <summary>
        /// The port is opened or closed before the base step runs, unlike the port number and baud
        /// rate classes, which run the base step first.
        /// </summary>
        public override void FirstChange()
        {
            setSComPortState();
            base.FirstChange();
        }

        public override void Adjust()
        {
            setSComPortState();
            base.Adjust();
        }

        private void setSComPortState()
        {
            // A failed OpenDUT sets the state back to false, so the port state only stays on after
            // a successful open. Turning the state off calls CloseDUT every time, even if the port
            // was already closed.
            if (_scomPortState.Value == true)
            {
                if (_dtmCtrl.OpenDUT() != true)
                {
                    _scomPortState.Value = false;    
                    return;
                }
            }
            else
            {
                _dtmCtrl.CloseDUT();
            }
        }

        private IDutDtmControl _dtmCtrl;
        private IBooleanParameter _scomPortState;
    }

    public class DtmSComPortNumDepInfo : DataObjDepInfo
    {
        public DtmSComPortNumDepInfo(IDataDictionary data, IDutDtmControl dtmCtrl) :
            base(data.SafeGet<IIntParameter>("DtmSerialComPortNum"), data)
        {
            _dtmCtrl = dtmCtrl;
            _scomPortNum = data.SafeGet<IIntParameter>("DtmSerialComPortNum");
            _scomState = data.SafeGet<IBooleanParameter>("DtmSerialComPortState");
        }

        public override void FirstChange()
        {
            base.FirstChange();
            SetSComNum();
        }

        public override void Adjust()
        {
            base.Adjust();
            SetSComNum();
        }

        private void SetSComNum()
        {
            // While the port is on, any new port number is replaced by PreviousValue and an error
            // is posted; when the port is off, the new value is kept. Example: with the port on,
            // changing the number from 3 to 5 ends back at 3. This also runs on the first change.
            if (_scomState.Value == true)
            {
                _scomPortNum.Value = _scomPortNum.PreviousValue;              
                _messageService.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.SettingsConflict_221,
                    DtmCtrlInfo.ERR_MSG_SERIAL_ON);
                return;
            }
        }

        private IDutDtmControl _dtmCtrl;
        private IIntParameter _scomPortNum;
        private IBooleanParameter _scomState;
        /// <summary>
        /// Resolved from the service provider when each instance is created.
        /// </summary>
        IMessageService _messageService = InstrumentServiceProvider.GetService<IMessageService>();
    }

    public class DtmSComBaudRateDepInfo : DataObjDepInfo
    {
        public DtmSComBaudRateDepInfo(IDataDictionary data, IDutDtmControl dtmCtrl) :
            base(data.SafeGet<IIntParameter>("DtmSerialComPortBaudRate"), data)
        {
            _dtmCtrl = dtmCtrl;
            _scomPortBaudRate = data.SafeGet<IIntParameter>("DtmSerialComPortBaudRate");
            _scomState = data.SafeGet<IBooleanParameter>("DtmSerialComPortState");

        }

        public override void FirstChange()
        {
            base.FirstChange();
            SetSComBaudRate();
        }

        public override void Adjust()
        {
            base.Adjust();
            SetSComBaudRate();
        }

        private void SetSComBaudRate()
        {
            // Same rule as the port number: with the port on, a baud rate change returns to
            // PreviousValue and the serial-on message is posted.
            if (_scomState.Value == true)
            {
                _scomPortBaudRate.Value = _scomPortBaudRate.PreviousValue;                
                _messageService.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.SettingsConflict_221,
                    DtmCtrlInfo.ERR_MSG_SERIAL_ON);
                return;
            }
        }

        private IDutDtmControl _dtmCtrl;
        private IIntParameter _scomPortBaudRate;
        private IBooleanParameter _scomState;
        IMessageService _messageService = InstrumentServiceProvider.GetService<IMessageService>();
    }
    #endregion

    #region ExprConst
    public class DtmDutTxTestStateDepInfo : DataObjDepInfo
    {
        public DtmDutTxTestStateDepInfo(IDataDictionary data, IDutDtmControl dtmCtrl) :
            base(data.SafeGet<IBooleanParameter>("DtmBtDutTxTestState"), data)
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
            SetDutTxTestState();
        }

        public override void Adjust()
        {
            base.Adjust();
            SetDutTxTestState();
        }

        private void SetDutTxTestState()
        {
            // With the port off, the TX state always reverts, in either direction, after the
            // serial-off error is posted.
            if (_dtmScomState.Value != true)
            {
                _messageService.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.SettingsConflict_221,
                    DtmCtrlInfo.ERR_MSG_SERIAL_OFF);
                _dutTxTestState.Value = _dutTxTestState.PreviousValue;
            }
            else
            {
                if (_dutRxTestState.Value != true)
                {
                    // DutTxTest is called for both on and off requests, as long as the RX test is
                    // off.
                    _dtmCtrl.DutTxTest();
                    // Only a failed switch-on is undone. Previous false, new true and a No
                    // Response reply sets the state back to false, while switching off stays off
                    // whatever the reply.
                    if (_dutResponse.Value == DtmCtrlInfo.NO_RESP && _dutTxTestState.PreviousValue != true)
                    {
                        _dutTxTestState.Value = _dutTxTestState.PreviousValue;
                        return;
                    }
                }
                else
                {
                    // TX and RX tests are exclusive here; with RX on, the TX state reverts before
                    // the RX-on message is posted.
                    _dutTxTestState.Value = _dutTxTestState.PreviousValue;
                    _messageService.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.SettingsConflict_221,
                        DtmCtrlInfo.ERR_MSG_RX_ON);
                }
            }
        }
        private IDutDtmControl _dtmCtrl;
        private IBooleanParameter _dtmScomState;
        private IBooleanParameter _dutTxTestState;
        private IBooleanParameter _dutRxTestState;
        private IStringParameter _dutResponse;
        IMessageService _messageService = InstrumentServiceProvider.GetService<IMessageService>();
    }
    #endregion
}
