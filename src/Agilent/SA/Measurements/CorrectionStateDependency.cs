/*
 * Enforces what an open correction table editor requires. While the editor state is on, each
 * Adjust forces on both the correction selected for editing and the apply-all switch. It also
 * turns off the marker table and the peak list when they are present. Separately, switching any
 * single correction on also switches apply-all on.
 */
using Common.DR;
using Keysight.SA.Data;
using Agilent.SA.Types;
using Agilent.SA.InstInterfaces;


namespace Agilent.SA.Measurements
{
    public class CorrectionStateDepInfo : ParameterArrayDepInfo
    {
        private static string[] _superiors = new string[]
            {"AmpcorTableEditorState"};

        private IBooleanParameterArray _correctionStates;
        private IBooleanParameter _tableEditorState;
        private IIntParameter _selectedCorr;
        private IBooleanParameter _allCorrections;
        private IBooleanParameter _markerTableState;
        private IOnOffParameter _peakTableState;

        public CorrectionStateDepInfo(IDataDictionary dict)
            : base(dict, "AmpcorState", _superiors, "CorrectionStateDepInfo")
        {
            _correctionStates = dict["AmpcorState"] as IBooleanParameterArray;
            _tableEditorState = dict["AmpcorTableEditorState"] as IBooleanParameter;
            _selectedCorr = dict["AmpcorSelected"] as IIntParameter;
            _allCorrections = dict["AmpcorApplyCorrections"] as IBooleanParameter;
            // The marker-table and peak-list references are null-checked before use in Adjust,
            // unlike the other references read here.
            _markerTableState = dict["MarkerTableState"] as IBooleanParameter;
            _peakTableState = dict["PeakTableOn"] as IOnOffParameter;
        }

        public override void Adjust()
        {
            base.Adjust();

            // AmpcorSelected is one-based while the array is zero-based: a selection of 1 maps to
            // index 0. The selected value must therefore lie between 1 and the array size.
            int selCorr = _selectedCorr.Value - 1;
            if (_tableEditorState.Value)
            {
                // Each value is written only when it differs from the wanted one, so a parameter
                // already in the right state is not set again.
                if (!_allCorrections.Value)
                    _allCorrections.Value = true;
                if (!_correctionStates[selCorr].Value)
                    _correctionStates[selCorr].Value = true;
                // close Marker table while table editor is turned on
                if (_markerTableState != null)
                {
                    if (_markerTableState.Value)
                        _markerTableState.Value = false;
                }
                // turn off Peak list while table editor is turned on
                if (_peakTableState != null)
                {
                    if (_peakTableState.Value == OnOffValue.ON)
                        _peakTableState.Value = OnOffValue.OFF;
                }
            }
        }

        public override void ElementFirstChanged(int indexThatChanged)
        {
            base.ElementFirstChanged(indexThatChanged);
            // Only a change to on spreads to apply-all; switching a correction off leaves
            // apply-all as it is.
            if (_correctionStates[indexThatChanged].Value == true)
                _allCorrections.Value = true;
        }
    }
}
