using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;


namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Manager for Result Available status bits (Questionable Integrity Condition)
    /// </summary>
    public class NoResultsStatusBitsManager : StatusBitsManagerBase, INoResultsStatusBitsManager
    {
        #region Private Fields

        /// <summary>
        /// Status bit for "NoResultAvailable"
        /// </summary>
        private StatusBitState _noResultAvailable = new StatusBitState(StatusQuestionableIntegrity.NoResultAvailable);

        /// <summary>
        /// Status bit for "MeasInvalidFreqOutOfRange"
        /// </summary>
        private StatusBitState _measInvalidFreqOutOfRange = new StatusBitState(StatusQuestionableIntegrity.MeasInvalidFreqOutOfRange);

        /// <summary>
        /// Status bit for "MeasInvalidIQ"
        /// </summary>
        private StatusBitState _measInvalidIQ = new StatusBitState(StatusQuestionableIntegrity.MeasInvalidIQ);

        /// <summary>
        /// Status bit for "MeasInvalidExtMixing"
        /// </summary>
        private StatusBitState _measInvalidExtMixing = new StatusBitState(StatusQuestionableIntegrity.MeasInvalidExtMixing);

        /// <summary>
        /// Status bit for "MeasInvalidInputPortNone"
        /// </summary>
        private StatusBitState _measInvalidInputPortNone = new StatusBitState(StatusQuestionableIntegrity.MeasInvalidInputPortNone);

        /// <summary>
        /// Status bit for "MeasInvalidUsbPreamp"
        /// </summary>
        private StatusBitState _measInvalidUsbPA = new StatusBitState(StatusQuestionableIntegrity.MeasInvalidUsbPreamp);

        /// <summary>
        /// Status bit for "MeasInvalid_RF2_Input_75ohm"
        /// </summary>
        private StatusBitState _measInvalidRF2Input75ohm = new StatusBitState(StatusQuestionableIntegrity.MeasInvalid_RF2_Input_75ohm);

        /// <summary>
        /// Status bit for "MeasInvalid_RF2_Input_MXE"
        /// </summary>
        private StatusBitState _measInvalidRF2InputMXE = new StatusBitState(StatusQuestionableIntegrity.MeasInvalid_RF2_Input_MXE);
        /// <summary>
        /// Status bit for "MeasInvalid_RF2_Input_mmWave"
        /// </summary>
        private StatusBitState _measInvalidRF2Input_mmWave = new StatusBitState(StatusQuestionableIntegrity.MeasInvalid_RF2_Input_mmWave);
        /// <summary>
        /// Status bit for "MeasInvalid_Ext_IF_Out_On"
        /// </summary>
        private StatusBitState _measInvalidExtIFOutOn = new StatusBitState(StatusQuestionableIntegrity.MeasInvalid_Ext_IF_Out_On);

        /// <summary>
        /// Status bit for "MeasInvalid_IF2_Out_On"
        /// </summary>
        private StatusBitState _measInvalidIF2OutOn = new StatusBitState(StatusQuestionableIntegrity.MeasInvalid_IF2_Out_On);

        /// <summary>
        /// Status bit for "MeasInvalidAudio"
        /// </summary>
        private StatusBitState _measInvalidAudio = new StatusBitState(StatusQuestionableIntegrity.MeasInvalidAudio);
        #endregion

        #region Public Methods
        /// <summary>
        /// The "[NoResults]" suffix tells this manager apart from other status-bit managers of the
        /// same measurement. The message service is optional and can be supplied later through
        /// SetMessageService.
        /// </summary>
        public NoResultsStatusBitsManager(string measName, IMessageService messageService = null)
            : base(measName + "[NoResults]", messageService)
        {
        }
        #endregion

        #region Overriden Methods

        /// <summary>
        /// Add StatusBits to the state table that are measurement specific. This method
        /// is called from the base class constructor and will be called once per derived class.
        /// </summary>
        protected override void AddPredefinedBits()
        {
            // This runs from the base constructor. It still sees the bit fields because C# runs
            // field initializers before the base constructor, so moving those initializers into
            // this class's constructor body would leave them null here.
            StateTable.Add(_noResultAvailable.Bit, _noResultAvailable);
            StateTable.Add(_measInvalidFreqOutOfRange.Bit, _measInvalidFreqOutOfRange);
            StateTable.Add(_measInvalidIQ.Bit, _measInvalidIQ);
            StateTable.Add(_measInvalidExtMixing.Bit, _measInvalidExtMixing);
            StateTable.Add(_measInvalidUsbPA.Bit, _measInvalidUsbPA);
            StateTable.Add(_measInvalidRF2Input75ohm.Bit, _measInvalidRF2Input75ohm);
            StateTable.Add(_measInvalidRF2InputMXE.Bit, _measInvalidRF2InputMXE);
            StateTable.Add(_measInvalidRF2Input_mmWave.Bit, _measInvalidRF2Input_mmWave);
            StateTable.Add(_measInvalidExtIFOutOn.Bit, _measInvalidExtIFOutOn);
            StateTable.Add(_measInvalidIF2OutOn.Bit, _measInvalidIF2OutOn);
            StateTable.Add(_measInvalidAudio.Bit, _measInvalidAudio);
            // Each bit is registered once, keyed by its own bit value. A new bit needs a field, an
            // entry here, a setter and a property.
            StateTable.Add(_measInvalidInputPortNone.Bit, _measInvalidInputPortNone);
        }
        #endregion


        #region Additional Public Setters

        /// <summary>
        /// Every SetAndPublish method forwards value and force unchanged to the base class, which
        /// decides whether to publish.
        /// </summary>
        public void SetAndPublishNoResultAvailableStatus(bool value, bool force = false)
        {
            SetAndPublishBitState(_noResultAvailable, value, force);
        }

        public void SetAndPublishMeasInvalidFreqOutOfRangeStatus(bool value, bool force = false)
        {
            SetAndPublishBitState(_measInvalidFreqOutOfRange, value, force);
        }

        public void SetAndPublishMeasInvalidExtMixingStatus(bool value, bool force = false)
        {
            SetAndPublishBitState(_measInvalidExtMixing, value, force);
        }

        public void SetAndPublishMeasInvalidIQStatus(bool value, bool force = false)
        {
            SetAndPublishBitState(_measInvalidIQ, value, force);
        }

        public void SetAndPublishMeasInvalidUsbPreampStatus(bool value, bool force = false)
        {
            SetAndPublishBitState(_measInvalidUsbPA, value, force);
        }

        public void SetAndPublishMeasInvalidRF2Input75OhmStatus(bool value, bool force = false)
        {
            SetAndPublishBitState(_measInvalidRF2Input75ohm, value, force);
        }
        public void SetAndPublishMeasInvalidRF2InputMXEStatus(bool value, bool force = false)
        {
            SetAndPublishBitState(_measInvalidRF2InputMXE, value, force);
        }
        public void SetAndPublishMeasInvalidRF2Input_mmWaveStatus(bool value, bool force = false)
        {
            SetAndPublishBitState(_measInvalidRF2Input_mmWave, value, force);
        }
        public void SetAndPublishMeasInvalidExtIFOutOnStatus(bool value, bool force = false)
        {
            SetAndPublishBitState(_measInvalidExtIFOutOn, value, force);
        }
        public void SetAndPublishMeasInvalidIF2OutOnStatus(bool value, bool force = false)
        {
            SetAndPublishBitState(_measInvalidIF2OutOn, value, force);
        }

        public void SetAndPublishMeasInvalidAudioStatus(bool value, bool force = false)
        {
            SetAndPublishBitState(_measInvalidAudio, value, force);
        }

        public void SetAndPublishMeasInvalidInputPortNoneStatus(bool value, bool force = false)
        {
            SetAndPublishBitState(_measInvalidInputPortNone, value, force);
        }

        #endregion

        #region Additional Public Getters

        /// <summary>
        /// These setters change IsSet directly and publish nothing. Use the SetAndPublish methods
        /// when the change must reach the message service.
        /// </summary>
        public bool NoResultAvailableState
        {
            get { return _noResultAvailable.IsSet; }
            set { _noResultAvailable.IsSet = value; }
        }

        public bool MeasInvalidFreqOutOfRangeState
        {
            get { return _measInvalidFreqOutOfRange.IsSet; }
            set { _measInvalidFreqOutOfRange.IsSet = value; }
        }

        public bool MeasInvalidExtMixingState
        {
            get { return _measInvalidExtMixing.IsSet; }
            set { _measInvalidExtMixing.IsSet = value; }
        }

        public bool MeasInvalidIQState
        {
            get { return _measInvalidIQ.IsSet; }
            set { _measInvalidIQ.IsSet = value; }
        }


        public bool MeasInvalidUsbPreampState
        {
            get { return _measInvalidUsbPA.IsSet; }
            set { _measInvalidUsbPA.IsSet = value; }
        }
        public bool MeasInvalidRF2Input75OhmState
        {
            get { return _measInvalidRF2Input75ohm.IsSet; }
            set { _measInvalidRF2Input75ohm.IsSet = value; }
        }
        public bool MeasInvalidRF2InputMXEState
        {
            get { return _measInvalidRF2InputMXE.IsSet; }
            set { _measInvalidRF2InputMXE.IsSet = value; }
        }

        public bool MeasInvalidRF2Input_mmWaveState
        {
            get { return _measInvalidRF2Input_mmWave.IsSet; }
            set { _measInvalidRF2Input_mmWave.IsSet = value; }
        }

        public bool MeasInvalidExtIFOutOnState
        {
            get { return _measInvalidExtIFOutOn.IsSet; }
            set { _measInvalidExtIFOutOn.IsSet = value; }
        }
        public bool MeasInvalidIF2OutOnState
        {
            get { return _measInvalidIF2OutOn.IsSet; }
            set { _measInvalidIF2OutOn.IsSet = value; }
        }


        public bool MeasInvalidAudioState
        {
            get { return _measInvalidAudio.IsSet; }
            set { _measInvalidAudio.IsSet = value; }
        }

        public bool MeasInvalidInputPortNoneState
        {
            get { return _measInvalidInputPortNone.IsSet; }
            set { _measInvalidInputPortNone.IsSet = value; }
        }
        #endregion

        #region INoResultsStatusBit Members
        /// <summary>
        /// If the customer has not assigned a message service for the channel, allow
        /// a cross - measurement StatusBit publish to the channel message service
        /// use case is in the measurement input overload to publish input error determined
        /// by the input manager
        /// </summary>
        /// <param name="messageService"></param>
        public void SetMessageService(IMessageService messageService)
        {
            // The first non-null service wins, and later calls are ignored until Reset clears it.
            // This keeps a service assigned at construction from being replaced by a
            // cross-measurement one.
            if (MessageService != null)
            {
                return;
            }
            // A null argument is ignored, so it cannot clear an assigned service; only Reset does
            // that.
            if (messageService == null)
            {
                return;
            }
            // Reported only when a service is actually assigned.
            DebugReport("Set message service");
            MessageService = messageService;
        }

        /// <summary>
        /// Allows a measurement StatusBit managers instance to be cleared.  For 'Condition' type bits, 
        /// Reset also clears the 'IsSet' state of the bits because the next measurement will depend 
        /// on a new determination of prior status bits
        /// </summary>
        public void Reset()
        {
            // Clearing the service first lets the next SetMessageService call take effect for the
            // following measurement.
            MessageService = null;
            // Condition bits are cleared so that the next measurement starts from a fresh status.
            ForceFalse();
        }
        #endregion
        /// <summary>
        /// This manager's reports are traced at Info level.
        /// </summary>
        protected override System.Diagnostics.TraceLevel DefaultReportTraceLevel { get { return System.Diagnostics.TraceLevel.Info; } }

    }
}
