/*
 * Copies the serial number of the selected source into SrcSlctSerialNumber whenever
 * SourceSelectedDepInfo changes. The value is read from SourceListSerialNumber at the index held
 * in SourceOrderSelected.
 */
using System;

using Keysight.Ccl.Api.UI;
using Keysight.SA.Data;
using Agilent.SA.Application;
using Common.DR;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;

namespace Agilent.SA.Measurements
{
	internal class SourceSerialNumberDepInfo : DataObjDepInfo
	{
        private IStringParameterArray _sourceSerialNumberList;
        private IIntParameter _sourceSelected;
				
		public SourceSerialNumberDepInfo( IDataDictionary info)
			: base( info[ "SrcSlctSerialNumber"], info, _sups, null)
		{
				_sourceSerialNumberList = info.SafeGet<IStringParameterArray>("SourceListSerialNumber");
				_sourceSelected = info.SafeGet<IIntParameter>("SourceOrderSelected");
		}
				
		public override void Adjust()
		{
			base.Adjust();
			// The selection index is used unchecked, so it has to lie within the serial-number
			// list.
			int idx = _sourceSelected.Value;
			this._externalObj.Value = _sourceSerialNumberList[idx].Value;
		}
				
		private static Type[] _sups = new Type[]{ typeof( SourceSelectedDepInfo)};		
	}
}
