using System;
using System.Collections.Generic;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Utils;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Abstract base class for StatusBitsManagerBase classes. This class uses the Template Method Pattern to allow a client
    /// to "plug-in" different message services to query the Alias StatusBits.
    /// </summary>
    public abstract class StatusBitsManagerBase : IStatusBitsManager
    {
        /// <summary>
        /// May be null after construction; PublishBitState looks the service up on first use.
        /// </summary>
        protected IMessageService MessageService { get; set; }

        protected static System.Diagnostics.TraceSwitch DebugSwitch { get { return _debugSwitch; } }
        private static System.Diagnostics.TraceSwitch _debugSwitch = new DiagTraceSwitch("StatusBitsManager", "Control debug output verbosity for StatusBitsManager classes", "2");

        /// <summary>
        /// Predefined bits are added first, then additional bits not already present, and only then
        /// is each state's alias base state set up. This way an alias can find a base bit added in
        /// either step.
        /// </summary>
        public StatusBitsManagerBase(string name, IMessageService messageService, StatusBit[] additionalBits = null)
        {
            MessageService = messageService;
            Name = name;
            // Sorted, so publishing walks the bits in the order StatusBit defines rather than in
            // insertion order.
            StateTable = new SortedDictionary<StatusBit, StatusBitState>();
            AddPredefinedBits();
            if (additionalBits != null)
            {
                foreach (var bit in additionalBits)
                {
                    if (!StateTable.ContainsKey(bit))
                    {
                        StateTable.Add(bit, new StatusBitState(bit));
                    }
                }
            }
            foreach (var state in StateTable.Values)
            {
                state.InitializeAliasBaseState(StateTable);
            }
        }

        #region protected methods for use between scoped measurements

        /// <summary>
        /// Override this method in the derived class to add measurement-specific StatusBits to the StateTable.
        /// Use the helper function AddStatusBitStateShim to add StatusBitState from the derived class enclosing scope
        /// StatusBitMgr.
        /// </summary>
        protected abstract void AddPredefinedBits();

        /// <summary>
        /// State table for the StatusBits in this manager.
        /// </summary>
        protected SortedDictionary<StatusBit, StatusBitState> StateTable { get; private set; }
        #endregion

        #region IStatusBitsManager Members

        /// <summary>
        /// Set Status Bits using a hastable of StatusBit keys and no custom messages. The implementation should
        /// deterministically determine whether the StatusBit should be set or cleared.
        /// </summary>
        /// <param name="statusBitsTable">
        /// Hashtable of StatusBit keys. A value associated with a StatusBit key will be ignored. A
        /// StatusBit key not present in the Hashtable will be cleared.
        /// </param>
        public void SetStatusBits(System.Collections.Hashtable statusBitsTable)
        {
            SetStatusBits(StatusBitHashtableToDictionary(statusBitsTable));
        }

        /// <summary>
        /// Set Status Bits using a dictionary of StatusBit keys and no custom messages. The implementation should
        /// deterministically determine whether the StatusBit should be set or cleared.
        /// </summary>
        /// <param name="statusBitsTable">Dictionary of StatusBit keys. A StatusBit key not present in the Dictionary will be cleared.</param>
        public void SetStatusBits(Dictionary<StatusBit, string> statusBitsTable)
        {
            var timer = ConditionallyCreateTimer("Set status bits w/o custom messages");
            // special case: clear all bits first to prevent republish if necessary.
            ForceFalse();

            // Keys not in StateTable are ignored, and so are the values. After ForceFalse, every
            // bit in the table that is missing from the input ends up clear.
            foreach (StatusBit bit in statusBitsTable.Keys)
            {
                if (StateTable.ContainsKey(bit))
                {
                    var state = StateTable[bit];
                    if (state != null)
                    {
                        state.SetBit();
                    }
                }
            }

            // Publish uses useBaseBitOnClear = true, so a cleared alias clears its base bit once
            // the base state is clear.
            Publish();
            if (timer != null)
            {
                timer.Stop(GetCounts());
            }
        }

        /// <summary>
        /// Set Status Bits using a hastable of StatusBit keys and custom messages as values. The implementation
        /// should deterministically determine whether the StatusBit should be set or cleared.
        /// </summary>
        /// <param name="statusBitsTable">
        /// Hashtable of StatusBit keys and custom messages as values. A StatusBit key not
        /// present in the Hashtable will be cleared.
        /// </param>
        public void SetStatusBitsWithCustomMessage(System.Collections.Hashtable statusBitsTable)
        {
            SetStatusBitsWithCustomMessage(StatusBitHashtableToDictionary(statusBitsTable));
        }

        /// <summary>
        /// Set Status Bits using a hastable of StatusBit keys and custom messages as values. The implementation
        /// should deterministically determine whether the StatusBit should be set or cleared.
        /// </summary>
        /// <param name="statusBitsTable">
        ///  Dictionary of StatusBit keys and custom messages as values. A StatusBit key not
        /// present in the Hashtable will be cleared.
        /// </param>
        public void SetStatusBitsWithCustomMessage(Dictionary<StatusBit, string> statusBitsTable)
        {
            var timer = ConditionallyCreateTimer("Set status bits with custom messages");

            // special case: clear all bits first to prevent republish if necessary.
            ForceFalse();

            foreach (var bit in statusBitsTable.Keys)
            {
                if (StateTable.ContainsKey(bit))
                {
                    var state = StateTable[bit];
                    if (state != null)
                    {
                        state.SetBit();
                    }
                }
            }

            // Unlike SetStatusBits, this path publishes with useBaseBitOnClear = false, so a
            // cleared alias clears its own bit, not the base bit.
            PublishStatusWithCustomMsg(statusBitsTable);
            if (timer != null)
            {
                timer.Stop(GetCounts());
            }
        }

        /// <summary>
        /// Clear all status bits
        /// </summary>
        public void ClearStateMessage()
        {
            var timer = ConditionallyCreateTimer("Clear all status bits");

            ForceFalse();
            Publish();
            if (timer != null)
            {
                timer.Stop(GetCounts());
            }
        }

        /// <summary>
        /// Clear all status bits that are set
        /// </summary>
        public void ClearSetMessages()
        {
            var timer = ConditionallyCreateTimer("Clear set status bits");

            // Only bits that are currently set are cleared and published. ClearStateMessage, by
            // contrast, republishes every bit.
            foreach (var state in StateTable.Values)
            {
                if (state.IsSet)
                {
                    state.ForceFalse();
                    PublishBitState(state, customMsg: null, useBaseBitOnClear: false);
                }
            }

            if (timer != null)
            {
                timer.Stop(GetCounts());
            }
        }

        /// <summary>
        /// Publish all
        /// </summary>
        public void Publish()
        {
            var timer = ConditionallyCreateTimer("Publish all status bits");

            foreach (var state in StateTable.Values)
            {
                PublishBitState(state, true);
            }
            if (timer != null)
            {
                timer.Stop(GetCounts());
            }
        }

        /// <summary>
        /// This name is used as a debug aid to identify a specific instance of a class deriving from this base class.
        /// </summary>
        public string Name { get; private set; }
        #endregion

        /// <summary>
        /// Force the IsSet property to false
        /// </summary>
        protected void ForceFalse()
        {
            foreach (var state in StateTable.Values)
            {
                state.ForceFalse();
            }
        }

        #region Helper Methods

        /// <summary>
        /// Helper method for publishing " .. with custom messages" family of methods
        /// </summary>
        /// <param name="table">table of StatusBit keys and custom message values</param>
        protected void PublishStatusWithCustomMsg(Dictionary<StatusBit, string> table)
        {
            string customMsg = null;
            foreach (var state in StateTable.Values)
            {
                // Reset on every pass so that one bit's message is not sent with the next bit. A
                // null value in the table publishes without a custom message.
                customMsg = null;
                if (table.ContainsKey(state.Bit))
                {
                    customMsg = table[state.Bit];
                }
                PublishBitState(state, customMsg, false);
            }
        }

        /// <summary>
        /// Helper method for publishing an individual bit state
        /// </summary>
        /// <param name="bitState">StatusBitState object that specifies the set/clear state.</param>
        /// <param name="customMsg">message that goes with a set bit or clear bit</param>
        /// <param name="useBaseBitOnClear">if the bit is an alias, use the base bit if all aliases corresponding to a clear state.
        /// This is only meaningful for 'condition' qualifier status bits.</param>
        protected void PublishBitState(StatusBitState bitState, string customMsg, bool useBaseBitOnClear = false)
        {
            if (MessageService == null)
            {
                MessageService = InstrumentServiceProvider.GetService<IMessageService>();
            }

            // A set bit is always published with its own bit and returns here; the alias and
            // base-bit handling below applies only to clears.
            if (bitState.IsSet)
            {
                DebugReport("Publishing bit state set", bitState, customMsg);
                if (customMsg == null)
                {
                    MessageService.SetStatusBit(bitState.Bit);
                }
                else
                {
                    MessageService.SetStatusBit(bitState.Bit, customMsg);
                }
                return;
            }

            // Deal with Alias beneath the Bit
            if (bitState.IsAlias)
            {
                // The alias's base bit must be in StateTable, or the indexer throws
                // KeyNotFoundException. While the base state is not clear, nothing is sent for
                // this alias.
                var baseState = StateTable[bitState.Bit.BaseStatusBit];
                if (baseState.IsClear)
                {
                    if (useBaseBitOnClear)
                    {
                        DebugReport(string.Format("Publishing bit state base clear from alias '{0}'", bitState.Bit.ToString()), baseState, customMsg);
                        MessageService.ClearStatusBit(baseState.Bit);
                    }
                    else
                    {
                        DebugReport("Publishing bit state clear", bitState, customMsg);
                        MessageService.ClearStatusBit(bitState.Bit);
                    }
                }
                else
                {
                    DebugReport(string.Format("Not publishing bit state clear from alias '{0}', some other alias still has it set", bitState.Bit.ToString()), baseState, customMsg);
                }

            }
            else if (bitState.IsClear)
            {
                DebugReport("Publishing bit state clear", bitState, customMsg);
                MessageService.ClearStatusBit(bitState.Bit);
            }
        }

        /// <summary>
        /// Helper method for publishing an individual bit state
        /// </summary>
        /// <param name="bitState">StatusBitState object that specifies the set/clear state.</param>
        /// <param name="useBaseBitOnClear">if the bit is an alias, use the base bit if all aliases corresponding to a clear state.
        /// This is only meaningful for 'condition' qualifier status bits.</param>
        protected void PublishBitState(StatusBitState bitState, bool useBaseBitOnClear = false)
        {
            PublishBitState(bitState, null, useBaseBitOnClear);
        }

        /// <summary>
        /// Helper method for setting a bit state and publishing to an external manager if needed
        /// </summary>
        /// <param name="bitState">StatusBitState object to be set or cleared</param>
        /// <param name="value">value to which StatusBitState object will be set</param>
        /// <param name="force">force a publish to an external manager if needed</param>
        protected void SetAndPublishBitState(StatusBitState bitState, bool value, bool force = false)
        {
            // Publishes only when the value actually changes. With force, the current state is
            // republished even if it is unchanged.
            bool needPublish = !(bitState.IsSet == value);
            if (needPublish)
            {
                bitState.IsSet = value;
            }
            if (needPublish | force)
            {
                PublishBitState(bitState);
            }
        }

        /// <summary>
        /// Helper function for measurement StatusBitMgr managers to add StatusBitState objects from parent StatusBitMgr
        /// measurements
        /// </summary>
        /// <param name="other">Another instance of measurement.StatusBitMgr (not shim)</param>
        /// <param name="bit">Status bit to be added to the derived class state table</param>
        /// <returns></returns>
        protected StatusBitState AddStatusBitStateShim(StatusBitsManagerBase other, StatusBit bit)
        {
            // A null manager or a null bit adds nothing and returns null.
            if (other == null)
            {
                return null;
            }
            if (bit == null)
            {
                return null;
            }
            StatusBitState state = null;
            // The bit must exist in the other manager, or the indexer throws. Adding a bit that is
            // already in this table throws ArgumentException. The new state is built from the
            // other manager's state.
            var otherState = other.StateTable[bit];
            if (otherState != null)
            {
                state = new StatusBitState(otherState);
                StateTable.Add(bit, state);
            }
            return state;
        }
        #endregion

        #region Miscellaneous helper Methods

        private Dictionary<StatusBit, string> StatusBitHashtableToDictionary(System.Collections.Hashtable statusBitsTable)
        {
            var statusBitsDictionary = new Dictionary<StatusBit, string>();

            // Keys that are not StatusBit are skipped. A value that is not a string becomes null,
            // which means no custom message.
            foreach (var key in statusBitsTable.Keys)
            {
                var bit = (key as StatusBit);
                if (bit != null && !statusBitsDictionary.ContainsKey(bit))
                {
                    statusBitsDictionary.Add(bit, statusBitsTable[bit] as string);
                }
            }
            return statusBitsDictionary;
        }

        protected DiagRuntimeIntervalTimer ConditionallyCreateTimer(string context, System.Diagnostics.TraceLevel traceLevel = System.Diagnostics.TraceLevel.Info)
        {
            // Returns null unless the switch is at traceLevel or above. For example, with the
            // default Info (3), a switch at 2 (Warning) creates no timer, so callers must check
            // for null.
            if (DebugSwitch.Level < traceLevel)
            {
                return null;
            }
            return DiagRuntimeIntervalTimer.CreateDiagTimerIf(DebugSwitch.TraceInfo, string.Format("{0}: {1}", GetDebugName(), context), DiagRuntimeCategory.Measurement, DefaultReportTraceLevel);
        }

        protected void DebugReport(string context, StatusBitState bitState = null, string customMsg = "", System.Diagnostics.TraceLevel? level = null)
        {
            // Without an explicit level, DefaultReportTraceLevel applies, which is Verbose (4).
            // Output then appears only at the highest switch level unless a derived class
            // overrides it.
            var traceLevel = (level == null) ? DefaultReportTraceLevel : (System.Diagnostics.TraceLevel)level;
            if (DebugSwitch.Level < traceLevel)
            {
                return;
            }

            var msg = new System.Text.StringBuilder();
            msg.Append(context);
            if (bitState != null)
            {
                msg.Append("; ");
                msg.Append(bitState.Bit.ToString());
            }
            if (!String.IsNullOrEmpty(customMsg))
            {
                msg.Append("; ");
                msg.Append(customMsg);
            }
            // If no IDiagRuntimeData service is registered, the message goes to
            // System.Diagnostics.Trace instead, with the debug name as category.
            var diagRuntime = InstrumentServiceProvider.GetService<IDiagRuntimeData>();
            if (diagRuntime != null)
            {
                diagRuntime.AddCodeMarker(DiagRuntimeCategory.Measurement, GetDebugName() + " " + msg.ToString());
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(msg.ToString(), GetDebugName());
            }
        }

        protected string GetDebugName()
        {
            return string.Format("StatusBitsMgr:{0}", Name);
        }

        protected virtual System.Diagnostics.TraceLevel DefaultReportTraceLevel { get { return System.Diagnostics.TraceLevel.Verbose; } }

        protected string GetCounts()
        {
            int setCount = 0;
            int clearCount = 0;
            try
            {
                foreach (var state in StateTable.Values)
                {
                    if (state.IsSet)
                    {
                        setCount++;
                    }
                    else
                    {
                        clearCount++;
                    }
                }
            }
            catch { }

            // Produces, for example, "Total/Set/Clear Counts=5/2/3".
            return string.Format("Total/Set/Clear Counts={0}/{1}/{2}", StateTable.Count, setCount, clearCount);
        }


        public override string ToString()
        {
            return (string.Format("{0}: {1}", Name, GetCounts()));
        }

        #endregion

    }
}
