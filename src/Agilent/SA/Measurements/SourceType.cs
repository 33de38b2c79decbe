/*
 * Copies the type of the selected source into SourceSlctType whenever SourceSelectedDepInfo
 * changes. The value is read from SourceListType at the index held in SourceOrderSelected.
 */
using System;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Agilent.SA.Application;
using Agilent.SA.Types;
using Keysight.Ccl.Api.UI;
using Common.DR;

namespace Agilent.SA.Measurements
{
    internal class SourceTypeDepInfo : DataObjDepInfo
    {
        private IStringParameterArray _sourceTypeList;
        private IIntParameter _sourceSelected;		
				
		public SourceTypeDepInfo( IDataDictionary info)
			: base( info[ "SourceSlctType"], info, _sups, null)
			{
				_sourceTypeList = info.SafeGet<IStringParameterArray>("SourceListType");
				_sourceSelected = info.SafeGet<IIntParameter>("SourceOrderSelected");
				
			}
				
		public override void Adjust()
		{
			base.Adjust();
			// The index is used directly, so it has to be valid for the type list.
			int idx = _sourceSelected.Value;
			this._externalObj.Value = _sourceTypeList[idx].Value;
		}
				
		private static Type[] _sups = new Type[]{ typeof( SourceSelectedDepInfo)};		
	}
}
