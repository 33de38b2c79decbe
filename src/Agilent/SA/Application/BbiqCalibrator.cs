/*
 * Steps a baseband IQ calibration through its ports, one PerformCalibration call per step.
 * BbiqCalibrator holds the current port and the calibration service; each PerformCalibration
 * subscribes a completion handler and starts the service call for the current port. When the
 * service reports back, PortCalibration_CompletedEvent works out whether the whole sequence is
 * done and passes BbiqCalEventArgs to AfterCalibrationCompleted. There the subclass drops cal
 * types it does not own and unsubscribes, then the base advances the port on success and raises
 * CalibrationCompleted. The cable calibrator walks Isolation, I, I-bar, Q and Q-bar; probe
 * calibrators walk Isolation, the main port and, for differential probes, the complementary port.
 */
using System;

using Agilent.SA.InstInterfaces;
using Agilent.SA.Instrument.Shared.Utils;
using Keysight.SA.Data;
using Agilent.SA.Utils;
using Agilent.SA.Remoting;

namespace Agilent.SA.Application
{
    /// <summary>
    /// Result of one calibration step: which cal type finished, whether it succeeded, and whether
    /// it was the last step of the sequence.
    /// </summary>
    public class BbiqCalEventArgs : EventArgs
    {
        public IQCalibrationType FinishedPort { get; private set; }
        public bool Successful { get; private set; }
        public bool AllCalsFinished { get; private set; }

        public BbiqCalEventArgs(IQCalibrationType port, bool succeeded, bool finished)
        {
            FinishedPort = port;
            Successful = succeeded;
            AllCalsFinished = finished;
        }
    }
   
    public abstract class BbiqCalibrator
    {
        /// <summary>
        /// Age after which IsolationCalIsRequired reports the isolation cal as stale: one hour.
        /// </summary>
        public static readonly TimeSpan ExpirationTime = new TimeSpan(1, 0, 0);

        /// <summary>
        /// Step that the next PerformCalibration will run; SetNextCalibration sets CalPort.None
        /// after the last step.
        /// </summary>
        protected CalPort _currentPort;
        protected IIQCalibrationService _calibrationService;
        /// <summary>
        /// The same delegate is handed to both SubscribeToCalCompletionEvents and
        /// UnsubscribeToCalCompletionEvents.
        /// </summary>
        protected IQCalibrationCompleteEventHandler _calCompletedHandler;

        public CalPort CurrentPort
        {
            get { return _currentPort; }
        }
        public event EventHandler<BbiqCalEventArgs> CalibrationCompleted;

        public BbiqCalibrator()
        {
            // The service is fetched in the base constructor, so it is in place before the
            // subclass constructors call Reset.
            this._calibrationService = InstrumentServiceProvider.GetService<IIQCalibrationService>();
            this._calCompletedHandler = this.PortCalibration_CompletedEvent;
        }

        public static bool IsolationCalIsRequired()
        {
            // consider the Port Isolation to expire 1 hour after the Isolation Cal
            ISystemDataService systemData = InstrumentServiceProvider.GetService<ISystemDataService>();
            // A missing entry, or one that is not a double parameter, means no isolation cal is
            // required.
            IDoubleParameter param = systemData["BBIQ CalTime Isolation"] as IDoubleParameter;
            if (param == null)
            {
                return false;
            }
            DateTime calTime = IoUtils.ConvertCalTime(param.Value);

            // The comparison is strictly greater. A cal made at 10:00 is stale at 11:00:01 but not
            // at exactly 11:00.
            if (DateTime.Now - calTime > BbiqCalibrator.ExpirationTime)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        
        public abstract void PerformCalibration();
        public abstract void SetPreviousCalibration();

        public virtual void AfterCalibrationCompleted(BbiqCalEventArgs e)
        {
            // Only the subclass's own cal types are handled. A failed step leaves _currentPort
            // unchanged, so the next PerformCalibration repeats it. The event is raised for both
            // outcomes.
            if (this.IsCompatibleCalEvent(e.FinishedPort))
            {
                if (e.Successful)
                    this.SetNextCalibration();

                // Copying the delegate to a local means a handler removed on another thread
                // between the null check and the call cannot turn the call into a null
                // dereference.
                var ccb = this.CalibrationCompleted;
                if (ccb != null) ccb(this, e);
            }
        }

        public abstract void Reset();

        #region "private methods"

        protected abstract void SetNextCalibration();
        protected abstract bool IsCompatibleCalEvent(IQCalibrationType calibrationType);
        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs for every completion the service reports while this calibrator is subscribed. The
        /// exact runtime type decides which final step ends the sequence. For the cable calibrator
        /// it is Q-bar. For the probe calibrators it is the differential-port cal or the single
        /// cal, depending on whether the probe is differential. A failed step, a non-final step or
        /// any other type reports not finished.
        /// </summary>
        private void PortCalibration_CompletedEvent(IQCalibrationType calType, bool calSucceeded)
        {
            bool calibrationFinished = false;
            // This is an exact type comparison, so a class derived from one of these three types
            // always reports not finished.
            if (this.GetType() == typeof(BbiqCableCalibrator))
            {
                if (calSucceeded && (calType == IQCalibrationType.BbiqCableCal_QBarPort))
                {
                    calibrationFinished = true;
                }
            }
            else if (this.GetType() == typeof(BbiqIProbeCalibrator))
            {
                if (calSucceeded)
                {
                    if (BbiqCalUtils.IsDifferentialProbe(BbiqProbeCalType.IProbe))
                    {
                        if (calType == IQCalibrationType.BbiqIProbeCal_DiffPort)
                        {
                            calibrationFinished = true;
                        }
                    }
                    else
                    {
                        if (calType == IQCalibrationType.BbiqIProbeCal_Single)
                        {
                            calibrationFinished = true;
                        }
                    }
                }
            }
            else if (this.GetType() == typeof(BbiqQProbeCalibrator))
            {
                if (calSucceeded)
                {
                    if (BbiqCalUtils.IsDifferentialProbe(BbiqProbeCalType.QProbe))
                    {
                        if (calType == IQCalibrationType.BbiqQProbeCal_DiffPort)
                        {
                            calibrationFinished = true;
                        }
                    }
                    else
                    {
                        if (calType == IQCalibrationType.BbiqQProbeCal_Single)
                        {
                            calibrationFinished = true;
                        }
                    }
                }
            }

            // The call dispatches virtually, so the subclass override filters and unsubscribes
            // before the base advances the port.
            BbiqCalEventArgs e = new BbiqCalEventArgs(calType, calSucceeded, calibrationFinished);
            this.AfterCalibrationCompleted(e);
        }
        #endregion
    }

    /// <summary>
    /// Cable calibration over all four IQ ports, preceded by the isolation step when the last
    /// isolation cal has expired.
    /// </summary>
    public class BbiqCableCalibrator : BbiqCalibrator
    {
        public BbiqCableCalibrator()
        {
            // Picks the starting step; the base constructor has already obtained the service.
            this.Reset();
        }

        #region "private methods"
        /// <summary>
        /// The crosstalk type belongs here because the isolation step runs DoCrosstalkCal.
        /// </summary>
        protected override bool IsCompatibleCalEvent(IQCalibrationType calibrationType)
        {
            switch (calibrationType)
            {
                case IQCalibrationType.BbiqCableCal_Crosstalk:
                case IQCalibrationType.BbiqCableCal_IPort:
                case IQCalibrationType.BbiqCableCal_IBar:
                case IQCalibrationType.BbiqCableCal_QPort:
                case IQCalibrationType.BbiqCableCal_QBarPort:
                    return true;
                default:
                    return false;
            }
        }
        #endregion

        #region public methods
        public override void PerformCalibration()
        {
            // The handler is subscribed before the cal starts. AfterCalibrationCompleted removes
            // the subscription once one of this class's cal types reports back.
            this._calibrationService.SubscribeToCalCompletionEvents(this._calCompletedHandler);
            switch (this._currentPort)
            {
                case CalPort.IPort:
                    {
                        this._calibrationService.DoIPortCableCal();
                        break;
                    }
                case CalPort.IBarPort:
                    {
                        this._calibrationService.DoIBarPortCableCal();
                        break;
                    }
                case CalPort.QPort:
                    {
                        this._calibrationService.DoQPortCableCal();
                        break;
                    }
                case CalPort.QBarPort:
                    {
                        this._calibrationService.DoQBarPortCableCal();
                        break;
                    }
                case CalPort.Isolation:
                // Isolation and any other value, CalPort.None included, run the crosstalk cal.
                default://just do Isolation at minimum
                    {
                        this._calibrationService.DoCrosstalkCal();
                        break;
                    }
            }
        }
        public override void AfterCalibrationCompleted(BbiqCalEventArgs e)
        {
            // Completions of other cal types return before unsubscribing, so the handler stays
            // attached until this calibrator's own cal reports.
            if (!this.IsCompatibleCalEvent(e.FinishedPort))
            {
                return;
            }

            this._calibrationService.UnsubscribeToCalCompletionEvents(this._calCompletedHandler);
            base.AfterCalibrationCompleted(e);
        }
        #endregion
        /// <summary>
        /// The order is Isolation, IPort, IBarPort, QPort, QBarPort, then None; any other value
        /// also goes to None. The base calls this only after a successful step.
        /// </summary>
        protected override void SetNextCalibration()
        {
            switch (this._currentPort)
            {
                case CalPort.Isolation:
                    {
                        this._currentPort = CalPort.IPort;
                        break;
                    }
                case CalPort.IPort:
                    {
                        this._currentPort = CalPort.IBarPort;
                        break;
                    }
                case CalPort.IBarPort:
                    {
                        this._currentPort = CalPort.QPort;
                        break;
                    }
                case CalPort.QPort:
                    {
                        this._currentPort = CalPort.QBarPort;
                        break;
                    }
                case CalPort.QBarPort:
                    {
                        this._currentPort = CalPort.None;
                        break;
                    }
                default:
                    {
                        this._currentPort = CalPort.None;
                        break;
                    }
            }
        }

        /// <summary>
        /// Steps back one port. From IPort it returns to Isolation even when the isolation cal has
        /// not expired; Isolation and None stay where they are.
        /// </summary>
        public override void SetPreviousCalibration()
        {
            switch (this._currentPort)
            {
                case CalPort.IPort:     
                    {
                        this._currentPort = CalPort.Isolation;
                        break;
                    }
                case CalPort.IBarPort:
                    {
                        this._currentPort = CalPort.IPort;
                        break;
                    }
                case CalPort.QPort:
                    {
                        this._currentPort = CalPort.IBarPort;
                        break;
                    }
                case CalPort.QBarPort:
                    {
                        this._currentPort = CalPort.QPort;
                        break;
                    }
                //not applicable, but just in case
                case CalPort.Isolation:
                default:
                    break;
            }
        }

        /// <summary>
        /// Example: if the isolation cal was made 90 minutes ago, IsolationCalIsRequired returns
        /// true and the sequence restarts at Isolation. At 30 minutes it starts at IPort.
        /// </summary>
        public override void Reset()
        {
            if (IsolationCalIsRequired())
            {
                this._currentPort = CalPort.Isolation;
            }
            else
            {
                this._currentPort = CalPort.IPort;
            }
        }
    }

    /// <summary>
    /// Calibration for one probe. Subclasses supply the main port, the complementary port and the
    /// probe type, and the probe type decides whether the complementary step runs.
    /// </summary>
    public abstract class BbiqProbeCalibrator : BbiqCalibrator
    {
        /// <summary>
        /// Reset reads the abstract MainPort before the subclass constructor body has run. This
        /// works because the overrides return constants and use no subclass fields.
        /// </summary>
        public BbiqProbeCalibrator() { this.Reset(); }

        protected abstract CalPort MainPort { get; }
        protected abstract CalPort ComplementaryPort { get;}
        protected abstract BbiqProbeCalType CalType { get; }
        
        protected override void SetNextCalibration()
        {
            // we're at Isolation so set to Main Port
            if (this._currentPort == CalPort.Isolation)
            {
                this._currentPort = this.MainPort;
            }
            else if (this._currentPort == this.MainPort)
            {
                if (BbiqCalUtils.IsDifferentialProbe(CalType))
                {
                    this._currentPort = ComplementaryPort;
                }
                else
                {
                    this._currentPort = CalPort.None;
                }
            }
            // if we just did a complementaryPort CalPort cal, then we're done...
            else if (this._currentPort == this.ComplementaryPort)
            {
                this._currentPort = CalPort.None;
            }
            else //cannot happen...
            {
                this._currentPort = CalPort.None;
            }
        }
        /// <summary>
        /// The complementary port goes back to the main port. Every other port, the main port and
        /// None included, goes to Isolation.
        /// </summary>
        public override void SetPreviousCalibration()
        {
            if (this._currentPort == ComplementaryPort)
            {
                this._currentPort = MainPort;
            }
            else
            {
                this._currentPort = CalPort.Isolation;
            }
        }
        /// <summary>
        /// Follows the same subscription pattern as the cable calibrator but starts the probe
        /// variant of each port's cal. The Q cases are reached only when a subclass's MainPort or
        /// ComplementaryPort is QPort or QBarPort.
        /// </summary>
        public override void PerformCalibration()
        {
            this._calibrationService.SubscribeToCalCompletionEvents(this._calCompletedHandler);
            switch (this._currentPort)
            {
                case CalPort.IPort:
                    {
                        this._calibrationService.DoIPortProbeCal();
                        break;
                    }
                case CalPort.IBarPort:
                    {
                        this._calibrationService.DoIBarPortProbeCal();
                        break;
                    }
                case CalPort.QPort:
                    {
                        this._calibrationService.DoQPortProbeCal();
                        break;
                    }
                case CalPort.QBarPort:
                    {
                        this._calibrationService.DoQBarPortProbeCal();
                        break;
                    }
                case CalPort.Isolation:
                default:
                    {
                        this._calibrationService.DoCrosstalkCal();
                        break;
                    }
            }
        }

        public override void AfterCalibrationCompleted(BbiqCalEventArgs e)
        {
            // Completions of other cal types return early, so the subscription stays in place
            // until this probe's own cal completes.
            if (!this.IsCompatibleCalEvent(e.FinishedPort))
            {
                return;
            }
            this._calibrationService.UnsubscribeToCalCompletionEvents(this._calCompletedHandler);
            base.AfterCalibrationCompleted(e);
        }

        /// <summary>
        /// Starts at Isolation if the isolation cal has expired, otherwise at the subclass's main
        /// port.
        /// </summary>
        public override void Reset()
        {
            if (IsolationCalIsRequired())
            {
                this._currentPort = CalPort.Isolation;
            }
            else
            {
                this._currentPort = MainPort;
            }
        }
    }

    /// <summary>
    /// I-probe calibration, with IPort as the main port and IBarPort as the complementary one.
    /// </summary>
    public class BbiqIProbeCalibrator : BbiqProbeCalibrator
    {
        protected override CalPort MainPort 
        {
            get {return CalPort.IPort;}
        }
        protected override CalPort ComplementaryPort
        {
            get {return CalPort.IBarPort;}
        }

        protected override BbiqProbeCalType CalType {
            get { return BbiqProbeCalType.IProbe; }
        }

        #region overrides
        public BbiqIProbeCalibrator() { }
       
        /// <summary>
        /// Accepts the crosstalk cal from the isolation step and both I-probe cal types; every
        /// other cal type is ignored.
        /// </summary>
        protected override bool IsCompatibleCalEvent(IQCalibrationType calibrationType)
        {
            switch (calibrationType)
            {
                case IQCalibrationType.BbiqCableCal_Crosstalk:
                case IQCalibrationType.BbiqIProbeCal_Single:
                case IQCalibrationType.BbiqIProbeCal_DiffPort:
                    return true;
                default:
                    return false;
            }
        }
        #endregion
    }
}
