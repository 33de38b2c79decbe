namespace Agilent.SA.Application
{
  using Keysight.Ccl.Api.UI;

  /// <summary>
  /// Kinds of CALCulate:DATA commands.
  /// </summary>
  public enum CalcDataCommandType
  {
    /// <summary>CALCulate:DATA</summary>
    CalcData = 0,

    /// <summary>CALCulate:DATA:COMPress</summary>
    CalcDataComp = 1,

    /// <summary>CALCulate:DATA:PEAKs</summary>
    CalcDataPeak = 2,
  }

  /// <summary>
  /// Compression types of CALCulate:DATA:COMPress.
  /// </summary>
  public enum CalcDataCompressType
  {
    /// <summary>Block data</summary>
    [ScpiName("BLOCk")]
    Block = 0,

    /// <summary>Curve fit</summary>
    [ScpiName("CFIT")]
    Cfit = 1,

    /// <summary>Maximum</summary>
    [ScpiName("MAXimum")]
    Maximum = 2,

    /// <summary>Minimum</summary>
    [ScpiName("MINimum")]
    Minimum = 3,

    /// <summary>Mean</summary>
    [ScpiName("MEAN")]
    Mean = 4,

    /// <summary>Decibel mean</summary>
    [ScpiName("DMEan")]
    DMean = 5,

    /// <summary>Root mean square</summary>
    [ScpiName("RMS")]
    Rms = 6,

    /// <summary>Sample</summary>
    [ScpiName("SAMPle")]
    Sample = 7,

    /// <summary>Standard deviation</summary>
    [ScpiName("SDEViation")]
    SDeviation = 8,

    /// <summary>Pulse phase</summary>
    [ScpiName("PPHase")]
    Pphase = 9,
  }

  /// <summary>
  /// Display line conditions of CALCulate:DATA:PEAKs.
  /// </summary>
  public enum CalcDataPeakLineType
  {
    /// <summary>All peaks</summary>
    [ScpiName("ALL")]
    All = 0,

    /// <summary>Peaks greater than the display line</summary>
    [ScpiName("GTDLine")]
    GTDLine = 1,

    /// <summary>Peaks less than the display line</summary>
    [ScpiName("LTDLine")]
    LTDLine = 2,
  }

  /// <summary>
  /// Sort orders of CALCulate:DATA:PEAKs.
  /// </summary>
  public enum CalcDataPeakType
  {
    /// <summary>Sort by amplitude</summary>
    [ScpiName("AMPLitude")]
    Amplitude = 0,

    /// <summary>Sort by frequency</summary>
    [ScpiName("FREQuency")]
    Frequency = 1,

    /// <summary>Sort by time</summary>
    [ScpiName("TIME")]
    Time = 2,
  }

  /// <summary>
  /// Output data formats.
  /// </summary>
  internal enum FormatType
  {
    /// <summary>ASCII</summary>
    [ScpiName("ASCii")]
    Ascii = 0,

    /// <summary>Integer</summary>
    [ScpiName("INTeger")]
    Integer = 1,

    /// <summary>Real</summary>
    [ScpiName("REAL")]
    Real = 2,
  }
}
