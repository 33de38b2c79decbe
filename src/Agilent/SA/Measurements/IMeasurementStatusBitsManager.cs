namespace Agilent.SA.Measurements
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using Agilent.SA.Instrument;
  using Agilent.SA.Types;
  using Agilent.SA.Eventing.Eventables;

  /// <summary>
  /// This interface must be implemented by each measurement (or individual measurement mode) in order to handle status
  /// bits properly.  Use this interface in order to take advantage of sharing software (and firmware) measurement 
  /// QX groups.
  /// </summary>
  public interface IMeasurementStatusBitsManager : IStatusBitsManager
  {
    /// <summary>
    /// Publishes "No Result Available" status without affecting the measurement status - the "No Result Available" status flag is NOT
    /// expected to be modified after entering the state.  This method is intended to be used from OnPublish.
    /// </summary>
    void PublishNoResultAvailableStatus();

    /// <summary>
    /// Publishes "RF Input Overload" & "RF Presel Overload" status without affecting the measurement status.<para></para>
    /// After entering the state, "no result" is asserted. "RF Presel Overload" may change after system state changed (retune).
    /// </summary>
    void PublishRfPreselOverloadStatus();

    /// <summary>
    /// Publishes "Adc Overload" status without affecting the measurement status.<para></para>
    /// This state flag can change after different measurement state.
    /// </summary>
    void PublishAdcOverloadStatus();

    /// <summary>
    /// Publishes "Adc Overload IQ" status without affecting the measurement status.<para></para>
    /// This state flag can change after different measurement state.
    /// </summary>
    void PublishAdcOverloadIQStatus();

    /// <summary>
    /// Publishes "IQ Over Voltage" status without affecting the measurement status.<para></para>
    /// After entering the state, "no result" is asserted. "IQ Over Voltage" can change after system state changed (retune).
    /// </summary>
    void PublishIqOverVoltageStatus();

    /// <summary>
    /// Publishes "Burst Not Found" status without affecting the measurement status.<para></para>
    /// After entering the state, "no result" is asserted.
    /// </summary>
    void PublishBurstNotFoundStatus();

    /// <summary>
    /// Publishes "Timing Error" status without affecting the measurement status.<para></para>
    /// After entering the state, "no result" is asserted.
    /// </summary>
    void PublishTimingErrorStatus();

    /// <summary>
    /// Publishes "Incorrect Carrier" status without affecting the measurement status.<para></para>
    /// After entering the state, "no result" is asserted.
    /// </summary>
    void PublishIncorrectCarrierStatus();

    /// <summary>
    /// Publishes "Freq Out of Range" status without affecting the measurement status.<para></para>
    /// After entering the state, "no result" is asserted.
    /// </summary>
    void PublishFreqOutOfRangeStatus();

    /// <summary>
    /// Publishes "Sync Error" status without affecting the measurement status.<para></para>
    /// After entering the state, "no result" is asserted.
    /// </summary>
    void PublishSyncErrorStatus();

    /// <summary>
    /// Publishes "Demod Error" status without affecting the measurement status.<para></para>
    /// After entering the state, "no result" is asserted.
    /// </summary>
    void PublishDemodErrorStatus();

    /// <summary>
    /// Publishes "Signal Too Noisy" status without affecting the measurement status.<para></para>
    /// After entering the state, "no result" is asserted.
    /// </summary>
    void PublishSignalTooNoisyStatus();

    /// <summary>
    /// Publishes "Slot Error" status without affecting the measurement status.<para></para>
    /// After entering the state, "no result" is asserted.
    /// </summary>
    void PublishSlotErrorStatus();

    /// <summary>
    /// Publishes "Setting Limited" status without affecting the measurement status.<para></para>
    /// After entering the state, "no result" is possible.
    /// </summary>
    void PublishSettingLimitedStatus();

    /// <summary>
    /// Publishes "Trigger Error" status without affecting the measurement status.<para></para>
    /// After entering the state, "no result" is possible.
    /// </summary>
    void PublishTriggerErrorStatus();

    /// <summary>
    /// Publishes "Measurement Error" status.<para></para>
    /// After entering the state, "no result" is NOT possible.
    /// </summary>
    void PublishMeasurementErrorStatus();

    /// <summary>
    /// Publishes "Memory Error" status.<para></para>
    /// After entering the state, "no result" is NOT possible.
    /// </summary>
    void PublishMemoryErrorStatus();

    /// <summary>
    /// Publishes "Insufficient Data" status.<para></para>
    /// After entering the state, "no result" is NOT possible.
    /// </summary>
    void PublishInsufficientDataStatus();

    /// <summary>
    /// Publishes "Meas Invalid, Freq Out of Range" status without affecting the measurement status.<para></para>
    /// After entering the state, "no result" is asserted.
    /// </summary>
    void PublishMeasInvalidFreqOutOfRangeStatus();

    /// <summary>
    /// "No Result Available" status.
    /// </summary>
    bool NoResultAvailableState
    {
      // Settable by the caller, so a detector can record the condition here. The Publish methods
      // above are separate calls that send it out.
      get;
      set;
    }

    /// <summary>
    /// "Adc Overload" status.
    /// </summary>
    bool AdcOverloadState
    {
      // Kept apart from AdcOverloadIQState, so RF and IQ overloads can be tracked on their own.
      // Each has its own Publish method.
      get;
      set;
    }

    /// <summary>
    /// "Adc Overload IQ" status.
    /// </summary>
    bool AdcOverloadIQState
    {
      get;
      set;
    }

    /// <summary>
    /// "IQ Over Voltage" status.
    /// </summary>
    bool IqOverVoltage
    {
      // This is the state behind PublishIqOverVoltageStatus. Its name has no State suffix, so
      // search for it by this exact name.
      get;
      set;
    }

    /// <summary>
    /// "Burst Not Found" status.
    /// </summary>
    bool BurstNotFoundState
    {
      get;
      set;
    }

    /// <summary>
    /// "Timing Error" status.
    /// </summary>
    bool TimingErrorState
    {
      get;
      set;
    }

    /// <summary>
    /// "Incorrect Carrier" status.
    /// </summary>
    bool IncorrectCarrierState
    {
      get;
      set;
    }

    /// <summary>
    /// "Freq Out of Range" status.
    /// </summary>
    bool FreqOutOfRangeState
    {
      get;
      set;
    }

    /// <summary>
    /// "Sync Error" status.
    /// </summary>
    bool SyncErrorState
    {
      get;
      set;
    }

    /// <summary>
    /// "Demod Error" status.
    /// </summary>
    bool DemodErrorState
    {
      get;
      set;
    }

    /// <summary>
    /// "Signal Too Noisy" status.
    /// </summary>
    bool SignalTooNoisyState
    {
      get;
      set;
    }

    /// <summary>
    /// "Slot Error" status.
    /// </summary>
    bool SlotErrorState
    {
      get;
      set;
    }

    /// <summary>
    /// "RF Presel Overload" status.
    /// </summary>
    bool RfPreselOverloadedStatusBit
    {
      // This is the state behind PublishRfPreselOverloadStatus. Its name ends in StatusBit rather
      // than State.
      get;
      set;
    }

    /// <summary>
    /// "Setting Limited" status.
    /// </summary>
    bool SettingLimitedState
    {
      get;
      set;
    }

    /// <summary>
    /// "Meas Invalid RF" status.
    /// </summary>
    bool MeasInvalidFreqOutOfRangeState
    {
      // Also declared on INoResultsStatusBitsManager. A class that implements both interfaces
      // satisfies both with one public property unless it implements one of them explicitly.
      get;
      set;
    }

    /// <summary>
    /// "Adc Overload USB" status.
    /// </summary>
    bool UsbPreampOverloadState
    {
      // This is the state that backs the USB preamp overload condition. No matching Publish method
      // is declared in this interface.
      get;
      set;
    }
  }

  /// <summary>
  /// This interface must be implemented by any class that needs to send out status bit updates (SetStatusBits, etc.).
  /// The interface currently allows for all possible SCPI STAT call methods known thus far - add to it as needed.
  /// </summary>
  public interface IStatusBitsManager
  {
    /// <summary>
    /// Set the given status bits with the given messages.  Clear unspecified bits.
    /// </summary>
    /// <param name="statusBitsTable">Hash table of StatusBits to strings.</param>
    void SetStatusBits(Hashtable statusBitsTable);

    /// <summary>
    /// Set the given status bits with the given messages.  Clear unspecified bits.
    /// </summary>
    /// <param name="statusBitsTable">Dictionary of StatusBits to strings.</param>
    void SetStatusBits(Dictionary<StatusBit, string> statusBitsTable);

    /// <summary>
    /// Set the given status bits with the given messages.  Clear unspecified bits.
    /// </summary>
    /// <param name="statusBitsTable">Hash table of StatusBits to strings.</param>
    void SetStatusBitsWithCustomMessage(Hashtable statusBitsTable);

    /// <summary>
    /// Set the given status bits with the given messages.  Clear unspecified bits.
    /// </summary>
    /// <param name="statusBitsTable">Dictionary of StatusBits to strings.</param>
    void SetStatusBitsWithCustomMessage(Dictionary<StatusBit, string> statusBitsTable);

    /// <summary>
    /// Clears all status messages.
    /// </summary>
    void ClearStateMessage();

    /// <summary>
    /// Clears all set messages.
    /// </summary>
    void ClearSetMessages();

    /// <summary>
    /// Publish all state bits.
    /// </summary>
    void Publish();

    /// <summary>
    /// Gets a descriptive name for the entity implementing this interface (used for debugging).
    /// </summary>
    string Name
    {
      // Only debugging uses are described for this name. Nothing in these interfaces reads it.
      get;
    }
  }

  /// <summary>
  /// This interface must be implemented by each measurement (or individual measurement mode) in order to detect No Results and handle
  /// status bits properly, whether or not a Specialized Results Data Manager (SRDM) is implemented for that measurement.  If the measurement
  /// has an SRDM, use this interface to turn off all status messages when there is no result to display.  (The reason that these
  /// methods reside in a measurement-level class is that more than one SRDM may be used across multiple modes - thus, it is more efficient
  /// to manage the No Results detection and status bits at the measurement level than in each mode.)
  /// </summary>
  public interface INoResultsStatusBitsManager : IStatusBitsManager
  {
    // Publishers

    /// <summary>
    /// Publishes "No Result Available" status bit if the result is NOT viewable.  If there is a viewable result, the publish operation
    /// is omitted.
    /// </summary>
    /// <param name="value">If true, the result is NOT viewable (i.e., "No Results" exist currently).  If false, a result is available
    /// to view.</param>
    /// <param name="force">Override the "NR is only published when true" behavior of this method.</param>
    void SetAndPublishNoResultAvailableStatus(bool value, bool force = false);

    /// <summary>
    /// Publishes "Meas Invalid, Freq Out of Range".  Only the bit is published - do not send the state, too, as it can foul up
    /// the detection logic.
    /// </summary>
    /// <param name="value">If true, the condition is valid.</param>
    /// <param name="force">Override the "NR is only published when true" behavior of this method.</param>
    void SetAndPublishMeasInvalidFreqOutOfRangeStatus(bool value, bool force = false);

    /// <summary>
    /// Publishes "Meas Invalid, Ext Mixing (of LO)".  Only the bit is published - do not send the state, too, as it can foul up
    /// the detection logic.
    /// </summary>
    /// <param name="value">If true, the condition is valid.</param>
    /// <param name="force">Override the "NR is only published when true" behavior of this method.</param>
    void SetAndPublishMeasInvalidExtMixingStatus(bool value, bool force = false);

    /// <summary>
    /// Publishes "Meas Invalid, IQ in".  Only the bit is published - do not send the state, too, as it can foul up
    /// the detection logic.
    /// </summary>
    /// <param name="value">If true, the condition is valid.</param>
    /// <param name="force">Override the "NR is only published when true" behavior of this method.</param>
    void SetAndPublishMeasInvalidIQStatus(bool value, bool force = false);

    /// <summary>
    /// Publishes "Meas Invalid, USB Preamp".  Only the bit is published - do not send the state, too, as it can foul up
    /// the detection logic.
    /// </summary>
    /// <param name="value">If true, the condition is valid.</param>
    /// <param name="force">Override the "NR is only published when true" behavior of this method.</param>
    void SetAndPublishMeasInvalidUsbPreampStatus(bool value, bool force = false);

    /// <summary>
    /// Publishes "Meas Invalid, RF 2 input on 75 Ohm".  Only the bit is published - do not send the state, too, as it can foul up
    /// the detection logic.
    /// </summary>
    /// <param name="value">If true, the condition is valid.</param>
    /// <param name="force">Override the "NR is only published when true" behavior of this method.</param>
    void SetAndPublishMeasInvalidRF2Input75OhmStatus(bool value, bool force = false);

    /// <summary>
    /// Publishes "Meas Invalid, RF 2 input MXE".  Only the bit is published - do not send the state, too, as it can foul up
    /// the detection logic.
    /// </summary>
    /// <param name="value">If true, the condition is valid.</param>
    /// <param name="force">Override the "NR is only published when true" behavior of this method.</param>
    void SetAndPublishMeasInvalidRF2InputMXEStatus(bool value, bool force = false);

    /// <summary>
    /// Publishes "Meas Invalid, RF 2 input mmWave".  Only the bit is published - do not send the state, too, as it can foul up
    /// the detection logic.
    /// </summary>
    /// <param name="value">If true, the condition is valid.</param>
    /// <param name="force">Override the "NR is only published when true" behavior of this method.</param>
    void SetAndPublishMeasInvalidRF2Input_mmWaveStatus(bool value, bool force = false);

    /// <summary>
    /// Publishes "Meas Invalid, Ext (4 MHz) IF out on".  Only the bit is published - do not send the state, too, as it can foul up
    /// the detection logic.
    /// </summary>
    /// <param name="value">If true, the condition is valid.</param>
    /// <param name="force">Override the "NR is only published when true" behavior of this method.</param>
    void SetAndPublishMeasInvalidExtIFOutOnStatus(bool value, bool force = false);

    /// <summary>
    /// Publishes "Meas Invalid, IF 2 out on".  Only the bit is published - do not send the state, too, as it can foul up
    /// the detection logic.
    /// </summary>
    /// <param name="value">If true, the condition is valid.</param>
    /// <param name="force">Override the "NR is only published when true" behavior of this method.</param>
    void SetAndPublishMeasInvalidIF2OutOnStatus(bool value, bool force = false);

    /// <summary>
    /// Publishes "Meas Invalid, Input Port None".  Only the bit is published - do not send the state, too, as it can foul up
    /// the detection logic.
    /// </summary>
    /// <param name="value">If true, the condition is valid.</param>
    /// <param name="force">Override the "NR is only published when true" behavior of this method.</param>
    void SetAndPublishMeasInvalidInputPortNoneStatus(bool value, bool force = false);

    /// <summary>
    /// Publishes "Meas Invalid, Hardware Audio" (an Audio Measurement status) without affecting the measurement status.  Only the bit is published - do not send the state, 
    /// too, as it can foul up the detection logic.
    /// </summary>
    /// <param name="value">If true, the condition is valid.</param>
    /// <param name="force">Override the "NR is only published when true" behavior of this method.</param>
    void SetAndPublishMeasInvalidAudioStatus(bool value, bool force = false);


    // Detectors

    /// <summary>
    /// "No Result Available" status.
    /// </summary>
    bool NoResultAvailableState
    {
      // Also declared on IMeasurementStatusBitsManager. If one class implements both interfaces, a
      // single public property serves both, so the two views always show the same value.
      get;
      set;
    }

    /// <summary>
    /// "Meas Invalid, RF Out of Range" status.
    /// </summary>
    bool MeasInvalidFreqOutOfRangeState
    {
      // Shared by name with IMeasurementStatusBitsManager in the same way as
      // NoResultAvailableState. Both views read one value unless one is implemented explicitly.
      get;
      set;
    }

    /// <summary>
    /// "Meas Invalid, Ext Mixing (of LO)" status.
    /// </summary>
    bool MeasInvalidExtMixingState
    {
      get;
      set;
    }

    /// <summary>
    /// "Meas Invalid, IQ in" status.
    /// </summary>
    bool MeasInvalidIQState
    {
      get;
      set;
    }

    /// <summary>
    /// "Meas Invalid, USB Preamp" status.
    /// </summary>
    bool MeasInvalidUsbPreampState
    {
      get;
      set;
    }

    /// <summary>
    /// "Meas Invalid, RF 2 input on 75 Ohm" status.
    /// </summary>
    bool MeasInvalidRF2Input75OhmState
    {
      get;
      set;
    }

    /// <summary>
    /// "Meas Invalid, RF 2 input MXE" status.
    /// </summary>
    bool MeasInvalidRF2InputMXEState
    {
      get;
      set;
    }

    /// <summary>
    /// "Meas Invalid, RF 2 input mmWave" status.
    /// </summary>
    bool MeasInvalidRF2Input_mmWaveState
    {
      get;
      set;
    }

    /// <summary>
    /// "Meas Invalid, Ext (4 MHz) IF out on" status.
    /// </summary>
    bool MeasInvalidExtIFOutOnState
    {
      get;
      set;
    }

    /// <summary>
    /// "Meas Invalid, IF 2 out on" status.
    /// </summary>
    bool MeasInvalidIF2OutOnState
    {
      get;
      set;
    }

    /// <summary>
    /// "Meas Invalid, Audio" status.
    /// </summary>
    bool MeasInvalidAudioState
    {
      // Paired with SetAndPublishMeasInvalidAudioStatus. Per that method, only the bit is
      // published and this state is not sent with it.
      get;
      set;
    }

    /// <summary>
    /// "Meas Invalid, Input Port None" status.
    /// </summary>
    bool MeasInvalidInputPortNoneState
    {
      get;
      set;
    }
  }
}
