/*
 * Sets the Accuracy, RpgProvider and StepProvider of the source amplitude and frequency parameters
 * whenever the tracking-enabled dependency adjusts. With tracking enabled, the decimal count comes
 * from the configured amplitude and frequency resolutions, and the increments equal those
 * resolutions. With tracking disabled, fixed defaults are applied. Frequency settings are changed
 * only when the interface type is not Ethernet.
 */
using System;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Agilent.SA.Types;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UI;
using Common.DR;
using Agilent.SA.Application;
using Agilent.Physics;

namespace Agilent.SA.Measurements
{
    internal class SourceResRpgDepInfo : DependencyInfo
    {
        private IAmplitudeParameter _sourceAmplitude;
        private IRelativeAmplitudeParameter _sourcePowerRange;
        private IRelativeAmplitudeParameter _sourceAmpOffset;
        private IFrequencyParameter _sourceFreqOffset;
        private IFrequencyParameter _sourceFreqRes;
        private IRelativeAmplitudeParameter _sourceAmplitudeRes;
        private IBooleanParameter _trackingEnabled;
        
        private IAmplitudeParameter _startAmplitude;
        private IAmplitudeParameter _stopAmplitude;
                

        public SourceResRpgDepInfo( IDataDictionary info) : base(_superiors)
        {
            _sourceAmplitude = info.SafeGet<IAmplitudeParameter>("SourceAmplitude");
            _sourcePowerRange = info.SafeGet<IRelativeAmplitudeParameter >("SourcePowerRange");
            _sourceAmpOffset = info.SafeGet<IRelativeAmplitudeParameter>("SourceAmplitudeOffset");
            _sourceFreqOffset = info.SafeGet<IFrequencyParameter>("SourceFreqOffset");
            _sourceFreqRes = info.SafeGet<IFrequencyParameter>("SourceFrequencyResolution");
            _sourceAmplitudeRes = info.SafeGet<IRelativeAmplitudeParameter>("SourceAmplitudeResolution");
            _trackingEnabled = info.SafeGet<IBooleanParameter>("SourceTrackingEnabled");

            _startAmplitude = info.SafeGet<IAmplitudeParameter>("SourceStartAmplitude");
            _stopAmplitude = info.SafeGet<IAmplitudeParameter>("SourceStopAmplitude");
        }

        public override void Adjust()
        {
            // Every call recomputes all settings from the current tracking state and resolutions,
            // so the result does not depend on earlier calls, except for the frequency-offset case
            // noted below.
            UpdateResRpg();
        }

        private static string[] _superiors = new string[] { "EscTrackingEnabledDepInfo"};

        private void UpdateResRpg()
        {
            // For an Ethernet interface, both branches leave the frequency resolution and
            // frequency offset settings untouched.
            VisaInterfaceType sourceInStrType = EscUtils.GetInterfaceType();
            if ( _trackingEnabled.Value ) 
            {
                // Source Amplitude
                int i = 0;
                // Finds the smallest i >= 0 for which resolution times 10^i reaches 1. For a
                // resolution of 0.01, the loop gives 0.01 and then 0.1 (both below 1), then 1, so
                // i = 2. Any resolution of 1 or more gives i = 0.
                while (this._sourceAmplitudeRes.Value * Math.Pow(10, i) < 1)
                {
                    i ++;
                }
                // All six amplitude-related parameters share the same decimal count, so they
                // display consistently.
                this._sourceAmplitude.Accuracy = AccuracyFactory.Fixed( i);
                this._sourcePowerRange.Accuracy = AccuracyFactory.Fixed( i);
                this._sourceAmpOffset.Accuracy = AccuracyFactory.Fixed( i);
                this._sourceAmplitudeRes.Accuracy = AccuracyFactory.Fixed( i);
                this._startAmplitude.Accuracy = AccuracyFactory.Fixed( i);
                this._stopAmplitude.Accuracy = AccuracyFactory.Fixed( i);

                // Each RPG increment of amplitude, offset and power range equals one amplitude
                // resolution step.
                this._sourceAmplitude.RpgProvider = new LinearSequenceProvider(_sourceAmplitudeRes.Value);
                this._sourceAmpOffset.RpgProvider = new LinearSequenceProvider(_sourceAmplitudeRes.Value);
                this._sourcePowerRange.RpgProvider = new LinearSequenceProvider(_sourceAmplitudeRes.Value);

                if ( sourceInStrType != VisaInterfaceType.Ethernet)
                {
                    // Source Frequency
                    int j = -3;
                    // Same search as for amplitude, but starting at -3, so j can be negative. A 1
                    // Hz resolution gives j = 0, 100 Hz gives j = -2 (100 x 10^-3 = 0.1, then 100
                    // x 10^-2 = 1), and 0.1 Hz gives j = 1.
                    while (this._sourceFreqRes.Value * Math.Pow(10, j) < 1)
                    {
                        j ++;
                    }
                    this._sourceFreqRes.Accuracy = AccuracyFactory.Fixed( j);

                    // Frequency offset settings are replaced only when j is negative, which
                    // happens for resolutions of 10 Hz or more. Finer resolutions keep whatever
                    // offset settings were last applied.
                    if (j < 0)
                    {
                        this._sourceFreqOffset.Accuracy = AccuracyFactory.Complex(12, j);
                        // The step is ten resolutions and the RPG increment is one resolution. For
                        // a 100 Hz resolution these are 1000 and 100.
                        this._sourceFreqOffset.StepProvider = new LinearSequenceProvider(10 * _sourceFreqRes.Value);
                        this._sourceFreqOffset.RpgProvider = new LinearSequenceProvider(_sourceFreqRes.Value);
                    }
                }
            }
            else
            {
                // With tracking off, the amplitudes use two decimals and a 0.1 RPG increment,
                // whatever resolution is configured.
                this._sourceAmplitude.Accuracy = AccuracyFactory.Fixed(2);
                this._sourcePowerRange.Accuracy = AccuracyFactory.Fixed(2);
                this._sourceAmpOffset.Accuracy = AccuracyFactory.Fixed(2);
                this._sourceAmplitudeRes.Accuracy = AccuracyFactory.Fixed(2);
                this._startAmplitude.Accuracy = AccuracyFactory.Fixed(2);
                this._stopAmplitude.Accuracy = AccuracyFactory.Fixed(2);

                this._sourceAmplitude.RpgProvider = new LinearSequenceProvider(0.1);
                this._sourceAmpOffset.RpgProvider = new LinearSequenceProvider(0.1);
                this._sourcePowerRange.RpgProvider = new LinearSequenceProvider(0.1);

                if (sourceInStrType != VisaInterfaceType.Ethernet)
                {
                    this._sourceFreqRes.Accuracy = AccuracyFactory.Fixed(2);
                    // Fixed frequency defaults apply here: a step of 10 and an RPG increment of 1
                    // for the offset.
                    this._sourceFreqOffset.Accuracy = AccuracyFactory.Complex(12, 0);
                    this._sourceFreqOffset.StepProvider = new LinearSequenceProvider(10);
                    this._sourceFreqOffset.RpgProvider = new LinearSequenceProvider(1);
                }
            }
        }
    }
}
