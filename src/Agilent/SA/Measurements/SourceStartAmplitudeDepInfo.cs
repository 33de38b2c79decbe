/*
 * Read-out of the source start amplitude: on each Adjust it becomes amplitude minus amplitude
 * offset. Its array names the offset, amplitude and tracking nodes by string.
 */
using Agilent.SA.InstInterfaces;
using Common.DR;
using Keysight.SA.Data;
using PnameSA.Agilent.SA.ApplicationNames;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// DependencyInfo for SourceStartAmplitude
    /// </summary>
    public class SourceStartAmplitudeDepInfo : SourceParamsBaseDepInfo
    {
        static private string[] _sups = {"AmplitudeOffsetDepInfo", "SourceAmplitudeDepInfo", "EscTrackingEnabledDepInfo"};


        /// <summary>
        /// SourceStartAmplitudeDepInfo constructor
        /// </summary>
        /// <param name="info"></param>
        public SourceStartAmplitudeDepInfo(IDataDictionary info) : base(info["SourceStartAmplitude"], info, _sups)
        {
            
        }

        /// <summary>
        /// Adjust
        /// </summary>
        public override void Adjust()
        {
            base.Adjust();

            // Example: amplitude -10 with offset 5 gives -15. The power range is never added here,
            // unlike the stop amplitude.
            _externalObj.Value = _amplitude.Value - _amplitudeOffset.Value;
        }

    }
}
