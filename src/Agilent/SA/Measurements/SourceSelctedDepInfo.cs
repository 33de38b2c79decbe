/*
 * Exposes SourceOrderSelected as a dependency with no superiors and no adjustment logic. The
 * manufacturer, model, serial number and type dependencies list it as their superior.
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
	public class SourceSelectedDepInfo : DataObjDepInfo
	{       
        public SourceSelectedDepInfo( IDataDictionary info)
			: base( info["SourceOrderSelected"], info, _sups, null)
		{
		}

		private static Type[] _sups = new Type[] {};
	}
}
