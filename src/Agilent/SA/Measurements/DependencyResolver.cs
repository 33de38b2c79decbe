/*
 * Registers a fixed set of dependency-info entries for one measurement with a DependencyResolver.
 * AddDeps builds each entry and hands it to resolver.Add, one after another. The first entry is
 * built from the measurement object itself. Every other entry is built from the measurement's
 * DataDictionary, so they all read and write one shared parameter store.
 */
using System.Xml.Serialization;
using Agilent.SA.InstInterfaces;
using Common.DR;
using Agilent.SA.Types;


namespace Agilent.SA.Measurements
{
    public class EscDepFactory
    {
        /// <summary>
        /// The caller supplies both objects. A null resolver throws on the first Add. A null meas
        /// fails no later than the second Add, when meas.DataDictionary is read, by which point at
        /// most one entry has been added.
        /// </summary>
        public static void AddDeps(Agilent.SA.Application.IMeasurement meas, DependencyResolver resolver)
        {
            // This is the only entry that takes the whole measurement rather than its
            // DataDictionary.
            resolver.Add(new ESCAbortRestartDepInfo(meas));
            resolver.Add(new SourceAmplitudeDepInfo(meas.DataDictionary));
            resolver.Add(new SourceTriggerTypeDepInfo(meas.DataDictionary));
            resolver.Add(new SourceStateRestoreDepInfo(meas.DataDictionary));
            resolver.Add(new SourceFreqOffsetDepInfo(meas.DataDictionary));
            resolver.Add(new SourceFreqOffsetStateDepInfo(meas.DataDictionary));
            resolver.Add(new FreqNumeratorDepInfo(meas.DataDictionary));
            resolver.Add(new FreqDenominatorDepInfo(meas.DataDictionary));
            resolver.Add(new ReverseSweepStateDepInfo(meas.DataDictionary));
            resolver.Add(new AmplitudeOffsetDepInfo(meas.DataDictionary));
            resolver.Add(new AmplitudeStepDepInfo(meas.DataDictionary));
            resolver.Add(new AmplitudeStepAutoDepInfo(meas.DataDictionary));
            resolver.Add(new PowerSweepStateDepInfo(meas.DataDictionary));
            resolver.Add(new PowerRangeDepInfo(meas.DataDictionary));
            resolver.Add(new PowerSweepStateAliasDepInfo(meas.DataDictionary));
            resolver.Add(new TGTemperatureGainDepInfo(meas.DataDictionary));
            resolver.Add(new SourceStartFreqDepInfo(meas.DataDictionary));
            resolver.Add(new SourceStopFreqDepInfo(meas.DataDictionary));
            resolver.Add(new SourceStartAmplitudeDepInfo(meas.DataDictionary));
            resolver.Add(new SourceStopAmplitudeDepInfo(meas.DataDictionary));

            // Address entries come next, followed by the two bar-display flags.
            resolver.Add(new SourceAddressDepInfo(meas.DataDictionary));
            resolver.Add(new SourceScpiAddressDepInfo(meas.DataDictionary));
            resolver.Add(new SourceScpiLanAddressDepInfo(meas.DataDictionary));
            resolver.Add(new SourceLanAddressDepInfo(meas.DataDictionary));
            resolver.Add(new ShowTrackOnBarDepInfo(meas.DataDictionary));
            resolver.Add(new ShowRfOnBarDepInfo(meas.DataDictionary));

            // The remaining entries cover the selected source's identity fields and the clip
            // message.
            resolver.Add(new SourceSelectedDepInfo(meas.DataDictionary));
            resolver.Add(new SourceManufacturerDepInfo(meas.DataDictionary));
            resolver.Add(new SourceTypeDepInfo(meas.DataDictionary));
            resolver.Add(new SourceModelDepInfo(meas.DataDictionary));
            resolver.Add(new SourceSerialNumberDepInfo(meas.DataDictionary));
            resolver.Add(new SourceResRpgDepInfo(meas.DataDictionary));
            resolver.Add(new ClipMessageDepInfo(meas.DataDictionary));
        }
    }
}
