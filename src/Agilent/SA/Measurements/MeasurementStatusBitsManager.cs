/*
 * Holds the questionable-status bits that a single measurement can raise and exposes them through
 * publish methods and boolean properties. Each bit is a StatusBitState held in a field, and
 * AddPredefinedBits registers most of them in StateTable, keyed by their StatusBit. The
 * no-result-available state and the measurement-invalid-frequency-out-of-range state are not
 * created here; they are obtained from the no-results manager through AddStatusBitStateShim. The
 * properties set or clear a bit, and the Publish methods hand a bit's state to PublishBitState.
 */
using System;

using Agilent.Physics;
using Agilent.SA;
using Agilent.SA.Application;
using Agilent.SA.Instrument.Shared.Api;
using Agilent.SA.Types;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Utils;

namespace Agilent.SA.Measurements
{
    public class MeasurementStatusBitsManager : StatusBitsManagerBase, IMeasurementStatusBitsManager
    {
        /// <summary>
        /// The base receives the measurement name with "[EachMeas]" appended, so a measurement
        /// named M is passed on as M[EachMeas].
        /// </summary>
        public MeasurementStatusBitsManager(string measName, IMessageService messageService, INoResultsStatusBitsManager noResultsMgr, StatusBit[] additionalBits = null)
            : base(measName + "[EachMeas]", messageService, additionalBits)
        {
            // By the time this check throws, the base constructor has already run with this
            // argument.
            if (messageService == null)
            {
                throw new ArgumentNullException("messageService");
            }

            // Only the concrete NoResultsStatusBitsManager can be used here. Any other
            // implementation, or null, leaves nrMgr null, and the assertion reports it.
            NoResultsStatusBitsManager nrMgr = noResultsMgr as NoResultsStatusBitsManager;

            AssertUtil.DebugAssert(this.GetType().Name, nrMgr != null, "Must supply a non-null noResultsMgr to this constructor");

            // These two states are obtained from nrMgr instead of being created here, and
            // AddPredefinedBits does not add them.
            _noResultAvailable = AddStatusBitStateShim(nrMgr, StatusQuestionableIntegrity.NoResultAvailable);
            AssertUtil.DebugAssert(this.GetType().Name, _noResultAvailable != null, "Could not find the 'no result available' status bit state");

            _measInvalidFreqOutOfRange = AddStatusBitStateShim(nrMgr, StatusQuestionableIntegrity.MeasInvalidFreqOutOfRange);
            AssertUtil.DebugAssert(this.GetType().Name, _measInvalidFreqOutOfRange != null, "Could not find the 'meas invalid - freq out of range' status bit state");
        }

        #region member variables

        /// <summary>
        /// Assigned in the constructor from the no-results manager; every other state below is
        /// created by a field initializer.
        /// </summary>
        StatusBitState _noResultAvailable;
        StatusBitState _measInvalidFreqOutOfRange;
        /// <summary>
        /// Field initializers run before the base constructor, so these states already exist
        /// whenever AddPredefinedBits is called.
        /// </summary>
        StatusBitState _inputOverload = new StatusBitState(StatusQuestionableIntegrity.InputOverload);
        StatusBitState _inputOverloadNoScpi = new StatusBitState(StatusQuestionableIntegrity.InputOverloadNoScpi);
        StatusBitState _adcOverload = new StatusBitState(StatusQuestionableIntegrity.ADCOverRange);
        StatusBitState _usbPreampOverload = new StatusBitState(StatusQuestionableIntegrity.UsbPreampOverload);
        StatusBitState _adcOverloadIQ = new StatusBitState(StatusQuestionableIntegrity.ADCOverRangeIQ);
        StatusBitState _iqOverVoltage = new StatusBitState(StatusQuestionableIntegrity.OverVoltageIQ);     
        StatusBitState _burstNotFound = new StatusBitState(StatusQuestionableIntegritySignal.BurstNotFound);
        StatusBitState _timingError = new StatusBitState(StatusQuestionableIntegritySignal.TimingError);
        StatusBitState _incorrectCarrier = new StatusBitState(StatusQuestionableIntegritySignal.IncorrectCarrier);
        StatusBitState _freqOutOfRange = new StatusBitState(StatusQuestionableIntegritySignal.FreqOutOfRange);
        StatusBitState _syncError = new StatusBitState(StatusQuestionableIntegritySignal.SyncError);
        StatusBitState _demodError = new StatusBitState(StatusQuestionableIntegritySignal.DemodError);
        StatusBitState _signalTooNoisy = new StatusBitState(StatusQuestionableIntegritySignal.SignalTooNoisy);
        StatusBitState _slotError = new StatusBitState(StatusQuestionableIntegritySignal.SlotError);
        StatusBitState _settingLimited = new StatusBitState(StatusQuestionableIntegrity.SettingModified);

        StatusBitState _preselBWConflict = new StatusBitState(StatusQuestionableIntegrity.PreselMeasBWConflict);

        StatusBitState _rfPreselOverload = new StatusBitState(StatusQuestionableIntegrity.RFPreselectorOverRange);

        StatusBitState _triggerError = new StatusBitState(StatusQuestionableIntegrity.TriggerProblem);
        StatusBitState _measurementError = new StatusBitState(StatusQuestionableIntegrity.MeasurementError);
        StatusBitState _memoryError = new StatusBitState(StatusQuestionableIntegrity.MemoryProblem);
        StatusBitState _insufficentData = new StatusBitState(StatusQuestionableIntegrity.InsufficientData);
        #endregion

        #region overridden
        /// <summary>
        /// Registers nineteen of the field states, keyed by their StatusBit. The two states from
        /// the no-results manager, the input-overload-no-SCPI state and the presel bandwidth
        /// conflict state are not added here.
        /// </summary>
        protected override void AddPredefinedBits()
        {
            StateTable.Add(_inputOverload.Bit, _inputOverload);
            StateTable.Add(_adcOverload.Bit, _adcOverload);
            StateTable.Add(_usbPreampOverload.Bit, _usbPreampOverload);
            StateTable.Add(_adcOverloadIQ.Bit, _adcOverloadIQ);
            StateTable.Add(_iqOverVoltage.Bit, _iqOverVoltage);
            StateTable.Add(_burstNotFound.Bit, _burstNotFound);
            StateTable.Add(_timingError.Bit, _timingError);
            StateTable.Add(_incorrectCarrier.Bit, _incorrectCarrier);
            StateTable.Add(_freqOutOfRange.Bit, _freqOutOfRange);
            StateTable.Add(_syncError.Bit, _syncError);
            StateTable.Add(_demodError.Bit, _demodError);
            StateTable.Add(_signalTooNoisy.Bit, _signalTooNoisy);
            StateTable.Add(_slotError.Bit, _slotError);
            StateTable.Add(_settingLimited.Bit, _settingLimited);
            StateTable.Add(_triggerError.Bit, _triggerError);
            StateTable.Add(_measurementError.Bit, _measurementError);
            StateTable.Add(_memoryError.Bit, _memoryError);
            StateTable.Add(_insufficentData.Bit,_insufficentData);
            StateTable.Add(_rfPreselOverload.Bit, _rfPreselOverload);
        }
        #endregion

        #region IMeasurementStatusBitsManager Members

        /// <summary>
        /// Each Publish method only hands one state to PublishBitState, always with false, and does
        /// nothing else to the bit.
        /// </summary>
        public void PublishNoResultAvailableStatus()
        {
            PublishBitState(_noResultAvailable, false);
        }
        public void PublishRfPreselOverloadStatus()
        {
            PublishBitState(_rfPreselOverload, false);
        }
        public void PublishAdcOverloadStatus()
        {
            PublishBitState(_adcOverload, false);
        }
        public void PublishAdcOverloadIQStatus()
        {
            PublishBitState(_adcOverloadIQ, false);
        }
        public void PublishIqOverVoltageStatus()
        {
            PublishBitState(_iqOverVoltage, false);
        }
        public void PublishUsbPreampStatus()
        {
            PublishBitState(_usbPreampOverload, false);
        }
        
        /// <summary>
        /// From here on the states belong to the StatusQuestionableIntegritySignal group rather
        /// than StatusQuestionableIntegrity.
        /// </summary>
        public void PublishBurstNotFoundStatus()
        {
            PublishBitState(_burstNotFound, false);
        }

        public void PublishTimingErrorStatus()
        {
            PublishBitState(_timingError, false);
        }

        public void PublishIncorrectCarrierStatus()
        {
            PublishBitState(_incorrectCarrier, false);
        }

        public void PublishFreqOutOfRangeStatus()
        {
            PublishBitState(_freqOutOfRange, false);
        }

        public void PublishSyncErrorStatus()
        {
            PublishBitState(_syncError, false);
        }

        public void PublishDemodErrorStatus()
        {
            PublishBitState(_demodError, false);
        }

        public void PublishSignalTooNoisyStatus()
        {
            PublishBitState(_signalTooNoisy, false);
        }
        public void PublishSlotErrorStatus()
        {
            PublishBitState(_slotError, false);
        }

        public void PublishSettingLimitedStatus()
        {
            PublishBitState(_settingLimited,false);
        }

        public void PublishTriggerErrorStatus()
        {
            PublishBitState(_triggerError, false);
        }

        public void PublishMeasurementErrorStatus()
        {
            PublishBitState(_measurementError, false);
        }

        public void PublishMemoryErrorStatus()
        {
            PublishBitState(_memoryError, false);
        }

        public void PublishInsufficientDataStatus()
        {
            PublishBitState(_insufficentData, false);
        }

        /// <summary>
        /// Publishes the state obtained from the no-results manager, not one created by this class.
        /// </summary>
        public void PublishMeasInvalidFreqOutOfRangeStatus()
        {
            PublishBitState(_measInvalidFreqOutOfRange, false);
        }

        /// <summary>
        /// Shared by every property setter. True calls SetBit and false calls ClearBit, so clearing
        /// an alias state also makes its base recompute its alias flag.
        /// </summary>
        void SetBitState(StatusBitState bitState, Boolean value)
        {
            if(value)
                bitState.SetBit();
            else
                bitState.ClearBit();
        }

        /// <summary>
        /// Getters return IsSet, which is the bit's own flag, not whether any alias of it is set.
        /// </summary>
        public Boolean NoResultAvailableState
        {
            get { return _noResultAvailable.IsSet; }
            set { SetBitState(_noResultAvailable, value); }
        }        
        
        public Boolean AdcOverloadState
        {
            get { return _adcOverload.IsSet; }
            set { SetBitState(_adcOverload, value); }
        }
        public Boolean AdcOverloadIQState
        {
            get { return _adcOverloadIQ.IsSet; }
            set { SetBitState(_adcOverloadIQ, value); }
        }
        public Boolean IqOverVoltage
        {
            get { return _iqOverVoltage.IsSet; }
            set { SetBitState(_iqOverVoltage, value); }
        }
        public Boolean BurstNotFoundState
        {
            get { return _burstNotFound.IsSet; }
            set { SetBitState(_burstNotFound, value); }
        }
        public Boolean TimingErrorState
        {
            get { return _timingError.IsSet; }
            set { SetBitState(_timingError, value); }
        }
        public Boolean IncorrectCarrierState
        {
            get { return _incorrectCarrier.IsSet; }
            set { SetBitState(_incorrectCarrier, value); }
        }
        public Boolean FreqOutOfRangeState
        {
            get { return _freqOutOfRange.IsSet; }
            set { SetBitState(_freqOutOfRange, value); }
        }
        public Boolean SyncErrorState
        {
            get { return _syncError.IsSet; }
            set { SetBitState(_syncError, value); }
        }

        public Boolean DemodErrorState
        {
            get { return _demodError.IsSet; }
            set { SetBitState(_demodError, value); }
        }

        public Boolean SignalTooNoisyState
        {
            get { return _signalTooNoisy.IsSet; }
            set { SetBitState(_signalTooNoisy, value); }
        }

        public Boolean SlotErrorState
        {
            get { return _slotError.IsSet; }
            set { SetBitState(_slotError, value); }
        }

        public bool RfPreselOverloadedStatusBit
        {
            get { return _rfPreselOverload.IsSet; }
            set { SetBitState(_rfPreselOverload, value); }
        }

        public bool UsbPreampOverloadState
        {
            get { return _usbPreampOverload.IsSet; }
            set { SetBitState(_usbPreampOverload, value); }
        }

        public Boolean SettingLimitedState
        {
            get { return _settingLimited.IsSet; }
            set { SetBitState(_settingLimited, value); }
        }
        /// <summary>
        /// Reads and writes the state obtained from the no-results manager in the constructor.
        /// </summary>
        public Boolean MeasInvalidFreqOutOfRangeState
        {
            get { return _measInvalidFreqOutOfRange.IsSet; }
            set { SetBitState(_measInvalidFreqOutOfRange, value); }
        }
        /// <summary>
        /// Works on _preselBWConflict even though that state is not in StateTable.
        /// </summary>
        public Boolean PreselBWConflictState
        {
            get { return _preselBWConflict.IsSet; }
            set { SetBitState(_preselBWConflict, value); }
        }
        #endregion
    }
}
