using Agilent.SA.Spectrum;
using Agilent.SA.Utils;

namespace Agilent.SA.StateMachine
{
    /// <summary>
    /// OpenMeasEvent causes the MeasurementManager to open (configure) a measurement per its current parameter settings. It is expected that the
    /// MeasurementManager will subscribe to this event. This event is sent by UI code when it wants to configure the measurement for a new
    /// endpoint.
    /// </summary>
    public class OpenMeasEvent : StateMachineEvent
    {
        /// <summary>
        /// OpenMeasEvent
        /// </summary>
        public OpenMeasEvent() : base() { }
    }

    /// <summary>
    /// InitiateMeasEvent causes the MeasurementManager to setup and start (restart) its current measurement. It is expected that the
    /// MeasurementManager will subscribe to this event. This event is sent by UI code when it wants a measurement restart.
    /// </summary>
    public class InitiateMeasEvent : StateMachineEvent
    {
        /// <summary>
        /// InitiateMeasEvent
        /// </summary>
        public InitiateMeasEvent() : base() { }
    }

    /// <summary>
    /// SetupCompleteEvent is sent by the Measurement object after it has been directed to do a "Measure" operation and all setup is complete.
    /// The measurement has not yet done any measurement calculations for the new setup.
    /// 
    /// The main reason for the SetupCompleteEvent is for updating the UI after the start frequency, freq offset, span, rbw, vbw or detector parameters
    /// are valid in the Measurement object. This allows the the MeasurementManager to wait until the correct time to pull parameter values from all of 
    /// the Measurement's objects.
    /// </summary>
    public class SetupCompleteEvent : StateMachineEvent
    {
        /// <summary>
        /// SetupCompleteEvent
        /// </summary>
        public SetupCompleteEvent() : base() { }
    }

    /// <summary>
    /// AcquisitionCompleteEvent is sent by the Measurement object after it has completed all required data acquisitions. It is normal for some 
    /// Measurements to have to acquire multiple blocks of data before doing any calculations. Acquisitions after this event are not allowed until
    /// the measurement is restarted by another InitiateMeasuremtEvent. 
    /// </summary>
    public class AcquisitionCompleteEvent : StateMachineEvent
    {
        /// <summary>
        /// AcquisitionCompleteEvent
        /// </summary>
        public AcquisitionCompleteEvent() : base() { }
    }

    /// <summary>
    /// ProcResultsCompleteEvent is sent by the Measurement object after it has done all calculations. This event is sent as the last action of 
    /// ProcAndFormatResults, after all data reduction has succeeded and formatted data arrays are valid and ready for other objects presently
    /// subscribed as observers of the Measurement. The Measurement should not be changed without restarting it from the OpenMeasEvent.
    /// </summary>
    public class ProcResultsCompleteEvent : StateMachineEvent
    {
        /// <summary>
        /// ProcResultsCompleteEvent
        /// </summary>
        public ProcResultsCompleteEvent() : base() { }
    }

    /// <summary>
    /// ReprocessEvent allows folks outside the Measurement to tell it to do another round of data processing (ProcData). This is useful after
    /// parameter changes that need data reprocessing but don't need to restart data acquisitions. It is also useful for debugging Measurements.
    /// </summary>
    public class ReprocessEvent : StateMachineEvent
    {
        /// <summary>
        /// ReprocessEvent
        /// </summary>
        public ReprocessEvent() : base() { }
    }

    /// <summary>
    /// AbortMeasEvent tells a Measurement to kill what it is doing. 
    /// </summary>
    public class AbortMeasEvent : StateMachineEvent
    {
        /// <summary>
        /// AbortMeasEvent
        /// </summary>
        public AbortMeasEvent() : base() { }
        /// <summary>
        /// AbortMeasEvent
        /// </summary>
        /// <param name="synch">Synchrorization object</param>
        public AbortMeasEvent(object synch) : base(synch) { }
    }

    /// <summary>
    /// AbortCompleteEvent is sent by the Measurement if all actions stopped following an AbortMeasEvent. Stopped measurements can not be used
    /// again unless they are reopened. If needed the MeasurementManager should abort measurements before closing measurement objects.
    /// </summary>
    public class AbortCompleteEvent : StateMachineEvent
    {
        /// <summary>
        /// AbortCompleteEvent
        /// </summary>
        public AbortCompleteEvent() : base() { }
    }

    /// <summary>
    /// CloseMeasEvent tells a Measurement to stop all activity and close. The activity induced by the InitiateMeasEvent must stop
    /// before the measurement object can close; forcing the closure of a measurement without waiting for the completion of all
    /// event execution could result in order of destruction issues. This method blocks until the close activity is confirmed.
    /// Ideally, the sender of this event waits for this event using a sychronization object
    /// </summary>
    public class CloseMeasEvent : StateMachineEvent
    {
        /// <summary>
        /// CloseMeasEvent
        /// </summary>
        public CloseMeasEvent() : base() { }
        /// <summary>
        /// CloseMeasEvent
        /// </summary>
        /// <param name="synch">Synchrorization object</param>
        public CloseMeasEvent(object synch) : base(synch) { }
    }
}
