/*
 * Forces the SigID switch off unless the input port is the external mixer, and also whenever the
 * mixer path is aux. It re-evaluates on changes to the input port, mixer readiness, USB mixer
 * model or mixer IF path.
 */
using Agilent.SA.Types;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Use this DepInfo to set External Mixer for Signal ID off if not using external input port.
    /// </summary>
    public class SigIDDepInfo : DataObjDepInfo
    {
        private static string[] s_sups = {"Input Port", "External Mixer Ready", "USB Ext Mix Model", "ExternalMixerIFPath"};
        private IEnumParameter _inputPort;

        public SigIDDepInfo(Agilent.SA.InstInterfaces.IDataDictionary dict)
            : base(dict.SafeGet<IParameter>("SigID"), s_sups, "SigID")
        {
            // The base constructor used here takes no dictionary, so _data is assigned for the
            // ExtMixUtil check in Adjust.
            _data = dict;
            _inputPort = dict.SafeGet<IEnumParameter>("Input Port");
        }

        public override void Adjust()
        {
            base.Adjust();
            if ((SignalInput)_inputPort.Value != SignalInput.EXTERNAL_MIXER)
            {
                _externalObj.Value = false;
            }
            else
            {
                // Enabled is set true on the external mixer input but is not set false in this
                // method.
                _externalObj.Enabled = true;
            }

            if (Utils.ExtMixUtil.IsMixerPathAux(_data))
            {
                _externalObj.Value = false;
            }
        }
    }
}
