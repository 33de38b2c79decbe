// Stands in for the baseband I/Q calibration device (IIQCalibrationService in Agilent.SA.InstInterfaces) and its
// probe utilities (Agilent.SA.Instrument.Shared.Utils). There is no I/Q hardware here: each requested calibration
// is performed at once and reported to the subscribed handlers; it fails when its connection is set as bad.
// A successful isolation (crosstalk) calibration keeps its time in the system dictionary's "BBIQ CalTime Isolation".
using System;
using System.Collections.Generic;

using Agilent.SA.InstInterfaces;
using Agilent.SA.Instrument.Shared.Utils;
using Agilent.SA.Utils;
using Keysight.SA.Data;

namespace Agilent.SA.InstInterfaces
{
    public enum IQCalibrationType
    {
        BbiqCableCal_Crosstalk,
        BbiqCableCal_IPort,
        BbiqCableCal_IBar,
        BbiqCableCal_QPort,
        BbiqCableCal_QBarPort,
        BbiqIProbeCal_Single,
        BbiqIProbeCal_DiffPort,
        BbiqQProbeCal_Single,
        BbiqQProbeCal_DiffPort,
    }

    public delegate void IQCalibrationCompleteEventHandler(IQCalibrationType calType, bool succeeded);

    public interface IIQCalibrationService
    {
        void SubscribeToCalCompletionEvents(IQCalibrationCompleteEventHandler handler);
        void UnsubscribeToCalCompletionEvents(IQCalibrationCompleteEventHandler handler);
        void DoCrosstalkCal();
        void DoIPortCableCal();
        void DoIBarPortCableCal();
        void DoQPortCableCal();
        void DoQBarPortCableCal();
        void DoIPortProbeCal();
        void DoIBarPortProbeCal();
        void DoQPortProbeCal();
        void DoQBarPortProbeCal();
    }

    /// <summary>
    /// The I/Q calibration device. A probe calibration reports the main port as the probe's Single step and the
    /// complementary port as its DiffPort step.
    /// </summary>
    public class IQCalibrationService : IIQCalibrationService
    {
        private readonly IDataDictionary _systemData;
        private IQCalibrationCompleteEventHandler _completed;

        public IQCalibrationService(IDataDictionary systemData)
        {
            _systemData = systemData;
            FailingCalibrations = new HashSet<IQCalibrationType>();
            DifferentialProbes = new HashSet<BbiqProbeCalType>();
        }

        /// <summary>The calibrations whose connection is bad: they report failure.</summary>
        public ICollection<IQCalibrationType> FailingCalibrations { get; private set; }

        /// <summary>The probes attached with a differential (two-port) connection.</summary>
        public ICollection<BbiqProbeCalType> DifferentialProbes { get; private set; }

        public void SubscribeToCalCompletionEvents(IQCalibrationCompleteEventHandler handler)
        {
            _completed += handler;
        }

        public void UnsubscribeToCalCompletionEvents(IQCalibrationCompleteEventHandler handler)
        {
            _completed -= handler;
        }

        public void DoCrosstalkCal()
        {
            if (!FailingCalibrations.Contains(IQCalibrationType.BbiqCableCal_Crosstalk))
            {
                double seconds = (DateTime.UtcNow - IoUtils.ConvertCalTime(0).ToUniversalTime()).TotalSeconds;
                _systemData.SafeGet<IDoubleParameter>("BBIQ CalTime Isolation").Value = seconds;
            }
            Perform(IQCalibrationType.BbiqCableCal_Crosstalk);
        }

        public void DoIPortCableCal() { Perform(IQCalibrationType.BbiqCableCal_IPort); }
        public void DoIBarPortCableCal() { Perform(IQCalibrationType.BbiqCableCal_IBar); }
        public void DoQPortCableCal() { Perform(IQCalibrationType.BbiqCableCal_QPort); }
        public void DoQBarPortCableCal() { Perform(IQCalibrationType.BbiqCableCal_QBarPort); }
        public void DoIPortProbeCal() { Perform(IQCalibrationType.BbiqIProbeCal_Single); }
        public void DoIBarPortProbeCal() { Perform(IQCalibrationType.BbiqIProbeCal_DiffPort); }
        public void DoQPortProbeCal() { Perform(IQCalibrationType.BbiqQProbeCal_Single); }
        public void DoQBarPortProbeCal() { Perform(IQCalibrationType.BbiqQProbeCal_DiffPort); }

        /// <summary>Reports the calibration to the subscribed handlers, in the order they subscribed.</summary>
        private void Perform(IQCalibrationType calType)
        {
            IQCalibrationCompleteEventHandler completed = _completed;
            if (completed != null)
            {
                completed(calType, !FailingCalibrations.Contains(calType));
            }
        }
    }
}

namespace Agilent.SA.Instrument.Shared.Utils
{
    public enum BbiqProbeCalType
    {
        IProbe,
        QProbe,
    }

    public static class BbiqCalUtils
    {
        /// <summary>True when the probe is attached to the calibration device with a differential connection.</summary>
        public static bool IsDifferentialProbe(BbiqProbeCalType probe)
        {
            IQCalibrationService device = InstrumentServiceProvider.GetService<IIQCalibrationService>() as IQCalibrationService;
            return device != null && device.DifferentialProbes.Contains(probe);
        }
    }
}
