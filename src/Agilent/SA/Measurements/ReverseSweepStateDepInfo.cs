/*
 * Guards the source reverse sweep setting. With tracking enabled, FirstChange refuses to turn
 * reverse sweep on when the source is not reverse-sweep capable; it restores the previous value
 * and sets the clip message. Adjust passes the source address and this node's object to
 * SourceTriggerTypeDepInfo.DisableParameterForTG, as FreqDenominatorDepInfo does.
 */
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Keysight.SA.Data;
using System;
using PnameSA.Agilent.SA.ApplicationNames;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// DependencyInfo for ReverseSweepState
    /// </summary>
    public class ReverseSweepStateDepInfo : SourceParamsBaseDepInfo
    {
        static private Type[] _sups = { typeof(SourceAddressDepInfo) };

        /// <summary>
        /// ReverseSweepStateDepInfo constructor
        /// </summary>
        /// <param name="info"></param>
        public ReverseSweepStateDepInfo(IDataDictionary info)
            : base(info["SourceSweepReverseState"], info, _sups)
        {
        }

        /// <summary>
        /// FirstChange
        /// </summary>
        public override void FirstChange()
        {
            base.FirstChange();

            if (_trackingEnabled.Value.Equals(false))
            {
                return;
            } 

            // Turning reverse sweep off is always kept; only an on state without the capability is
            // rolled back.
            if (_reverseSweepState.Value && !_reverseSweepCapable.Value)
            {
                _reverseSweepState.Value = _reverseSweepState.PreviousValue;
                _clipMessage.Value = true;
            }
         }

        /// <summary>
        /// Adjust
        /// </summary>
        public override void Adjust()
        {
            base.Adjust();
            SourceTriggerTypeDepInfo.DisableParameterForTG(_sourceAddress.Value, _externalObj);
        }
    }
}
