/*
 * Derives the amplitude correction group's state, antenna unit and a restart flag from related
 * parameters in the data dictionary. The state class forces the group on whenever the table editor
 * is on. The antenna-unit class copies the first non-None range unit up to the group. The restart
 * class raises its own local boolean on changes from the group state, break state or range
 * composites, and closes the break message once break or group state is off.
 */
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Keysight.SA.Data;
using Agilent.SA.Utils;

namespace Agilent.SA.Measurements
{
    using Common = global::Common;
    // Determines the state of the Amplitdue Correction Table Editor
    // If the Table Editor is on, ampcorGroupState (AmpCorGroup) is on
    public class CorrectionGroupStateDepInfo : Common.DR.DataObjDepInfo
    {
        public CorrectionGroupStateDepInfo(IDataDictionary dict)
            : base(dict.SafeGet<IParameter>("AmpcorGroupState"), dict, _superiors,"CorrectionGroupStateDepInfo")
        {
            _ampcorGroupState = dict.SafeGet<IBooleanParameter>("AmpcorGroupState");
            _tableEditorState = dict.SafeGet<IBooleanParameter>("AmpcorGroupTableEditorState");
            _correctionState = dict.SafeGet<IBooleanParameterArray>("AmpcorState");
            _ampcorApplyCorrections = dict.SafeGet<IBooleanParameter>("AmpcorApplyCorrections");
        }

        public override void Adjust()
        {
            // Nothing happens while the group state parameter is disabled; the base update and the
            // forcing step below are skipped together.
            if (_ampcorGroupState.Enabled)
            {
                // base adjust updates CorrectionState
                base.Adjust();
                // This only switches the group on, never off: editor on with group off gives group
                // on, while editor off leaves the group as the user set it.
                if (_tableEditorState.Value && !_ampcorGroupState.Value)
                {
                    _ampcorGroupState.Value = true;
                }
            }
        }

        private IBooleanParameter _ampcorGroupState;
        private IBooleanParameter _tableEditorState;
        private IBooleanParameterArray _correctionState;
        private IBooleanParameter _ampcorApplyCorrections;
        private static string[] _superiors = new string[] {"AmpcorGroupTableEditorState"};
    }

    // Determines the antenna unit for the overarching amplitude correction group. 
    // If any range correction has an antenna unit, then set the antenna unit to that.
    // This allows the user to see on the AmpCorGroup screen that there is an antenna unit applied to a range. 
    public class CorrectionGroupAntennaUnitDepInfo : Common.DR.DataObjDepInfo
    {
        public CorrectionGroupAntennaUnitDepInfo(IDataDictionary dict)
            : base(dict.SafeGet<IParameter>("AmpcorGroupAntennaUnit"), dict, _superiors,"CorrectionGroupAntennaUnitDepInfo")
        {
            _ampcorGroupAntUnit =  dict.SafeGet<IEnumParameter>("AmpcorGroupAntennaUnit");
            m_ampcorGroupRangeAntUnit = dict.SafeGet<IEnumParameterArray>("AmpcorGroupRangeAntUnit");
        }

        public override void Adjust()
        {
            // Scans range indexes 0 to 9, so the range array must hold at least ten entries; the
            // first non-None unit wins and later ranges are ignored. Example: ranges 0 to 2 are
            // None and range 3 is set, so the group gets range 3's unit.
            for (int i = 0; i < 10; i++)
            {
                if ((AntennaUnit)m_ampcorGroupRangeAntUnit[i].Value != AntennaUnit.None)
                {
                    _ampcorGroupAntUnit.Value = m_ampcorGroupRangeAntUnit[i].Value;
                    return;
                }
            }
            // Reached only when all ten ranges are None, so clearing the last range unit also
            // clears the group unit.
            _ampcorGroupAntUnit.Value = AntennaUnit.None;
        }

        private IEnumParameter _ampcorGroupAntUnit;
        private IEnumParameterArray m_ampcorGroupRangeAntUnit;
        private static string[] _superiors = new string[] { "AmpcorGroupRangeAntUnit" };
    }



    public class CorrectionGroupRestartDepInfo : Common.DR.DataObjDepInfo
    {
        public CorrectionGroupRestartDepInfo(IDataDictionary dict)
            : base(new BooleanParameter(), _superiors)
        {
            ConnectDataTouchedEvent();
            _dict = dict;
            _ampcorOnMeasLocal = _externalObj as IBooleanParameter;
            _correctionGroupState = dict["AmpcorGroupState"] as IBooleanParameter;
            _correctionGroupBreakState = dict["AmpcorGroupBreakState"] as IBooleanParameter;
        }

        public override void Adjust()
        {
            base.Adjust();
            var temp = _dependencyResolver.Instigator;
            // Changes from the range composites or the break state raise the flag only while the
            // group is on. A change to AmpcorGroupState, or a resolve with no instigator, raises
            // it unconditionally, so turning the group off still raises the flag.
            if(null != temp && 
                (temp.Name.Equals("AmpcorGroupRangeCompositeX")||
                temp.Name.Equals("AmpcorGroupRangeCompositeY")||
                temp.Name.Equals("AmpcorGroupBreakState")))
            {
                if(true == _correctionGroupState.Value) // Only if the correction group is on
                    _ampcorOnMeasLocal.Value = true;
            }
            else
            {
                _ampcorOnMeasLocal.Value = true; // state change and first change
            }
            // The break message is closed whenever break state or group state is off, whichever
            // branch ran above.
            if(true != _correctionGroupBreakState.Value || true != _correctionGroupState.Value)
            {
                AmpcorGroupUtil.CloseBreakMessage(_dict,false,true);
            }
        }

        private IBooleanParameter _correctionGroupState;
        private IBooleanParameter _correctionGroupBreakState;
        private IBooleanParameter _ampcorOnMeasLocal;
        private IDataDictionary _dict;
        /// <summary>
        /// AmpcorGroupState is listed here but not tested by name above, so its changes take the
        /// unconditional branch.
        /// </summary>
        private static string[] _superiors = new string[] { "AmpcorGroupState", "AmpcorGroupBreakState", "AmpcorGroupRangeCompositeX", "AmpcorGroupRangeCompositeY" };
    }
}
