/*
 * Keeps the source frequency multiplier numerator inside the source control frequency limits while
 * source tracking is on. FirstChange first does the shared base handling. It then computes the
 * source frequency at the analyzer start and stop frequencies. If either lies outside
 * SourceControlMin/MaxFrequency, it rewrites the numerator and raises the clip flag. Adjust then
 * enables or disables the numerator by source address, using
 * SourceTriggerTypeDepInfo.DisableParameterForTG.
 */
namespace Agilent.SA.Measurements
{
    using Agilent.SA.InstInterfaces;
    using Agilent.SA.Measurements;
    using System;
    using Keysight.SA.Data;
    using Agilent.SA.Application;
    using Agilent.SA.Application.ResourceCatalog.files.Common;
    
    public class FreqNumeratorDepInfo : SourceParamsBaseDepInfo
    {
        public FreqNumeratorDepInfo(IDataDictionary info)
            :base(info["SourceFreqMultiNumerator"], info, _sups)
        {
            // need to query in the dep constructors b/c the derived class doesn't have the
            // parameter
            _startFreq = (IFrequencyParameter)info["Start Frequency"];
            _stopFreq = (IFrequencyParameter)info["Stop Frequency"];
        }

        /// <summary>
        /// Passed to the base constructor as the single superior, by type.
        /// </summary>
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
            base.FirstChange();

            // With tracking off, nothing beyond the base handling runs.
            if (_trackingEnabled.Value.Equals(false))
                return;

            // the source-sweep start/stop params may not have been updated yet, so there might
            // be a dependency problem.  base silicon doesn't have these parameters because not in
            // a general dependent relationship
            double sfo = _sourceFreqOffsetState.Value ? _sourceFreqOffset.Value : 0;
            // The offset counts only while its state is on. The clip formulas below invert source
            // = frequency × numerator / denominator + offset.
            double sf1 = EscUtils.CalcSourceFreq(_startFreq.Value, _freqNumerator.Value, _freqDenominator.Value, sfo);
            double sf2 = EscUtils.CalcSourceFreq(_stopFreq.Value, _freqNumerator.Value, _freqDenominator.Value, sfo);

            if (sf1 < _escMinFreq.Value)
            {
                // For a positive start frequency, Ceiling keeps the result at or above the minimum
                // and Floor keeps it at or below the maximum. Example: escMax 3 GHz, start 1 GHz,
                // denominator 1, offset 0 and numerator 4 give 4 GHz, so the numerator becomes
                // Floor(3e9 × 1 / 1e9) = 3.
                _freqNumerator.Value = (int)Math.Ceiling((_escMinFreq.Value - sfo) * _freqDenominator.Value / _startFreq.Value);
                _clipMessage.Value = true;
            }
            else if (sf1 > _escMaxFreq.Value)
            {
                _freqNumerator.Value = (int)Math.Floor((_escMaxFreq.Value - sfo) * _freqDenominator.Value / _startFreq.Value);
                _clipMessage.Value = true;
            }

            // Recomputed with the numerator that may have just changed. When both ends clash, the
            // stop-frequency clip runs last and its value stands.
            sf2 = EscUtils.CalcSourceFreq(_stopFreq.Value, _freqNumerator.Value, _freqDenominator.Value, sfo);
            if (sf2 < _escMinFreq.Value)
            {
                _freqNumerator.Value = (int)Math.Ceiling((_escMinFreq.Value - sfo) * _freqDenominator.Value / _stopFreq.Value);
                _clipMessage.Value = true;
            }
            else if (sf2 > _escMaxFreq.Value)
            {
                _freqNumerator.Value = (int)Math.Floor((_escMaxFreq.Value - sfo) * _freqDenominator.Value / _stopFreq.Value);
                _clipMessage.Value = true;
            }
        }

        public override void Adjust()
        {
            base.Adjust();

            // Enables or disables the numerator parameter according to the source address.
            SourceTriggerTypeDepInfo.DisableParameterForTG(_sourceAddress.Value, _externalObj);
        }
    }
}
