/*
 * Checks the dependency rules that tie corrections, multiport adapters, LISN, external devices,
 * ports and locks to the current measurement, mostly by setting one value through the helpers of
 * CurrentMeasurementTest and reading what the rules did to others. Calls into the correction
 * physics are logged in the static AmpcorPhysicsUtil.Calls list, which the constructor empties;
 * PhysicsCall reads the first call a change made. Restarts starts a run and reports whether a
 * change then aborted it, which is how a rule's restart is seen. Some tests add their own
 * DependencyResolver with one rule, and platform values are set through Platform before the change
 * that reads them.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Agilent.SAPhysics;
using Agilent.SAPhysics.ResourceLock;
using Common.DR;
using Keysight.Ccl.Api.UI;
using Keysight.SA.Data;
using Xunit;

namespace Xsa.Tests
{
    /// <summary>The dependency rules of corrections, adapters and options, as the program's measurement registers them.</summary>
    public class OptionRulesTests : CurrentMeasurementTest
    {
        private readonly MeasurementBase _meas;

        public OptionRulesTests()
        {
            _meas = Current;
            // The call log is static, so entries left by an earlier test would otherwise show up
            // here.
            AmpcorPhysicsUtil.Calls.Clear();
        }

        /// <summary>
        /// True when the change left AbortMeas as the last control event of the running
        /// measurement, that is when a rule restarted it.
        /// </summary>
        private bool Restarts(Action change)
        {
            _meas.InitiateMeasurement();
            change();
            return _meas.LastControlEvent == MeasControlEv.AbortMeas;
        }

        /// <summary>The first call the change makes to the correction physics (each swept measurement has the rules).</summary>
        private static string PhysicsCall(Action change)
        {
            AmpcorPhysicsUtil.Calls.Clear();
            change();
            // Null when the change made no physics call.
            return AmpcorPhysicsUtil.Calls.FirstOrDefault();
        }

        [Fact]
        public void CorrectionsGoToThePhysicsAndTurnCorrectionOn()
        {
            IBooleanParameterArray inPhysics = Get<IBooleanParameterArray>("AmpcorInPhysics");
            IEnumParameterArray interpolation = Get<IEnumParameterArray>("AmpcorFrequencyInterpolation");
            // Setting X on correction 2 loads a new setup and marks the slot in physics.
            Assert.Equal("LoadNewAmpcorSetup 2",
                PhysicsCall(() => Get<IListParameterArray>("AmpcorX")[2].Value = new ListValue(new[] { 1e9, 2e9 })));
            Assert.True(inPhysics[2].Value);
            // Turning the state on reloads only the description and switches the overall AmpcorOn
            // on.
            Assert.Equal("LoadDescOnlyAmpcorSetup 2", PhysicsCall(() => Get<IBooleanParameterArray>("AmpcorState")[2].Value = true));
            Assert.True((bool)Value("AmpcorOn"));
            // A Y change loads only the data.
            Assert.Equal("LoadDataOnlyAmpcorSetup 2",
                PhysicsCall(() => Get<IListParameterArray>("AmpcorY")[2].Value = new ListValue(new[] { 3.0, 4.0 })));
            // Changing the interpolation removes the setup, and changing it again loads it new.
            Assert.Equal("RemoveAmpcorSetup 2", PhysicsCall(() => interpolation[2].Value = EnumLogLin.Lin));
            Assert.False(inPhysics[2].Value);
            Assert.Equal("LoadNewAmpcorSetup 2", PhysicsCall(() => interpolation[2].Value = EnumLogLin.Log));
            // Deleting the correction removes it from the physics.
            Assert.Equal("RemoveAmpcorSetup 2", PhysicsCall(() => Get<IBooleanParameterArray>("AmpcorDelete")[2].Value = true));
            Assert.False(inPhysics[2].Value);

            // AmpcorOn follows the apply switch as well as the states.
            Set("AmpcorApplyCorrections", false);
            Assert.False((bool)Value("AmpcorOn"));
            // AmpcorSelected counts from 1, so opening the table editor on 5 turns on state index
            // 4 and turns applying back on.
            Set("AmpcorSelected", 5);
            Set("AmpcorTableEditorState", true);
            Assert.True((bool)Value("AmpcorApplyCorrections"));
            Assert.True(Get<IBooleanParameterArray>("AmpcorState")[4].Value);
        }

        [Fact]
        public void ACorrectionRestartsTheMeasurementOnlyAtTheInputPort()
        {
            // Both high-power ports are made available so the port values below are allowed.
            Platform("HighPowerRFIOAvailable", true);
            Platform("RFIOHDAvailable", true);
            IEnumParameterArray<RfCorrectionPort> ports = Get<IEnumParameterArray<RfCorrectionPort>>("AmpcorRfPort");
            IListParameterArray y = Get<IListParameterArray>("AmpcorY");
            // Correction 5 is turned on; its data changes restart the run while its port matches
            // the RF input port.
            Get<IBooleanParameterArray>("AmpcorState")[5].Value = true;

            Assert.True(Restarts(() => y[5].Value = new ListValue(new[] { 1.0 })));
            // Moving the correction to RFHD also restarts.
            Assert.True(Restarts(() => ports[5].Value = RfCorrectionPort.RFHD));
            // Once at RFHD, which is not the input port, Y and device changes leave the run alone.
            Assert.False(Restarts(() => y[5].Value = new ListValue(new[] { 2.0 })));
            Assert.False(Restarts(() => Get<IEnumParameterArray>("AmpcorRFIOHDDevice")[5].Value = RfCorrectionRFIODevice.Input));
            Set("RF Input Port", RfInputPort.RFHD);
            // With the input port also at RFHD, a Y change restarts again.
            Assert.True(Restarts(() => y[5].Value = new ListValue(new[] { 3.0 })));

            // RFIO1 is refused for this correction: the port reads RF1 and one error is logged.
            ports[6].Value = RfCorrectionPort.RFIO1;
            Assert.Equal(RfCorrectionPort.RF1, ports[6].Value);
            Assert.Single(Errors());
        }

        [Fact]
        public void AnEditedCorrectionRestartsTheMeasurementOnlyWhileItIsApplied()
        {
            ListValue list = new ListValue(new[] { 1.0 });
            // Correction 3 is off, so editing its X, the group's X or adapter data leaves the run
            // alone.
            Assert.False(Restarts(() => Get<IListParameterArray>("AmpcorX")[3].Value = list));
            Assert.False(Restarts(() => Set("AmpcorGroupRangeCompositeX", list)));
            Assert.False(Restarts(() => Get<IListParameterArray>("MPAdapterAmpcorX")[3].Value = list));
            Get<IBooleanParameterArray>("AmpcorState")[3].Value = true;
            // State on but apply off still leaves Y edits without a restart.
            Set("AmpcorApplyCorrections", false);
            Assert.False(Restarts(() => Get<IListParameterArray>("AmpcorY")[3].Value = list));

            Set("AmpcorApplyCorrections", true);
            // AmpcorY[3] already holds list, so a list of different content is set here.
            Assert.True(Restarts(() => Get<IListParameterArray>("AmpcorY")[3].Value = new ListValue(new[] { 2.0 })));
        }

        [Fact]
        public void TheCorrectionGroupTakesOverFromTheSingleCorrections()
        {
            // The group antenna unit follows the unit set in range 4.
            Get<IEnumParameterArray>("AmpcorGroupRangeAntUnit")[4].Value = AntennaUnit.dBuVm;
            Assert.Equal(AntennaUnit.dBuVm, Value("AmpcorGroupAntennaUnit"));

            // Turning the group on restarts and disables the single corrections' apply switch and
            // states.
            Assert.True(Restarts(() => Set("AmpcorGroupState", true)));
            Assert.False(Get<IParameter>("AmpcorApplyCorrections").Enabled);
            Assert.False(Get<IBooleanParameterArray>("AmpcorState")[0].Enabled);
            Assert.Contains("LoadNewAmpcorGroupSetup", AmpcorPhysicsUtil.Calls);
            // The group occupies physics slot AmpcorDefaultNumber + 16.
            Assert.True(Get<IBooleanParameterArray>("AmpcorInPhysics")[AmpcorPhysicsUtil.AmpcorDefaultNumber + 16].Value);

            Set("AmpcorGroupState", false);
            Assert.True(Get<IParameter>("AmpcorApplyCorrections").Enabled);
        }

        [Fact]
        public void AMeasurementSwitchReloadsTheCorrectionGroupWithTheOthers()
        {
            Set("AmpcorGroupState", true);
            _instrument.Execute(":CONF:LPL");
            // With the adapter test's slot AmpcorDefaultNumber + 1 removed as 17, 32 is the
            // group's slot AmpcorDefaultNumber + 16, removed on the switch and loaded again.
            Assert.Contains("RemoveAmpcorSetup 32", AmpcorPhysicsUtil.Calls);
            Assert.True(Get<IBooleanParameterArray>("AmpcorInPhysics")[AmpcorPhysicsUtil.AmpcorDefaultNumber + 16].Value);
        }

        [Fact]
        public void MultiportAdapterCorrectionsUseTheirOwnPhysicsSlotsAndTableEditor()
        {
            Get<IListParameterArray>("MPAdapterAmpcorX")[1].Value = new ListValue(new[] { 1e9 });
            Assert.True(Get<IBooleanParameterArray>("AmpcorInPhysics")[AmpcorPhysicsUtil.AmpcorDefaultNumber + 1].Value);
            Get<IBooleanParameterArray>("MPAdapterAmpcorDelete")[1].Value = true;
            Assert.Contains("RemoveAmpcorSetup 17", AmpcorPhysicsUtil.Calls);
            Assert.False(Get<IBooleanParameterArray>("AmpcorInPhysics")[AmpcorPhysicsUtil.AmpcorDefaultNumber + 1].Value);

            // MPAdapterAmpcorSelected also counts from 1: opening the editor on 3 turns on state
            // index 2.
            Set("MPAdapterAmpcorSelected", 3);
            Set("MPAdapterAmpcorTableEditorState", true);
            Assert.True(Get<IBooleanParameterArray>("MPAdapterAmpcorState")[2].Value);
            Assert.True((bool)Value("MPAdapterAmpcorOn"));
        }

        [Fact]
        public void TheMultiportAdapterTableEditorTurnsThePeakTableOff()
        {
            // A resolver of its own links the adapter table editor state on the system data to the
            // adapter correction rule, with a peak table value added that starts ON.
            IDataDictionary system = InstrumentServiceProvider.GetService<ISystemDataService>().DataDictionary;
            OnOffParameter peakTable = new OnOffParameter { Value = OnOffValue.ON };
            system.Add("PeakTableOn", peakTable);
            DependencyResolver resolver = new DependencyResolver();
            resolver.Add(new PureSuperiorDepInfo(system, "MPAdapterAmpcorTableEditorState"));
            resolver.Add(new MPAdapterCorrectionStateDepInfo(system));

            Set("MPAdapterAmpcorTableEditorState", true);
            // Opening the adapter table editor turns the peak table off.
            Assert.Equal(OnOffValue.OFF, peakTable.Value);
        }

        [Fact]
        public void TheEmbeddedAdapterGpsOutFollowsTheRfOutputPort()
        {
            // On an embedded adapter, GPS Out follows whether the RF output port is GpsOut.
            Platform("IsEmbeddedMpa", true);
            Set("RF Output Port", RfOutputPort.GpsOut);
            Assert.True((bool)Value("Multiport Adapter GPS Out"));
            Set("RF Output Port", RfOutputPort.NA);
            Assert.False((bool)Value("Multiport Adapter GPS Out"));
        }

        [Fact]
        public void MultiportAdapterIsUsedOnlyWhenLicensedAndItsOutputPortsPackIntoTheBitmask()
        {
            Platform("IsEmbeddedMpa", true);
            Set("RF Output Port", RfOutputPort.GpsOut);
            Set("Multiport Adapter Ready", true);
            // Ready and GpsOut alone do not make the adapter used: with no license it stays off
            // and disabled.
            Assert.False((bool)Value("Multiport Adapter Used"));
            Assert.False(Get<IParameter>("Multiport Adapter Used").Enabled);

            // Each RFIOn switch is bit n of the mask: RFIO3 and RFIO5 give 0x08 + 0x20 = 0x28.
            Set("Multiport Adapter Output Port RFIO3", OnOffValue.ON);
            Set("Multiport Adapter Output Port RFIO5", OnOffValue.ON);
            Assert.Equal(0x28, Value("Multiport Adapter Output Port"));
            // The other way round, 0x81 sets bits 0 and 7, so only RFIO0 and RFIO7 read ON.
            Set("Multiport Adapter Output Port", 0x81);
            Assert.Equal(new[] { true, false, false, false, false, false, false, true },
                Enumerable.Range(0, 8).Select(i => OnOffValue.ON.Equals(Value("Multiport Adapter Output Port RFIO" + i))));
        }

        /// <summary>
        /// Each row gives the LISN type, the three inputs, the expected LISN Data bits 0 to 7, and
        /// whether line, earth and high pass stay enabled; OFF disables all three.
        /// </summary>
        [Theory]
        [InlineData(LISNType.OFF, UserPortLine.P3, LISNPEarthNoOFF.ON, false, "11111000", false, false, false)]
        [InlineData(LISNType.AUX, UserPortLine.P3, LISNPEarthNoOFF.ON, false, "11010000", true, true, false)]
        [InlineData(LISNType.ON, UserPortLine.P2, LISNPEarthNoOFF.OFF, false, "10111000", true, true, false)]
        [InlineData(LISNType.CISPR16P1, UserPortLine.P2, LISNPEarthNoOFF.OFF, true, "10110000", true, false, true)]
        [InlineData(LISNType.CISPR16P1, UserPortLine.P1, LISNPEarthNoOFF.OFF, false, "01111000", true, false, true)]
        public void TheLisnTypeWritesTheTruthTableAndEnablesItsKeys(LISNType type, UserPortLine line, LISNPEarthNoOFF earth,
            bool highPass, string bits, bool lineEnabled, bool earthEnabled, bool highPassEnabled)
        {
            Set("UserPortLine", line);
            Set("LISNPEarth", earth);
            Set("HighPassFilterMode", highPass);
            // Continuous runs are stopped and the run left idle before the type changes.
            _meas.ContinuousMode.Value = false;
            Assert.True(SpinWait.SpinUntil(_meas.IsIdle, 10000));

            Set("LISNType", type);

            // The bits read as one string from LISN Data 0 to 7.
            Assert.Equal(bits, string.Concat(Enumerable.Range(0, 8).Select(i => (bool)Value("LISN Data " + i) ? "1" : "0")));
            Assert.Equal(new[] { lineEnabled, earthEnabled, highPassEnabled },
                new[] { "UserPortLine", "LISNPEarth", "HighPassFilterMode" }.Select(k => Get<IParameter>(k).Enabled));
            // Line P3 is unavailable only for CISPR16P1.
            Assert.Equal(type != LISNType.CISPR16P1, Get<IEnumParameter>("UserPortLine").GetEnumMemberInfo(UserPortLine.P3).Enabled);
            Assert.True((bool)Value("SetupOnly"));
            // Changing the type sets SetupOnly and aborts the measurement.
            Assert.Equal(MeasControlEv.AbortMeas, _meas.LastControlEvent);
        }

        [Fact]
        public void ExternalDigitalIfIsConnectedAndReadyOverUsbOrLan()
        {
            // Connected and ready each hold when either the USB or the LAN device reports it.
            Set("UsbExternalDifConnected", true);
            Set("LanExternalDifReady", true);
            Assert.True((bool)Value("ExternalDifConnected"));
            Assert.True((bool)Value("ExternalDifReady"));
            Set("UsbExternalDifConnected", false);
            // With only LAN ready set, turning USB off clears connected.
            Assert.False((bool)Value("ExternalDifConnected"));
        }

        [Fact]
        public void TheUsbPreampSetsTheAmplitudeReferenceAndItsGain()
        {
            // A connected USB preamp switches the amplitude reference to the preamp output and
            // sets its gain to 10 dB; disconnecting sets the gain back to 0.
            Set("External Usb Preamp Connected", true);
            Assert.Equal(RFCalibrator.PreOutput, Value("Input Aref"));
            Assert.Equal(10.0, Value("UsbPreampGainDb"));
            Set("External Usb Preamp Connected", false);
            Assert.Equal(0.0, Value("UsbPreampGainDb"));
        }

        [Fact]
        public void ARestrictedRadioDeviceKeepsItsAllowedValue()
        {
            DependencyResolver resolver = new DependencyResolver();
            // The rule lets Radio Device hold only DOWNLINK.
            resolver.Add(new GeneralRadioDeviceRestrictDepInfo(_data, "Radio Device", RadioDevice.DOWNLINK));
            Set("Radio Device", RadioDevice.UPLINK);

            Assert.Equal(RadioDevice.DOWNLINK, Value("Radio Device"));
            // The refused value is reported once as error -221.
            Assert.StartsWith("ERROR -221,", Assert.Single(Errors()));
        }

        [Fact]
        public void TheBluetoothDutIsToldWhatTheUserSets()
        {
            DutDtmControl dut = (DutDtmControl)InstrumentServiceProvider.GetService<IDutDtmControl>();
            // The port number is set while the port is off, so it sticks.
            Set("DtmSerialComPortNum", 4);
            // No DUT is attached, so opening the port fails and the state stays off, after one
            // OpenDUT call.
            Set("DtmSerialComPortState", true);
            Assert.False((bool)Value("DtmSerialComPortState"));

            dut.DutAttached = true;
            Set("DtmSerialComPortState", true);
            // The baud rate cannot change while the port is on, so it stays 57600 and an error is
            // logged.
            Set("DtmSerialComPortBaudRate", 9600);
            // The TX test is refused until the DUT answers "Success", with one DutTxTest call each
            // time.
            Set("DtmBtDutTxTestState", true);
            Assert.False((bool)Value("DtmBtDutTxTestState"));
            dut.DutAnswer = "Success";
            Set("DtmBtDutTxTestState", true);
            // The RX test is refused while the TX test is on.
            Set("DtmBtDutRxTestState", true);
            // The custom command is sent to the DUT, and the value then reads back empty.
            Set("DtmBtDutCustomCommand", "01 1E 20");

            Assert.Equal(new[] { "OpenDUT", "OpenDUT", "DutTxTest", "DutTxTest", "SendDutCustomCommand 01 1E 20" }, dut.Calls);
            Assert.Equal(new object[] { 4, 57600, true, true, false, "" }, new[] { "DtmSerialComPortNum", "DtmSerialComPortBaudRate",
                "DtmSerialComPortState", "DtmBtDutTxTestState", "DtmBtDutRxTestState", "DtmBtDutCustomCommand" }.Select(Value));
            Assert.Equal(new[] { "ERROR -221,\"Cannot change when the serial COM port is on\"",
                "ERROR -221,\"Cannot start RX test when TX test state is on\"" }, Errors());
        }

        [Fact]
        public void TheCenterFrequencyKeepsToThePortsBandAndItsLastValue()
        {
            Platform("IsIfioAsRfio", true);
            // RFInput1MaxFreq bounds Rf1, head A1 bounds OnePort10 and head B1 bounds TwoPort13.
            Platform("RFInput1MaxFreq", 18e9);
            Platform("RFOutputHeadA1MaxFreq", 69e9);
            Platform("RFOutputHeadB1MaxFreq", 29e9);
            IFrequencyParameter center = Get<IFrequencyParameter>("Center Frequency");

            Set("RF Input Port", RfInputPort.OnePort10);
            // Each port sets its band and, on first use, a center at its middle: (55 + 69) / 2 =
            // 62 GHz, (25 + 29) / 2 = 27 GHz, (2 + 18) / 2 = 10 GHz.
            Assert.Equal(new[] { 55e9, 69e9, 62e9 }, new[] { center.MinValue, center.MaxValue, center.Value });
            center.Value = 65e9;
            Set("RF Input Port", RfInputPort.TwoPort13);
            Assert.Equal(new[] { 25e9, 29e9, 27e9 }, new[] { center.MinValue, center.MaxValue, center.Value });
            Set("RF Input Port", RfInputPort.Rf1);
            Assert.Equal(new[] { 2e9, 18e9, 10e9 }, new[] { center.MinValue, center.MaxValue, center.Value });
            Set("RF Input Port", RfInputPort.OnePort10);
            // Returning to OnePort10 restores the 65 GHz set there before.
            Assert.Equal(65e9, center.Value);

            // The lower limit of OnePort10 follows head A1's maximum: above 55 GHz it is 55 GHz,
            // above 25 GHz it is 25 GHz, otherwise 2 GHz, so 25e9 gives 2e9 and 55.001e9 gives
            // 55e9.
            foreach (double max in new[] { 25e9, 25.001e9, 55e9, 55.001e9 })
            {
                Platform("RFOutputHeadA1MaxFreq", max);
                // Leaving the port and coming back makes the new maximum take effect.
                Set("RF Input Port", RfInputPort.Rf1);
                Set("RF Input Port", RfInputPort.OnePort10);
                Assert.Equal(max > 55e9 ? 55e9 : max > 25e9 ? 25e9 : 2e9, center.MinValue);
            }
        }

        [Fact]
        public void ImageProtectionLocksItsResourceWhileBypassed()
        {
            PhysicsResourceLockProvider locks =
                (PhysicsResourceLockProvider)InstrumentServiceProvider.GetService<IPhysicsResourceLockProvider>();
            // The image protection choice is enabled only while its state is on.
            Set("ImageProtectState", true);
            Assert.True(Get<IParameter>("ImageProtect").Enabled);
            Set("ImageProtect", SWPreselectionEnum.Bypass);
            // Bypass holds the ImageProtect resource lock; turning the state off disables the
            // choice and frees the lock.
            Assert.True(locks.IsHeld(ResourcesToAcquireEnum.ImageProtect));
            Set("ImageProtectState", false);
            Assert.False(Get<IParameter>("ImageProtect").Enabled);
            Assert.False(locks.IsHeld(ResourcesToAcquireEnum.ImageProtect));
        }

        [Fact]
        public void TheInstrumentLockFiltersScpiAndSetsItsStatusBit()
        {
            ScpiServer server = (ScpiServer)InstrumentServiceProvider.GetService<IScpiServer>();
            MessageService messages = (MessageService)InstrumentServiceProvider.GetService<IMessageService>();
            // Nested counts above zero turn on the SCPI filter and the InstrumentLocked bit; a
            // count of 0 turns both off.
            Set("Instrument Lock Nested Lock Count", 1);
            Set("Instrument Lock Nested Lock Count", 2);
            Assert.True(server.InstrumentLockScpiFilterEnabled);
            Assert.True(messages.IsStatusBitSet(StatusOperationInstrument.InstrumentLocked));
            Set("Instrument Lock Nested Lock Count", 0);
            Assert.False(server.InstrumentLockScpiFilterEnabled);
            Assert.False(messages.IsStatusBitSet(StatusOperationInstrument.InstrumentLocked));
        }

        [Fact]
        public void TheActiveDatabaseCarriesTheInputsFrequencyLimitsToTheMeasurement()
        {
            IFrequencyParameter center = Get<IFrequencyParameter>("Center Frequency");
            Hashtable platform = Get<Hashtable>("PlatformDatabase");
            // External mixer input takes the center limits from the platform's extended mixer
            // range.
            Set("Input Port", SignalInput.ExternalMixer);
            Assert.Equal(new[] { platform["ExtMixExtendMinFreq"], platform["ExtMixExtendMaxFreq"] },
                new object[] { center.MinValue, center.MaxValue });
            // The database switch leaves the resolver not deferring.
            Assert.False(_meas.DependencyResolver.IsDeferResolve);

            Set("Input Port", SignalInput.RF);
            // Back on RF, the limits are the platform's FreqMin and FreqMax.
            Assert.Equal(new[] { platform["FreqMin"], platform["FreqMax"] }, new object[] { center.MinValue, center.MaxValue });
        }
    }
}
