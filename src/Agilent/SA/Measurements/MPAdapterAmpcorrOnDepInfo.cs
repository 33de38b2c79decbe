/*
 * Derives the overall multiport adapter correction on flag from the apply-all switch and the
 * per-correction state array. The flag is true only when apply-all is true and at least one array
 * element is true; otherwise it is false. Both inputs are named as superiors of this node.
 */
using Agilent.SA.InstInterfaces;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Controller for the state of the multiport adapter correction on measurement.
    /// </summary>
    public class MPAdapterCorrectionOnDepInfo : DataObjDepInfo
    {
        static string[] _superiors = new string[]{"MPAdapterAmpcorApplyCorrections", "MPAdapterAmpcorState"};

        IBooleanParameterArray _correctionStates;
        IBooleanParameter _allCorrections;
        IBooleanParameter _ampcorOn;

        public MPAdapterCorrectionOnDepInfo(IDataDictionary dict) : 
            base(dict.SafeGet<IParameter>("MPAdapterAmpcorOn"),_superiors)
        {
            _ampcorOn = _externalObj as IBooleanParameter;
            _correctionStates = dict["MPAdapterAmpcorState"] as IBooleanParameterArray;
            _allCorrections = dict["MPAdapterAmpcorApplyCorrections"] as IBooleanParameter;
        }

        public override void Adjust()
        {
            base.Adjust();

            if (_allCorrections.Value)
            {
                int i = 0;
                // The linear scan stops at the first true element; i equals Size only when none is
                // true, including an empty array. Example: states [false, true, false] stop at i =
                // 1, so the flag becomes true.
                while (i < _correctionStates.Size && _correctionStates[i].Value != true)
                {
                    i++;
                }
                if (i < _correctionStates.Size)
                {
                    _ampcorOn.Value = true;
                }
                else
                {
                    _ampcorOn.Value = false;
                }
            }
            else
            {
                _ampcorOn.Value = false;
            }
        }
    }
}
