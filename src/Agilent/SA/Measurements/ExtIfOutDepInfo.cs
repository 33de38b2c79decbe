/*
 * Governs the external IF output switch. The switch is enabled only when the hardware is present
 * and usable and the RF input is on the 50 ohm port; otherwise it is forced off and disabled, with
 * a reason message. On first change, turning the external output on also turns the aux IF and IF2
 * outputs off, keeping the outputs exclusive. Both first change and adjust publish a no-results
 * status bit. Nothing runs unless this measurement is the active one.
 */
using Agilent.SA.Application;
using Agilent.SA.Application.ResourceCatalog.files.Common;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    public class ExtIfOutDepInfo : DataObjDepInfo
    {
        /// <summary>
        /// This is the disabled reason shown when the feature is licensed but the current input
        /// selection rules it out.
        /// </summary>
        private const string ExtIfOutNotAvailableWithCurrentInput = "Ext IF Out not available with current input";
        /// <summary>
        /// This is the disabled reason shown instead when the ExtIfOut feature is not licensed.
        /// </summary>
        private static readonly string OptionNotAvailable = ApplicationResourceHelper.GetMessage(CommonResources.HARDWARE_OPTION_MISSING);

        // SA-1318 [BEGIN]
        protected static readonly string[] _superiors = { typeof(SystemInputPortDepInfo).Name, typeof(SystemRFInputPortDepInfo).Name };
        // SA-1318 [END]

        private IEnumParameter<AuxIFOutMode> _auxIfOut;
        private IBooleanParameter _extIfOut;
        private IEnumParameter<SignalInput> _inputPort;
        private IEnumParameter<RfInputPort> _rfInputPort;
        private INoResultsStatusBitsManager _noResultsStatusBitsManager;
        private IMeasurement _meas;
        private IBooleanParameter _if2Out;
        private IBooleanParameter _externalDifSelected;

        public ExtIfOutDepInfo(Agilent.SA.InstInterfaces.IDataDictionary data, IMeasurement meas, INoResultsStatusBitsManager noResultsMgr)
            : base(data.SafeGet<IBooleanParameter>("ExtIFOut"), data, _superiors)
        {
            this._meas = meas;
            AssertUtil.DebugAssert(GetType().Name, _meas != null, "measurement must not be null!");
            this._noResultsStatusBitsManager = noResultsMgr;
            AssertUtil.DebugAssert(GetType().Name, _noResultsStatusBitsManager != null, "'No results' status bits manager must not be null!");
            this._extIfOut = _externalObj as IBooleanParameter; 
            this._auxIfOut = data.SafeGet<IEnumParameter<AuxIFOutMode>>("Aux IF Out");
            this._inputPort = data.SafeGet<IEnumParameter<SignalInput>>("Input Port");
            this._rfInputPort = data.SafeGet<IEnumParameter<RfInputPort>>("RF Input Port");
            this._if2Out = data.SafeGet<IBooleanParameter>("IF2Out");
            this._externalDifSelected = data.SafeGet<IBooleanParameter>("ExternalDifSelected");
        }

        public override void FirstChange()
        {
            if (!ModeMeasSwitchEventDepInfo.IsThisMeasActive(_meas))
            {
                return;
            }

            // This runs before the exclusivity step, so a switch forced off here cannot go on to
            // turn the other outputs off.
            CheckValidRfInputSelected();

            // Both other outputs are cleared together, even if only one of them was on.
            if (_extIfOut.Value && (_auxIfOut.Value != AuxIFOutMode.OFF || _if2Out.Value == true))
            {
                _auxIfOut.Value = AuxIFOutMode.OFF;
                _if2Out.Value = false;
            }

            UpdateStatusBitAndWarningMessage();
        }

        public override void Adjust()
        {
            if (!ModeMeasSwitchEventDepInfo.IsThisMeasActive(_meas))
            {
                return;
            }

            CheckValidRfInputSelected();

            UpdateStatusBitAndWarningMessage();
        }

        /// <summary>
        /// Disable parameter when it doesn't match RF Input Port or signal input.
        /// </summary>
        private void CheckValidRfInputSelected()
        {
            //Check if the hardware is installed; if not, disable. If yes, the RF input
            //with the 50 Ohm path must be selected, otherwise disable.
            if (!IoUtils.ExtIFOutHwIsAvailable)
            {
                // Without the hardware, the switch is disabled whatever the input selection.
                ForceDisabled();
                return;
            }
            else if (IoUtils.ExtIFOutIsAvailable && _inputPort.Value == SignalInput.RF && _rfInputPort.Value == RfInputPort.RF_50_OHM)
            {
                // The default enable state is raised only for a licensed feature; Enabled is
                // turned on in this branch either way.
                if (LicenseUtil.IsFeatureLicensed("ExtIfOut") && !_extIfOut.DefaultEnableState)
                {
                    _extIfOut.DefaultEnableState = true;
                }
                if (!_extIfOut.Enabled)
                {
                    _extIfOut.Enabled = true;
                }
            }
            else
            {
                // This branch is reached when the hardware exists but is reported unavailable, or
                // when the input is not RF on the 50 ohm port.
                ForceDisabled();
            }
        }

        private void ForceDisabled()
        {
            // The value is turned off before the switch is disabled. A licensed feature gets the
            // input message. An unlicensed one also loses its default enable state and gets the
            // missing-option message. Each property is written only when it differs.
            if (_extIfOut.Value)
            {
                _extIfOut.Value = false;
            }
            if (_extIfOut.Enabled)
            {
                _extIfOut.Enabled = false;
            }
            if (LicenseUtil.IsFeatureLicensed("ExtIfOut"))
            {
                if (_extIfOut.DisabledErrorMessage != ExtIfOutNotAvailableWithCurrentInput)
                {
                    _extIfOut.DisabledErrorMessage = ExtIfOutNotAvailableWithCurrentInput;
                }
            }
            else
            {
                if (_extIfOut.DefaultEnableState)
                {
                    _extIfOut.DefaultEnableState = false;
                }
                if (_extIfOut.DisabledErrorMessage != OptionNotAvailable)
                {
                    _extIfOut.DisabledErrorMessage = OptionNotAvailable;
                }
            }
        }

        private void UpdateStatusBitAndWarningMessage()
        {
            // For example, ExtIFOut true with ExternalDifSelected false sets the bit; every other
            // pair clears it.
            _noResultsStatusBitsManager.SetAndPublishMeasInvalidExtIFOutOnStatus((_extIfOut.Value && !_externalDifSelected.Value), false);
        }
    }
}
