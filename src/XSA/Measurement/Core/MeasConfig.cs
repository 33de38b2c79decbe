using System;
using Agilent.SA.Spectrum ;
using Agilent.SA.Types;
using Agilent.SA.Instrument;
using Keysight.SA.Data;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Utils;
using Agilent.PSA.X10.ModNet.XAP.SA.HardwareMgmt;
using Agilent.HardwareManagement;
using Agilent.SA.Apps.PerformStatusChecks;

namespace Xsa.Measurement.Core
{
    /// <summary>
    /// Conditional("DEBUG"): calls are removed unless the caller is compiled with DEBUG, and then
    /// filePath keeps the value it was passed in with.
    /// </summary>
    public class DebugArrayAllocation
    {
        [System.Diagnostics.Conditional("DEBUG")]
        public static void GetArraySegmentExTraceFileLocation<T>(ref string filePath)
        {
            filePath = "C:\\Temp\\ArraySegmentEx_" + typeof(T) + "_Trace.txt";
        }
    }

    /// <summary>
    /// Feature flags read by the framework for a measurement. All are false by default except
    /// Support_RF2_Input_MXE. Subclasses may override the virtual ones, so a getter can return
    /// something other than what was set.
    /// </summary>
    public class MeasConfig : IMeasConfig, ICloneable
    {
        private bool _supportBbiq;
        private bool _supportExtMixing;
		private bool _useAutoIFType;
        private bool _supportRadioDeviceBtsMs;
        private bool _useExtGainBtsMs;
        private bool _useCFStep;
        private bool _supportSharedComponents;

        // Informs the BBIQ UI Manager that this is a measurement configuration with optional Support_75ohm
        public bool Support_RF2_Input_75ohm { get; set; }

        // Informs the BBIQ UI Manager that this is a measurement configuration with optional MXE Front End support
        public bool Support_RF2_Input_MXE { get; set; }

        // Informs the BBIQ UI Manager that this is a measurement configuration with optional mmWave Front End support
        public bool Support_RF2_Input_mmWave { get; set; }

		// Informs the BBIQ UI Manager that this is a measurement configuration with optional Software Preselector support
		public bool Support_SW_Preselection { get; set; }

        // Informs the BBIQ UI Manager that this is a measurement configuration with optional independent I/Q support
        public bool SupportBbiqIndIQ { get; set; }

        // Informs the BBIQ UI Manager that this is a measurement configuration with optional USB Preamp support
        public bool SupportUsbPreamp { get; set; }

        /// <summary>
        /// Gets or sets the flag indicating if BBIQ passthrough mode is supported.
        /// </summary>
        public virtual bool SupportBBIQ
        {
            // VsaBaseMeasConfig overrides only the getter; its setter still writes this field.
            get { return _supportBbiq; }

            set { _supportBbiq = value; }
        }

        /// <summary>
        /// Gets or sets a flag to indicate if a measurement shared components within the SA Application framework.
        ///
        /// If enabled, then the SA application framework will create two instances of a measurement plugin (MeasurementBase)
        /// where each instance utilizes a different version of the shared components (InputLibrary and DSP).
        /// </summary>
        public virtual bool SupportSharedComponents
        {
            // OrfsMeasConfig's getter always returns true and ignores this field.
            get { return _supportSharedComponents; }

            set { _supportSharedComponents = value; }
        }

        /// <summary>
        ///  Informs the Ampcor system that this is an Adapter type that uses Adapter Ampcor files.
        /// </summary>
        public bool SupportAmpcor { get; set; }

        //  if true, performs Ampcor adjustment on measurement data based on the MP adapter ampcor factors
        public bool SupportMPAdapterAmpcor { get; set; }

        // if true, measurement supports External Mixing
        public virtual bool SupportExternalMixing
        {
            // LogPlotMeasConfig's getter always returns true and ignores this field.
            get { return _supportExtMixing; }

            set { _supportExtMixing = value; }
        }

        // Informs the UI that this is an measurement configuration that supports Fast Capture
        public bool SupportFastCapture { get; set; }

        // Informs the UI that this is an measurement configuration that supports Wide Band IQ Path Streaming
        public bool SupportWidebandStreaming { get; set; }

		public virtual bool UseAutoIFType
		{
            get { return _useAutoIFType; }

            set { _useAutoIFType = value; }
        }

        public virtual bool SupportRadioDeviceBtsMs
        {
            get { return _supportRadioDeviceBtsMs; }

            set { _supportRadioDeviceBtsMs = value; }
        }

        public virtual bool UseExtGainBtsMs
        {
            get { return _useExtGainBtsMs; }

            set { _useExtGainBtsMs = value; }
        }

        public virtual bool UseCFStep
        {
            get { return _useCFStep; }

            set { _useCFStep = value; }
        }

        // Informs the UI that represents the phase noise option mapping table.
        public PNOMappingTable PhaseNoiseOptionTable { get; set; }

        // Informs the UI that this is an measurement configuration that supports LO Gating
        public bool SupportLOGating { get; set; }

        // Informs the UI that this is an measurement configuration that supports Fft Gating
        public bool SupportFftGating { get; set; }

        // Informs the UI that this is an measurement configuration that supports Video Gating
        public bool SupportVideoGating { get; set; }

        // Informs the UI that this is an measurement configuration that supports Aux Wide Band
        public bool SupportAuxWB { get; set; }

        // Informs the UI that this is a measurement configuration that supports ext and digital IF preselection
        public bool SupportExtDif { get; set; }

        // Informs the UI that this is a measurement configuration that supports audio input
        public bool SupportAudioInput { get; set; }

        // Informs the UI that this is a measurement configuration that supports stepped resolution bandwidth
        public bool SupportSteppedBuckets { get; set; }

        // Informs the BBIQ UI Maanager that this is an EXA-S, frequency count measurement configuration that supports
        // External, Digital and Auto IF preselector modes.
        public bool SupportExtDifAuto { get; set; }

        public MeasConfig()
        {
            PhaseNoiseOptionTable = PNOMappingTable.Default;

            Support_RF2_Input_75ohm = false;
            // The only support flag that is on by default.
            Support_RF2_Input_MXE = true;
            Support_RF2_Input_mmWave = false;
            Support_SW_Preselection = false;
            SupportBbiqIndIQ = false;
            SupportUsbPreamp = false;

            _supportSharedComponents = false;
            SupportAmpcor = false;
            SupportMPAdapterAmpcor = false;
            SupportFastCapture = false;
            SupportWidebandStreaming = false;
            SupportLOGating = false;
            SupportFftGating = false;
            SupportVideoGating = false;
            SupportAuxWB = false;
            _supportBbiq = false;
            _supportExtMixing = false;
			_useAutoIFType = false;
            // _supportRadioDeviceBtsMs is not assigned here; it starts false as a field default.
            _useExtGainBtsMs = false;
            _useCFStep = false;
            SupportSteppedBuckets = false;
            SupportExtDif = false;
            SupportExtDifAuto = false;
            SupportAudioInput = false;
        }

        /// <summary>
        /// CreateInstance gives the runtime subclass and CloneCore fills it. A subclass with state
        /// of its own must override both, as VsaBaseMeasConfig does.
        /// </summary>
        public object Clone()
        {
            MeasConfig clone = CreateInstance();

            clone.CloneCore(this);

            return clone;
        }

        protected virtual MeasConfig CreateInstance()
        {
            return new MeasConfig();
        }

        protected virtual void CloneCore(MeasConfig source)
        {
            // Copies go through the properties, so a source's overridden getter decides the value
            // that lands in the clone's field.
            Support_RF2_Input_75ohm = source.Support_RF2_Input_75ohm;
            Support_RF2_Input_MXE = source.Support_RF2_Input_MXE;
            Support_RF2_Input_mmWave = source.Support_RF2_Input_mmWave;
            Support_SW_Preselection = source.Support_SW_Preselection;
            SupportBbiqIndIQ = source.SupportBbiqIndIQ;
            SupportUsbPreamp = source.SupportUsbPreamp;

            // From an OrfsMeasConfig source this reads true, whatever its field holds.
            SupportSharedComponents = source.SupportSharedComponents;
            // From a VsaBaseMeasConfig source this may be the dictionary's flag, which the clone
            // then stores in its base field.
            SupportBBIQ = source.SupportBBIQ;
            SupportAmpcor = source.SupportAmpcor;
            SupportMPAdapterAmpcor = source.SupportMPAdapterAmpcor;
            SupportExternalMixing = source.SupportExternalMixing;
            SupportFastCapture = source.SupportFastCapture;
            SupportWidebandStreaming = source.SupportWidebandStreaming;
            PhaseNoiseOptionTable = source.PhaseNoiseOptionTable;
            SupportLOGating = source.SupportLOGating;
            SupportFftGating = source.SupportFftGating;
            SupportVideoGating = source.SupportVideoGating;
            SupportAuxWB = source.SupportAuxWB;
            UseAutoIFType = source.UseAutoIFType;
            SupportRadioDeviceBtsMs = source.SupportRadioDeviceBtsMs;
            UseExtGainBtsMs = source.UseExtGainBtsMs;
            UseCFStep = source.UseCFStep;
            SupportSteppedBuckets = source.SupportSteppedBuckets;
            SupportExtDif = source.SupportExtDif;
            SupportExtDifAuto = source.SupportExtDifAuto;
            SupportAudioInput = source.SupportAudioInput;
        }
    }

    /// <summary>
    /// Measurement configuration that is specific for Orfs use.
    /// </summary>
    public class OrfsMeasConfig : MeasConfig
    {
        /// <summary>
        /// Gets or sets a flag to indicate if a measurement shared components within the SA Application framework.
        /// 
        /// If enabled, then the SA application framework will create two instances of a measurement plugin (MeasurementBase)
        /// where each instance utilizes a different version of the shared components (InputLibrary and DSP).
        /// </summary>
        public override bool SupportSharedComponents
        {
            // The inherited setter still stores into the base field, but this getter never reads
            // it.
            get { return true; }
        }

        /// <summary>
        /// Create a clone of this measurement parameters instance.
        /// </summary>
        protected override MeasConfig CreateInstance()
        {
            return new OrfsMeasConfig();
        }
    }

    /// <summary>
    /// Measurement configuration that is specific for logPlot use.
    /// </summary>
    public class LogPlotMeasConfig : MeasConfig
    {
        /// <summary>
        /// Gets or sets the flag indicating if external mixing mode is supported.
        /// </summary>
        public override bool SupportExternalMixing
        {
            // The inherited setter still stores into the base field, but this getter never reads
            // it.
            get { return true; }
        }

        /// <summary>
        /// Create a clone of this measurement parameters instance.
        /// </summary>
        protected override MeasConfig CreateInstance()
        {
            return new LogPlotMeasConfig();
        }
    }

    /// <summary>
    /// Measurement Configuration that is specific to Wave & Meas, ChannelBuilder, CombinedWaveForm support.
    /// </summary>
    public class WaveformMeasConfig : MeasConfig
    {
        public WaveformMeasConfig()
        {
            // Clone overwrites these four defaults, because CloneCore runs after construction and
            // copies the source's values.
            UseAutoIFType = true;
            UseExtGainBtsMs = true;
            UseCFStep = true;
            SupportBBIQ = true;
        }

        /// <summary>
        /// Create a clone of this measurement parameters instance.
        /// </summary>
        protected override MeasConfig CreateInstance()
        {
            return new WaveformMeasConfig();
        }
    }

    public class VsaBaseMeasConfig : MeasConfig
    {
        public override bool SupportBBIQ
        {
            // A boolean flag in the dictionary wins; without a dictionary or such a flag, the
            // value set through the base is used.
            get
            {
                // check platform... else return base
                if (DataDictionary != null)
                {
                    IBooleanParameter isBbiqSupported = DataDictionary[BbiqEnabledString] as IBooleanParameter;
                    if (isBbiqSupported != null)
                        return isBbiqSupported.Value;
                }
                return base.SupportBBIQ;
            }
        }

        private IDataDictionary DataDictionary { get; set; }
        private string BbiqEnabledString { get; set; }
        public VsaBaseMeasConfig(IDataDictionary dataDictionary, string bbiqEnabledString)
        {
            DataDictionary = dataDictionary;
            BbiqEnabledString = bbiqEnabledString;
        }
        protected override MeasConfig CreateInstance()
        {
            // CloneCore replaces both arguments with the source's dictionary and flag name.
            return new VsaBaseMeasConfig (null,"");
        }
        protected override void CloneCore(MeasConfig source)
        {
            base.CloneCore(source);
            // The cast holds because Clone passes the instance it was called on, and virtual
            // dispatch made that a VsaBaseMeasConfig.
            DataDictionary = ((VsaBaseMeasConfig)source).DataDictionary;
            BbiqEnabledString = ((VsaBaseMeasConfig)source).BbiqEnabledString;
        }
    }
}
