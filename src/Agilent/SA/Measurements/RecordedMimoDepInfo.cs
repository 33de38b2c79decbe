/*
 * Dependency node wrapping the RecordedMimoStatus boolean, with an empty superior list and no
 * logic of its own.
 */
using System;
using Agilent.SA.InstInterfaces;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    public class RecordedMimoStatusDepInfo : DataObjDepInfo
    {
        private static String[] _superiors = new String[] { };

        public RecordedMimoStatusDepInfo(IDataDictionary dict) : base(dict.SafeGet<BooleanParameter>("RecordedMimoStatus"), dict, _superiors)
        {
        }
    }
}
