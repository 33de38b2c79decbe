/*
 * Wraps the dictionary's "Aux IF Freq" entry in a DataObjDepInfo with an empty type array and no
 * overrides.
 */
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    public class AuxIfFreqDepInfo : DataObjDepInfo
    {
        public AuxIfFreqDepInfo(Agilent.SA.InstInterfaces.IDataDictionary data) :
            base(data["Aux IF Freq"], data, new System.Type[0], null)
        {
        }
    }
}
