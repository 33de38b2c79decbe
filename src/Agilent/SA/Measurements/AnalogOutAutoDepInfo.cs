/*
 * Wraps the dictionary's "Analog Out Auto" entry in a DataObjDepInfo, passing an empty type array
 * and null, with no overrides.
 */
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    public class AnalogOutAutoDepInfo : DataObjDepInfo
    {
        public AnalogOutAutoDepInfo(Agilent.SA.InstInterfaces.IDataDictionary data) :
            base(data["Analog Out Auto"], data, new System.Type[0], null)
        {
        }
    }
}
