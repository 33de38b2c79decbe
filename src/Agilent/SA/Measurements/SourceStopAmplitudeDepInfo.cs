/*
 * Source stop amplitude, recomputed on each Adjust as amplitude minus offset, plus the power range
 * only while power sweep is on.
 */
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using PnameSA.Agilent.SA.ApplicationNames;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// DependencyInfo for SourceStopAmplitude
    /// </summary>
    public class SourceStopAmplitudeDepInfo : SourceParamsBaseDepInfo
    {
        static private string[] _sups = {"AmplitudeOffsetDepInfo", "PowerSweepStateDepInfo", "PowerRangeDepInfo", "SourceAmplitudeDepInfo", "EscTrackingEnabledDepInfo"};

        /// <summary>
        /// SourceStopAmplitudeDepInfo constructor
        /// </summary>
        /// <param name="info"></param>
        public SourceStopAmplitudeDepInfo(IDataDictionary info) : base(info["SourceStopAmplitude"], info, _sups)
        {
        }

        /// <summary>
        /// Adjust
        /// </summary>
        public override void Adjust()
        {
            base.Adjust();

            double resultAmplitude = _amplitude.Value - _amplitudeOffset.Value;

            // Example: amplitude 0, offset 2, range 10 gives 8 with power sweep on and -2 with it
            // off. This is the same end amplitude that PowerRangeDepInfo and
            // PowerSweepStateDepInfo test against the limits.
            if (_powerSweepState.Value)
            {
                _externalObj.Value = resultAmplitude + _powerRange.Value;
            }
            else
            {
                _externalObj.Value = resultAmplitude;
            }
        }
    }
}
