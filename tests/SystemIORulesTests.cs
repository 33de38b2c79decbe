/*
 * Sets system input and output parameters of the current measurement and checks what its
 * dependency rules do in answer. The checks cover values forced or reverted, options enabled or
 * disabled with their messages, status bits, advisories, resource locks, measurement aborts and
 * printed errors. Several tests turn platform flags on through Platform partway, so the same
 * setting is tried without and then with the hardware. One test builds its own dictionary and
 * resolver to exercise a single rule. The last two check the SystemInputOutputPropertiesMaster
 * instance that mirrors the settings.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Threading;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.MAC;
using Agilent.SA.Measurements;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Agilent.SAPhysics;
using Agilent.SAPhysics.ResourceLock;
using Common.DR;
using Keysight.SA.Data;
using Xunit;

namespace Xsa.Tests
{
    /// <summary>The dependency rules of system inputs and outputs as the program registers them.</summary>
    public class SystemIORulesTests : CurrentMeasurementTest
    {
        [Fact]
        public void AnalogOutAutoPicksTheModeAndTheConflictFollowsTheSupportTable()
        {
            // Marking LogVideo as conflicting and needing a warning in the support table makes
            // choosing it clear auto, set the conflict flag and set the questionable integrity
            // status bit.
            MessageService messages = (MessageService)InstrumentServiceProvider.GetService<IMessageService>();
            MeasEnumSupportTable<AnalogOutMode> table = (MeasEnumSupportTable<AnalogOutMode>)_data["AnalogOutSupported"];
            table[AnalogOutMode.LogVideo].ConflictExists = true;
            table[AnalogOutMode.LogVideo].RequiresWarning = true;

            Set("Analog Out", AnalogOutMode.LogVideo);
            Assert.False((bool)Value("Analog Out Auto"));
            Assert.True((bool)Value("Analog Out Conflict"));
            Assert.True(messages.IsStatusBitSet(StatusQuestionableIntegrity.AnalogOutSettingsConflict));

            // Back on auto the mode becomes Off, and the flag and the bit are cleared.
            Set("Analog Out Auto", true);
            Assert.Equal(AnalogOutMode.Off, Value("Analog Out"));
            Assert.False((bool)Value("Analog Out Conflict"));
            Assert.False(messages.IsStatusBitSet(StatusQuestionableIntegrity.AnalogOutSettingsConflict));
        }

        [Fact]
        public void InputPortAmplitudeReferenceAndRfSignalInputKeepInStepAndTheRfPortSetsTheImpedance()
        {
            // Input Aref, Input Port, RF Signal Input and AmpRefAlias move together: the Wideband
            // or High calibrator picks the HighRF port with the matching signal input and
            // AmpRefAlias Off, while the plain RF port puts the calibrator on Auto and the alias
            // On.
            Set("Input Aref", RFCalibrator.Wideband);
            Assert.Equal(SignalInput.HighRF, Value("Input Port"));
            Assert.Equal(RFSignalInput.Wideband, Value("RF Signal Input"));
            Assert.Equal(OnOffValue.Off, Value("AmpRefAlias"));

            Set("Input Port", SignalInput.RF);
            Assert.Equal(RFCalibrator.Auto, Value("Input Aref"));
            Assert.Equal(OnOffValue.On, Value("AmpRefAlias"));

            Set("Input Aref", RFCalibrator.High);
            Assert.Equal(SignalInput.HighRF, Value("Input Port"));
            Assert.Equal(RFSignalInput.High, Value("RF Signal Input"));

            // Port 1 gives 50 Ω until the platform reports a 75 Ω second input; after setting port
            // 0 and then port 1 again it gives 75 Ω, and port 0 returns to 50 Ω.
            Set("RF Input Port", RfInputPort.OnePort1);
            Assert.Equal(50.0, Value("Impedance"));

            Platform("RFInput2_75ohm_Available", true);
            Set("RF Input Port", RfInputPort.OnePort0);
            Set("RF Input Port", RfInputPort.OnePort1);
            Assert.Equal(75.0, Value("Impedance"));
            Set("RF Input Port", RfInputPort.OnePort0);
            Assert.Equal(50.0, Value("Impedance"));
        }

        [Fact]
        public void PreselectorStateEnablesBandLockAndTheBandLimitsTheTunedFrequency()
        {
            // Band lock is enabled only while the preselector is on, the calibrator with it; a
            // locked band sets the tuned frequency's range with its value at the minimum, e.g.
            // FilterH2 gives 62.5 MHz to 156.25 MHz, and Auto disables it as a fixed filter.
            IFrequencyParameter tuned = Get<IFrequencyParameter>("RF Presel TunedFrequency");
            Assert.False(Get<IParameter>("RF Presel Band Lock").Enabled);

            Set("EMIPreselectorState", true);
            Assert.True(Get<IParameter>("RF Presel Band Lock").Enabled);
            Assert.True(Get<IParameter>("Rf Presel Calibrator").Enabled);

            Set("RF Presel Band Lock", RFPreselBandLock.FilterH2);
            Assert.True(tuned.Enabled);
            Assert.Equal(new[] { 62.5e6, 62.5e6, 156.25e6 }, new[] { tuned.Value, tuned.MinValue, tuned.MaxValue });

            Set("RF Presel Band Lock", RFPreselBandLock.FilterH6);
            Assert.Equal(new[] { 937.5e6, 937.5e6, 2.125e9 }, new[] { tuned.Value, tuned.MinValue, tuned.MaxValue });

            Set("RF Presel Band Lock", RFPreselBandLock.Auto);
            Assert.False(tuned.Enabled);
            Assert.Equal("This filter Band is a fixed filter", tuned.DisabledErrorMessage);

            Set("EMIPreselectorState", false);
            Assert.False(Get<IParameter>("RF Presel Band Lock").Enabled);
        }

        [Fact]
        public void AuxIfOutputGoesToTheCombinedOutputAndHoldsTheAuxIfResource()
        {
            // With the platform offering the output, a sampling mode is mirrored into Combined IF
            // Out and holds the AUX_IF_RESOURCE lock, and OFF is mirrored and releases it.
            PhysicsResourceLockProvider locks = (PhysicsResourceLockProvider)InstrumentServiceProvider.GetService<IPhysicsResourceLockProvider>();
            Platform("AuxIFOutAvailable", true);

            Set("Aux IF Out", AuxIFOutMode.IF_32_MSAMPLES);
            Assert.Equal(AuxIFOutMode.IF_32_MSAMPLES, Value("Combined IF Out"));
            Assert.True(locks.IsHeld(ResourcesToAcquireEnum.AUX_IF_RESOURCE));

            Set("Aux IF Out", AuxIFOutMode.OFF);
            Assert.Equal(AuxIFOutMode.OFF, Value("Combined IF Out"));
            Assert.False(locks.IsHeld(ResourcesToAcquireEnum.AUX_IF_RESOURCE));
        }

        [Fact]
        public void ExtIfAndIf2OutputsStayOffAndDisabledAsTheOptionIsMissing()
        {
            // Even with both platform flags on, the outputs are refused and stay disabled with
            // Hardware option missing, and the measurement does not flag the ExtIF output as on.
            Xsa.Host.SweptMeasurement meas = (Xsa.Host.SweptMeasurement)_instrument.Application.CurrentMeasurement;
            Platform("ExtIFOutAvailable", true);
            Platform("IF2OutAvailable", true);

            Set("ExtIFOut", true);
            Set("IF2Out", true);

            foreach (string key in new[] { "ExtIFOut", "IF2Out" })
            {
                IBooleanParameter output = Get<IBooleanParameter>(key);
                Assert.False(output.Value);
                Assert.False(output.Enabled);
                Assert.Equal("Hardware option missing", output.DisabledErrorMessage);
            }
            Assert.False(((NoResultsStatusBitsManager)meas.NoResultsStatusBits).MeasInvalidExtIFOutOnState);
        }

        [Fact]
        public void AuxIfOutputTurnsTheOtherIfOutputsOff()
        {
            // Behind the licence checks: the rule alone, as the ExtIfOut and IF2Out licences would let the outputs be on.
            DataDictionary data = new DataDictionary("IF outputs");
            // Only these three parameters and the single AuxIfOutDepInfo rule exist here, so no
            // other rule touches the outputs.
            data.Add("Aux IF Out", new EnumParameter<AuxIFOutMode>());
            data.Add("ExtIFOut", new BooleanParameter());
            data.Add("IF2Out", new BooleanParameter());
            DependencyResolver resolver = new DependencyResolver();
            resolver.Add(new AuxIfOutDepInfo(data));

            // Each other output is turned on first, then an Aux IF mode is chosen, and the rule
            // turns that output off.
            data.SafeGet<IBooleanParameter>("ExtIFOut").Value = true;
            data.SafeGet<IParameter>("Aux IF Out").Value = AuxIFOutMode.IF_16_MSAMPLES;
            Assert.False(data.SafeGet<IBooleanParameter>("ExtIFOut").Value);

            data.SafeGet<IBooleanParameter>("IF2Out").Value = true;
            data.SafeGet<IParameter>("Aux IF Out").Value = AuxIFOutMode.IF_48_MSAMPLES;
            Assert.False(data.SafeGet<IBooleanParameter>("IF2Out").Value);
        }

        [Fact]
        public void LvdsAndWidebandDigitalBusOutputsTakeOverFromEachOther()
        {
            MessageService messages = (MessageService)InstrumentServiceProvider.GetService<IMessageService>();
            // With both buses available, turning one on turns the other off and posts an advisory
            // naming the bus that took over, with no error.
            Platform("DigBusLvdsAvail", true);
            Platform("DigBusWidebandAvail", true);

            Set("Digital Bus Wideband", true);
            Set("Digital Bus LVDS Out", true);
            Assert.False((bool)Value("Digital Bus Wideband"));
            Assert.Equal("Narrowband digital bus output has taken over the digital bus", messages.Advisories.Last());

            Set("Digital Bus Wideband", true);
            Assert.False((bool)Value("Digital Bus LVDS Out"));
            Assert.Equal("Wideband streaming has taken over the digital bus", messages.Advisories.Last());
            Assert.Empty(Errors());
        }

        [Fact]
        public void AnOutputRefusedForMissingHardwareStaysOffWhenSetOff()
        {
            // Without the LVDS platform flag the output is refused with one error, and setting it
            // off afterwards keeps it off.
            Set("Digital Bus LVDS Out", true);
            Assert.False((bool)Value("Digital Bus LVDS Out"));
            Assert.Single(Errors());

            Set("Digital Bus LVDS Out", false);
            Assert.False((bool)Value("Digital Bus LVDS Out"));
        }

        [Fact]
        public void TriggerOutputChangeRestartsTheMeasurementExceptAnUnusedAdapterPreamp()
        {
            Xsa.Host.SweptMeasurement meas = (Xsa.Host.SweptMeasurement)_instrument.Application.CurrentMeasurement;
            DependencyInfo instigator = null;
            // Records the rule behind each abort/restart check; the test waits up to 10 s for the
            // measurement to run, so there is a last control event to compare against.
            meas.SystemIOProperties.OnAdjust += (s, e) => instigator = ((SystemIOPropertiesAbortRestartDepInfo.OnAdjustEventArgs)e).Instigator;
            Assert.True(SpinWait.SpinUntil(() => !meas.IsOff(), 10000));
            MeasControlEv lastEvent = meas.LastControlEvent;

            // The preamp rule is the instigator but the control event is unchanged, while the
            // trigger output rule aborts the measurement.
            Set("Multiport Adapter Preamp", true);
            Assert.IsType<MPAdapterPreampDepInfo>(instigator);
            Assert.Equal(lastEvent, meas.LastControlEvent);

            Set("Trig1Out", TrigOutMode.Pos);
            Assert.IsType<SystemTrig1OutDepInfo>(instigator);
            Assert.Equal(MeasControlEv.AbortMeas, meas.LastControlEvent);
        }

        [Fact]
        public void HalfDuplexPortsStayOppositeAndLisnBitsMakeTheCustomOutput()
        {
            // Each half duplex port is kept opposite the other: putting either on Splatter moves
            // the other to Spectrum.
            Set("RF Half Duplex Input Port", RfHalfDuplexPort.Splatter);
            Assert.Equal(RfHalfDuplexPort.Spectrum, Value("RF Half Duplex Output Port"));
            Set("RF Half Duplex Output Port", RfHalfDuplexPort.Splatter);
            Assert.Equal(RfHalfDuplexPort.Spectrum, Value("RF Half Duplex Input Port"));

            // Bits 0, 2 and 7 add up to 1 + 4 + 128 = 133 in the custom output.
            Set("LISN Data 0", true);
            Set("LISN Data 2", true);
            Set("LISN Data 7", true);
            Assert.Equal(133, Value("IobCustomOutput"));

            // Choosing RF input port 0 resets the RFIO loss of 6 to 0.
            Set("RFIO Loss", 6.0);
            Set("RF Input Port", RfInputPort.OnePort0);
            Assert.Equal(0.0, Value("RFIO Loss"));
        }

        [Fact]
        public void ExternalMixerInputSelectsTheMixerAndItsHarmonicsFollowTheBand()
        {
            // Remembers how many ExtMixUtil calls were recorded, so only those made by this
            // setting are searched.
            int calls = ExtMixUtil.Calls.Count;
            Set("Input Port", SignalInput.ExternalMixer);
            Assert.Equal(InputMixer.Mixer, Value("InputMixer"));
            Assert.Equal(MixerSetupChange.SW_FreqLimitsChanged, Value("ExtMixFreqLimitChanged"));
            Assert.Contains("LoadNewMixerSetupIntoUI", ExtMixUtil.Calls.Skip(calls));

            // Band 3 B uses the RF sweeping harmonic table; harmonic 64 is clipped to 62 with an
            // error and the band turns Custom, while 0 is raised to 1 with no error, as only one
            // ERROR line is expected.
            Set("ExtMixBand", ExtMixSelection.SA_Band_3_B);
            Assert.Equal(HarmonicTableType.RF_Sweeping, Value("HarmonicTableType"));
            Set("Harmonic", 64);
            Assert.Equal(62, Value("Harmonic"));
            Assert.Equal(ExtMixSelection.Custom, Value("ExtMixBand"));
            Set("Harmonic", 0);
            Assert.Equal(1, Value("Harmonic"));

            // Picking the baseband mixer sends the input back to RF and turns signal
            // identification off.
            Set("SigID", true);
            Set("InputMixer", InputMixer.Baseband);
            Assert.Equal(SignalInput.RF, Value("Input Port"));
            Assert.False((bool)Value("SigID"));
            Assert.Equal(new[] { "ERROR -222,\"Harmonic clipped to Max switching limit: 62\"" }, Errors());
        }

        [Fact]
        public void UsbMixerSetsItsBandAndRefusesManualMixerSettings()
        {
            // A ready USB mixer selects its USB band; LO doubler, bias and bias state are then
            // each refused with a -221 error, three in all.
            Set("External Mixer Ready", true);
            Assert.Equal(ExtMixSelection.USB_10MHz_to_13p5GHz_B, Value("ExtMixBand"));

            Set("LoDoubler", true);
            Set("ExtMixBias", 0.02);
            Set("ExtMixBiasState", true);
            Assert.False((bool)Value("LoDoubler"));
            Assert.Equal(0.0, Value("ExtMixBias"));
            Assert.False((bool)Value("ExtMixBiasState"));
            Assert.Equal(new[]
            {
                "ERROR -221,\"Mixer presets not available with a USB mixer\"",
                "ERROR -221,\"Mixer bias not available with a USB mixer\"",
                "ERROR -221,\"Mixer bias not available with a USB mixer\"",
            }, Errors());
        }

        [Fact]
        public void MixerIfPathWarnsOfTheAuxPathAndDisconnectingResetsIt()
        {
            // Choosing the Aux IF path prints -231; connecting and then disconnecting a mixer puts
            // the path back to Main.
            Set("ExternalMixerIFPath", MixerIFPath.Aux);
            Assert.Equal(new[] { "ERROR -231,\"Aux mixer IF path not allowed\"" }, Errors());
            Set("External Mixer Connected", true);
            Set("External Mixer Connected", false);
            Assert.Equal(MixerIFPath.Main, Value("ExternalMixerIFPath"));
        }

        [Fact]
        public void TheGpsaFixedIfMixerPathIsNotAllowedOutsideGpsaAtStartAndAfterASwitch()
        {
            // The GPSA fixed IF path is disabled with its message from the start; enabled by hand,
            // it is disabled again when :CONF:LPL switches the measurement.
            EnumMemberInfo gpsaPath = Get<IEnumParameter>("ExternalMixerIFPath").Members[MixerIFPath.MixerGPSAFixIFPath];
            Assert.False(gpsaPath.Enabled);
            Assert.Equal("Not allowed for this measurement", gpsaPath.DisabledErrorMessage);

            gpsaPath.Enabled = true;
            _instrument.Execute(":CONF:LPL");
            Assert.False(gpsaPath.Enabled);
        }

        [Fact]
        public void ReferenceOscillatorRevertsWhatTheHardwareLacksAndSlotBasedPortsForceA10MHzReference()
        {
            // Without PulseRefAvailable the pulse reference reverts to Internal with one error;
            // with it, Pulse sets Timebase DAC to User and the alias to Pulse.
            Set("Reference Oscillator", ReferenceOscillator.Pulse);
            Assert.Equal(ReferenceOscillator.Internal, Value("Reference Oscillator"));
            Assert.Equal(new[] { "ERROR -221,\"Reference not available with this hardware\"" }, Errors());

            Platform("PulseRefAvailable", true);
            Set("Reference Oscillator", ReferenceOscillator.Pulse);
            Assert.Equal(AlignTimebaseMode.User, Value("Timebase DAC"));
            Assert.Equal(ReferenceOscAlias.Pulse, Value("ReferenceOscillatorAlias"));

            // With ExternalRefOnly on, External is refused and Pulse kept, but ExternalWithPrompt
            // is accepted.
            Platform("ExternalRefOnly", true);
            Set("Reference Oscillator", ReferenceOscillator.External);
            Assert.Equal(ReferenceOscillator.Pulse, Value("Reference Oscillator"));
            Set("Reference Oscillator", ReferenceOscillator.ExternalWithPrompt);
            Assert.Equal(ReferenceOscAlias.ExternalWithPrompt, Value("ReferenceOscillatorAlias"));

            // Slot-based ports are a process-wide setting, so finally turns them back off; with
            // them on, the first 20 MHz is forced to 10 MHz and sets RecordedMimoStatus, and the
            // second 20 MHz is kept.
            XsaConfigUtil.xSAConfig.UseSlotBasedPorts = true;
            try
            {
                Set("Ext. FreqRef", 20e6);
                Assert.Equal(10e6, Value("Ext. FreqRef"));
                Assert.True((bool)Value("RecordedMimoStatus"));
                Set("Ext. FreqRef", 20e6);
                Assert.Equal(20e6, Value("Ext. FreqRef"));
            }
            finally
            {
                XsaConfigUtil.xSAConfig.UseSlotBasedPorts = false;
            }
        }

        [Fact]
        public void SystemIOPropertiesShowTheSystemSettings()
        {
            // The master is one instance, also handed out by the proxy, and its properties read
            // back the input port, analog out and mixer IF type just set.
            SystemInputOutputPropertiesMaster properties = SystemInputOutputPropertiesMaster.Instance;
            Assert.Same(properties, SAInputOutputCurrentProxy.SystemCurrentPropertyValues);

            Set("HwHasBBIQ", true);
            Set("Input Port", SignalInput.BasebandIQ);
            Set("Analog Out", AnalogOutMode.ScreenVideo);
            Assert.Equal(SignalInput.BasebandIQ, properties.InputPort);
            // Baseband IQ input counts as baseband active, not RF, and requires impedance
            // correction.
            Assert.True(properties.BasebaseIsActive);
            Assert.False(properties.RfIsActive);
            Assert.True(properties.RequiresImpedanceCorrection);
            Assert.Equal(AnalogOutMode.ScreenVideo, properties.AnalogOut);
            Set("ExtMixIFType", Agilent.Physics.IFTypes.Wide);
            Assert.Equal(Agilent.Physics.IFTypes.Wide, properties.MixerSetupIFType);
        }

        [Fact]
        public void SystemIOPropertiesAskedForBeforeTheSystemDataServiceAreCreatedOnceItIsThere()
        {
            // Removes the system data service, resets static state and registers with MAC while it
            // is absent; after the service is restored, Instance carries the ScreenVideo set
            // before and is the proxy's.
            Set("Analog Out", AnalogOutMode.ScreenVideo);
            ISystemDataService systemData = InstrumentServiceProvider.GetService<ISystemDataService>();
            InstrumentServiceProvider.AddService<ISystemDataService>(null);
            StaticResetHandler.ResetAll();

            SystemInputOutputPropertiesMaster.RegisterWithMAC();
            InstrumentServiceProvider.AddService(systemData);

            Assert.Equal(AnalogOutMode.ScreenVideo, SystemInputOutputPropertiesMaster.Instance.AnalogOut);
            Assert.Same(SystemInputOutputPropertiesMaster.Instance, SAInputOutputCurrentProxy.SystemCurrentPropertyValues);
        }
    }
}
