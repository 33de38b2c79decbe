/*
 * After any of the listed superior dependencies adjusts, checks the SourceClipMessage flag. If the
 * flag is set, posts a data-out-of-range warning and clears the flag, so one clip produces one
 * warning until something sets the flag again.
 */
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Agilent.SA.Types;
using Keysight.Ccl.Api.UI;
using Common.DR;
using Agilent.SA.Application;
using Agilent.Physics;
using Keysight.Ccl.Api;

namespace Agilent.SA.Measurements
{
    internal class ClipMessageDepInfo : DependencyInfo
    {
        private IBooleanParameter _escClip;
        public ClipMessageDepInfo(IDataDictionary info) : base(_superiors)
        {
            _escClip = info.SafeGet<IBooleanParameter>("SourceClipMessage");
        }

        public override void Adjust()
        {
            base.Adjust();
            // Adjust is the only place the flag is read, so a clip is reported on the next
            // adjustment pass driven by a superior, not when the flag itself is set.
            if (this._escClip.Value == true)
            {
                IMessageService service = InstrumentServiceProvider.GetService<IMessageService>();
                service.PostWarningMsg(ScpiStatusNumber.DataOutOfRange, "Clipped to source max/min");
                // Resetting here keeps later adjustments from repeating the warning for the same
                // clip.
                this._escClip.Value = false;
            }
        }
        private static string[] _superiors = new string[] { "SourceAmplitudeDepInfo", "SourceTriggerTypeDepInfo", "SourceFreqOffsetStateDepInfo",
            "SourceFreqOffsetDepInfo","FreqNumeratorDepInfo", "FreqDenominatorDepInfo", "ReverseSweepStateDepInfo", "AmplitudeOffsetDepInfo","PowerSweepStateDepInfo",
        "PowerRangeDepInfo", "PowerSweepStateAliasDepInfo", "SweepPointsDepInfo"};
    }
}
