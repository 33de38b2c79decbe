/*
 * Validates the source trigger type against instrument capability and keeps the analyzer trigger
 * outputs and sweep trigger consistent with it. FirstChange reverts an unavailable choice to its
 * previous value. When an external trigger is chosen, it drives the matching trigger output to
 * positive and moves the sweep trigger off that same input. Adjust falls back to Bus when the
 * needed output is no longer positive. The static DisableParameterForTG, shared with the other
 * source dependency infos, enables or disables a parameter by source address.
 */
namespace Agilent.SA.Measurements
{
    using Agilent.SA.InstInterfaces;
    using Agilent.SA.Types;
    using global::Common.DR;
    using System;
    using Keysight.SA.Data;
    using System.Collections;
    using Agilent.SA.Application;

    public class SourceTriggerTypeDepInfo : SourceParamsBaseDepInfo
    {
        public SourceTriggerTypeDepInfo(IDataDictionary info)
            : base(info["SourceTriggerType"], info, _sups)
        {
            _trig1Out = info.SafeGet<IEnumParameter>("Trig1Out");
            _trig2Out = info.SafeGet<IEnumParameter>("Trig2Out");
            _sweepTrigType = info.SafeGet<IEnumParameter>("TriggerSource");

            // A missing key gives null from the Hashtable, and the bool unboxing then throws, so
            // construction needs this platform entry.
            Hashtable platformDb = info.SafeGet<Hashtable>("PlatformDatabase");
            _ext2Allowed = (bool)platformDb["External2 Trigger Available"];
        }

        /// <summary>
        /// Superiors are named as strings rather than types: both trigger output handlers and the
        /// address handler.
        /// </summary>
        private static string[] _sups = 
            { 
                "TrigOutDepInfo", 
                "Trig2OutDepInfo", 
                "SourceAddressDepInfo" 
            };

        private IEnumParameter _trig1Out;
        private IEnumParameter _trig2Out;
        private IEnumParameter _sweepTrigType;
        
        private bool _ext2Allowed;

        public override void FirstChange()
        {
            base.FirstChange();

            // Checked before the tracking gate, so Trig 2 is refused on platforms without it even
            // with tracking off. This case posts an error but raises no clip flag.
            if (((ExternalSourceTrigger)_externalObj.Value == ExternalSourceTrigger.ExtTrig2)
                                        && !_ext2Allowed)
            {
                IMessageService ms = InstrumentServiceProvider.GetService<IMessageService>();
                ms.PostErrorMsg(Keysight.Ccl.Api.ScpiStatusNumber.ERROR_EXT2_TRIG_NOT_AVAILABLE, Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.Common_EXT2_TRIG_NOT_AVAILABLE);
                _externalObj.Value = _externalObj.PreviousValue;
            }

            if (_trackingEnabled.Value.Equals(false))
                return;

            // Each rejection restores the previous value, sets the clip flag and returns, skipping
            // the output and sweep-trigger coupling below.
            if ((ExternalSourceTrigger)_trigger.Value == ExternalSourceTrigger.Bus && !_busTriggerCapable.Value)
            {
                _trigger.Value = _trigger.PreviousValue;
                _clipMessage.Value = true;
                return;
            }
            else if
                (
                 ((ExternalSourceTrigger)_trigger.Value == ExternalSourceTrigger.Ext || (ExternalSourceTrigger)_trigger.Value == ExternalSourceTrigger.ExtTrig2) &&
                  !_extTriggerCapable.Value
                )
            {
                _trigger.Value = _trigger.PreviousValue;
                _clipMessage.Value = true;
                return;
            }

            EnumMemberInfo trigSrc = _sweepTrigType.GetEnumMemberInfo(TriggerSource.External);
            EnumMemberInfo trigSrcTrig2 = _sweepTrigType.GetEnumMemberInfo(TriggerSource.ExternalTrig2);
            // Example: choosing Ext while the sweep trigger is External sets Trig1Out to Pos and
            // the sweep trigger to Immediate.
            if ((ExternalSourceTrigger)_trigger.Value == ExternalSourceTrigger.Ext)
            {
                _trig1Out.Value = TrigOutMode.Pos;
                if ((TriggerSource)_sweepTrigType.Value == TriggerSource.External)
                    _sweepTrigType.Value = TriggerSource.Immediate;
            }
            else if ((ExternalSourceTrigger)_trigger.Value == ExternalSourceTrigger.ExtTrig2)
            {
                _trig2Out.Value = TrigOutMode.Pos;

                if ((TriggerSource)_sweepTrigType.Value == TriggerSource.ExternalTrig2)
                    _sweepTrigType.Value = TriggerSource.Immediate;
            }
        }

        public override void Adjust()
        {
            base.Adjust();

            // Only with tracking on: if the Trig 1 or Trig 2 output has moved away from Pos, a
            // source trigger relying on it drops back to Bus.
            if (_trackingEnabled.Value)
            {
                if ((TrigOutMode)_trig1Out.Value != TrigOutMode.Pos
                && (ExternalSourceTrigger)_externalObj.Value == ExternalSourceTrigger.Ext)
                {
                    _externalObj.Value = ExternalSourceTrigger.Bus;
                }

                if ((TrigOutMode)_trig2Out.Value != TrigOutMode.Pos
                && (ExternalSourceTrigger)_externalObj.Value == ExternalSourceTrigger.ExtTrig2)
                {
                    _externalObj.Value = ExternalSourceTrigger.Bus;
                }
            }

            // Applied whether or not tracking is on.
            DisableParameterForTG(_sourceAddress.Value, _externalObj);
        }
        
        /// <summary>
        /// When the address begins with ILB, resets the parameter to its default, disables it and
        /// attaches the resource message; any other address re-enables it. A null address throws on
        /// StartsWith.
        /// </summary>
        public static void DisableParameterForTG(string sourceAddress, IParameter parameter)
        {
            if (sourceAddress.StartsWith("ILB"))
            {
                parameter.Value = parameter.DefaultValue;
                parameter.Enabled = false;
                parameter.DisabledErrorMessage = ApplicationResourceHelper.GetMessage(Agilent.SA.Application.ResourceCatalog.files.Common.CommonResources.Common_TGONLY_SUBFUNCTION);
            }
            else
            {
                parameter.Enabled = true;
            }
        }
    }
}
