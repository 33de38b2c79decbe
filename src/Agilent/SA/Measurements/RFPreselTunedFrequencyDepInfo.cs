/*
 * Keeps the RF preselector tuned-frequency parameter in step with the band-lock selection, which
 * it lists as its superior. FirstChange and Adjust both run the same update. The update reads the
 * band lock and, for the six tunable filter bands, enables the tuned frequency and gives it that
 * band's minimum and maximum. For any other band it disables the parameter and sets a message.
 * When a range applies, an out-of-range value is reset to the band's minimum.
 */
using System;
using Common.DR;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Agilent.SA.Types;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Class for the RF Presel Tuned Frequency DD
    /// </summary>
    public class RFPreselTunedFrequencyDepInfo : DataObjDepInfo
    {
        private IEnumParameter _rfPreselBandLock;
        private IFrequencyParameter _tuningFrequency;

        /// <summary>
        ///  Initializes a new instance of the <see cref="RFPreselTunedFrequencyDepInfo" /> class.
        /// </summary>
        /// <param name="data">
        ///  The data.
        /// </param>
        public RFPreselTunedFrequencyDepInfo(IDataDictionary data)
            : base(data["RF Presel TunedFrequency"], data, new Type[] { typeof(RFPreselBandLockDepInfo) }, null)
        {
            _tuningFrequency = (IFrequencyParameter)this.ExternalObject;
            _rfPreselBandLock = data.SafeGet<IEnumParameter>("RF Presel Band Lock");
        }

        /// <summary>
        /// FirstChange
        /// </summary>
        public override void FirstChange()
        {
            UpdateRadiatedTuningFreqParams();            
        }

        /// <summary>
        /// Adjust
        /// </summary>
        public override void Adjust()
        {
            UpdateRadiatedTuningFreqParams();
        }
        /// <summary>
        /// function which initializes tthe values of min and max values
        /// for Tuned Frequency
        /// </summary>
        public void UpdateRadiatedTuningFreqParams()
        {
            // Without a band-lock parameter the update returns at once, so the tuned frequency's
            // enabled state, limits and value stay as they were.
            if (_rfPreselBandLock == null)
                return;
            // The infinities mark "no range chosen"; only the tunable band cases replace them, so
            // the limit block below runs for those bands alone.
            double min = Double.NegativeInfinity;
            double max = Double.PositiveInfinity;

            switch ((RFPreselBandLock)this._rfPreselBandLock.Value)
            {
                case RFPreselBandLock.FilterH1:
                    _tuningFrequency.Enabled = true;
                    min = 2.734E7;
                    max = 7.43E7;
                    break;
                case RFPreselBandLock.FilterH2:
                    _tuningFrequency.Enabled = true;
                    min = 6.25E7;
                    max = 1.5625E8;
                    break;
                case RFPreselBandLock.FilterH3:
                    _tuningFrequency.Enabled = true;
                    min = 1.40625E8;
                    max = 3.125E8;
                    break;
                case RFPreselBandLock.FilterH4:
                    _tuningFrequency.Enabled = true;
                    min = 2.8125E8;
                    max = 6.25E8;
                    break;
                case RFPreselBandLock.FilterH5:
                    _tuningFrequency.Enabled = true;
                    min = 5.625E8;
                    max = 1.0625E9;
                    break;
                case RFPreselBandLock.FilterH6:
                    _tuningFrequency.Enabled = true;
                    min = 9.375E8;
                    max = 2.125E9;
                    break;
                // Any band not listed here is treated as fixed: the parameter is disabled and its
                // earlier limits and value are left untouched.
                default:
                    _tuningFrequency.Enabled = false;
                    _tuningFrequency.DisabledErrorMessage = "This filter Band is a fixed filter";
                    break;
            }

            if (min != Double.NegativeInfinity && max != Double.PositiveInfinity)
            {
                // The limits are opened fully before the value is checked or set, so the previous
                // band's range cannot constrain the assignment; the new band's limits are applied
                // afterwards.
                _tuningFrequency.MaxValue = Double.PositiveInfinity;
                _tuningFrequency.MinValue = Double.NegativeInfinity;
                // Example: switching to FilterH2 with a value of 2E8, above 1.5625E8, resets the
                // value to 6.25E7; a value already inside the range is kept.
                if ((_tuningFrequency.Value < min) || (_tuningFrequency.Value > max))
                {
                    _tuningFrequency.Value = min;
                }
                _tuningFrequency.MaxValue = max;
                _tuningFrequency.MinValue = min;

            }

        }
    }
}
