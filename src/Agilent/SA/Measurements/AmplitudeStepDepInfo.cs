/*
 * Dependency node for the source amplitude step. Editing the step directly switches auto off. On
 * Adjust, while auto is still on, the step is overwritten with the Y scale per division. Its array
 * names ScalePerDivDepInfo by string rather than by type.
 */
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using PnameSA.Agilent.SA.ApplicationNames;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// DependencyInfo for AmplitudeStep
    /// </summary>
    public class AmplitudeStepDepInfo : SourceParamsBaseDepInfo
    {
        static private string[] m_superiors = { "ScalePerDivDepInfo" };
        private IRelativeAmplitudeParameter _saScaleDive;

        /// <summary>
        /// AmplitudeStepDepInfo constructor
        /// </summary>
        /// <param name="info"></param>
        public AmplitudeStepDepInfo(IDataDictionary info) : base(info["SourceAmplitudeStep"], info, m_superiors)
        {
            // Direct cast, unlike the SafeGet lookups in sibling nodes; an entry of another type
            // throws InvalidCastException at construction.
            _saScaleDive = (IRelativeAmplitudeParameter)info["YScalePerDiv"];
        }

        /// <summary>
        /// FirstChange
        /// </summary>
        public override void FirstChange()
        {
            // Does not call base.FirstChange; the only effect of a direct edit here is clearing
            // auto.
            _amptdStepAuto.Value = false;   
        }

        /// <summary>
        /// Adjust
        /// </summary>
        public override void Adjust()
        {
            base.Adjust();

            if (_amptdStepAuto.Value)
            {
                _externalObj.Value = _saScaleDive.Value;
            }

        }
    }
}
