namespace Agilent.SA.Application
{
    using Agilent.SA.Instrument.Shared.Utils;
    using Agilent.SA.InstInterfaces;
    using Keysight.SA.Data;

    /// <summary>
    /// When run, does time-alignment and amplitude-balance calibrations on the Q and QBar channels
    /// </summary>
    public class BbiqQProbeCalibrator : BbiqProbeCalibrator
    {
        /// <summary>
        /// Tells the base class (BbiqProbeCalibrator) which probe it is calibrating.
        /// </summary>
        protected override CalPort MainPort => CalPort.QPort;

        /// <summary>
        /// Tells the base class (BbiqProbeCalibrator) which probe is the complement to the one it's calibrating.
        /// </summary>
        protected override CalPort ComplementaryPort => CalPort.QBarPort;

        /// <inheritdoc />
        protected override BbiqProbeCalType CalType { get => BbiqProbeCalType.QProbe; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public BbiqQProbeCalibrator() : base()
        {
        }

        /// <summary>
        /// Filter out calibration events we aren't interested in
        /// </summary>
        /// <param name="calibrationType"></param>
        /// <returns>True if this is a valid Q or QBar cal event.</returns>
        protected override bool IsCompatibleCalEvent(IQCalibrationType calibrationType)
        {
            // Crosstalk is accepted because the Isolation step runs DoCrosstalkCal. Single and
            // DiffPort are both listed because which of them ends the sequence depends on whether
            // the Q probe is differential.
            switch (calibrationType)
            {
                case IQCalibrationType.BbiqCableCal_Crosstalk:
                case IQCalibrationType.BbiqQProbeCal_Single:
                case IQCalibrationType.BbiqQProbeCal_DiffPort:
                    return true;
                default:
                    return false;
            }
        }
    }
}
