using Agilent.SA.InstInterfaces;
using Agilent.SA.Utils;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Controller for enabling table editor for the multiport adapter correction.
    /// </summary>
    public class MPAdapterCorrectionStateDepInfo : ParameterArrayDepInfo
    {
        static string[] _superiors = { "MPAdapterAmpcorTableEditorState" };

        IBooleanParameterArray _correctionStates;
        IBooleanParameter _tableEditorState;
        IIntParameter _selectedCorr;
        IBooleanParameter _allCorrections;
        IBooleanParameter _markerTableState;
        IOnOffParameter _peakTableState;

        /// <summary>
        /// Turning on the table editor forces the needed corrections on and hides the marker and
        /// peak tables, which share the display with it.
        /// </summary>
        public MPAdapterCorrectionStateDepInfo(IDataDictionary dict) : 
			base(dict, "MPAdapterAmpcorState", _superiors, "MPAdapterCorrectionStateDepInfo")
        {
            _correctionStates = dict["MPAdapterAmpcorState"] as IBooleanParameterArray;
            _tableEditorState = dict["MPAdapterAmpcorTableEditorState"] as IBooleanParameter;
            _selectedCorr = dict["MPAdapterAmpcorSelected"] as IIntParameter;
            _allCorrections = dict["MPAdapterAmpcorApplyCorrections"] as IBooleanParameter;
            // These two may be null when the entry is absent or of another type. Adjust checks
            // only these two for null.
            _markerTableState = dict["MarkerTableState"] as IBooleanParameter;
            _peakTableState = dict["PeakTableOn"] as IOnOffParameter;
        }

        public override void Adjust()
        {
            base.Adjust();

            // The selection is 1-based, so MPAdapterAmpcorSelected 1 addresses element 0.
            int selCorrIndex = _selectedCorr.Value - 1;   // to account for index difference between query result and million index

            // enable the correction state
            if (_tableEditorState.Value)
            {
                // Stop the user from getting and error
                if (!_allCorrections.Value)
                {
                    // Apply-all and the selected element are both forced on so the correction
                    // being edited actually takes effect.
                    _allCorrections.Value = true;
                }
                if (!_correctionStates[selCorrIndex].Value)
                {
                    _correctionStates[selCorrIndex].Value = true;
                }

                // Mutually exclusive marker table display                
                if (_markerTableState != null && _markerTableState.Value) // there may not be a marker table
                {
                    _markerTableState.Value = false;
                }

                // Mutually exclusive peak results
                if (_peakTableState != null && _peakTableState.Value == OnOffValue.On) // there may not be a peak table
                {
                    _peakTableState.Value = OnOffValue.Off;
                }
            }
        }
    }
}
