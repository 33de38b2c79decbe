/*
 * Keeps the aux IF output exclusive with the external and IF2 outputs. When "Aux IF Out" first
 * changes to any mode other than OFF, it turns off whichever of the two boolean outputs is on.
 */
using Agilent.SA.Types;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    public class AuxIfOutDepInfo : DataObjDepInfo
    {
        private IEnumParameter<AuxIFOutMode> _auxIfOut;
        private IBooleanParameter _extIfOut;
        private IBooleanParameter _if2Out;

        public AuxIfOutDepInfo(Agilent.SA.InstInterfaces.IDataDictionary data)
            : base(data.SafeGet<IEnumParameter<AuxIFOutMode>>("Aux IF Out"), data, new System.Type[0])
        {
            this._auxIfOut = _externalObj as IEnumParameter<AuxIFOutMode>; 
            this._extIfOut = data.SafeGet<IBooleanParameter>("ExtIFOut");
            this._if2Out = data.SafeGet<IBooleanParameter>("IF2Out");
        }

        public override void FirstChange()
        {
            // Only one output is cleared per call; if both ExtIFOut and IF2Out are on, only
            // ExtIFOut is turned off here.
            if (_auxIfOut.Value != AuxIFOutMode.OFF && _extIfOut.Value == true)
            {
                _extIfOut.Value = false;
            }
            else if (_auxIfOut.Value != AuxIFOutMode.OFF && _if2Out.Value == true)
            {
                _if2Out.Value = false;
            }
        }
    }
}
