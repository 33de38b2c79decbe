/*
 * Exposes TGTemperatureGainAndTilt as a dependency with no superiors and no extra adjustment.
 * ESCAbortRestartDepInfo lists it as a superior, so changing this parameter requests a measurement
 * restart.
 */
using System;

using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Agilent.SA.Types;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UI;
using Common.DR;
using Agilent.SA.Application;
using Agilent.Physics;

namespace Agilent.SA.Measurements
{
	internal class TGTemperatureGainDepInfo: DataObjDepInfo
	{
		public TGTemperatureGainDepInfo(IDataDictionary info)  
			: base( info["TGTemperatureGainAndTilt"], info, _sups, null)
		{
		}
		
		private static Type[] _sups = new Type[] { };
	}
}
