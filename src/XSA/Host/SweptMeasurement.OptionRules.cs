using Agilent.SA.InstInterfaces;
using Agilent.SA.Measurements;
using Common.DR;
using Keysight.SA.Data;

namespace Xsa.Host
{
    public partial class SweptMeasurement
    {
        // The superiors the correction and instrument-lock rules name by parameter key: each is a rule on that key.
        private static readonly string[] SuperiorKeys =
        {
            "AmpcorApplyCorrections", "AmpcorTableEditorState", "AmpcorDescription",
            "MPAdapterAmpcorApplyCorrections", "MPAdapterAmpcorTableEditorState", "MPAdapterAmpcorDescription",
            "AmpcorGroupState", "AmpcorGroupBreakState", "AmpcorGroupTableEditorState", "AmpcorGroupRangeCompositeX",
            "AmpcorGroupRangeCompositeY", "AmpcorGroupDescription", "Instrument Lock Nested Lock Count"
        };

        private static readonly string[] SuperiorArrayKeys =
        {
            "AmpcorState", "AmpcorX", "AmpcorY", "AmpcorFrequencyInterpolation", "AmpcorRFIO1Device", "AmpcorRFIO2Device",
            "AmpcorRFIO3Device", "AmpcorRFIO4Device", "AmpcorRFIOHDDevice", "AmpcorRFIOFDDevice",
            "MPAdapterAmpcorState", "MPAdapterAmpcorX", "MPAdapterAmpcorY", "MPAdapterAmpcorFrequencyInterpolation",
            "MPAdapterAmpcorRfPort", "MPAdapterAmpcorRFIO0Device", "MPAdapterAmpcorRFIO1Device", "MPAdapterAmpcorRFIO2Device",
            "MPAdapterAmpcorRFIO3Device", "MPAdapterAmpcorRFIO4Device", "MPAdapterAmpcorRFIO5Device",
            "MPAdapterAmpcorRFIO6Device", "MPAdapterAmpcorRFIO7Device", "AmpcorGroupRangeAntUnit"
        };

        /// <summary>Registers the dependency rules of amplitude corrections (with the multiport adapter's), LISN, external digital IF, USB preamp, radio device, frequency restriction, image protection, instrument lock and the active database with the measurement's resolver; the multiport adapter's state and the Bluetooth DUT control are registered once, by <see cref="AddSystemOptionRules"/>.</summary>
        private void AddOptionRules()
        {
            // Rules on system settings get the system dictionary; rules on this measurement's settings get its own.
            IDataDictionary system = InstrumentServiceProvider.GetService<ISystemDataService>().DataDictionary;

            foreach (string key in SuperiorKeys)
            {
                DependencyResolver.Add(new PureSuperiorDepInfo(system, key));
            }
            foreach (string key in SuperiorArrayKeys)
            {
                DependencyResolver.Add(new PureSuperiorArrayDepInfo(system, key));
            }
            DependencyResolver.Add(new PureSuperiorDepInfo(system, "AmpcorGroupDelete", true));

            DependencyResolver.Add(new CorrectionOnDepInfo(system));
            DependencyResolver.Add(new CorrectionStateDepInfo(system));
            DependencyResolver.Add(new CorrectionRestartDepInfo(system));
            DependencyResolver.Add(new ApplyCorrectionsDepInfo(system));
            DependencyResolver.Add(new AmpCorrAbortAndRestartDepInfo(this));
            DependencyResolver.Add(new AmpcorDeleteDepInfo(system.SafeGet<IParameterArray>("AmpcorDelete")));
            DependencyResolver.Add(new AmpcorRfPortDepInfo(system));
            DependencyResolver.Add(new AmpcorToPhysicsDepInfo(system));
            DependencyResolver.Add(new CorrectionGroupStateDepInfo(system));
            DependencyResolver.Add(new CorrectionGroupAntennaUnitDepInfo(system));
            DependencyResolver.Add(new CorrectionGroupRestartDepInfo(system));
            DependencyResolver.Add(new AmpCorrGroupAbortAndRestartDepInfo(this));

            DependencyResolver.Add(new MPAdapterCorrectionOnDepInfo(system));
            DependencyResolver.Add(new MPAdapterCorrectionStateDepInfo(system));
            DependencyResolver.Add(new MPAdapterCorrectionRestartDepInfo(system));
            DependencyResolver.Add(new MPAdapterAmpCorrAbortAndRestartDepInfo(this));
            DependencyResolver.Add(new MPAdapterAmpcorDeleteDepInfo(system.SafeGet<ParameterArray>("MPAdapterAmpcorDelete")));

            DependencyResolver.Add(new LISNUserPortLineDepInfo(system));
            DependencyResolver.Add(new LISNPEDepInfo(system));
            DependencyResolver.Add(new LISNHighPassDepInfo(system));
            DependencyResolver.Add(new LISNTypeDepInfo(system));
            DependencyResolver.Add(new SetupOnlyDepInfo(this, DataDictionary));

            DependencyResolver.Add(new ExternalDifAvailableDepInfo(system));
            DependencyResolver.Add(new UsbExternalDifConnectedDepInfo(system));
            DependencyResolver.Add(new LanExternalDifConnectedDepInfo(system));
            DependencyResolver.Add(new ExternalDifConnectedDepInfo(system));
            DependencyResolver.Add(new UsbExternalDifReadyDepInfo(system));
            DependencyResolver.Add(new LanExternalDifReadyDepInfo(system));
            DependencyResolver.Add(new ExternalDifReadyDepInfo(system));

            DependencyResolver.Add(new UsbPreampConnectionDepInfo(system));
            DependencyResolver.Add(new UsbPreampGainDbDepInfo(system));

            RadioDeviceRestrictDepFactory.AddDeps(this, DependencyResolver);

            DependencyResolver.Add(new CenterFrequencyRestrictDepInfo(DataDictionary,
                new[] { typeof(SystemRFInputPortDepInfo), typeof(SystemRFOutputPortDepInfo) }));
            System.Type[] afterRestriction = { typeof(CenterFrequencyRestrictDepInfo) };
            DependencyResolver.Add(new IfVaildCenterFrequencyDepInfo(DataDictionary, afterRestriction));
            DependencyResolver.Add(new RfLowVaildCenterFrequencyDepInfo(DataDictionary, afterRestriction));
            DependencyResolver.Add(new RfHighVaildCenterFrequencyDepInfo(DataDictionary, afterRestriction));

            DependencyResolver.Add(new ImageProtectStateDepInfo(DataDictionary));
            DependencyResolver.Add(new ImageProtectDepInfo(DataDictionary, this));

            DependencyResolver.Add(new InstrumentLockScpiFilterDepInfo(system));

            DependencyResolver.Add(new CenterFrequencyLimitsDepInfo(DataDictionary));
        }

        /// <summary>
        /// Registers, once for the instrument, the rules that only couple system settings: the multiport adapter's state
        /// and output ports with the system's resolver (registered by each swept measurement, the two resolves would
        /// interleave: one re-packs the output-port bitmask from the RFIO settings the other is unpacking), and the
        /// Bluetooth DUT control (option E7491A) with a resolver of their own (they name no superiors, so the system's
        /// or a measurement's resolver, adjusting every rule after a start, switch or preset, would post their "serial
        /// COM port is off" errors each time).
        /// </summary>
        internal static void AddSystemOptionRules(DependencyResolver systemResolver, IDataDictionary system, IDutDtmControl dut)
        {
            systemResolver.Add(new MPAdapterConnectDepInfo(system));
            systemResolver.Add(new MPAdapterReadyDepInfo(system));
            systemResolver.Add(new MPAdapterUsedDepInfo(system));
            systemResolver.Add(new MPAdapterGPSOutDepInfo(system));
            systemResolver.Add(new PureSuperiorDepInfo(system, "RF Output Port", "SystemRFOutputPortDepInfo"));
            systemResolver.Add(new MPAdapterInputPortDepInfo(system));
            systemResolver.Add(new MPAdapterPreampDepInfo(system));
            systemResolver.Add(new MPAdapterOutputPortDepInfo(system));
            systemResolver.Add(new MPAdapterOutputPortRFIO0DepInfo(system));
            systemResolver.Add(new MPAdapterOutputPortRFIO1DepInfo(system));
            systemResolver.Add(new MPAdapterOutputPortRFIO2DepInfo(system));
            systemResolver.Add(new MPAdapterOutputPortRFIO3DepInfo(system));
            systemResolver.Add(new MPAdapterOutputPortRFIO4DepInfo(system));
            systemResolver.Add(new MPAdapterOutputPortRFIO5DepInfo(system));
            systemResolver.Add(new MPAdapterOutputPortRFIO6DepInfo(system));
            systemResolver.Add(new MPAdapterOutputPortRFIO7DepInfo(system));

            DependencyResolver dutResolver = new DependencyResolver();
            dutResolver.Add(new DtmSComPortStateDepInfo(system, dut));
            dutResolver.Add(new DtmSComPortNumDepInfo(system, dut));
            dutResolver.Add(new DtmSComBaudRateDepInfo(system, dut));
            dutResolver.Add(new DtmDutTxTestStateDepInfo(system, dut));
            dutResolver.Add(new DtmDutRxTestStateDepInfo(system, dut));
            dutResolver.Add(new DtmDutCustomCommandDepInfo(system, dut));
        }

        /// <summary>The center frequency's limits follow the active database's current limits.</summary>
        private class CenterFrequencyLimitsDepInfo : ActiveDatabaseDepInfo
        {
            private static readonly string[] Limits =
            {
                ActiveDatabase.NameStrings.CurrentCfUiClipMin, ActiveDatabase.NameStrings.CurrentCfUiClipMax
            };

            public CenterFrequencyLimitsDepInfo(IDataDictionary dic)
                : base(Limits, dic)
            {
            }

            public override void ActiveValueChanged(ActiveDatabase.ActiveDatabaseEventArgs args)
            {
                ActiveDatabase adb = _dic.SafeGet<ActiveDatabase>("ActiveDB");
                CenterFreqBoundary.SafeSetFreqMinMaxValue(_dic.SafeGet<IFrequencyParameter>("Center Frequency"),
                    (double)adb[Limits[0]], (double)adb[Limits[1]]);
            }
        }
    }
}
