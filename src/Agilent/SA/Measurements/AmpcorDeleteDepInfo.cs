/*
 * Wraps a parameter array as a dependency node and subscribes it to data-touched events when it is
 * built.
 */
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    public class AmpcorDeleteDepInfo : ParameterArrayDepInfo
    {
        public AmpcorDeleteDepInfo(IParameterArray pa)
        : base(pa)
        {
            ConnectDataTouchedEvent();
        }
    }
}
