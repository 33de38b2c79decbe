using System;
using Agilent.SA.Application;
using Common.DR;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Controller for the multiport adapter correction on data touched measurement for the abort and restart.
    /// </summary>
    public class MPAdapterAmpCorrAbortAndRestartDepInfo : GeneralAbortAndRestartDepInfo
    {
        /// <summary>
        /// This depends on MPAdapterCorrectionRestartDepInfo, whose flag goes true when a
        /// correction change should restart the measurement.
        /// </summary>
        private static Type[] _superiors = new Type[] { typeof(MPAdapterCorrectionRestartDepInfo) };

        public MPAdapterAmpCorrAbortAndRestartDepInfo(IMeasurement meas) : base(meas, _superiors)
        {
        }
    }
}
