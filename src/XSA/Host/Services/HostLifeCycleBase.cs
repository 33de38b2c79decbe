using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.StateMachine;
using Agilent.SA.Utils;
using Keysight.SA.Ccl.SystemManagement;
using Keysight.SA.Data;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;

namespace Xsa.Host.Services
{
    public abstract class HostLifeCycleBase : IHostLifeCycle
    {
        protected delegate void EmptyDelegate();

        private IHostUI _hostUI;
        private bool _systemShutdown;
        private bool _systemReboot;
        private bool _xSARestart;
        private bool _userLogoff;
        private bool _systemShutdownForced;
        private bool _confirmationChoiceSet;
        private bool _isConfirmationMessageNeeded;
        private bool _disableConfirmationMessage;

        /// <summary>
        /// The default level "2" is below Info and Verbose, so the property-change and status
        /// reports here are skipped unless the switch is raised.
        /// </summary>
        private static TraceSwitch _debugSwitch = new DiagTraceSwitch("HostLifeCycle",
            "Control diagnostic output verbosity for HostLifeCycle services",
            "2");

        protected static TraceSwitch DebugSwitch
        {
            get { return _debugSwitch; }
        }

        //The lock for the state machine
        protected object _stateLock = new object();
        protected AutoResetEventSleepWait _exitComplete = new AutoResetEventSleepWait(false);
        /// <summary>
        /// Waited on by the forced reboot/shutdown task in SafeClose. A signal within 60 s prevents
        /// the forced power action.
        /// </summary>
        protected AutoResetEventSleepWait _xSACloseCompleting = new AutoResetEventSleepWait(false);

        private bool _isExiting;

        public HostLifeCycleBase(IHostUI hostUI, bool defaultConfMsgNeeded = false, bool disableConfMsg = false)
        {
            _hostUI = hostUI;
            _isConfirmationMessageNeeded = defaultConfMsgNeeded;
            _disableConfirmationMessage = disableConfMsg;
            // Disabling the message marks the choice as already made and turns the message off.
            // Later sets of IsConfirmationMessageNeeded are then ignored, even after
            // ResetConfirmationChoice.
            if (_disableConfirmationMessage)
            {
                _confirmationChoiceSet = true;
                _isConfirmationMessageNeeded = false;
            }
           
        }

        /// <summary>
        /// Sets true if system reboot has been requested. 
        /// </summary>
        public bool SystemReboot
        {
            get { return _systemReboot; }
            set
            {
                _systemReboot = value;
                DebugReportPropertyChange("SystemReboot", value);
            }
        }
        /// <summary>
        /// Sets true if xSA restart has been requested. 
        /// </summary>
        public bool XSARestart
        {
            get { return _xSARestart; }
            set
            {
                _xSARestart = value;
                DebugReportPropertyChange("XSARestart", value);
            }
        }

        /// <summary>
        /// Shares its field with the public SystemShutdownForced. Setting either view changes what
        /// SafeClose uses to decide on a forced close.
        /// </summary>
        bool IHostLifeCycle.SystemShutdownForced
        {
            get
            {
                return _systemShutdownForced;
            }
            set
            {
                _systemShutdownForced = value;
            }
        }

        public virtual void Exit()
        {
            // Set before the UI is closed, so code running during the close already sees IsExiting
            // as true.
            IsExiting = true;
            _hostUI.SafeClose();
            ((IHostLifeCycle)this).SafeClose();
        }

        /// <summary>
        ///     <para>
        ///     Use this for controlling whether the confirmation message
        ///     is shown at exit or shutdown, and also whether the exit or
        ///     shutdown is automatically proceeded or canceled by first time.
        ///     If not set at the exit/shutdown time, the final true/false
        ///     values are determined by the user message button.
        ///     </para>
        ///     <para>
        ///     If this HostLifeCycle service is configured to disable the 
        ///     confirmation message, then calling this will result
        ///     in no change.
        ///     </para>
        /// </summary>
        public bool IsConfirmationMessageNeeded
        {
            get { return _isConfirmationMessageNeeded; }
            set
            {
                // Read outside the lock because the field is only written in the constructor.
                if (_disableConfirmationMessage)
                {
                    // user has already chosen to disable conf message
                    return;
                }

                lock (_stateLock)
                {
                    // The first value set wins. Later sets are dropped until
                    // ResetConfirmationChoice clears the flag, so the choice stays fixed for one
                    // exit or shutdown attempt.
                    if (!_confirmationChoiceSet)
                    {
                        _confirmationChoiceSet = true;
                        _isConfirmationMessageNeeded = value;
                        DebugReportPropertyChange("IsConfirmationMessageNeeded", value);
                    }
                }
            }
        }
        public bool IsExiting
        {
            get
            {
                return _isExiting;
            }
            protected set
            {
                lock (_stateLock)
                {
                    _isExiting = value;
                }
                DebugReportPropertyChange("IsExiting", value);
            }
        }

        public virtual void OnHostUIClosing(CancelEventArgs e)
        {
            // The state is saved before _exitComplete is signaled. When WaitForExitComplete
            // returns true, the power-down state has already been written.
            SavePowerDownState();
            _exitComplete.Set();
        }

        public virtual void SavePowerDownState()
        {
            DiagRuntimeIntervalTimer debugTimer = ConditionallyCreateDebugTimer("SavePowerDownState()");

            //Save the Power On Persist States
            IStateManager stateManager = InstrumentServiceProvider
                .GetService<IStateManager>();

            ISystemApplication systemApp = InstrumentServiceProvider
                .GetService<ISystemApplication>();
            AssertUtil.DebugAssert("SavePowerDownState", systemApp != null,
                "The system application was null.");
            AssertUtil.DebugAssert("SavePowerDownState", stateManager != null,
                "The state manager was null.");

            // If either service is missing, nothing is saved and exit continues without persisting
            // state.
            if (systemApp != null && stateManager != null)
            {
                stateManager.SavePowerOnSettings();
                stateManager.SaveLastState();
                stateManager.SavePowerOnPersistents(systemApp.DataDictionary);
            }

            // The timer is null when the switch level is below Info, so it is only stopped when
            // one was created.
            if (debugTimer != null)
            {
                debugTimer.Stop();
            }
        }

        /// <summary>
        /// Returns the wait result. False means OnHostUIClosing did not signal within the timeout.
        /// </summary>
        public bool WaitForExitComplete(int timeout)
        {
            return _exitComplete.WaitOne(timeout);
        }

        void IHostLifeCycle.SafeClose()
        {
            // A forced close needs both a forced shutdown and no pending confirmation message. If
            // the user still has to confirm, the system power action is never forced from here.
            bool closeForced = !_isConfirmationMessageNeeded && _systemShutdownForced;
            if ((_systemReboot || _systemShutdown) && closeForced)
            {
                // Runs on a separate task so SafeClose returns at once. The task waits up to 60000
                // ms (60 s) for _xSACloseCompleting. Only if that wait times out does it force the
                // power action. Reboot wins when both reboot and shutdown are set.
                Action closingTask = () =>
                {
                    bool exitComplete = _xSACloseCompleting.WaitOne(60000);
                    if (!exitComplete)
                    {
                        if (_systemReboot)
                        {
                            PowerManagement.RebootSystem(PowerManagement.ShutdownForceFlag.ShutdownForced);
                        }
                        else if (_systemShutdown)
                        {
                            PowerManagement.ShutdownSystem(PowerManagement.ShutdownForceFlag.ShutdownForced);
                        }
                    }
                };
                Task closeTask = new Task(closingTask);
                closeTask.Start();
            }
        }

        /// <summary>
        /// Sets true if system shutdown has been requested.  This
        /// attribute is typically used by HostUI instances at
        /// OnHostUIClosing time.
        /// </summary>
        public bool SystemShutdown
        {
            get { return _systemShutdown; }
            protected set
            {
                _systemShutdown = value;
                DebugReportPropertyChange("SystemShutdown", value);
            }
        }

        /// <summary>
        /// Sets true if user logoff has been requested.  This
        /// attribute is typically used by HostUI instances at
        /// OnHostUIClosing time.
        /// </summary>
        public bool UserLogoff
        {
            get { return _userLogoff; }
            protected set
            {
                _userLogoff = value;
                DebugReportPropertyChange("UserLogoff", value);
            }
        }
        /// <summary>
        /// Sets true if the user confirmed the shutdown. This
        /// boolean is used to shutdown the system.
        /// </summary>
        public bool SystemShutdownForced
        {
            get
            {
                return _systemShutdownForced;
            }
            set
            {
                _systemShutdownForced = value;
            }
        }

        protected IHostUI HostUI
        {
            get { return _hostUI; }
        }

        /// <summary>
        /// Lets the next IsConfirmationMessageNeeded set take effect again. It has no effect when
        /// the message was disabled at construction.
        /// </summary>
        protected void ResetConfirmationChoice()
        {
            lock (_stateLock)
            {
                _confirmationChoiceSet = false;
                DebugReportStatus("ResetConfirmationChoice", "", TraceLevel.Verbose);
            }
        }

        #region Debug Instrumentation

        protected void DebugReportStatus(
            string context,
            string msg = "",
            TraceLevel requiredLevel = TraceLevel.Info)
        {
            // Filters reporting Diag Signposts based on DebugSwitch.Level
            if (DebugSwitch.Level < requiredLevel)
            {
                return;
            }

            IDiagRuntimeData diagRuntimeData = InstrumentServiceProvider.GetService<IDiagRuntimeData>();
            if (diagRuntimeData == null)
            {
                string traceMsg =
                    String.IsNullOrWhiteSpace(msg)
                    ? context
                    : (String.Format("{0} - {1}", context, msg));
                return;
            }

            diagRuntimeData.AddCodeMarker(
                DiagRuntimeCategory.Miscellaneous,
                DebugSwitch.DisplayName + "::" + context,
                msg);
        }

        protected void DebugReportPropertyChange<T>(
            string propertyName,
            T value,
            TraceLevel requiredLevel = TraceLevel.Verbose)
        {
            // Filters reporting Diag Signposts based on DebugSwitch.Level
            if (DebugSwitch.Level < requiredLevel)
            {
                return;
            }
            // The value must not be null, because ToString is called on it directly.
            DebugReportStatus(propertyName, "set to " + value.ToString(), requiredLevel);
        }

        protected DiagRuntimeIntervalTimer ConditionallyCreateDebugTimer(
            string context,
            string msg = "",
            string paramInfo = "",
            TraceLevel requiredLevel = TraceLevel.Info,
            TraceLevel startLevel = TraceLevel.Info)
        {
            // Filters reporting signposts based on DebugSwitch.Level
            if (DebugSwitch.Level < requiredLevel)
            {
                return null;
            }

            string methodAndMsg = String.IsNullOrEmpty(msg) ? context : String.Format("{0} - {1}", context, msg);
            return new DiagRuntimeIntervalTimer(
                DebugSwitch.DisplayName + "::" + methodAndMsg,
                DiagRuntimeCategory.Miscellaneous,
                startLevel,
                paramInfo);
        }

        #endregion Debug Instrumentation
    }

    /// <summary>
    /// The Application Only host lifecycle service does not use the confirmation message by default.
    /// </summary>
    public class HostLifeCycleAppOnly : HostLifeCycleBase
    {
        /// <summary>
        /// The confirmation message is disabled by default. This host never shows it and ignores
        /// IsConfirmationMessageNeeded, unless a caller passes false for disableConfMsg.
        /// </summary>
        public HostLifeCycleAppOnly(IHostUI hostUI, bool defaultConfMsgNeeded = false, bool disableConfMsg = true)
            :base (hostUI, defaultConfMsgNeeded, disableConfMsg)
        {
        }
    }
}
