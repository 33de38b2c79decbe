/*
 * Keeps the external-mixer parameters in the data dictionary consistent with each other. Each
 * class wraps one named parameter, passes the base class a list of superior parameter names, and
 * overrides FirstChange, Adjust or both. FirstChange checks or reverts the wrapped value itself.
 * Adjust chooses what to do by testing which entry type is the resolver's Instigator. All classes
 * share the dictionary's parameters. For example, MixerBandDepInfo tests for HarmonicDepInfo,
 * LoDoublerDepInfo and UsbExternalMixerDepInfo, and ExtMixFreqLimitDepInfo tests for
 * InputPortDepInfo. Several FirstChange methods post an error and restore PreviousValue while the
 * USB mixer-ready flag is true.
 */
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    public class MixerBandDepInfo : DataObjDepInfo
    {
        #region Properties
        /// <summary>
        /// These names match the parameters wrapped by HarmonicDepInfo, LoDoublerDepInfo,
        /// UsbExternalMixerDepInfo and HarmonicTableTypeDepInfo, which are the instigators that
        /// Adjust tests for.
        /// </summary>
        private static string[] _superiors = new string[] { "Harmonic", "LoDoubler", "External Mixer Ready", "HarmonicTableType" };
        #endregion

        private IEnumParameter _mixerBand;
        private IIntParameter _harmonic;
        private IBooleanParameter _loDoubler;
        private IBooleanParameter _usbExtMixReady;
        private IEnumParameter _extMixUsbModel;
        private IEnumParameter _harmonicTableType;
        private IBooleanParameter _allowCustomMixer;
        public MixerBandDepInfo(IDataDictionary dict) : base(dict.SafeGet<IParameter>("ExtMixBand"), dict, _superiors, "ExtMixBand")
        {
            // This is a direct cast, so it throws InvalidCastException if "ExtMixBand" is not an
            // enum parameter.
            _mixerBand = (IEnumParameter)this._externalObj;
            _harmonic = dict.SafeGet<IIntParameter>("Harmonic");
            _loDoubler = dict.SafeGet<IBooleanParameter>("LoDoubler");
            _usbExtMixReady = dict.SafeGet<IBooleanParameter>("External Mixer Ready");
            _extMixUsbModel = dict.SafeGet<IEnumParameter>("ExtMixUSBModel");
            _harmonicTableType = dict.SafeGet<IEnumParameter>("HarmonicTableType");
            _allowCustomMixer = dict.SafeGet<IBooleanParameter>("AllowCustomMixer");
        }

        public override void FirstChange()
        {
            // SaveRecallType is recomputed from the ready flag on every call, before any branch
            // can change or revert the band.
            _mixerBand.SaveRecallType = ExtMixUtil.SetSaveRecallType(_usbExtMixReady.Value);
            // While a USB mixer is ready, only selections whose text contains "USB" are accepted.
            // An accepted value is then replaced by the band that matches the connected model; for
            // example, picking USB_K_Band_B with a W-band model ends as USB_W_Band_B. Any other
            // value posts an error and is reverted.
            if (_usbExtMixReady.Value == true)
            {
                string s = _mixerBand.Value.ToString();
                if (s.Contains("USB"))
                {
                    SetMixerBandToUSB();
                }
                else
                {
                    ExtMixUtil.PostErrorMsg_MixerPresetsNotAvailable(true);
                    _mixerBand.Value = _mixerBand.PreviousValue;
                }
            }
            else if (_mixerBand.Value.Equals(ExtMixSelection.UsbMixer))
            {
                SetMixerBandToUSB();
            }
            else if (_mixerBand.Value.Equals(ExtMixSelection.Custom))
            {
                // Custom is kept only when AllowCustomMixer is true; otherwise the previous band
                // is restored.
                if (!_allowCustomMixer.Value)
                {
                    _mixerBand.Value = _mixerBand.PreviousValue;
                }
            }
            else
            {
                // Every other band only sets the harmonic table type. The listed standard and
                // waveguide bands select LO sweeping. SA bands, USB bands and any unlisted value
                // fall through to RF sweeping.
                switch ((Agilent.SA.Types.ExtMixSelection)(int)_mixerBand.Value)
                {
                    case ExtMixSelection.User:
                    case ExtMixSelection.K_Band:
                    case ExtMixSelection.Ka_Band:
                    case ExtMixSelection.Q_Band:
                    case ExtMixSelection.U_Band:
                    case ExtMixSelection.V_Band:
                    case ExtMixSelection.E_Band:
                    case ExtMixSelection.W_Band:
                    case ExtMixSelection.F_Band:
                    case ExtMixSelection.D_Band:
                    case ExtMixSelection.G_Band:
                    case ExtMixSelection.Y_Band:
                    case ExtMixSelection.J_Band:
                    case ExtMixSelection.H_Band:
                    case ExtMixSelection._26P5_40_GHz:
                    case ExtMixSelection._40_60_GHz:
                    case ExtMixSelection._50_75_GHz:
                    case ExtMixSelection._60_90_GHz:
                    case ExtMixSelection._75_110_GHz:
                    case ExtMixSelection._90_140_GHz:
                    case ExtMixSelection._140_220_GHz:
                    case ExtMixSelection._220_325_GHz:
                    case ExtMixSelection.UserBands260:
                        _harmonicTableType.Value = HarmonicTableType.LO_Sweeping;
                        break;
                    case ExtMixSelection.SA_Band_1_B:
                    case ExtMixSelection.SA_Band_0_B:
                    case ExtMixSelection.SA_Band_2_B:
                    case ExtMixSelection.SA_Band_3_B:
                    case ExtMixSelection.SA_Band_4_B:
                    case ExtMixSelection.SA_Band_5_B:
                    case ExtMixSelection.SA_Band_6_B:
                    case ExtMixSelection.SA_Band_7_B:
                    case ExtMixSelection.SA_Band_8_B:
                    case ExtMixSelection.SA_Band_9_B:
                    case ExtMixSelection.SA_Band_10_B:
                    case ExtMixSelection.SA_Band_11_B:
                    case ExtMixSelection.SA_Band_12_B:
                    case ExtMixSelection.SA_Band_13_B:
                        _harmonicTableType.Value = HarmonicTableType.RF_Sweeping;
                        break;
                    // These USB labels share the default branch, so listing them does not change
                    // the result.
                    case ExtMixSelection.USB_10MHz_to_13p5GHz_B:
                    case ExtMixSelection.USB_K_Band_B:
                    case ExtMixSelection.USB_Ka_Band_B:
                    case ExtMixSelection.USB_V_Band_B:
                    case ExtMixSelection.USB_J_Band_B:
                    case ExtMixSelection.USB_E_Band_B:
                    case ExtMixSelection.USB_W_Band_B:
                    case ExtMixSelection.USB_D_Band_B:
                    case ExtMixSelection.USB_Y_Band_B:
                    case ExtMixSelection.USB_G_Band_B:
                    default:
                        _harmonicTableType.Value = HarmonicTableType.RF_Sweeping;
                        break;
                }
            }
        }

        /// <summary>
        /// Adjust reacts to changes in the superiors. As in FirstChange, SaveRecallType is
        /// refreshed first.
        /// </summary>
        public override void Adjust()
        {
            _mixerBand.SaveRecallType = ExtMixUtil.SetSaveRecallType(_usbExtMixReady.Value);
            // A harmonic, LO-doubler or table-type change from the resolver moves the band to
            // Custom.
            if (_dependencyResolver.Instigator is HarmonicDepInfo
                || _dependencyResolver.Instigator is LoDoublerDepInfo
                || _dependencyResolver.Instigator is HarmonicTableTypeDepInfo)
            {
                _mixerBand.Value = ExtMixSelection.Custom;
            }
            else if (_dependencyResolver.Instigator is UsbExternalMixerDepInfo
                     && _usbExtMixReady.Value == true)
            {
                SetMixerBandToUSB();
            }
        }

        /// <summary>
        /// Maps the ExtMixUSBModel value to the matching USB_*_B selection. The switch has no
        /// default, so a model not listed here leaves the band unchanged.
        /// </summary>
        protected virtual void SetMixerBandToUSB()
        {
            switch ((ExtMixUSBBands)(int)_extMixUsbModel.Value)
            {
                case ExtMixUSBBands.Model10MHzTo13p5GHz:
                    _mixerBand.Value = ExtMixSelection.USB_10MHz_to_13p5GHz_B;
                    break;
                case ExtMixUSBBands.K_Band:
                    _mixerBand.Value = ExtMixSelection.USB_K_Band_B;
                    break;
                case ExtMixUSBBands.Ka_Band:
                    _mixerBand.Value = ExtMixSelection.USB_Ka_Band_B;
                    break;
                case ExtMixUSBBands.V_Band:
                    _mixerBand.Value = ExtMixSelection.USB_V_Band_B;
                    break;
                case ExtMixUSBBands.J_Band:
                    _mixerBand.Value = ExtMixSelection.USB_J_Band_B;
                    break;
                case ExtMixUSBBands.E_Band:
                    _mixerBand.Value = ExtMixSelection.USB_E_Band_B;
                    break;
                case ExtMixUSBBands.W_Band:
                    _mixerBand.Value = ExtMixSelection.USB_W_Band_B;
                    break;
                case ExtMixUSBBands.D_Band:
                    _mixerBand.Value = ExtMixSelection.USB_D_Band_B;
                    break;
                case ExtMixUSBBands.Y_Band:
                    _mixerBand.Value = ExtMixSelection.USB_Y_Band_B;
                    break;
                case ExtMixUSBBands.G_Band:
                    _mixerBand.Value = ExtMixSelection.USB_G_Band_B;
                    break;
            }
        }
    }

    public class HarmonicDepInfo : DataObjDepInfo
    {
        #region Properties
        /// <summary>
        /// The superior list is empty, so this entry names no parameters it depends on.
        /// </summary>
        private static string[] _superiors = new string[] { };
        #endregion

        private IIntParameter _harmonic;
        private IBooleanParameter _usbExtMixReady;
        private IEnumParameter _harmonicTableType;



        public HarmonicDepInfo(IDataDictionary dict) : base(dict.SafeGet<IParameter>("Harmonic"), dict, _superiors, "Harmonic")
        {
            _harmonic = (IIntParameter)this._externalObj;
            _usbExtMixReady = dict.SafeGet<IBooleanParameter>("External Mixer Ready");
            _harmonicTableType = dict.SafeGet<IEnumParameter>("HarmonicTableType");
        }

        public override void FirstChange()
        {
            // Only one of these three branches applies per call. Zero becomes 1 first. Otherwise,
            // under RF sweeping the value is kept at least 2 inside its limits. For example, with
            // MinValue 1 a value of 2 becomes 3, and an error reports "Min" with "3".
            if (_harmonic.Value == 0)
            {
                _harmonic.Value = 1;
            }
            else if (_harmonic.Value < _harmonic.MinValue + 2 && _harmonicTableType.Value.Equals(HarmonicTableType.RF_Sweeping))
            {
                _harmonic.Value = _harmonic.MinValue + 2;
                ExtMixUtil.PostErrorMsg_HarmonicSwitchingLimit(true, "Min", _harmonic.Value.ToString());
            }
            else if (_harmonic.Value > _harmonic.MaxValue - 2 && _harmonicTableType.Value.Equals(HarmonicTableType.RF_Sweeping))
            {
                _harmonic.Value = _harmonic.MaxValue - 2;
                ExtMixUtil.PostErrorMsg_HarmonicSwitchingLimit(true, "Max", _harmonic.Value.ToString());
            }

            // This check runs after the clamp. With a USB mixer ready, any new harmonic, clamped
            // or not, is reverted to PreviousValue with an error.
            if (_usbExtMixReady.Value == true)
            {
                ExtMixUtil.PostErrorMsg_MixerPresetsNotAvailable(true);
                _harmonic.Value = _harmonic.PreviousValue;
            }
        }
    }

    public class LoDoublerDepInfo : DataObjDepInfo
    {
        #region Properties
        private static string[] _superiors = new string[] { };
        #endregion

        private IBooleanParameter _loDoubler;
        private IBooleanParameter _usbExtMixReady;
        public LoDoublerDepInfo(IDataDictionary dict)
            : base(dict.SafeGet<IBooleanParameter>("LoDoubler"), dict, _superiors, "LoDoubler")
        {
            // The `as` cast leaves _loDoubler null if the parameter is not boolean.
            _loDoubler = this._externalObj as IBooleanParameter;
            _usbExtMixReady = dict.SafeGet<IBooleanParameter>("External Mixer Ready");
        }

        public override void FirstChange()
        {
            // With a USB mixer ready, the doubler cannot be changed: an error is posted and the
            // previous value restored.
            if (_usbExtMixReady.Value == true)
            {
                ExtMixUtil.PostErrorMsg_MixerPresetsNotAvailable(true);
                _loDoubler.Value = _loDoubler.PreviousValue;
            }
        }
    }

    public class UsbExternalMixerDepInfo : DataObjDepInfo
    {
        #region Properties
        private static string[] _superiors = new string[] { };
        #endregion

        /// <summary>
        /// Wraps "External Mixer Ready" with no behaviour of its own. MixerBandDepInfo.Adjust tests
        /// for this type to tell when the ready flag instigated a change.
        /// </summary>
        public UsbExternalMixerDepInfo(IDataDictionary dict)
            : base(dict.SafeGet<IBooleanParameter>("External Mixer Ready"), dict, _superiors, "External Mixer Ready")
        {
        }
    }

    public class UsbExternalMixerConnectDepInfo : DataObjDepInfo
    {
        #region Properties
        private static string[] _superiors = new string[] { };
        #endregion

        private IBooleanParameter _externalMixerConnected;

        public UsbExternalMixerConnectDepInfo(IDataDictionary dict)
            : base(dict.SafeGet<IBooleanParameter>("External Mixer Connected"), dict, _superiors, "External Mixer Connected")
        {
            _externalMixerConnected = this._externalObj as IBooleanParameter;
        }

        public override void FirstChange()
        {
            // On disconnect, ExternalMixerIFPath goes back to its default. The parameter is looked
            // up in _data on each call instead of being cached.
            if (_externalMixerConnected.Value == false)
            {
                IEnumParameter par = _data.SafeGet<IEnumParameter>("ExternalMixerIFPath");
                par.Value = par.DefaultValue;
            }
        }
    }

    public class InputPortDepInfo : DataObjDepInfo
    {
        #region Properties
        /// <summary>
        /// "UsbPreampConnectionDepInfo" is used here as given, alongside the connected-mixer
        /// parameter name.
        /// </summary>
        private static string[] _superiors = new string[] { "External Mixer Connected", "UsbPreampConnectionDepInfo"};
        #endregion

        private IEnumParameter _inputPort;
        private IBooleanParameter _externalMixerConnected;
        private IBooleanParameter _usbPreampConnected;

        public InputPortDepInfo(IDataDictionary dict) : base(dict.SafeGet<IParameter>("Input Port"), dict, _superiors, "Input Port")
        {
            _inputPort = dict.SafeGet<IEnumParameter>("Input Port");
            // This lookup uses the indexer with `as`, so a missing or non-boolean entry leaves
            // null. That is why Adjust null-checks this field; the preamp field is null-checked
            // there too.
            _externalMixerConnected = dict["External Mixer Connected"] as IBooleanParameter;
            _usbPreampConnected = dict.SafeGet<IBooleanParameter>("External Usb Preamp Connected");
        }

        public override void Adjust()
        {
            // base.Adjust runs before the port is forced, so the rules below override whatever it
            // sets.
            base.Adjust();
            // Both rules apply only when an instigator exists. A connected external mixer forces
            // the port to ExternalMixer.
            if (_dependencyResolver.Instigator != null && _externalMixerConnected != null
                  && _externalMixerConnected.Value == true)
            {
                _inputPort.Value = SignalInput.ExternalMixer;
            }
            // A connected USB preamp forces RFInput only when no mixer is connected, so the mixer
            // wins when both are attached.
            if (_dependencyResolver.Instigator != null && _usbPreampConnected != null
                  && _usbPreampConnected.Value == true && (_externalMixerConnected == null || _externalMixerConnected.Value == false))
            {
                _inputPort.Value = SignalInput.RFInput;
            }
        }
    }

    public class ExtMixFreqLimitDepInfo : DataObjDepInfo
    {
        #region Properties
        /// <summary>
        /// These are mainly mixer-setup parameters plus "Input Port", so a change to any of them
        /// can reach Adjust.
        /// </summary>
        private static string[] _superiors = new string[] {
            "ExtMixBand", "Harmonic", "LoDoubler", "ExtMixBias", "ExtMixBiasState",
                    "ExtMixCableIFLoss", "Input Port", "HarmonicTableType", "ExternalMixerIFPath", "ExternalMixerUserIFFreq"
        };
        #endregion

        IEnumParameter _mixerSelection;
        IFrequencyParameter _extMixFreqLimit;
        IEnumParameter _extMixFreqLimitChange;
        IFrequencyParameter _extMixSpan;
        IEnumParameter _inputPort;


        /// <summary>
        /// The name passed to the base is "ExtMixFreqLimitDepInfo", even though the parameter key
        /// is "ExtMixFreqLimits".
        /// </summary>
        public ExtMixFreqLimitDepInfo(IDataDictionary dict)
            : base(dict.SafeGet<IParameter>("ExtMixFreqLimits"),
                   dict,
                   _superiors,
                   "ExtMixFreqLimitDepInfo")
        {
            _extMixFreqLimit = (IFrequencyParameter)ExternalObject;
            _extMixFreqLimitChange = dict.SafeGet<IEnumParameter>("ExtMixFreqLimitChanged");
            _mixerSelection = dict.SafeGet<IEnumParameter>("ExtMixBand");
            _extMixSpan = dict.SafeGet<IFrequencyParameter>("ExtMixSpan");
            _inputPort = dict.SafeGet<IEnumParameter>("Input Port");
        }

        public override void Adjust()
        {
            // Adjust covers five cases. The first is an input-port change onto the external mixer:
            // it flags SW_FreqLimitsChanged and loads the mixer setup into the UI.
            if (_dependencyResolver.Instigator is InputPortDepInfo
                && _inputPort.Value.Equals(SignalInput.ExternalMixer))
            {
                _extMixFreqLimitChange.Value = MixerSetupChange.SW_FreqLimitsChanged;
                ExtMixUtil.LoadNewMixerSetupIntoUI(_data);
            }
            else if (_dependencyResolver.Instigator is InputPortDepInfo
                && !_inputPort.Value.Equals(SignalInput.ExternalMixer))
            {
                _extMixFreqLimitChange.Value = MixerSetupChange.SW_FreqLimitsChanged;
            }
            else if ((_dependencyResolver.Instigator == null) && !_inputPort.Value.Equals(SignalInput.ExternalMixer))
            {
                ExtMixUtil.GetNewUIMixerSetup(_data);
                ExtMixUtil.LoadNewMixerSetupIntoUI(_data);
                _extMixFreqLimitChange.Value = MixerSetupChange.RestoreDefaultFreqLimits;
            }
            else if ((_dependencyResolver.Instigator == null) && _inputPort.Value.Equals(SignalInput.ExternalMixer))
            {
                ExtMixUtil.GetNewUIMixerSetup(_data);
                ExtMixUtil.LoadNewMixerSetupIntoUI(_data);
            }
            else
            {
                // Any other superior instigator rebuilds the setup. A table-type change passes
                // true as the extra argument. In every branch that calls both, GetNewUIMixerSetup
                // runs before LoadNewMixerSetupIntoUI.
                if (_dependencyResolver.Instigator is HarmonicTableTypeDepInfo)
                {
                    ExtMixUtil.GetNewUIMixerSetup(_data, true);
                }
                else
                {
                    ExtMixUtil.GetNewUIMixerSetup(_data);
                }
                ExtMixUtil.LoadNewMixerSetupIntoUI(_data);
                // On the mixer port the flag is No_Action; otherwise it is RangeChange.
                if (_inputPort.Value.Equals(SignalInput.ExternalMixer))
                {
                    _extMixFreqLimitChange.Value = MixerSetupChange.No_Action;
                }
                else
                {
                    _extMixFreqLimitChange.Value = MixerSetupChange.RangeChange;
                }

            }
        }
    }

    public class InputMixerDepInfo : DataObjDepInfo
    {
        #region Properties
        private static string[] _superiors = new string[] { "Input Port"};
        #endregion

        private IEnumParameter _inputMixer;
        private IEnumParameter _inputPort;

        public InputMixerDepInfo(IDataDictionary dict) : base(dict.SafeGet<IParameter>("InputMixer"), dict, _superiors, "InputMixer")
        {
            _inputMixer = (IEnumParameter)this._externalObj;
            _inputPort = dict.SafeGet<IEnumParameter>("Input Port");
        }

        public override void FirstChange()
        {
            // The user's mixer choice drives the port: Mixer selects ExternalMixer, and any other
            // value selects RFInput.
            if (_inputMixer.Value.Equals(InputMixer.Mixer))
            {
                _inputPort.Value = SignalInput.ExternalMixer;
            }
            else
            {
                _inputPort.Value = SignalInput.RFInput;
            }
        }

        /// <summary>
        /// This works in the reverse direction. When the port changes, ExternalMixer maps back to
        /// Mixer and any other port to Baseband, so the two parameters stay in step.
        /// </summary>
        public override void Adjust()
        {
            if (_inputPort.Value.Equals(SignalInput.ExternalMixer))
            {
                _inputMixer.Value = InputMixer.Mixer;
            }
            else
            {
                _inputMixer.Value = InputMixer.Baseband;
            }
        }
    }

    public class ExtMixIFTypeDepInfo : DataObjDepInfo
    {
        #region Properties
        private static string[] _superiors = new string[] { };
        #endregion

        /// <summary>
        /// Registers ExtMixIFType with no superiors and no overrides.
        /// </summary>
        public ExtMixIFTypeDepInfo(IDataDictionary dict) : base(dict.SafeGet<IParameter>("ExtMixIFType"), dict, _superiors, "ExtMixIFType")
        {
        }
    }

    public class ExtMixBiasStateDepInfo : DataObjDepInfo
    {
        #region Properties
        /// <summary>
        /// Listing ExtMixBand as a superior lets a band change reach Adjust, which can switch the
        /// bias off.
        /// </summary>
        private static string[] _superiors = new string[] { "ExtMixBand" };
        #endregion

        IBooleanParameter _extMixerBiasState;
        IEnumParameter _mixerBand;

        public ExtMixBiasStateDepInfo(IDataDictionary dict) : base(dict.SafeGet<IParameter>("ExtMixBiasState"), dict, _superiors, "ExtMixBiasState")
        {
            _extMixerBiasState = this._externalObj as IBooleanParameter;
            _mixerBand = dict.SafeGet<IEnumParameter>("ExtMixBand");
        }

        public override void FirstChange()
        {
            // Bias cannot be switched on with a USB mixer: the value is forced to false and an
            // error is posted.
            if (ExtMixUtil.IsUsbMixer(_data) && _extMixerBiasState.Value == true)
            {
                _extMixerBiasState.Value = false;
                ExtMixUtil.PostErrorMsg_MixerBiasNotAvailable(true);
            }
        }
        /// <summary>
        /// Unlike FirstChange, this clears the bias without posting an error message.
        /// </summary>
        public override void Adjust()
        {
            //turn off bias when not available
            if (ExtMixUtil.IsUsbMixer(_data) && _extMixerBiasState.Value == true)
            {
                _extMixerBiasState.Value = false;
            }
        }
    }
}
