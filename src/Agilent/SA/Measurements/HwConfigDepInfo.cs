namespace Agilent.SA.Measurements
{
    using System;
    using global::Common.DR;
    using Keysight.SA.Data;

    /// <summary>
    /// Guards the "Digital Bus Out" boolean array. It lists no superior dependencies, and any
    /// element changed while the platform reports no digital bus is put back.
    /// </summary>
    public class DigBusErrDepInfo : ParameterArrayDepInfo
    {
        private IBooleanParameterArray _digBus;

        public DigBusErrDepInfo(Agilent.SA.InstInterfaces.IDataDictionary dict)
            : base(dict.SafeGet<Keysight.SA.Data.IParameterArray>("Digital Bus Out"), dict, _sups)
        {
            // The 'as' cast gives null when the parameter is not a boolean array, and
            // ElementFirstChanged would then fail when it indexes _digBus.
            _digBus = _externalObj as Keysight.SA.Data.IBooleanParameterArray;
            ConnectDataTouchedEvent();
        }

        /// <summary>
        ///  Adjust is called first thing on a change.  It should set up what needs to be true
        ///  NOW.  Things may not be complete,
        ///  so that the boundaries won't be exceeded in the process of setting a parameter
        ///  FirstChange is called after all changes have 'settled out'.  It should be used
        ///  for the real 'dependency' handling
        /// </summary>
        /// <param name="indexThatChanged">array index that changed, or -1 if not an array or unknown</param>
        public override void ElementFirstChanged(int indexThatChanged)
        {
            // if digital bus is not available, then put up error and undo the change.
            System.Collections.Hashtable htData = _data.SafeGet<System.Collections.Hashtable>("PlatformDatabase");
            // Unboxing a missing key (null) or a non-bool value throws, so the platform database
            // must always carry "DigBusAvail".
            bool digBusEnable = (bool)htData["DigBusAvail"];
            if (!digBusEnable)
            {
                Agilent.SA.InstInterfaces.IMessageService messages = Agilent.SA.InstInterfaces.InstrumentServiceProvider.GetService<Agilent.SA.InstInterfaces.IMessageService>();

                messages.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.PARAMETER_SPECIFIED_IS_NOT_SUPPORTED, Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.HardwareNotAvail);

                // Only the changed element is rolled back to its previous value; the other
                // elements keep their settings.
                _digBus[indexThatChanged].Value = _digBus[indexThatChanged].PreviousValue;
            }
        }

        static readonly System.Type[] _sups = new System.Type[] { };
    }

    // dep table item for a parameter
    public class RefOscDepInfo : DataObjDepInfo
    {
        private Keysight.SA.Data.IEnumParameter _refOsc;
        private Keysight.SA.Data.IEnumParameter _timebaseDacMode;

        /// <summary>
        /// The alias item is listed as a superior here.
        /// </summary>
        public RefOscDepInfo(Agilent.SA.InstInterfaces.IDataDictionary data)
            : base(data["Reference Oscillator"], data, new Type[] { typeof(RefOscAliasDepInfo) }
                                                               )
        {
            _refOsc = (Keysight.SA.Data.IEnumParameter)_externalObj;
            // The 'as' cast can leave this null. ForcePulseToUserTimebase reads it only after
            // confirming the oscillator is Pulse.
            _timebaseDacMode = data["Timebase DAC"] as Keysight.SA.Data.IEnumParameter;
        }

        public override void FirstChange()
        {
            // The hardware check runs before the timebase rule so that the rule sees the corrected
            // value. For example, a rejected Pulse is restored to Internal and the timebase is
            // left alone.
            CheckForHwSupport(issueError: true);
            ForcePulseToUserTimebase();
        }

        public override void Adjust()
        {
            // Adjust corrects the value silently, so the error message is posted once, from
            // FirstChange.
            CheckForHwSupport(issueError: false);
        }

        // Pulse oscillator is not available by default, and not selectable
        // Reasons that hardware does not export the only valid ReferenceOscillator enum value of External:
        // (1) instrument has no DACs for the internal oscillator
        // (2) the instrument is IF io architecture
        private void CheckForHwSupport(bool issueError)
        {
            System.Collections.Hashtable htData = _data.SafeGet<System.Collections.Hashtable>("PlatformDatabase");

            var hwChangeError = false;

            if ((Agilent.SA.Types.ReferenceOscillator)_refOsc.Value == Agilent.SA.Types.ReferenceOscillator.Pulse)
            {
                bool pulseAvailable = (bool)htData["PulseRefAvailable"];
                if (!pulseAvailable)
                {
                    // Fallback order is previous value, then default, then Internal. If both the
                    // previous value and the default are Pulse, the result is Internal, so Pulse
                    // never survives without hardware support.
                    Agilent.SA.Types.ReferenceOscillator restoreValue = (Agilent.SA.Types.ReferenceOscillator)_refOsc.PreviousValue;
                    if (restoreValue == Agilent.SA.Types.ReferenceOscillator.Pulse)
                        restoreValue = (Agilent.SA.Types.ReferenceOscillator)_refOsc.DefaultValue;
                    if (restoreValue == Agilent.SA.Types.ReferenceOscillator.Pulse)
                        restoreValue = Agilent.SA.Types.ReferenceOscillator.Internal;
                    _refOsc.Value = restoreValue;
                    hwChangeError = true;
                }
            }

            // This check runs after the Pulse fallback, so it also catches an Internal value that
            // the fallback chose.
            if ((Agilent.SA.Types.ReferenceOscillator)_refOsc.Value == Agilent.SA.Types.ReferenceOscillator.Internal &&
                (bool)htData["IsIfioAsRfio"])
            {
                _refOsc.Value = _refOsc.PreviousValue;
                hwChangeError = true;
            }

            // When only an external reference is allowed, every selection other than
            // ExternalWithPrompt is reverted.
            if (htData != null &&
                (bool)htData["ExternalRefOnly"] &&
                (Agilent.SA.Types.ReferenceOscillator)_refOsc.Value != Agilent.SA.Types.ReferenceOscillator.ExternalWithPrompt)
            {
                _refOsc.Value = _refOsc.PreviousValue;
                hwChangeError = true;
            }

            // HW generated error
            if (hwChangeError & issueError)
            {
                var msgService = Agilent.SA.InstInterfaces.InstrumentServiceProvider.GetService<Agilent.SA.InstInterfaces.IMessageService>();
                msgService.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.PARAMETER_SPECIFIED_NOT_ACCEPTABLE_BECAUSE_OF_CURRENT_STATE_OF_INSTRUMENT,
                               Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.RefOscNotAvailableSuggestIF2AsRF2);
            }
        }

        // Pulse Oscillator must have user timebase
        private void ForcePulseToUserTimebase()
        {
            // Only Align is switched to User; any other timebase mode is kept.
            if ((Agilent.SA.Types.ReferenceOscillator)_refOsc.Value == Agilent.SA.Types.ReferenceOscillator.Pulse
                && (Agilent.SA.Types.AlignTimebaseMode)_timebaseDacMode.Value == Agilent.SA.Types.AlignTimebaseMode.Align)
            {
                _timebaseDacMode.Value = Agilent.SA.Types.AlignTimebaseMode.User;
            }
        }
    }// dep table item

    // dep table item for a parameter
    public class RefOscAliasDepInfo : DataObjDepInfo
    {
        private Keysight.SA.Data.IEnumParameter _refOscAlias;
        private Keysight.SA.Data.IEnumParameter _refOsc;
        private Keysight.SA.Data.IEnumParameter _refOscPhysics;

        /// <summary>
        /// Depends on both the oscillator and the physics items, so the alias is recomputed when
        /// either one changes.
        /// </summary>
        public RefOscAliasDepInfo(Agilent.SA.InstInterfaces.IDataDictionary data)
            : base(data["ReferenceOscillatorAlias"], data, new Type[] { typeof(RefOscDepInfo), typeof(RefOscPhysicsDepInfo) })
        {
            _refOscAlias = (Keysight.SA.Data.IEnumParameter)_externalObj;
            _refOsc = data.SafeGet<Keysight.SA.Data.IEnumParameter>("Reference Oscillator");
            _refOscPhysics = data.SafeGet<Keysight.SA.Data.IEnumParameter>("RefOscillatorPhysics");
        }
        public override void Adjust()
        {
            switch ((Agilent.SA.Types.ReferenceOscillator)_refOsc.Value)
            {
                // the pulse oscillator should have an alias of pulse
                case Agilent.SA.Types.ReferenceOscillator.Pulse:
                    _refOscAlias.Value = Agilent.SA.Types.ReferenceOscAlias.Pulse;
                    break;

                // the external oscillator should have an alias of external
                case Agilent.SA.Types.ReferenceOscillator.External:
                    _refOscAlias.Value = Agilent.SA.Types.ReferenceOscAlias.External;
                    break;

                // the Ext with prompt oscillator should have an alias of ext w/ prompt
                case Agilent.SA.Types.ReferenceOscillator.ExternalWithPrompt:
                    _refOscAlias.Value = Agilent.SA.Types.ReferenceOscAlias.ExternalWithPrompt;
                    break;

                // the internal oscillator can have an alias of 'internal, low noise,
                //  internal high accuracy', or 'internal auto', depending on the 'physics' values
                case Agilent.SA.Types.ReferenceOscillator.Internal:
                    // The alias takes the physics parameter's value, so the two enums must share
                    // values for the internal variants.
                    _refOscAlias.Value = _refOscPhysics.Value;
                    break;

                // An unexpected oscillator value only raises a debug assertion and leaves the
                // alias unchanged.
                default:
                    Agilent.SA.Utils.AssertUtil.DebugAssert("RefOscAliasDepInfo", false,
                        "m_refOsc(" + _refOsc.Value.ToString() + "): out of range");
                    break;
            }

        }
    }// dep table item

    // dep table item for a parameter 
    public class RefOscPhysicsDepInfo : DataObjDepInfo
    {
        public RefOscPhysicsDepInfo(Agilent.SA.InstInterfaces.IDataDictionary data)
            : base(data["RefOscillatorPhysics"], data, new Type[] { })
        {
        }
    }// dep table item

    // dep table item for a parameter
    public class ExtFreqRefDepInfo : DataObjDepInfo
    {
        private Keysight.SA.Data.BooleanParameter _recordedMimoStatus;
        private Keysight.SA.Data.FrequencyParameter _extFreqRef;

        public ExtFreqRefDepInfo(Agilent.SA.InstInterfaces.IDataDictionary data)
            : base(data["Ext. FreqRef"], data, _superior)
        {
            _recordedMimoStatus = _data.SafeGet<Keysight.SA.Data.BooleanParameter>("RecordedMimoStatus");
            _extFreqRef = _data.SafeGet<Keysight.SA.Data.FrequencyParameter>("Ext. FreqRef");
        }

        //this is so that when mimo status changes (after initialization), it will happen at the same time as Ext. FreqRef is forced
        public override void FirstChange()
        {
            // Adjust runs before base.FirstChange so the forced 10 MHz and the MIMO flag are
            // already in place.
            Adjust();
            base.FirstChange();
        }

        public override void Adjust()
        {
            // if recorded mimo status is false and config says setup for 2 slots, then set
            //extfreqref to the appropriate value 10MHz
            if (_recordedMimoStatus.Value == false && Agilent.SA.Utils.XsaConfigUtil.xSAConfig.UseSlotBasedPorts)
            {
                // 10e6 Hz is 10 MHz. The comparison skips a write, and the change it would
                // trigger, when the value already matches.
                if (_extFreqRef.Value != 10e6)
                    _extFreqRef.Value = 10e6;

                // Recording true makes the 10 MHz force happen once per switch into slot-based
                // ports. Later Adjust calls see true and let the user change the reference
                // afterwards.
                _recordedMimoStatus.Value = true;
            }
            // if recorded mimo status is true and config does NOT say setup for 2 slots, then
            // set mimo status to false to reflect the proper configuration
            else if (_recordedMimoStatus.Value == true && Agilent.SA.Utils.XsaConfigUtil.xSAConfig.UseSlotBasedPorts == false)
            {
                // Clearing the flag lets a later return to slot-based ports force 10 MHz again.
                _recordedMimoStatus.Value = false;
            }

        }


        /// <summary>
        /// The MIMO status item is the superior of this one.
        /// </summary>
        private static readonly Type[] _superior = new Type[] { typeof(RecordedMimoStatusDepInfo) };
    }// dep table item

    // dep table item for a parameter
    public class ExtFreqRefLockBWDepInfo : DataObjDepInfo
    {
        public ExtFreqRefLockBWDepInfo(Agilent.SA.InstInterfaces.IDataDictionary data)
            : base(data["ExtFreqRefLockBW"], data, new Type[] { })
        {
        }
    }// dep table item

    // dep table item for low noise path lock
    public class LowNoisePathLockDepInfo : DataObjDepInfo
    {
        public LowNoisePathLockDepInfo(Agilent.SA.InstInterfaces.IDataDictionary dataDictionary)
            : base((IEnumParameter)dataDictionary["LowNoisePathLock"], dataDictionary)
        { }
    }
}
