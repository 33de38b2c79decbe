/*
 * Reacts to the source frequency offset state. When tracking is on and the state is true, the
 * offset is clipped to the source limits with the same start-then-stop rule used for the offset
 * itself. Adjust marks the state true when the change came from SourceFreqOffsetDepInfo.
 * Otherwise, when licensed, it applies the address-based enable rule.
 */
namespace Agilent.SA.Measurements
{
    using Agilent.SA.InstInterfaces;
    using Agilent.SA.Measurements;
    using System;
    using Keysight.SA.Data;
    using Agilent.SA.Application;
    using Agilent.SA.Application.ResourceCatalog.files.Common;


    public class SourceFreqOffsetStateDepInfo : SourceParamsBaseDepInfo
    {
        public SourceFreqOffsetStateDepInfo(IDataDictionary info)
            :base(info["SourceFreqOffsetState"], info, _sups)
        {
            _startFreq = info.SafeGet<IFrequencyParameter>("Start Frequency");
            _stopFreq = info.SafeGet<IFrequencyParameter>("Stop Frequency");
        }

        /// <summary>
        /// Moves the offset to whichever source limit the start point, and then the recomputed stop
        /// point, exceeds, setting the clip flag. The stop check runs last and wins on conflict.
        /// </summary>
        private void ClipSourceFreqOffset()
        {
            double sf1 = EscUtils.CalcSourceFreq(_startFreq.Value, _freqNumerator.Value, _freqDenominator.Value, _sourceFreqOffset.Value);
            double sf2 = EscUtils.CalcSourceFreq(_stopFreq.Value, _freqNumerator.Value, _freqDenominator.Value, _sourceFreqOffset.Value);

            if (sf1 < _escMinFreq.Value)
            {
                _sourceFreqOffset.Value = _escMinFreq.Value - _startFreq.Value * _freqNumerator.Value / _freqDenominator.Value;
                _clipMessage.Value = true;
            }
            else if (sf1 > _escMaxFreq.Value)
            {
                _sourceFreqOffset.Value = _escMaxFreq.Value - _startFreq.Value * _freqNumerator.Value / _freqDenominator.Value;
                _clipMessage.Value = true;
            }

            sf2 = EscUtils.CalcSourceFreq(_stopFreq.Value, _freqNumerator.Value, _freqDenominator.Value, _sourceFreqOffset.Value);
            if (sf2 < _escMinFreq.Value)
            {
                _sourceFreqOffset.Value = _escMinFreq.Value - _stopFreq.Value * _freqNumerator.Value / _freqDenominator.Value;
                _clipMessage.Value = true;
            }
            else if (sf2 > _escMaxFreq.Value)
            {
                _sourceFreqOffset.Value = _escMaxFreq.Value - _stopFreq.Value * _freqNumerator.Value / _freqDenominator.Value;
                _clipMessage.Value = true;
            }
        }

        /// <summary>
        /// Superiors are the offset handler and the address handler, listed as types.
        /// </summary>
        private static Type[] _sups = 
            { 
                typeof(SourceFreqOffsetDepInfo),
                typeof(SourceAddressDepInfo) 
            };

        private IFrequencyParameter _startFreq;
        private IFrequencyParameter _stopFreq;

        public override void FirstChange()
        {
            base.FirstChange();            

            if (_trackingEnabled.Value.Equals(false))
                return;

            // Clips only when the state is true; switching it off leaves the offset value
            // untouched.
            if (_externalObj.Value.Equals(true))
            {
                ClipSourceFreqOffset();                
            }
        }
        public override void Adjust()
        {
            base.Adjust();

            // A change started by the offset handler turns the state on and returns early, so the
            // address-based enable step is skipped.
            if (_dependencyResolver.Instigator is SourceFreqOffsetDepInfo)
            {
                _externalObj.Value = true;
                return;
            }

            // Without the license, the enabled state stays as base.Adjust left it.
            if ((EscUtils.SweptTgLicensed))
            {
                SourceTriggerTypeDepInfo.DisableParameterForTG(_sourceAddress.Value, _externalObj);
                
            }
        }
    }
    
}
