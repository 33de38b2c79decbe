/*
 * Sets SourceShowTrackOnBar from the SourceState enum whenever the source-state dependency
 * adjusts.
 */
using Keysight.Ccl.Api.UI;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Keysight.SA.Data;
using Common.DR;
using Agilent.SA.Application;

namespace Agilent.SA.Measurements
{
	internal class ShowTrackOnBarDepInfo : DataObjDepInfo
	{		
		private IEnumParameter _sourceState;

		public ShowTrackOnBarDepInfo( IDataDictionary info)
			: base( (IParameter)info[ "SourceShowTrackOnBar"], _sups)			
		{
			_sourceState = info["SourceState"] as IEnumParameter;
		}

		public override void Adjust()
		{
			base.Adjust();
			
			// Only two modes are handled: On shows the flag and Tracking hides it. Any other mode
			// leaves the previous value in place.
			if ( (SourceMode)_sourceState.Value == SourceMode.On)
			{
				this._externalObj.Value = true;
			}
			else if ( (SourceMode)_sourceState.Value == SourceMode.Tracking)
			{
				this._externalObj.Value = false;
			}
		}

		private static string[] _sups = new string[] {"EscSourceStateDepInfo"};
	}
}
