/*
 * Sets the source address on every Adjust by indexing the source address list with the selected
 * source order. FirstChange adds nothing beyond the base call.
 */
using System;
using Common.DR;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using PnameSA.Agilent.SA.ApplicationNames;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// DependencyInfo for SourceAddress
    /// </summary>
    public class SourceAddressDepInfo : DataObjDepInfo
    {
        static private Type[] _sups = { typeof(SourceSelectedDepInfo)};

        private IIntParameter _sourceSelected;
        private IStringParameterArray _sourceAddressList;
        /// <summary>
        /// SourceAddressDepInfo constructor
        /// </summary>
        /// <param name="info"></param>
        public SourceAddressDepInfo(IDataDictionary info) : base(info["SourceAddress"], info, _sups, null)
        {
            _sourceSelected = info.SafeGet<IIntParameter>("SourceOrderSelected");
            _sourceAddressList = info.SafeGet<IStringParameterArray>("SourceListAddress");
        }

        /// <summary>
        /// FirstChange
        /// </summary>
        public override void FirstChange()
        {
            base.FirstChange();
        }

        /// <summary>
        /// Adjust
        /// </summary>
        public override void Adjust()
        {
            base.Adjust();
            // The selected value is used directly as an index into SourceListAddress, so it must
            // be a valid position in that list.
            int index = _sourceSelected.Value;
            // Example: a selection of 1 copies the string of the second list entry into the
            // address.
            _externalObj.Value = _sourceAddressList[index].Value; 
        }
    }
}
