/*
 * Keeps the LO doubler and the harmonic number consistent with the harmonic table type. On first
 * change, the doubler is disabled for PresetLO and enabled otherwise. For ExtLobasedMixBand, the
 * harmonic is clamped two steps inside its min/max range and an error message is posted. Adjust,
 * driven by ExtMixBand, re-enables the doubler for any band other than USB.
 */
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    public class HarmonicTableTypeDepInfo : DataObjDepInfo
    {
        private IEnumParameter _harmonicTableType;
        private IBooleanParameter _loDoubler;
        private IEnumParameter _mixerBand;
        private IIntParameter _harmonic;

        // Only PresetLO and ExtLobasedMixBand will have any effect on
        // this class.
        private static string[] _superiors = { "ExtMixBand" };

        public HarmonicTableTypeDepInfo(Agilent.SA.InstInterfaces.IDataDictionary dict) :
            base(dict.SafeGet<IEnumParameter>("HarmonicTableType"), dict, _superiors, "HarmonicTableType")
        {
            _harmonicTableType = _externalObj as IEnumParameter;
            _loDoubler = dict.SafeGet<IBooleanParameter>("LoDoubler");
            _mixerBand = dict.SafeGet<IEnumParameter>("ExtMixBand");
            _harmonic = dict.SafeGet<IIntParameter>("Harmonic");
        }

        public override void FirstChange()
        {
            base.FirstChange();

            if (_harmonicTableType.Value.Equals(HarmonicTableType.PresetLO))
            {
                _loDoubler.Enabled = false;
            }
            else
            {
                _loDoubler.Enabled = true;
            }

            // Example: with MinValue 1, harmonic 2 and ExtLobasedMixBand, 2 < 3, so the harmonic
            // becomes 3 and a "Min" limit message is posted with "3".
            if (_harmonic.Value < _harmonic.MinValue + 2 && _harmonicTableType.Value.Equals(HarmonicTableType.ExtLobasedMixBand))
            {
                _harmonic.Value = _harmonic.MinValue + 2;
                ExtMixUtil.PostErrorMsg_HarmonicSwitchingLimit(true, "Min", _harmonic.Value.ToString());
                return;
            }
            else if (_harmonic.Value > _harmonic.MaxValue - 2 && _harmonicTableType.Value.Equals(HarmonicTableType.ExtLobasedMixBand))
            {
                _harmonic.Value = _harmonic.MaxValue - 2;
                ExtMixUtil.PostErrorMsg_HarmonicSwitchingLimit(true, "Max", _harmonic.Value.ToString());
                return;
            }
        }

        public override void Adjust()
        {
            base.Adjust();

            // Adjust never disables the doubler; for USB it leaves the enabled state as
            // FirstChange set it.
            if (!_mixerBand.Value.Equals(ExtMixSelection.USB))
            {
                _loDoubler.Enabled = true;
            }
        }
    }
}
