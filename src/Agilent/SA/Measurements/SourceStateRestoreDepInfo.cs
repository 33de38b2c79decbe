/*
 * Gives the source state-restore parameter SourceAddressDepInfo as its superior and, after the
 * base adjustment, enables or disables it by source address.
 */
namespace Agilent.SA.Measurements
{
    using Agilent.SA.InstInterfaces;
    using Agilent.SA.Measurements;
    using System;
    using Keysight.SA.Data;

    public class SourceStateRestoreDepInfo : SourceParamsBaseDepInfo
    {
        public SourceStateRestoreDepInfo(IDataDictionary info)
            : base(info["SourceStateRestore"], info, _sups) { }

        private static Type[] _sups = 
            { 
                typeof(SourceAddressDepInfo) 
            };

        public override void Adjust()
        {
            base.Adjust();

            // Uses the same address rule as the other source parameters.
            SourceTriggerTypeDepInfo.DisableParameterForTG(_sourceAddress.Value, _externalObj);
        }
    }
}
