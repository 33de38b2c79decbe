/*
 * Builds the diagnostic settings: four trace-level parameters, a measurement-cycle count and an
 * immediate action that refreshes physics status. It binds them to SCPI paths through ConnectScpi,
 * which needs a fully constructed instance because it registers the fields set up in the
 * constructor. Changes to three of the trace levels are copied at once into static debug switches
 * elsewhere in the program. None of these parameters takes part in save/recall, so a recalled
 * state never restores them.
 */
using System;
using System.Diagnostics;
using Agilent.SA.InstInterfaces;
using Keysight.SA.AppCommon;
using Keysight.SA.Data;
using Agilent.SA.StateMachine;
using Agilent.SA.Utils;

namespace Agilent.SA.Application
{
    public class DiagCommands
    {
        public DiagCommands()
        {
            // Cycle count starts at 0, and both its value and its default are set so that a preset
            // also returns it to 0.
            m_measCycles = new IntParameter();
            m_measCycles.Key = ID_MeasCycle;
            m_measCycles.Value = m_measCycles.DefaultValue = 0;
            m_measCycles.SaveRecallType = Serialize.SaveRecallType.None;

            // Each trace-level parameter defaults to Off. Each is given its own Key so that
            // lookups by ID (see the constants below) can tell them apart.
            m_traceLevelMac = new TraceLevelEnumParam();
            m_traceLevelMac.Key = ID_TracLevelMac;
            m_traceLevelMac.DefaultValue = TraceLevel.Off;
            m_traceLevelMac.SaveRecallType = Serialize.SaveRecallType.None;

            m_traceLevelApp = new TraceLevelEnumParam();
            m_traceLevelApp.Key = ID_TracLevelApp;
            m_traceLevelApp.DefaultValue = TraceLevel.Off;
            m_traceLevelApp.SaveRecallType = Serialize.SaveRecallType.None;

            m_traceLevelMeas = new TraceLevelEnumParam();
            m_traceLevelMeas.Key = ID_TracLevelMeas;
            m_traceLevelMeas.DefaultValue = TraceLevel.Off;
            m_traceLevelMeas.SaveRecallType = Serialize.SaveRecallType.None;

            m_traceLevelMeasSM = new TraceLevelEnumParam();
            m_traceLevelMeasSM.Key = ID_TracLevelMeasSM;
            m_traceLevelMeasSM.DefaultValue = TraceLevel.Off;
            m_traceLevelMeasSM.SaveRecallType = Serialize.SaveRecallType.None;



            // The Mac level gets no handler here. Its value is exposed to other code through
            // MacTraceLevel instead of being pushed into a switch.
            m_traceLevelApp.ValueChanged += new EventHandler(TraceLevelChanged);
            m_traceLevelMeas.ValueChanged += new EventHandler(TraceLevelChanged);
            m_traceLevelMeasSM.ValueChanged += new EventHandler(TraceLevelChanged);

            // The action runs ForcePhysicsStatusRefresh when its SCPI command is received.
            m_forcePhysicsStatus = new ImmediateAction();
            m_forcePhysicsStatus.CallbackDelegate = new ForcePhysicsStatusRefreshDelegate(ForcePhysicsStatusRefresh);
        }
        /// <summary>
        /// Each parameter is registered under the same path as both a command and a query. The
        /// bracketed [:LEVel] node is optional by SCPI convention, so DIAG:TRAC:APP and
        /// DIAG:TRAC:LEV:APP reach the same parameter. The physics action is command-only.
        /// </summary>
        public void ConnectScpi(ScpiExtender scpi)
        {
            scpi.SetScpiCommand(m_traceLevelMac, "DIAGnostic:TRACe[:LEVel]:MAC");
            scpi.SetScpiQuery(m_traceLevelMac, "DIAGnostic:TRACe[:LEVel]:MAC");
            scpi.SetScpiCommand(m_traceLevelApp, "DIAGnostic:TRACe[:LEVel]:APP");
            scpi.SetScpiQuery(m_traceLevelApp, "DIAGnostic:TRACe[:LEVel]:APP");
            scpi.SetScpiCommand(m_traceLevelMeas, "DIAGnostic:TRACe[:LEVel]:MEAS");
            scpi.SetScpiQuery(m_traceLevelMeas, "DIAGnostic:TRACe[:LEVel]:MEAS");
            scpi.SetScpiCommand(m_traceLevelMeasSM, "DIAGnostic:TRACe[:LEVel]:MSM");
            scpi.SetScpiQuery(m_traceLevelMeasSM, "DIAGnostic:TRACe[:LEVel]:MSM");
            scpi.SetScpiCommand(m_measCycles, "DIAGnostic:CYCLes");
            scpi.SetScpiQuery(m_measCycles, "DIAGnostic:CYCLes");
            
            scpi.SetImmediateActionCommand(m_forcePhysicsStatus, "DIAGnostic:PHYSics:STATus");
        }


        #region Properties

        public TraceLevelEnumParam MacTraceLevel { get { return m_traceLevelMac; } }
        public IIntParameter MeasCycles { get { return m_measCycles; } }

        #endregion

        #region Event Handlers

        /// <summary>
        /// One handler serves three parameters and picks the target switch by comparing sender by
        /// reference. Any other sender changes nothing.
        /// </summary>
        private void TraceLevelChanged(Object sender, EventArgs e)
        {
            if (sender == m_traceLevelApp)
            {
                ApplicationBase.DebugSwitch.Level = m_traceLevelApp.Value;
            }
            else if (sender == m_traceLevelMeas)
            {
                MeasurementBase._debug.Level = m_traceLevelMeas.Value;
            }
            else if (sender == m_traceLevelMeasSM)
            {
                MeasStateMachine.m_debug.Level = m_traceLevelMeasSM.Value;
            }

        }



        #endregion // Event Handlers

        #region Private methods

        private delegate void ForcePhysicsStatusRefreshDelegate();
        /// <summary>
        /// Looks up the provider on every call. If no IPhysicsStatusProvider is registered, the
        /// command is silently a no-op.
        /// </summary>
        private void ForcePhysicsStatusRefresh()
        {
            IPhysicsStatusProvider ip = InstrumentServiceProvider.GetService<IPhysicsStatusProvider>();
            if (ip != null)
            {
                // Immediately update the PhysicsSource. This would happen later in any event.
                ip.ProcessData();
            }
        }
        #endregion

        #region Private Data

        // Scpi Command IDs
        internal const string ID_MeasCycle = "MeasCycles";
        /// <summary>
        /// These strings become the parameter Keys assigned in the constructor.
        /// </summary>
        internal const string ID_TracLevelApp = "TraceLevelApp";
        internal const string ID_TracLevelMeas = "TraceLevelMeas";
        internal const string ID_TracLevelMeasSM = "TraceLevelMeasSM";
        internal const string ID_TracLevelMac = "TraceLevelMac";

        // Command staging objects

        TraceLevelEnumParam m_traceLevelApp;
        TraceLevelEnumParam m_traceLevelMeas;
        TraceLevelEnumParam m_traceLevelMeasSM;
        
        IIntParameter m_measCycles;

        TraceLevelEnumParam m_traceLevelMac;
        
        ImmediateAction m_forcePhysicsStatus;


        #endregion
    }
}
