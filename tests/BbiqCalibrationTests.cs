/*
 * Runs the Bbiq calibrators one step at a time against the calibration service that the program's
 * setup registers. Each test turns every CalibrationCompleted event into a string and compares the
 * whole sequence. Reports must subscribe before Perform calls PerformCalibration, which repeats
 * until CurrentPort is None or a step limit is reached. The service's DifferentialProbes and
 * FailingCalibrations collections decide which steps run and which fail.
 */
using System.Collections.Generic;
using System.IO;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Instrument.Shared.Utils;
using Keysight.SA.Data;
using Xunit;

namespace Xsa.Tests
{
    public class BbiqCalibrationTests
    {
        private readonly IQCalibrationService _device;

        public BbiqCalibrationTests()
        {
            Xsa.Host.Program.Setup(null, new StringWriter());
            // The cast needs the concrete IQCalibrationService, because the tests reach its
            // DifferentialProbes and FailingCalibrations collections, which the interface is not
            // used for.
            _device = (IQCalibrationService)InstrumentServiceProvider.GetService<IIQCalibrationService>();
        }

        [Fact]
        public void CableCalibrationStepsThroughIsolationAndTheFourPorts()
        {
            BbiqCableCalibrator calibrator = new BbiqCableCalibrator();
            List<string> reports = Reports(calibrator);

            // The limit of 10 is above the five steps expected, and Perform stops early at
            // CalPort.None, so the limit only keeps a stuck calibrator from looping forever.
            Perform(calibrator, 10);

            // Isolation (crosstalk) runs first, then the four ports. Only the last report carries
            // " done", because AllCalsFinished is set on that event alone.
            Assert.Equal(new[] { "BbiqCableCal_Crosstalk", "BbiqCableCal_IPort", "BbiqCableCal_IBar", "BbiqCableCal_QPort",
                "BbiqCableCal_QBarPort done" }, reports);
            Assert.Equal(CalPort.None, calibrator.CurrentPort);
        }

        [Fact]
        public void ProbeCalibrationsDoTheComplementaryPortOnlyForADifferentialProbe()
        {
            _device.DifferentialProbes.Add(BbiqProbeCalType.QProbe);
            BbiqQProbeCalibrator qProbe = new BbiqQProbeCalibrator();
            List<string> qReports = Reports(qProbe);
            Perform(qProbe, 10);

            BbiqIProbeCalibrator iProbe = new BbiqIProbeCalibrator();
            List<string> iReports = Reports(iProbe);
            Perform(iProbe, 10);

            Assert.Equal(new[] { "BbiqCableCal_Crosstalk", "BbiqQProbeCal_Single", "BbiqQProbeCal_DiffPort done" }, qReports);
            Assert.Equal(new[] { "BbiqIProbeCal_Single done" }, iReports);
            Assert.Equal(CalPort.None, iProbe.CurrentPort);
        }

        [Fact]
        public void IsolationIsDueAnHourAfterTheLastOne()
        {
            _device.DoCrosstalkCal();
            IDoubleParameter calTime = InstrumentServiceProvider.GetService<ISystemDataService>()["BBIQ CalTime Isolation"] as IDoubleParameter;

            // The stored isolation time is moved back 3540 (59 minutes), so isolation is not yet
            // due and a new calibrator starts at QPort. Moving it back 120 more makes 3660, past
            // the hour, so the next one starts at Isolation.
            calTime.Value -= 3540;
            Assert.Equal(CalPort.QPort, new BbiqQProbeCalibrator().CurrentPort);
            calTime.Value -= 120;
            Assert.Equal(CalPort.Isolation, new BbiqQProbeCalibrator().CurrentPort);
        }

        [Fact]
        public void AFailedStepIsReportedAndRepeated()
        {
            // While IBar is in the failing set, each attempt reports " failed" and the calibrator
            // stays on IBarPort. The 4 steps give crosstalk, IPort and two failed IBar attempts;
            // once the set is cleared the same port succeeds and the run goes on.
            _device.FailingCalibrations.Add(IQCalibrationType.BbiqCableCal_IBar);
            BbiqCableCalibrator calibrator = new BbiqCableCalibrator();
            List<string> reports = Reports(calibrator);

            Perform(calibrator, 4);
            Assert.Equal(CalPort.IBarPort, calibrator.CurrentPort);
            _device.FailingCalibrations.Clear();
            Perform(calibrator, 10);

            Assert.Equal(new[] { "BbiqCableCal_Crosstalk", "BbiqCableCal_IPort", "BbiqCableCal_IBar failed",
                "BbiqCableCal_IBar failed", "BbiqCableCal_IBar", "BbiqCableCal_QPort", "BbiqCableCal_QBarPort done" }, reports);
        }

        private static List<string> Reports(BbiqCalibrator calibrator)
        {
            List<string> reports = new List<string>();
            calibrator.CalibrationCompleted += (sender, e) =>
                reports.Add(e.FinishedPort + (e.Successful ? "" : " failed") + (e.AllCalsFinished ? " done" : ""));
            return reports;
        }

        private static void Perform(BbiqCalibrator calibrator, int steps)
        {
            for (int i = 0; i < steps && calibrator.CurrentPort != CalPort.None; i++)
            {
                calibrator.PerformCalibration();
            }
        }
    }
}
