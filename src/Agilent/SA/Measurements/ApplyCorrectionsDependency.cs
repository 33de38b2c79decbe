/*
 * Keeps the amplitude-correction switches in step with a group-state flag, acting only while that
 * flag is enabled. When the flag is true, Adjust records the apply-all value and its disabled
 * message. It then forces apply-all and every per-correction state to false and disabled, each
 * carrying a message loaded from the resources. When the flag is false, Adjust re-enables them
 * all, gives each the recorded message, and turns apply-all back on if it was on when recorded.
 * While the group flag itself is disabled, Adjust changes nothing beyond the base behavior.
 */
using Common.DR;
using Keysight.SA.Data;
using Agilent.SA.Types;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Application;
using Agilent.SA.Utils;


namespace Agilent.SA.Measurements
{
    public class ApplyCorrectionsDepInfo : DataObjDepInfo
    {
        #region Private Data Members
        private static string[] _superiors = new string[] {
               "CorrectionGroupStateDepInfo"};
        private IBooleanParameter _allCorrections;
        private IBooleanParameter _ampcorGroupState;
        private IBooleanParameterArray _correctionState;
        /// <summary>
        /// Written by DisableCorrection and read by the re-enable branch of Adjust. Only the
        /// apply-all message is recorded, and on re-enable that one message is given to every
        /// per-correction state as well.
        /// </summary>
        private bool _prevApplyCorr;
        private string _prevDisabledError;

        //error that is shown to the disabled corrections
        private string _corrGroupDisabledError;

        #endregion Private Data Members

        #region Constructors and Destructor

        public ApplyCorrectionsDepInfo(IDataDictionary dict)
            : base(dict.SafeGet<IParameter>
            ("AmpcorApplyCorrections"), _superiors, "ApplyCorrectionsDepInfo")
        {
            _allCorrections = dict["AmpcorApplyCorrections"] as IBooleanParameter;
            _ampcorGroupState = dict["AmpcorGroupState"] as IBooleanParameter;
            _correctionState = dict["AmpcorState"] as IBooleanParameterArray;
            _corrGroupDisabledError = (ApplicationResourceHelper.GetMessage(
                Agilent.SA.Application.ResourceCatalog.files.Common.
                 CommonResources.FORREF_CAL_ERROR_DEP_INFO));
        }


        #endregion Constructors and Destructor

        #region Public Methods

        public override void Adjust()
        {
            base.Adjust();

            //Block enabled state depends on value
            if (_ampcorGroupState.Enabled)
            {
                if (_ampcorGroupState.Value)
                {
                    DisableCorrection();
                }
                else
                {
                    // Loops over the fixed default count, not the array's Size, so the state array
                    // must hold at least that many elements.
                    for (int i = 0; i < AmpcorPhysicsUtil.AmpcorDefaultNumber; i++)
                    {
                        _correctionState[i].Enabled = true;
                        _correctionState[i].DisabledErrorMessage =
                            _prevDisabledError;
                    }
                    _allCorrections.Enabled = true;
                    _allCorrections.DisabledErrorMessage = _prevDisabledError;
                    // Apply-all is only ever switched back on here. If it was false when recorded,
                    // it stays false, as DisableCorrection left it.
                    if (_prevApplyCorr == true)
                        _allCorrections.Value = true;
                }
            }
        }


        #endregion Public Methods

        #region Internal & Private Methods
        private void DisableCorrection()
        {
            // The value and message are captured before the writes below overwrite them, so the
            // re-enable branch can restore them.
            _prevApplyCorr = _allCorrections.Value;
            _prevDisabledError = _allCorrections.DisabledErrorMessage;
            for (int i = 0; i < AmpcorPhysicsUtil.AmpcorDefaultNumber; i++)
            {
                _correctionState[i].Value = false;
                _correctionState[i].Enabled = false;
                _correctionState[i].DisabledErrorMessage =
                    _corrGroupDisabledError;
                        
            }

            _allCorrections.Value = false;
            _allCorrections.Enabled = false;
            _allCorrections.DisabledErrorMessage = _corrGroupDisabledError;
        }
        #endregion Internal & Private Methods

    }
}
