/*
 * Derives the single AmpcorOn flag from the apply-all switch and the per-correction states. The
 * flag is true only when apply-all is on and at least one correction is on; otherwise it is false.
 */
using Common.DR;
using Keysight.SA.Data;
using Agilent.SA.Types;
using Agilent.SA.InstInterfaces;


namespace Agilent.SA.Measurements
{
    public class CorrectionOnDepInfo : DataObjDepInfo
    {
        private static string[] m_superiors = new string[]
            {"AmpcorApplyCorrections", "AmpcorState"};

        private IBooleanParameterArray _correctionStates;
        private IBooleanParameter _allCorrections;
        private IBooleanParameter _ampcorOn;

        public CorrectionOnDepInfo(IDataDictionary dict)
            : base(dict.SafeGet<IParameter>("AmpcorOn"), m_superiors)
        {
            _ampcorOn = _externalObj as IBooleanParameter;
            _correctionStates = dict["AmpcorState"] as IBooleanParameterArray;
            _allCorrections = dict["AmpcorApplyCorrections"] as IBooleanParameter;
        }

        public override void Adjust()
        {
            base.Adjust();

            // Example: apply-all true with states [false, true, false] stops j at 1, below Size 3,
            // so AmpcorOn becomes true. With all states false, j reaches Size and AmpcorOn becomes
            // false. An empty array also gives false.
            if (_allCorrections.Value == true)
            {
                int j;

                for (j = 0; j < _correctionStates.Size; j++)
                    if (_correctionStates[j].Value == true)
                        break;
                if (j < _correctionStates.Size)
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
