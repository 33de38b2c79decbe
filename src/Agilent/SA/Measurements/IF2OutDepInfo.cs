/*
 * Governs the IF2 output switch. It is enabled only when three things hold: the IF2 hardware
 * exists, the measurement configuration supports aux wideband, and either the IF path mode is
 * IF_WIDE or the information bandwidth exceeds the WBDIF maximum. Otherwise the switch is forced
 * off and disabled, with a reason message. When IF2 is on, first change clears the aux IF and
 * external IF outputs so only one IF output stays active. Both first change and adjust publish a
 * no-results status bit. Nothing runs unless this measurement is active.
 */
using Agilent.SA.Application;
using Agilent.SA.Application.ResourceCatalog.files.Common;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Common.DR;
using Keysight.SA.Data;
using Xsa.Measurement.Core;

namespace Agilent.SA.Measurements
{
    public class IF2OutDepInfo : DataObjDepInfo
    {
        /// <summary>
        /// This is the disabled reason shown when the feature is licensed but the path or bandwidth
        /// does not allow IF2.
        /// </summary>
        private const string IF2OutNotAvailableWithCurrentPath = "IF2 Out not available with current path";
        private static readonly string OptionNotAvailable = ApplicationResourceHelper.GetMessage(CommonResources.HARDWARE_OPTION_MISSING);

        // added more SA-1318 [BEGIN]
        protected static readonly string[] _superiors = { "IFPathModeDepInfo", typeof(ModeMeasSwitchEventDepInfo).Name, "InfoBwPreviewSettingDepInfo", "SampleRatePreviewSettingDepInfo" };
        // added more SA-1318 [END]

        private IEnumParameter<AuxIFOutMode> _auxIfOut;
        private IBooleanParameter _extIfOut;
        private IBooleanParameter _if2Out;
        private IEnumParameter _ifPathMode;
        private IFrequencyParameter _infoBw;
        private IFrequencyParameter _maxInfoBandwidthWbdif;
        private IBooleanParameter _externalDifReady;
        private INoResultsStatusBitsManager _noResultsStatusBitsManager;
        private IMeasurement _meas;
        private bool _supportIF2Out;

        public IF2OutDepInfo(Agilent.SA.InstInterfaces.IDataDictionary data, IMeasurement meas, INoResultsStatusBitsManager noResultsMgr)
            : base(data.SafeGet<IBooleanParameter>("IF2Out"), data, _superiors)
        {
            this._meas = meas;

            // SA-4523
            MeasConfig config = (MeasConfig)data["MeasConfig"];
            // Without a MeasConfig, or when SupportAuxWB is false, _supportIF2Out stays false and
            // the switch is always forced disabled.
            if (config != null)
            {
                if (config.SupportAuxWB)
                {
                    _supportIF2Out = true;
                }
            }

            AssertUtil.DebugAssert(GetType().Name, _meas != null, "measurement must not be null!");
            this._noResultsStatusBitsManager = noResultsMgr;
            AssertUtil.DebugAssert(GetType().Name, _noResultsStatusBitsManager != null, "'No results' status bits manager must not be null!");
            this._if2Out = _externalObj as IBooleanParameter; 
            this._auxIfOut = data.SafeGet<IEnumParameter<AuxIFOutMode>>("Aux IF Out");
            this._extIfOut = data.SafeGet<IBooleanParameter>("ExtIFOut");
            // SafeGetIfExists may leave these null; CheckValidIFPathSelected repeats the lookup on
            // each run until they are found.
            this._infoBw = data.SafeGetIfExists<IFrequencyParameter>("IQCommon_InfoBw");
            this._maxInfoBandwidthWbdif = data.SafeGetIfExists<IFrequencyParameter>("MaxInfoBandwidthWBDIF");
            this._externalDifReady = data.SafeGet<IBooleanParameter>("ExternalDifReady");
            // The IF path mode is looked up only here. If it is absent, it stays null and only the
            // bandwidth test can enable IF2.
            this._ifPathMode = _meas.DataDictionary.SafeGetIfExists<IEnumParameter>("IFPathMode");
        }

        public override void FirstChange()
        {
            if (!ModeMeasSwitchEventDepInfo.IsThisMeasActive(_meas))
            {
                return;
            }

            // This runs before the exclusivity step, so an IF2 switch forced off here does not
            // clear the other outputs.
            CheckValidIFPathSelected();

            if (_if2Out.Value)
            {
                if (_auxIfOut.Value != AuxIFOutMode.OFF || _extIfOut.Value == true)
                {
                    _auxIfOut.Value = AuxIFOutMode.OFF;
                    _extIfOut.Value = false;
                }
            }

            UpdateStatusBitAndWarningMessage();
        }

        public override void Adjust()
        {
            if (!ModeMeasSwitchEventDepInfo.IsThisMeasActive(_meas))
            {
                return;
            }

            CheckValidIFPathSelected();

            UpdateStatusBitAndWarningMessage();

            // Need to visit this dependency everytime to make sure action on the resource lock takes place
            Visited = false;
        }

        /// <summary>
        /// Disable parameter when it doesn't match the IF path.
        /// </summary>
        private void CheckValidIFPathSelected()
        {
            // Missing hardware or missing aux wideband support disables the switch before any
            // bandwidth lookup.
            if (!IoUtils.IF2OutHwIsAvailable || _supportIF2Out==false)
            {
                ForceDisabled();
                return;
            }

            // The following two objects could be null. We don't know the order of data enablement
            if (this._infoBw == null)
            {
                this._infoBw = this._meas.DataDictionary.SafeGetIfExists<IFrequencyParameter>("IQCommon_InfoBw");
            }

            if (this._maxInfoBandwidthWbdif == null)
            {
                this._maxInfoBandwidthWbdif = this._meas.DataDictionary.SafeGetIfExists<IFrequencyParameter>("MaxInfoBandwidthWBDIF");
            }

            bool exceededWbdifBW = false;

            // If either bandwidth is still missing, the test counts as not exceeded. Example: an
            // info bandwidth of 250 MHz against a 160 MHz maximum sets it true.
            if (this._infoBw != null && this._maxInfoBandwidthWbdif != null)
            {
                exceededWbdifBW = this._infoBw.Value > this._maxInfoBandwidthWbdif.Value;
            }

            if (IoUtils.IF2OutIsAvailable && _supportIF2Out)
            {
                // IF_WIDE mode or excess bandwidth alone is enough to enable the switch.
                if (((this._ifPathMode != null) && (this._ifPathMode.Value.Equals(IFPathMode.IF_WIDE))) || exceededWbdifBW)
                {
                    // The default enable state is raised only for a licensed feature; Enabled is
                    // turned on in this branch either way.
                    if (LicenseUtil.IsFeatureLicensed("IF2Out") && _supportIF2Out && !_if2Out.DefaultEnableState)
                    {
                        _if2Out.DefaultEnableState = true;
                    }
                    if (!_if2Out.Enabled)
                    {
                        _if2Out.Enabled = true;
                    }
                }
                else
                {
                    ForceDisabled();
                }
            }
            else
            {
                ForceDisabled();
            }
        }

        private void ForceDisabled()
        {
            // The value is turned off before the switch is disabled. A licensed feature gets the
            // path message. An unlicensed one also loses its default enable state and gets the
            // missing-option message.
            if (_if2Out.Value)
            {
                _if2Out.Value = false;
            }
            if (_if2Out.Enabled)
            {
                _if2Out.Enabled = false;
            }
            if (LicenseUtil.IsFeatureLicensed("IF2Out"))
            {
                if (_if2Out.DisabledErrorMessage != IF2OutNotAvailableWithCurrentPath)
                {
                    _if2Out.DisabledErrorMessage = IF2OutNotAvailableWithCurrentPath;
                }
            }
            else
            {
                if (_if2Out.DefaultEnableState)
                {
                    _if2Out.DefaultEnableState = false;
                }
                if (_if2Out.DisabledErrorMessage != OptionNotAvailable)
                {
                    _if2Out.DisabledErrorMessage = OptionNotAvailable;
                }
            }
        }

        private void UpdateStatusBitAndWarningMessage()
        {
            // The bit is set while IF2 is on and ExternalDifReady is false; every other
            // combination clears it.
            _noResultsStatusBitsManager.SetAndPublishMeasInvalidIF2OutOnStatus((_if2Out.Value && !_externalDifReady.Value), false);
        }
    }
}
