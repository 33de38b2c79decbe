/*
 * Base for the source parameter dependency infos. It fetches the shared source parameters from the
 * data dictionary once per instance, so derived classes can read and clip them in FirstChange and
 * Adjust. The two main constructors forward the parameter, dictionary and superiors (given as
 * names or types) to DataObjDepInfo, then call InitSourceParams; the object overloads cast the
 * parameter first. Derived classes set _clipMessage to true whenever they force a value into range
 * or revert it.
 */
namespace Agilent.SA.Measurements
{
    using Agilent.SA.InstInterfaces;
    using Keysight.SA.Data;
    using global::Common.DR;
    using System;

    public class SourceParamsBaseDepInfo : DataObjDepInfo
    {
        /// <summary>
        /// Gates all tracking logic in derived classes: when it is false, they return right after
        /// the base FirstChange.
        /// </summary>
        protected IBooleanParameter _trackingEnabled;
        protected IStringParameter _sourceAddress;
        protected IRelativeAmplitudeParameter _amplitudeOffset;
        protected IAmplitudeParameter _amplitude;
        protected IBooleanParameter _powerSweepState;
        protected IEnumParameter _powerSweepStateAlias;
        protected IRelativeAmplitudeParameter _powerRange;
        protected IAmplitudeParameter _minAmplitude;
        protected IAmplitudeParameter _maxAmplitude;
        protected IBooleanParameter _reverseSweepState;
        protected IBooleanParameter _reverseSweepCapable;
        protected IBooleanParameter _amptdStepAuto;
        protected IRelativeAmplitudeParameter _amplitudeStep;
        protected IAmplitudeParameter _sourceStartAmp;
        protected IAmplitudeParameter _sourceStopAmp;
        protected IEnumParameter _trigger;
        protected IBooleanParameter _busTriggerCapable;
        protected IBooleanParameter _extTriggerCapable;
        /// <summary>
        /// Source control frequency limits that the derived classes check computed source
        /// frequencies against.
        /// </summary>
        protected IFrequencyParameter _escMinFreq;
        protected IFrequencyParameter _escMaxFreq;
        /// <summary>
        /// Multiplier terms; the derived clip code treats the source frequency as frequency ×
        /// numerator / denominator + offset.
        /// </summary>
        protected IIntParameter _freqNumerator;
        protected IIntParameter _freqDenominator;
        protected IFrequencyParameter _sourceFreqOffset;
        protected IBooleanParameter _sourceFreqOffsetState;
        protected IFrequencyParameter _sourceStartFreq;
        protected IFrequencyParameter _sourceStopFreq;
        protected IFrequencyParameter _sourceFreqRes;
        /// <summary>
        /// Raised by derived classes whenever they clip or revert a value; nothing here clears it.
        /// </summary>
        protected IBooleanParameter _clipMessage;

        /// <summary>
        /// The superiors are the dependency predecessors given by name; the Type[] overload gives
        /// them by type.
        /// </summary>
        public SourceParamsBaseDepInfo(IParameter param, IDataDictionary info, string[] superiorNames)
            : base(param, info, superiorNames)
        {
            // Runs after the DataObjDepInfo constructor, since the lookups read _data.
            InitSourceParams();
        }

        public SourceParamsBaseDepInfo(IParameter param, IDataDictionary info, Type[] superiorNames)
            : base(param, info, superiorNames)
        {
            InitSourceParams();
        }

        /// <summary>
        /// Takes the parameter as object and casts it. A value that is not an IParameter throws
        /// InvalidCastException here, while null passes the cast.
        /// </summary>
        public SourceParamsBaseDepInfo(object param, IDataDictionary info, string[] superiorNames) : this((IParameter)param, info, superiorNames) {}
        public SourceParamsBaseDepInfo(object param, IDataDictionary info, Type[] superiorNames) : this((IParameter)param, info, superiorNames) {}

        /// <summary>
        /// Fills every protected field by its fixed dictionary key. Derived classes dereference
        /// these fields without null checks.
        /// </summary>
        private void InitSourceParams()
        {
            _trackingEnabled = _data.SafeGet<IBooleanParameter>("SourceTrackingEnabled");
            _sourceAddress = _data.SafeGet<IStringParameter>("SourceAddress");
            _amplitudeOffset = _data.SafeGet<IRelativeAmplitudeParameter>("SourceAmplitudeOffset");
            _amplitude = _data.SafeGet<IAmplitudeParameter>("SourceAmplitude");
            _powerSweepState = _data.SafeGet<IBooleanParameter>("SourcePowerSweepState");
            _powerSweepStateAlias = _data.SafeGet<IEnumParameter>("SourcePowerSweepStateAlias");
            _powerRange = _data.SafeGet<IRelativeAmplitudeParameter>("SourcePowerRange");
            _minAmplitude = _data.SafeGet<IAmplitudeParameter>("SourceMinAmplitude");
            _maxAmplitude = _data.SafeGet<IAmplitudeParameter>("SourceMaxAmplitude");
            _amplitudeStep = _data.SafeGet<IRelativeAmplitudeParameter>("SourceAmplitudeStep");
            _amptdStepAuto = _data.SafeGet<IBooleanParameter>("SourceAmplitudeStepAuto");
            _sourceStartAmp = _data.SafeGet<IAmplitudeParameter>("SourceStartAmplitude");
            _sourceStopAmp = _data.SafeGet<IAmplitudeParameter>("SourceStopAmplitude");
            _trigger = _data.SafeGet<IEnumParameter>("SourceTriggerType");
            _busTriggerCapable = _data.SafeGet<IBooleanParameter>("SourceBusTriggerCapable");
            _extTriggerCapable = _data.SafeGet<IBooleanParameter>("SourceExtTriggerCapable");
            _escMaxFreq = _data.SafeGet<IFrequencyParameter>("SourceControlMaxFrequency");
            _escMinFreq = _data.SafeGet<IFrequencyParameter>("SourceControlMinFrequency");
            _freqNumerator = _data.SafeGet<IIntParameter>("SourceFreqMultiNumerator");
            _freqDenominator = _data.SafeGet<IIntParameter>("SourceFreqMultiDenominator");
            _sourceFreqOffset = _data.SafeGet<IFrequencyParameter>("SourceFreqOffset");
            _sourceFreqOffsetState = _data.SafeGet<IBooleanParameter>("SourceFreqOffsetState");
            _reverseSweepCapable = _data.SafeGet<IBooleanParameter>("SourceReverseSweepCapable");
            _reverseSweepState = _data.SafeGet<IBooleanParameter>("SourceSweepReverseState");
            _sourceStartFreq = _data.SafeGet<IFrequencyParameter>("SourceStartFrequency");
            _sourceStopFreq = _data.SafeGet<IFrequencyParameter>("SourceStopFrequency");
            _sourceFreqRes = _data.SafeGet<IFrequencyParameter>("SourceFrequencyResolution");
            _clipMessage = _data.SafeGet<IBooleanParameter>("SourceClipMessage");
        }
    }
}
