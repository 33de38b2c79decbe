/*
 * Registers the "ExternalDifAvailable" parameter with the dependency framework as a pure superior
 * named after its own class.
 */
using Agilent.SA.InstInterfaces;
using Common.DR;

namespace Agilent.SA.Measurements
{
    public class ExternalDifAvailableDepInfo : PureSuperiorDepInfo
    {
        public ExternalDifAvailableDepInfo(IDataDictionary data)
            : base(data, "ExternalDifAvailable", typeof(ExternalDifAvailableDepInfo).Name)
        {
        }
    }
}
