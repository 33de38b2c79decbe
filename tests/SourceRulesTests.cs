/*
 * Drives the current measurement's external source parameters through Set and this[...] and checks
 * the values, enabled states, messages and printed errors that its dependency rules produce. The
 * constructor puts each test's measurement into one non-continuous sweep, and Dispose stops it.
 * Sources are connected through the physics request factory, either by ConnectSources or with
 * AddSources directly. They are then picked by writing their VISA address or scanned for by LAN
 * address. Printed errors are compared as whole lines of the captured output or counted by text.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SAPhysics;
using Keysight.SA.Data;
using Xsa.Host;
using Xunit;

namespace Xsa.Tests
{
    /// <summary>The external source control rules as the program's measurement registers them.</summary>
    public class SourceRulesTests : CurrentMeasurementTest, IDisposable
    {
        /// <summary>
        /// The line printed each time a source setting is pulled back into the source's range;
        /// several tests count how often it appears.
        /// </summary>
        private const string Clipped = "ERROR -222,\"Clipped to source max/min\"";

        public SourceRulesTests()
        {
            // EscUtils keeps the system parameters of the first start of the process: this start's are read anew
            typeof(EscUtils).GetField("_parametersLoaded", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            // Stops continuous sweeping and starts one sweep, so each test begins with
            // InitiateMeas as the last control event, which
            // DisplayFlagsKnobResolutionAndRestartFollowTheSource asserts first.
            _instrument.Execute(":INIT:CONT OFF;:INIT");
        }

        public void Dispose()
        {
            // Stops the current measurement once the test is over.
            Current.Stop();
        }

        private string ListEntry(string key, int index)
        {
            // Reads one slot of a string list parameter; in the source lists slot 0 stays empty
            // and sources sit in slots 1 upward, as
            // DeletingFromAFullListShiftsTheRestAndKeepsTheSelection shows.
            return _data.SafeGet<IStringParameterArray>(key)[index].Value;
        }

        /// <summary>Connects n sources at TCPIP0::192.0.2.i::INSTR (model Mi, serial Si) to the physics stand-in.</summary>
        private static void ConnectSources(int n)
        {
            PhysicsRequestFactory factory = (PhysicsRequestFactory)InstrumentServiceProvider.GetService<IPhysicsRequestFactories>().SAPhysicsRequestFactory;
            // Each source is one comma-separated record of maker, model, serial number, VISA
            // address and type, and records are joined with semicolons; for n = 2 the models are
            // M1 and M2 and the serials S1 and S2.
            factory.AddSources(string.Join(";", Enumerable.Range(1, n).Select(i => "Keysight,M" + i + ",S" + i + "," + Address(i) + ",MXG")));
        }

        private static string Address(int i)
        {
            // Source i gets host number i on one network, so the LAN address scanned for in
            // AScanAddsTheSourceFoundAndSelectsIt is the host part of Address(2).
            return "TCPIP0::192.0.2." + i + "::INSTR";
        }

        [Fact]
        public void AmplitudeAboveTheSourceMaximumIsClippedWithTheClipMessage()
        {
            Set("SourceTrackingEnabled", true);
            Set("SourceAmplitudeOffset", 5.0);
            // With an offset of 5, a requested 20 is more than the source takes and is pulled back
            // to 15; the start amplitude is expected at 10, five below it.
            Set("SourceAmplitude", 20.0);

            Assert.Equal(15.0, this["SourceAmplitude"].Value);
            // The clip is printed once on the output, while SourceClipMessage is expected to stay
            // false.
            Assert.Equal(Clipped, _output.ToString().Trim());
            Assert.Equal(false, this["SourceClipMessage"].Value);
            Assert.Equal(10.0, this["SourceStartAmplitude"].Value);

            // A range of -100 is narrowed to -90 and turns the power sweep on in Ramp mode; the
            // stop amplitude is the start plus the range, 10 + (-90) = -80.
            Set("SourcePowerRange", -100.0);
            Assert.Equal(true, this["SourcePowerSweepState"].Value);
            Assert.Equal(ExternalSourceSweepMode.Ramp, this["SourcePowerSweepStateAlias"].Value);
            Assert.Equal(-90.0, this["SourcePowerRange"].Value);
            Assert.Equal(-80.0, this["SourceStopAmplitude"].Value);
        }

        [Fact]
        public void FrequencySettingsOutsideTheSourceRangeAreClipped()
        {
            // The analyzer sweeps 105 MHz to 305 MHz, and the source follows it as frequency ×
            // numerator / denominator + offset, the rule traced in
            // SourceFrequenciesFollowTheAnalyzerCenterAndSpan.
            Set("Center Frequency", 205e6);
            Set("Span", 200e6);
            // Starts a sweep with the new center and span before tracking is switched on.
            _instrument.Execute(":INIT");
            Set("SourceTrackingEnabled", true);

            // A denominator of 20 is clipped to 10; at 20 the source start would be 105 MHz / 20 =
            // 5.25 MHz.
            Set("SourceFreqMultiDenominator", 20);
            Assert.Equal(10, this["SourceFreqMultiDenominator"].Value);

            // The offset is clipped from -2 MHz to -0.5 MHz, and setting it turns the offset state
            // on.
            Set("SourceFreqOffset", -2e6);
            Assert.Equal(true, this["SourceFreqOffsetState"].Value);
            Assert.Equal(-0.5e6, (double)this["SourceFreqOffset"].Value, 3);

            // A numerator of 1000 ends at 196; with the two clips above that makes three clip
            // errors.
            Set("SourceFreqMultiNumerator", 1000);
            Assert.Equal(196, this["SourceFreqMultiNumerator"].Value);
            Assert.Equal(3, Errors().Count(e => e == Clipped));
        }

        [Fact]
        public void AnOffsetTurnedOnWithBothSourceFrequenciesBelowTheMinimumIsClippedAtTheStart()
        {
            Set("Center Frequency", 205e6);
            Set("Span", 200e6);
            _instrument.Execute(":INIT");
            // Denominator 10 and offset -25 MHz are set while the offset is off and tracking not
            // yet on, so the offset only comes into play when its state is turned on below.
            Set("SourceFreqMultiDenominator", 10);
            Set("SourceFreqOffset", -25e6);
            Set("SourceFreqOffsetState", false);
            Set("SourceTrackingEnabled", true);

            // Turning the offset on clips it to -0.5 MHz: 105 MHz / 10 = 10.5 MHz, minus 0.5 MHz
            // gives the expected source start of 10 MHz.
            Set("SourceFreqOffsetState", true);
            Assert.Equal(-0.5e6, (double)this["SourceFreqOffset"].Value, 3);
            Assert.Equal(10e6, (double)this["SourceStartFrequency"].Value, 3);

            // Writing -25 MHz again while the offset is on is clipped to the same -0.5 MHz.
            Set("SourceFreqOffset", -25e6);
            Assert.Equal(-0.5e6, (double)this["SourceFreqOffset"].Value, 3);

            // With the offset off, a denominator of 100 would put the start at 1.05 MHz, and it is
            // expected back at 10.
            Set("SourceFreqOffsetState", false);
            Set("SourceFreqMultiDenominator", 100);
            Assert.Equal(10, this["SourceFreqMultiDenominator"].Value);
        }

        [Fact]
        public void SettingsTheSourceCannotTakeAreReverted()
        {
            Set("SourceTrackingEnabled", true);
            // Reverse sweep is expected to be refused here;
            // SourceFrequenciesFollowTheAnalyzerCenterAndSpan sets SourceReverseSweepCapable first
            // and then gets it.
            Set("SourceSweepReverseState", true);
            Assert.Equal(false, this["SourceSweepReverseState"].Value);

            // With a range of 5 and an amplitude of 8, turning the power sweep on, by its state or
            // by its Ramp alias, is reverted and the alias reads Step.
            Set("SourcePowerRange", 5.0);
            Set("SourcePowerSweepState", false);
            Set("SourceAmplitude", 8.0);
            Set("SourcePowerSweepState", true);
            Assert.Equal(false, this["SourcePowerSweepState"].Value);
            Set("SourcePowerSweepStateAlias", ExternalSourceSweepMode.Ramp);
            Assert.Equal(ExternalSourceSweepMode.Step, this["SourcePowerSweepStateAlias"].Value);
            Assert.Equal(false, this["SourcePowerSweepState"].Value);
            Assert.Equal(3, Errors().Count(e => e == Clipped));
        }

        [Fact]
        public void AmplitudeStepFollowsTheScaleWhileAuto()
        {
            // While SourceAmplitudeStepAuto is on the step copies the Y scale per division; a
            // hand-set step turns auto off and then ignores scale changes, and turning auto back
            // on picks up the current scale of 1.
            Set("YScalePerDiv", 5.0);
            Assert.Equal(5.0, this["SourceAmplitudeStep"].Value);

            Set("SourceAmplitudeStep", 2.0);
            Assert.Equal(false, this["SourceAmplitudeStepAuto"].Value);
            Set("YScalePerDiv", 1.0);
            Assert.Equal(2.0, this["SourceAmplitudeStep"].Value);

            Set("SourceAmplitudeStepAuto", true);
            Assert.Equal(1.0, this["SourceAmplitudeStep"].Value);
        }

        [Fact]
        public void SourceFrequenciesFollowTheAnalyzerCenterAndSpan()
        {
            // Worked example: the analyzer spans 0.9 GHz to 1.1 GHz, so the source start is 0.9
            // GHz × 2 + 1 MHz = 1.801 GHz and the stop 1.1 GHz × 2 + 1 MHz = 2.201 GHz.
            Set("SourceFreqMultiNumerator", 2);
            Set("SourceFreqOffset", 1e6);
            Set("Center Frequency", 1e9);
            Set("Span", 200e6);

            Assert.Equal(1.801e9, this["SourceStartFrequency"].Value);
            Assert.Equal(2.201e9, this["SourceStopFrequency"].Value);

            // With the source marked capable, reverse sweep is accepted and the start frequency
            // swaps to 2.201 GHz.
            Set("SourceReverseSweepCapable", true);
            Set("SourceSweepReverseState", true);
            Assert.Equal(2.201e9, this["SourceStartFrequency"].Value);
        }

        [Fact]
        public void ExternalTriggerSetsTheTriggerOutputAndFallsBackToBus()
        {
            Set("SourceTrackingEnabled", true);
            // Choosing the external source trigger while the analyzer is on an external trigger
            // sets trigger 1 output to positive and moves the analyzer trigger to Immediate.
            Set("TriggerSource", TriggerSource.External);
            Set("SourceTriggerType", ExternalSourceTrigger.Ext);

            Assert.Equal(TrigOutMode.Pos, this["Trig1Out"].Value);
            Assert.Equal(TriggerSource.Immediate, this["TriggerSource"].Value);

            // Turning the trigger output off makes the source trigger fall back to Bus.
            Set("Trig1Out", TrigOutMode.Off);
            Assert.Equal(ExternalSourceTrigger.Bus, this["SourceTriggerType"].Value);
        }

        [Fact]
        public void AnInternalSourceDisablesTheSettingsItDoesNotHave()
        {
            PhysicsRequestFactory factory = (PhysicsRequestFactory)InstrumentServiceProvider.GetService<IPhysicsRequestFactories>().SAPhysicsRequestFactory;
            // Adds one source of type TrackingGenerator on an internal address, which the rules
            // treat as the internal tracking generator.
            factory.AddSources("Keysight,TG,T1,ILB0::TG::INSTR,TrackingGenerator");
            Set("SourceStateRestore", true);

            // Selecting it disables state restore and forces it off, and the source trigger type
            // gets the message it reports while disabled.
            Set("SourceAddressSCPI", "ILB0::TG::INSTR");
            Assert.Equal("ILB0::TG::INSTR", this["SourceAddress"].Value);
            Assert.False(this["SourceStateRestore"].Enabled);
            Assert.Equal(false, this["SourceStateRestore"].Value);
            Assert.Equal("Not available with the internal tracking generator", this["SourceTriggerType"].DisabledErrorMessage);

            // Selecting order 0, which is no source, makes state restore available again.
            Set("SourceOrderSelected", 0);
            Assert.True(this["SourceStateRestore"].Enabled);
        }

        [Fact]
        public void AScanAddsTheSourceFoundAndSelectsIt()
        {
            // Source 1 is picked by its VISA address; source 2 is then found by a LAN address
            // scan, added as entry 2 and selected, with its maker, model, serial and type copied
            // to the selection and its list entry marked Verified.
            ConnectSources(2);
            Set("SourceAddressSCPI", Address(1));
            Set("SourceLanAddressSCPI", "192.0.2.2");

            Assert.Equal(2, this["SourceCount"].Value);
            Assert.Equal(2, this["SourceOrderSelected"].Value);
            Assert.Equal(Address(2), this["SourceAddress"].Value);
            Assert.Equal(new[] { "Keysight", "M2", "S2", "MXG" },
                new[] { "SrcSlctManufacture", "SrcSlctModel", "SrcSlctSerialNumber", "SourceSlctType" }.Select(k => this[k].Value));
            Assert.Equal(ExternallSourceState.Verified, _data.SafeGet<IEnumParameterArray>("SourceListVerifyState")[2].Value);

            // Selecting entry 1 puts its address back in the SCPI address and its model in the
            // selection.
            Set("SourceOrderSelected", 1);
            Assert.Equal(Address(1), this["SourceAddressSCPI"].Value);
            Assert.Equal("M1", this["SrcSlctModel"].Value);

            // An address with no connected source clears the selection to 0 and empties the SCPI
            // address.
            Set("SourceAddressSCPI", Address(9));
            Assert.Equal(0, this["SourceOrderSelected"].Value);
            Assert.Equal("", this["SourceAddressSCPI"].Value);

            // An octet above 255 is not a valid IP address, so the LAN address reads as all zeros;
            // the output carries the not-found error before the invalid-address error.
            Set("SourceLanAddress", "192.0.2.300");
            Assert.Equal("0.0.0.0", this["SourceLanAddress"].Value);
            Assert.Equal(new[] { "ERROR -310,\"No source found at the LAN address\"", "ERROR -200,\"Invalid IP address\"" },
                _output.ToString().Trim().Split('\n').Trim());
        }

        [Fact]
        public void ASourceAtATcpAddressWithoutAHostHasNoLanAddress()
        {
            PhysicsRequestFactory factory = (PhysicsRequestFactory)InstrumentServiceProvider.GetService<IPhysicsRequestFactories>().SAPhysicsRequestFactory;
            // A TCPIP address with no host part still selects the source but gives no LAN address,
            // which reads as all zeros.
            factory.AddSources("Keysight,M1,S1,TCPIP0::,MXG");
            Set("SourceAddressSCPI", "TCPIP0::");

            Assert.Equal("TCPIP0::", this["SourceAddress"].Value);
            Assert.Equal("0.0.0.0", this["SourceLanAddressSCPI"].Value);
        }

        [Fact]
        public void DeletingFromAFullListShiftsTheRestAndKeepsTheSelection()
        {
            ConnectSources(7);
            // Adding all seven fills slots 1 to 7 after the empty slot 0.
            for (int i = 1; i <= 7; i++)
            {
                Set("SourceAddressSCPI", Address(i));
            }
            // Entry 5 is selected and entry 3 deleted; afterwards entries 4 to 7 move down one
            // slot, slot 7 is cleared, the count drops to 6, the order becomes 2 and the selection
            // moves to slot 4, still on the fifth source's address.
            Set("SourceOrderSelected", 5);
            Set("SourceOrder", 3);

            EscUtils.DeleteSource();

            Assert.Equal(new[] { "", Address(1), Address(2), Address(4), Address(5), Address(6), Address(7), "" },
                Enumerable.Range(0, 8).Select(i => ListEntry("SourceListAddress", i)));
            Assert.Equal("", ListEntry("SourceListModel", 7));
            Assert.Equal(6, this["SourceCount"].Value);
            Assert.Equal(2, this["SourceOrder"].Value);
            Assert.Equal(Address(5), ListEntry("SourceListAddress", (int)this["SourceOrderSelected"].Value));
            Assert.Equal(Address(5), this["SourceAddress"].Value);
        }

        [Fact]
        public void DisplayFlagsKnobResolutionAndRestartFollowTheSource()
        {
            // The constructor's :INIT left InitiateMeas as the last event; changing
            // TGTemperatureGainAndTilt sets SourceRestart and aborts the measurement.
            Assert.Equal(MeasControlEv.InitiateMeas, Current.LastControlEvent);
            Set("TGTemperatureGainAndTilt", false);
            Assert.Equal(true, this["SourceRestart"].Value);
            Assert.Equal(MeasControlEv.AbortMeas, Current.LastControlEvent);

            // With output on, state On shows both the RF and the tracking flags on the bar;
            // switching to Tracking hides the tracking flag.
            Set("SourceOutputOn", true);
            Set("SourceState", SourceMode.On);
            Assert.Equal(true, this["SourceShowRfOnBar"].Value);
            Assert.Equal(true, this["SourceShowTrackOnBar"].Value);
            Set("SourceState", SourceMode.Tracking);
            Assert.Equal(false, this["SourceShowTrackOnBar"].Value);

            // An amplitude resolution of 0.001 gives three fixed decimals and a knob step of 0.001
            // once tracking is on.
            Set("SourceAmplitudeResolution", 0.001);
            Set("SourceTrackingEnabled", true);
            IDoubleParameter amplitude = (IDoubleParameter)this["SourceAmplitude"];
            Assert.Equal("Fixed(3)", amplitude.Accuracy.ToString());
            Assert.Equal(0.001, ((Keysight.Ccl.Api.UI.LinearSequenceProvider)amplitude.RpgProvider).Step);
        }
    }
}
