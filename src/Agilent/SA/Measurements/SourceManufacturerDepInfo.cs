/*
 * Copies the manufacturer of the selected source into SrcSlctManufacture whenever
 * SourceSelectedDepInfo changes. The value is read from SourceListManufacturer at the index held
 * in SourceOrderSelected.
 */
using System;
using Agilent.SA.InstInterfaces;

using Keysight.Ccl.Api.UI;
using Keysight.SA.Data;
using Agilent.SA.Application;
using Agilent.SA.Types;
using Common.DR;

namespace Agilent.SA.Measurements
{
	internal class SourceManufacturerDepInfo : DataObjDepInfo
    {
        private IStringParameterArray _sourceManufacturerList;
        private IIntParameter _sourceSelected;		
				
		public SourceManufacturerDepInfo( IDataDictionary info)
			: base( info[ "SrcSlctManufacture"], info, _sups, null)
		{
				_sourceManufacturerList = info.SafeGet<IStringParameterArray>("SourceListManufacturer");
				_sourceSelected = info.SafeGet<IIntParameter>("SourceOrderSelected");
		}
				
		public override void Adjust()
		{
			base.Adjust();
			// The selection index is used unchecked, so it has to lie within the manufacturer
			// list's bounds.
			int idx = _sourceSelected.Value;
			this._externalObj.Value = _sourceManufacturerList[idx].Value;
		}
				
		private static Type[] _sups = new Type[]{ typeof( SourceSelectedDepInfo)};		
	}

}
