/*
 * Gives a measurement an abort-and-restart dependency whose only superior type is
 * CorrectionGroupRestartDepInfo, held in a static array.
 */
using Agilent.SA.Application;
using Common.DR;

namespace Agilent.SA.Measurements
{
    public class AmpCorrGroupAbortAndRestartDepInfo : GeneralAbortAndRestartDepInfo
    {
        public AmpCorrGroupAbortAndRestartDepInfo(IMeasurement meas) : base(meas, _superiors) { }

        private static System.Type[] _superiors = new System.Type[] {typeof(CorrectionGroupRestartDepInfo)};
    }
}
