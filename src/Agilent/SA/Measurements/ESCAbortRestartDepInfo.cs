/*
 * Requests a measurement restart by setting the SourceRestart flag whenever one of the listed
 * source dependencies changes. The same dictionary entry is both the object this dependency owns
 * and the flag it writes.
 */
using System;

using Agilent.SA.InstInterfaces;
using Agilent.SA.Application;
using Keysight.SA.Data;
using Keysight.Ccl.Api.UI;
using Common.DR;

namespace Agilent.SA.Measurements
{
	/// <summary>
	/// Restarts the measurement when one of the source settings it depends on changes.
	/// </summary>
	internal class ESCAbortRestartDepInfo : DataObjDepInfo
	{
		IBooleanParameter _restartFlag;
		
		public ESCAbortRestartDepInfo( IMeasurement meas) : base( (IBooleanParameter)meas.DataDictionary["SourceRestart"], _superiors)
		{

			// The data-touched event is connected before the flag reference is cached.
			ConnectDataTouchedEvent();
			_restartFlag = (IBooleanParameter)meas.DataDictionary["SourceRestart"];
		}

		public override void Adjust()
		{
			base.Adjust();
			// This is always true here; nothing in this class sets it back to false.
			this._restartFlag.Value = true;
		}

		private static Type[] _superiors = new Type[]{ typeof( SourceTriggerTypeDepInfo), typeof( TGTemperatureGainDepInfo),
			typeof(SourceStartFreqDepInfo), typeof(SourceStopFreqDepInfo), 
			typeof(SourceStartAmplitudeDepInfo), typeof(SourceStopAmplitudeDepInfo)};
	}
}
