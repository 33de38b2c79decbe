/*
 * Wraps whichever dictionary entry the caller names in a DataObjDepInfo, passing an empty type
 * array and null, with no behaviour of its own.
 */
using Agilent.SAPhysics;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    public class AnalogOutDemodTypeDepInfo : DataObjDepInfo
    {
        public AnalogOutDemodTypeDepInfo(Agilent.SA.InstInterfaces.IDataDictionary data, string paramName) :
            base(data[paramName], data, new System.Type[0], null)
        {
        }
    }
}
