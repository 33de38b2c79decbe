using Agilent.SA.Measurements;
using Common.DR;
using Keysight.SA.Data;

namespace Xsa.Host
{
    public partial class SweptMeasurement
    {
        /// <summary>The rule that restarts the measurement when a system input/output setting changes; OnAdjust tells of each such change.</summary>
        public SystemIOPropertiesAbortRestartDepInfo SystemIOProperties { get; private set; }

        /// <summary>
        /// Registers the dependency rules of system inputs and outputs, the external mixer and the hardware configuration
        /// with the measurement's resolver. The output factory's rules are every measurement's (they check whether their
        /// measurement is the current one); the other rules act on the system settings for whichever measurement is
        /// current, so the application's first measurement alone registers them: registered twice, each would undo the
        /// other's refusal of a setting.
        /// </summary>
        private void AddSystemIORules()
        {
            DependencyResolver resolver = DependencyResolver;
            SystemIOProperties = OutputDepFactory.AddDeps(this, resolver, NoResultsStatusBits);
            if (ParentApplication.Measurements.Count > 0)
            {
                return;
            }

            // System input and the external mixer
            resolver.Add(new InputPortDepInfo(DataDictionary));
            resolver.Add(new InputMixerDepInfo(DataDictionary));
            resolver.Add(new MixerBandDepInfo(DataDictionary));
            resolver.Add(new HarmonicDepInfo(DataDictionary));
            resolver.Add(new LoDoublerDepInfo(DataDictionary));
            resolver.Add(new UsbExternalMixerDepInfo(DataDictionary));
            resolver.Add(new UsbExternalMixerConnectDepInfo(DataDictionary));
            resolver.Add(new ExtMixFreqLimitDepInfo(DataDictionary));
            resolver.Add(new ExtMixIFTypeDepInfo(DataDictionary));
            resolver.Add(new ExtMixBiasStateDepInfo(DataDictionary));
            resolver.Add(new ExtMixBiasDepInfo(DataDictionary));
            resolver.Add(new HarmonicTableTypeDepInfo(DataDictionary));
            resolver.Add(new MixerPathDepInfo(DataDictionary));
            resolver.Add(new SigIDDepInfo(DataDictionary));

            // Digital bus outputs
            resolver.Add(new DigitalBusMark1DepInfo(DataDictionary));
            resolver.Add(new DigitalBusMark2DepInfo(DataDictionary));
            resolver.Add(new DigitalBusMark1StateDepInfo(DataDictionary));
            resolver.Add(new DigitalBusMark2StateDepInfo(DataDictionary));
            resolver.Add(new DigitalBusLvdsOutDepInfo(DataDictionary));
            resolver.Add(new DigitalBusWidebandDepInfo(DataDictionary));
            resolver.Add(new DigitalBusWidebandDataDepInfo(DataDictionary));
            resolver.Add(new DigBusErrDepInfo(DataDictionary));

            // RF output port, band-limit extension, reference oscillator and hardware configuration
            resolver.Add(new SystemRFOutputPortDepInfo(DataDictionary));
            resolver.Add(new BandLimitExtensionDepInfo(DataDictionary));
            resolver.Add(new LowNoisePathLockDepInfo(DataDictionary));
            resolver.Add(new RefOscDepInfo(DataDictionary));
            resolver.Add(new RefOscAliasDepInfo(DataDictionary));
            resolver.Add(new RefOscPhysicsDepInfo(DataDictionary));
            resolver.Add(new ExtFreqRefDepInfo(DataDictionary));
            resolver.Add(new ExtFreqRefLockBWDepInfo(DataDictionary));
            resolver.Add(new RecordedMimoStatusDepInfo(DataDictionary));

            // The rule named "ActiveMeasurement" that mixer path and wideband output follow: the application's current measurement.
            resolver.Add(new PureSuperiorDepInfo(DataDictionary, "Active Measurement", "ActiveMeasurement"));
        }
    }
}
