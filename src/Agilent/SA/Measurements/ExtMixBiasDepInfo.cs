/*
 * Rejects changes to the external mixer bias when a USB mixer is in use: it restores the previous
 * value and posts a not-available error. The dependency has no superiors.
 */
using Agilent.SA.Utils;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    public class ExtMixBiasDepInfo : DataObjDepInfo
    {
        private IDoubleParameter _extMixerBias;
        private IEnumParameter _mixerBand;

        private static string[] _superiors = new string[0];

        public ExtMixBiasDepInfo(Agilent.SA.InstInterfaces.IDataDictionary dict) : base(dict.SafeGet<IParameter>("ExtMixBias"), dict, _superiors, "ExtMixBias")
        {
            _extMixerBias = _externalObj as IDoubleParameter;
            _mixerBand = dict.SafeGet<IEnumParameter>("ExtMixBand");
        }

        public override void FirstChange()
        {
            if (ExtMixUtil.IsUsbMixer(_data))
            {
                // PreviousValue holds the value from before this change, so this write undoes the
                // edit.
                _extMixerBias.Value = _extMixerBias.PreviousValue;
                ExtMixUtil.PostErrorMsg_MixerBiasNotAvailable(true);
            }
        }
    }
}
