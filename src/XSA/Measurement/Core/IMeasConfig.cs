namespace Xsa.Measurement.Core
{
  using Agilent.SA.Instrument;
  using Agilent.SA.Instrument.PlatformDatabase;
  using Agilent.SA.Types;
  using System;

  /// <summary>
  /// Measurement configuration interface. This includes methods that return the individual
  /// HW configurations, and the optional items supported.
  /// </summary>
  public interface IMeasConfig : ICloneable
  {
    /// <summary>
    /// Gets a flag whether RF2 Input Port 75 Ohm is supported.
    /// </summary>
    bool Support_RF2_Input_75ohm
    {
      // Every member of this interface is a getter. A configuration changes only by replacing or
      // cloning the object, not through this interface.
      get;
    }

    /// <summary>
    /// Gets a flag whether RF2 Input Port MXE is supported.
    /// </summary>
    bool Support_RF2_Input_MXE
    {
      get;
    }

    /// <summary>
    /// Gets a flag whether RF2 Input Port mmWave is supported.
    /// </summary>
    bool Support_RF2_Input_mmWave
    {
      get;
    }

    /// <summary>
    /// Gets a flag whether Software Preselection is supported.
    /// </summary>
    bool Support_SW_Preselection
    {
      get;
    }

    /// <summary>
    /// Gets the flag whether the BbIQ Ind-IQ is supported or not.
    /// </summary>
    bool SupportBbiqIndIQ
    {
      get;
    }

    /// <summary>
    /// Gets the flag whether the USB preamp is installed or not.
    /// </summary>
    bool SupportUsbPreamp
    {
      get;
    }

    /// <summary>
    /// Gets the flag whether BbIQ is installed or not.
    /// </summary>
    bool SupportBBIQ
    {
      get;
    }

    /// <summary>
    /// Gets a flag whether the instrument supports unique sets of shared hardware components.
    /// </summary>
    bool SupportSharedComponents
    {
      get;
    }

    /// <summary>
    /// Gets a flat whether the instrument supports Fast Capture options.
    /// </summary>
    bool SupportFastCapture
    {
      get;
    }

    /// <summary>
    /// Gets a flag whether the instrument supports external mixing.
    /// </summary>
    bool SupportExternalMixing
    {
      get;
    }

    /// <summary>
    /// Gets a flag whether the instrument supports amplitude corrections.
    /// </summary>
    bool SupportAmpcor
    {
      get;
    }

    /// <summary>
    /// Gets a flag whether the instrument supports Mini-Probe Adapter ampcor options.
    /// </summary>
    bool SupportMPAdapterAmpcor
    {
      get;
    }

    /// <summary>
    /// Gets a flag whether the instrument supports wideband streaming.
    /// </summary>
    bool SupportWidebandStreaming
    {
      get;
    }

    /// <summary>
    /// Gets the whether to use Auto IF Type (AUTO key publGenOutputIfType).
    /// </summary>
    bool UseAutoIFType
    {
      // Unlike the Support flags, this and the other Use members choose a behavior rather than
      // report an installed capability.
      get;
    }

    /// <summary>
    /// Gets a flag indicating if we're using BTS/MS W-CDMA Analyzer.
    /// </summary>
    bool SupportRadioDeviceBtsMs
    {
      get;
    }

    /// <summary>
    /// Gets whether to use Ext Gain Setting (Ext_MM_Gain_Setting key publGenExtMxrGain)
    /// </summary>
    bool UseExtGainBtsMs
    {
      get;
    }

    /// <summary>
    /// Gets whether to use CF Step (CF_Step_Size key).
    /// </summary>
    bool UseCFStep
    {
      get;
    }

    /// <summary>
    /// Gets PNO Mapping Table to get preamp option name.
    /// </summary>
    PNOMappingTable PhaseNoiseOptionTable
    {
      // This returns an object rather than a flag. Whether a clone made through ICloneable shares
      // this table depends on the implementation.
      get;
    }

    /// <summary>
    /// Gets a flag to check if the measurement supports LO Gating 
    /// </summary>
    bool SupportLOGating
    {
      get;
    }

    /// <summary>
    /// Gets a flag to check if the measurement supports the FFT Gating
    /// </summary>
    bool SupportFftGating
    {
      get;
    }

    /// <summary>
    /// Gets a flag to check if the measurement supports the Video Domain Gating
    /// </summary>
    bool SupportVideoGating
    {
      get;
    }

    /// <summary>
    /// Gets a flag to check if the measurement supports Aux WB
    /// </summary>
    bool SupportAuxWB
    {
      get;
    }

    /// <summary> Gets the flag whether Stepped Buckets are supported or not </summary>
    bool SupportSteppedBuckets
    {
      get;
    }

    /// <summary>
    /// Gets a flag whether the instrument supports external differentiation.
    /// </summary>
    bool SupportExtDif
    {
      get;
    }

    /// <summary>
    /// Gets a flag whether the instrument supports auto external differentiation.
    /// </summary>
    bool SupportExtDifAuto
    {
      // This is read separately from SupportExtDif, so check each flag on its own rather than
      // assuming one implies the other.
      get;
    }

    /// <summary>
    /// Gets a flag whether the instrument supports audio input hardware.
    /// </summary>
    bool SupportAudioInput
    {
      get;
    }
  }
}
