/*
 * Copies the SourceOutputOn state into SourceShowRfOnBar whenever the source-output dependency
 * adjusts.
 */
using Agilent.SA.InstInterfaces;
using Agilent.SA.Application;
using Keysight.SA.Data;
using Keysight.Ccl.Api.UI;
using Common.DR;

namespace Agilent.SA.Measurements
{
	internal class ShowRfOnBarDepInfo : DataObjDepInfo
	{
		
		private IBooleanParameter _sourceOutputState;

		public ShowRfOnBarDepInfo( IDataDictionary info)
			: base( (IParameter)info[ "SourceShowRfOnBar"], _sups)
		{
			_sourceOutputState = info["SourceOutputOn"] as IBooleanParameter;
		}

		public override void Adjust()
		{
			base.Adjust();
			
			// This is a one-to-one copy: output on gives true and output off gives false.
			if ( _sourceOutputState.Value)
				this._externalObj.Value = true;
			else
				this._externalObj.Value = false;
		}

		private static string[] _sups = new string[] {"EscSourceOutputDepInfo"};
	}
}
