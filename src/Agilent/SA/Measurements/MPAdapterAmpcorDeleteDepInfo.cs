using Agilent.SA.Types;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Controller for the correction array, when an element in the array is deleted.
    /// </summary>    
    public class MPAdapterAmpcorDeleteDepInfo : ParameterArrayDepInfo
    {
        public MPAdapterAmpcorDeleteDepInfo(ParameterArray pa) :
            base(pa)
        {
            // Subscribes to data-touched events so that deleting an array element reaches this
            // dependency.
            ConnectDataTouchedEvent();
            _name = "MPAdapterAmpcorDelete";
        }
    }
}
