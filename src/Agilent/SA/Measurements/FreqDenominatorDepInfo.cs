/*
 * Keeps the source frequency multiplier's denominator within range while tracking is enabled.
 * FirstChange maps the analyzer start frequency, then the stop frequency, through
 * EscUtils.CalcSourceFreq with the numerator, the denominator and the offset if it is enabled. If
 * a result falls outside the ESC min or max frequency, it recomputes the denominator and sets the
 * clip message. The stop check runs with whatever denominator the start check left. Adjust passes
 * the source address and this node's object to SourceTriggerTypeDepInfo.DisableParameterForTG.
 */
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using System;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// DependencyInfo for FreqDenominator
    /// </summary>
    public class FreqDenominatorDepInfo : SourceParamsBaseDepInfo
    {
        static private Type[] _sups = { typeof(SourceAddressDepInfo) };

        private IFrequencyParameter _startFreq;
        private IFrequencyParameter _stopFreq;

        /// <summary>
        /// FreqDenominatorDepInfo constructor
        /// </summary>
        /// <param name="info"></param>
        public FreqDenominatorDepInfo(IDataDictionary info)
            : base(info["SourceFreqMultiDenominator"], info, _sups)
        {
            _startFreq = info.SafeGet<IFrequencyParameter>("Start Frequency");
            _stopFreq = info.SafeGet<IFrequencyParameter>("Stop Frequency");
        }

        /// <summary>
        /// FirstChange
        /// </summary>
        public override void FirstChange()
        {
            base.FirstChange();

            if (_trackingEnabled.Value.Equals(false))
            {
                return;
            }
            
            // The offset only counts when its state flag is on; otherwise 0 is passed to every
            // calculation.
            double freqOffset = 0;
            if (_sourceFreqOffsetState.Value)
            {
                freqOffset = _sourceFreqOffset.Value;
            }

            double resultStart = EscUtils.CalcSourceFreq(_startFreq.Value, _freqNumerator.Value, _freqDenominator.Value, freqOffset);
            double resultStop = EscUtils.CalcSourceFreq(_stopFreq.Value, _freqNumerator.Value, _freqDenominator.Value, freqOffset);

            if (resultStart < _escMinFreq.Value)
            {
                // Solves numerator × frequency / (bound − offset) for the denominator, rounding
                // down against the minimum. The int cast then drops the fraction of the rounded
                // double.
                _freqDenominator.Value = (int)Math.Floor(_freqNumerator.Value * _startFreq.Value / (_escMinFreq.Value - freqOffset));
                _clipMessage.Value = true;
            }
            else if (resultStart > _escMaxFreq.Value)
            {
                // Rounds up against the maximum. Example: numerator 1, start 1000 MHz, max 300
                // MHz, offset 0 gives 3.33, and Math.Ceiling makes it 4.
                _freqDenominator.Value = (int)Math.Ceiling(_freqNumerator.Value * _startFreq.Value / (_escMaxFreq.Value - freqOffset));
                _clipMessage.Value = true;
            }

            // Recomputed because the start check may have just changed the denominator, which
            // makes the value computed earlier stale.
            resultStop = EscUtils.CalcSourceFreq(_stopFreq.Value, _freqNumerator.Value, _freqDenominator.Value, freqOffset);
            if (resultStop < _escMinFreq.Value)
            {
                _freqDenominator.Value = (int)Math.Floor(_freqNumerator.Value * _stopFreq.Value / (_escMinFreq.Value - freqOffset));
                _clipMessage.Value = true;
            }
            else if (resultStop > _escMaxFreq.Value)
            {
                _freqDenominator.Value = (int)Math.Ceiling(_freqNumerator.Value * _stopFreq.Value / (_escMaxFreq.Value - freqOffset));
                _clipMessage.Value = true;
            }
        }

        /// <summary>
        /// Adjust
        /// </summary>
        public override void Adjust()
        {
            base.Adjust();
            // Applied on every Adjust, whether or not FirstChange clipped anything.
            SourceTriggerTypeDepInfo.DisableParameterForTG(_sourceAddress.Value, _externalObj);
        }
    }
}
