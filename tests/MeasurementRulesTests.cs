/*
 * Checks measurement rules mostly through the library types rather than console commands. A
 * BlockingMeasurement subclass parks its acquisition hook on an event, so a test can hold a run
 * inside Acquisition and call Abort or AbortAndRestart from another thread while watching
 * LastControlEvent, MeasState and the locks. The compress and peak checks call CalcCompPeakMethod
 * on small traces whose results can be worked by hand. The status checks drive the measurement's
 * status bit managers and read the bits back from the message service. Each instrument-based test
 * stops the measurements it used before returning.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.StateMachine;
using Agilent.SA.Types;
using Xsa.Host;
using Xsa.Measurement.Core;
using Xunit;

namespace Xsa.Tests
{
    /// <summary>The rules the measurement jobs rest on: state machine branches, compress and peaks, status bits.</summary>
    public class MeasurementRulesTests
    {
        /// <summary>
        /// A measurement whose acquisition step signals InAcquisition and then waits on Release, so
        /// the caller decides when the acquisition ends; Aborted records the state OnAbort was
        /// given.
        /// </summary>
        private class BlockingMeasurement : MeasurementBase
        {
            public readonly ManualResetEventSlim InAcquisition = new ManualResetEventSlim();
            public readonly ManualResetEventSlim Release = new ManualResetEventSlim();
            public MeasStateMachine.MeasState? Aborted;

            public BlockingMeasurement(IApplication app) : base("Blocking", app, false, new MeasConfig()) { }

            /// <summary>
            /// Exposes the protected state machine so tests can take its MrfLock and read IsIdle.
            /// </summary>
            public MeasStateMachine Machine { get { return StateMachine; } }

            protected override void OnSetup() { }
            protected override void OnProcessResults() { }

            protected override void OnAcquisition()
            {
                InAcquisition.Set();
                // The ten-second bound lets a run that is never released still finish instead of
                // hanging the test run.
                Release.Wait(10000);
            }

            /// <summary>
            /// Records the state the run was in when it was aborted, which the abort test checks
            /// against Acquisition.
            /// </summary>
            protected override void OnAbort(MeasStateMachine.MeasState lastState)
            {
                Aborted = lastState;
            }
        }

        /// <summary>A blocking measurement added to the program's application and started, measuring single.</summary>
        private static BlockingMeasurement StartBlocking(Instrument instrument)
        {
            BlockingMeasurement blocking = new BlockingMeasurement(instrument.Application);
            instrument.Application.AddMeasurement(blocking);
            // Continuous mode is switched off first, so InitiateMeasurement starts a single run.
            instrument.Execute(":INIT:CONT OFF");
            blocking.Start();
            return blocking;
        }

        [Fact]
        public void AbortDuringAcquisitionEndsIdleAfterTheAcquisitionHook()
        {
            Instrument instrument = Program.Setup(null, new StringWriter());
            BlockingMeasurement blocking = StartBlocking(instrument);
            blocking.InitiateMeasurement();
            // Waits until the run is inside OnAcquisition, where it stays until Release is set.
            Assert.True(blocking.InAcquisition.Wait(5000));

            // Abort runs on its own thread because it is expected to block until the acquisition
            // hook returns.
            Thread abort = new Thread(() => blocking.Abort());
            abort.Start();
            Assert.True(SpinWait.SpinUntil(() => blocking.LastControlEvent == MeasControlEv.AbortMeas, 5000));
            // Once the abort event has been seen, the abort thread still being alive after a short
            // pause shows Abort waits for OnAcquisition to return rather than cutting it short.
            Thread.Sleep(100);
            Assert.True(abort.IsAlive);
            // Releasing the hook lets the acquisition return, after which Abort can complete and
            // the machine reach Idle.
            blocking.Release.Set();

            Assert.True(abort.Join(5000));
            Assert.True(SpinWait.SpinUntil(() => blocking.MeasState == "Idle", 5000));
            // OnAbort sees Acquisition as the last state, and the run counts as one aborted
            // acquisition.
            Assert.Equal(MeasStateMachine.MeasState.Acquisition, blocking.Aborted);
            Assert.Equal(1, blocking.AcquisitionsAborted);
            // Both the added measurement and the application's current one are stopped.
            blocking.Stop();
            instrument.Application.CurrentMeasurement.Stop();
        }

        [Fact]
        public void AClonedConfigurationKeepsTheRadioDeviceSupport()
        {
            MeasConfig config = new LogPlotMeasConfig { SupportRadioDeviceBtsMs = true };
            // Cloning through the base type keeps the LogPlotMeasConfig flag.
            Assert.True(((MeasConfig)config.Clone()).SupportRadioDeviceBtsMs);
        }

        [Fact]
        public void ForcedRestartWhileIdleWaitsForTheMeasurementLockBeforeTheStateLock()
        {
            Instrument instrument = Program.Setup(null, new StringWriter());
            BlockingMeasurement blocking = StartBlocking(instrument);
            // Release is set up front, so the acquisition that the restart starts returns at once.
            blocking.Release.Set();
            Thread restart = new Thread(() => blocking.AbortAndRestart(true));

            // Reprocess and a change of the average number hold the measurement lock, then take the state lock.
            lock (blocking.Machine.MrfLock)
            {
                restart.Start();
                // The restart thread has raised AbortMeas and now waits for MrfLock, which this
                // thread holds.
                Assert.True(SpinWait.SpinUntil(() => blocking.LastControlEvent == MeasControlEv.AbortMeas, 5000));
                Thread.Sleep(100);
                // IsIdle is read on another thread; its finishing within two seconds shows the
                // waiting restart is not yet holding a lock the query needs.
                Thread query = new Thread(() => { bool idle = blocking.Machine.IsIdle; });
                query.Start();
                Assert.True(query.Join(2000));
            }

            // Leaving the lock lets the forced restart finish and start a new run, whose
            // acquisition hook has run by the time it is done.
            Assert.True(restart.Join(5000));
            Assert.True(blocking.WaitMeasureDone(5000));
            Assert.True(blocking.InAcquisition.IsSet);
            blocking.Stop();
            instrument.Application.CurrentMeasurement.Stop();
        }

        [Fact]
        public void CompressTypesOnAKnownTrace()
        {
            // Worked values: max 6, min -2, mean 12 / 6 = 2, squares sum to 66, and squared
            // deviations from the mean 2 (-1, 2, -4, 1, -2, 4) sum to 42.
            double[] trace = { 1, 4, -2, 3, 0, 6 };
            Func<CalcDataCompressType, double, double, double, int, double[]> compress =
                (type, offset, length, roffset, rlimit) => CalcCompPeakMethod.ExecCompress(type, offset, length, roffset, rlimit, trace, trace.Length, 1.0, false);

            Assert.Equal(new double[] { 6 }, compress(CalcDataCompressType.Maximum, 0, 0, 0, 0));
            Assert.Equal(new double[] { -2 }, compress(CalcDataCompressType.Minimum, 0, 0, 0, 0));
            Assert.Equal(new double[] { 2 }, compress(CalcDataCompressType.Mean, 0, 0, 0, 0));
            // Block takes length 3 from offset 1: 4, -2, 3.
            Assert.Equal(new double[] { 4, -2, 3 }, compress(CalcDataCompressType.Block, 1, 3, 0, 0));
            // Sample with length 1 and a step of 2 picks indices 0, 2 and 4: 1, -2, 0.
            Assert.Equal(new double[] { 1, -2, 0 }, compress(CalcDataCompressType.Sample, 0, 1, 2, 0));
            // Maximum over blocks of 2 stepped by 2 gives 4 and 3 from [1, 4] and [-2, 3]; the
            // limit of 2 blocks leaves out the third block [0, 6].
            Assert.Equal(new double[] { 4, 3 }, compress(CalcDataCompressType.Maximum, 0, 2, 2, 2));
            Assert.Equal(Math.Sqrt(66.0 / 6), compress(CalcDataCompressType.Rms, 0, 0, 0, 0)[0], 12);
            // SDeviation divides by the count, 6, not by 5.
            Assert.Equal(Math.Sqrt(42.0 / 6), compress(CalcDataCompressType.SDeviation, 0, 0, 0, 0)[0], 12);
            // DMean averages the first two points as powers: 1 and 4 dB become 10^0.1 and 10^0.4,
            // and their mean is taken back to dB.
            Assert.Equal(10 * Math.Log10((Math.Pow(10, 0.1) + Math.Pow(10, 0.4)) / 2), compress(CalcDataCompressType.DMean, 0, 2, 0, 0)[0], 12);
        }

        [Fact]
        public void PeaksNeedTheThresholdAndTheExcursion()
        {
            // Three local maxima stand above -60: -20 at index 1, -35 at index 7 and -47 at index
            // 4, which rises only 3 above its -50 neighbours.
            double[] trace = { -90, -20, -90, -50, -47, -50, -90, -35, -90 };
            Func<double, double, CalcDataPeakType, double[]> peaks =
                (threshold, excursion, sort) => CalcCompPeakMethod.ExecPeaks(threshold, excursion, sort, trace, trace.Length, 1.0, false);

            // Replies start with the peak count, then value and position pairs; amplitude order is
            // highest first, and a rise of exactly 3 passes an excursion of 3. Positions here
            // equal the indices.
            Assert.Equal(new double[] { 3, -20, 1, -35, 7, -47, 4 }, peaks(-60, 3, CalcDataPeakType.Amplitude));
            // An excursion of 15 drops -47; frequency order lists index 1 before 7.
            Assert.Equal(new double[] { 2, -20, 1, -35, 7 }, peaks(-60, 15, CalcDataPeakType.Frequency));
            // A threshold of -30 leaves only -20.
            Assert.Equal(new double[] { 1, -20, 1 }, peaks(-30, 3, CalcDataPeakType.Amplitude));
            // An empty trace answers just a count of zero.
            Assert.Equal(new double[] { 0 }, CalcCompPeakMethod.ExecPeaks(-60, 3, CalcDataPeakType.Amplitude, new double[0], 0, 1.0, false));
        }

        [Fact]
        public void StatusBitsFollowTheManagersAndAliasesShareTheirBaseBit()
        {
            Instrument instrument = Program.Setup(null, new StringWriter());
            SweptMeasurement measurement = (SweptMeasurement)instrument.Application.CurrentMeasurement;
            MessageService messages = (MessageService)InstrumentServiceProvider.GetService<IMessageService>();

            // Both no-result reasons feed the same NoResultAvailable bit, which stays set while
            // either of them is set.
            measurement.NoResultsStatusBits.SetAndPublishMeasInvalidFreqOutOfRangeStatus(true);
            measurement.NoResultsStatusBits.SetAndPublishMeasInvalidIQStatus(true);
            measurement.NoResultsStatusBits.SetAndPublishMeasInvalidFreqOutOfRangeStatus(false);
            Assert.True(messages.IsStatusBitSet(StatusQuestionableIntegrity.NoResultAvailable));
            measurement.NoResultsStatusBits.SetAndPublishMeasInvalidIQStatus(false);
            // Only when the last reason is cleared does the bit go off.
            Assert.False(messages.IsStatusBitSet(StatusQuestionableIntegrity.NoResultAvailable));

            // A bit set with a null message is still published.
            measurement.StatusBits.SetStatusBits(new Dictionary<StatusBit, string> { { StatusQuestionableIntegrity.InputOverload, null } });
            Assert.True(messages.IsStatusBitSet(StatusQuestionableIntegrity.InputOverload));
            // ClearSetStatusBits takes back the bits the measurement set.
            measurement.ClearSetStatusBits();
            Assert.False(messages.IsStatusBitSet(StatusQuestionableIntegrity.InputOverload));
            measurement.Stop();
        }
    }
}
