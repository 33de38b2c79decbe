/*
 * Computes the source stop frequency from the analyzer's center and span. The edge used is center
 * + span/2, or center − span/2 when reverse sweep is on. That edge is passed to
 * EscUtils.CalcSourceFreq with the numerator, the denominator and the enabled offset.
 * SourceStartFreqDepInfo uses the opposite edges in each case, so that under reverse sweep the
 * source stop sits at the analyzer's low edge.
 */
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Common.DR;
using Keysight.SA.Data;
using System;
using PnameSA.Agilent.SA.ApplicationNames;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// DependencyInfo for SourceStopFreq
    /// </summary>
    public class SourceStopFreqDepInfo : SourceParamsBaseDepInfo
    {
        static private string[] _sups = { "FreqNumeratorDepInfo", "FreqDenominatorDepInfo", "SourceFreqOffsetDepInfo", "SourceFreqOffsetStateDepInfo",
                                            "ReverseSweepStateDepInfo", "StartUIDepInfo", "StopUIDepInfo", "CFUIDepInfo","FreqOffsetDepInfo","SpanDepInfo","EscTrackingEnabledDepInfo"};

        private IFrequencyParameter _centerFreq;
        private IFrequencyParameter _span;

        /// <summary>
        /// SourceStopFreqDepInfo constructor
        /// </summary>
        /// <param name="info"></param>
        public SourceStopFreqDepInfo(IDataDictionary info) : base(info["SourceStopFrequency"], info, _sups)
        {
            _centerFreq = info.SafeGet<IFrequencyParameter>("Center Frequency");
            _span = info.SafeGet<IFrequencyParameter>("Span");
        }

        /// <summary>
        /// Adjust
        /// </summary>
        public override void Adjust()
        {
            base.Adjust();

            double center, freq;
            // Example: center 1000 MHz and span 200 MHz give 1100 MHz normally and 900 MHz
            // reversed.
            if (_reverseSweepState.Value)
            {
                center = _centerFreq.Value - _span.Value / 2;
            }
            else
            {
                center = _centerFreq.Value + _span.Value / 2;
            }

            // The offset only counts when its state flag is on; otherwise 0 is passed.
            double freqOffset = 0;
            if (_sourceFreqOffsetState.Value)
            {
                freqOffset = _sourceFreqOffset.Value;
            }

            freq = EscUtils.CalcSourceFreq(center, _freqNumerator.Value, _freqDenominator.Value, freqOffset);
            _externalObj.Value = freq;
        }
    }
}
