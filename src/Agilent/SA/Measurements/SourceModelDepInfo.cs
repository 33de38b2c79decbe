/*
 * Copies the model of the selected source into SrcSlctModel whenever SourceSelectedDepInfo
 * changes. The value is read from SourceListModel at the index held in SourceOrderSelected.
 */
using System;

using Keysight.Ccl.Api.UI;
using Keysight.SA.Data;
using Agilent.SA.Application;
using Agilent.SA.Types;
using Common.DR;
using Agilent.SA.InstInterfaces;

namespace Agilent.SA.Measurements
{
    internal class SourceModelDepInfo : DataObjDepInfo
    {
        private IStringParameterArray _sourceModelList;
        private IIntParameter _sourceSelected;		
				
		public SourceModelDepInfo( IDataDictionary info)
			: base( info[ "SrcSlctModel"], info, _sups, null)
			{
				_sourceModelList = info.SafeGet<IStringParameterArray>("SourceListModel");
				_sourceSelected = info.SafeGet<IIntParameter>("SourceOrderSelected");
			}
				
		public override void Adjust()
		{
			base.Adjust();
			// The index is used directly, so it has to be valid for the model list.
			int idx = _sourceSelected.Value;
			this._externalObj.Value = _sourceModelList[idx].Value;
		}
				
		private static Type[] _sups = new Type[]{ typeof( SourceSelectedDepInfo)};		
	}
}
