/*
 * Makes the source amplitude step follow the analyzer's Y scale per division. When the boolean
 * held in this node's own object is true, FirstChange copies the scale into the step.
 */
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using System;
using PnameSA.Agilent.SA.ApplicationNames;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// DependencyInfo for AmplitudeStepAuto
    /// </summary>
    public class AmplitudeStepAutoDepInfo : SourceParamsBaseDepInfo
    {
        static private Type[] _sups = { };
        private IRelativeAmplitudeParameter _saScaleDiv;

        /// <summary>
        /// AmplitudeStepAutoDepInfo constructor
        /// </summary>
        /// <param name="info"></param>
        public AmplitudeStepAutoDepInfo(IDataDictionary info) : base(info["SourceAmplitudeStepAuto"], info, _sups)
        {
            // Read only in FirstChange.
            _saScaleDiv = info.SafeGet<IRelativeAmplitudeParameter>("YScalePerDiv");
        }

        /// <summary>
        /// FirstChange
        /// </summary>
        public override void FirstChange()
        {
            base.FirstChange();

            // The cast requires the node's object to hold a bool; any other type throws
            // InvalidCastException.
            if ((bool)_externalObj.Value)
            {
                _amplitudeStep.Value = _saScaleDiv.Value;                  
            } 
        }
    }
}
