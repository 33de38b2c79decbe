/*
 * Keeps the source frequency offset such that the source frequencies at the analyzer start and
 * stop frequencies stay inside the source control limits. FirstChange runs the shared base work
 * and stops if tracking is off. Otherwise it moves the offset to any violated limit, first for the
 * start frequency and then, after recomputing, for the stop frequency, and sets the clip flag on
 * any change. Adjust applies the address-based enable rule only when EscUtils.SweptTgLicensed is
 * true.
 */
namespace Agilent.SA.Measurements
{
    using Agilent.SA.InstInterfaces;
    using Agilent.SA.Measurements;
    using System;
    using Keysight.SA.Data;
    using Agilent.SA.Application;
    using Agilent.SA.Application.ResourceCatalog.files.Common;

    public class SourceFreqOffsetDepInfo : SourceParamsBaseDepInfo
    {
        public SourceFreqOffsetDepInfo(IDataDictionary info)
            :base(info["SourceFreqOffset"], info, _sups)
        {
            _startFreq = info.SafeGet<IFrequencyParameter>("Start Frequency");
            _stopFreq = info.SafeGet<IFrequencyParameter>("Stop Frequency");

            ConnectDataTouchedEvent();
        }

        private static Type[] _sups = 
            { 
                typeof(SourceAddressDepInfo) 
            };

        #region members

        private IFrequencyParameter _startFreq;
        private IFrequencyParameter _stopFreq;

        #endregion

        public override void FirstChange()
        {
            // always call the base class to set the source params
            // that are independent of TG related parameters.
            base.FirstChange();
            if (_trackingEnabled.Value.Equals(false))
                return;

            // These use the raw offset value; the offset state is not consulted here, unlike in
            // the numerator clip.
            double sf1 = EscUtils.CalcSourceFreq(_startFreq.Value,  _freqNumerator.Value, _freqDenominator.Value, _sourceFreqOffset.Value);
            double sf2 = EscUtils.CalcSourceFreq(_stopFreq.Value, _freqNumerator.Value, _freqDenominator.Value, _sourceFreqOffset.Value);
            
            if (sf1 < _escMinFreq.Value)
            {
                // Solves for the offset that puts the start point exactly on the limit. Example:
                // limit 10 MHz, start 1 MHz, numerator 1 and denominator 1 give an offset of 9
                // MHz.
                _sourceFreqOffset.Value = _escMinFreq.Value - _startFreq.Value * _freqNumerator.Value / _freqDenominator.Value;
                _clipMessage.Value = true;
            }
            else if(sf1 > _escMaxFreq.Value)
            {
                _sourceFreqOffset.Value = _escMaxFreq.Value - _startFreq.Value * _freqNumerator.Value / _freqDenominator.Value;
                _clipMessage.Value = true;
            }

            // Recomputed after any start clip. If both ends cannot fit, the stop clip is applied
            // last and stands.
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

        public override void Adjust()
        {
            base.Adjust();

            // Without the license, the parameter's enabled state is left as base.Adjust left it.
            if (EscUtils.SweptTgLicensed)
            {
                SourceTriggerTypeDepInfo.DisableParameterForTG(_sourceAddress.Value, _externalObj);   
            }
        }
    }
}
