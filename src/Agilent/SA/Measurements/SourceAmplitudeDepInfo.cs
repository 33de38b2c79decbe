/*
 * Clips the source amplitude while tracking is on. Both the offset-free amplitude and that
 * amplitude plus the power range (when power sweep is on) must stay within SourceMin/MaxAmplitude.
 * The clip flag is raised on any change.
 */
namespace Agilent.SA.Measurements
{
    using Agilent.SA.InstInterfaces;
    using System;
    using Keysight.SA.Data;


    public class SourceAmplitudeDepInfo : SourceParamsBaseDepInfo
    {
        public SourceAmplitudeDepInfo(IDataDictionary info)
            :base(info["SourceAmplitude"], info, _sups)
        {
        }

        /// <summary>
        /// Empty, so no superiors are named.
        /// </summary>
        private static string[] _sups = { };

        public override void FirstChange()
        {
            base.FirstChange();

            if (_trackingEnabled.Value.Equals(false))
                return;

            // sa is the amplitude with the offset removed. ea adds the power range only while
            // power sweep is on.
            double sa = _amplitude.Value - _amplitudeOffset.Value;
            double pr = (_powerSweepState.Value) ? _powerRange.Value : 0.0;
            double ea = sa + pr;

            // With a rising or zero range, ea is the top, so the maximum is checked on ea and the
            // minimum on sa; a falling range swaps the roles. Example: max 10, offset 0, range 5
            // and amplitude 8 give ea 13, so the amplitude is clipped to 10 + 0 − 5 = 5.
            if (pr >= 0)
            {
                if (ea > _maxAmplitude.Value)
                {
                    _amplitude.Value = _maxAmplitude.Value + _amplitudeOffset.Value - pr;
                    _clipMessage.Value = true;
                }

                // This uses the original sa. If both limits are broken, this later assignment
                // wins.
                if (sa < _minAmplitude.Value)
                {
                    _amplitude.Value = _minAmplitude.Value + _amplitudeOffset.Value;
                    _clipMessage.Value = true;
                }
            }
            else
            {
                if (sa > _maxAmplitude.Value)
                {
                    _amplitude.Value = _maxAmplitude.Value + _amplitudeOffset.Value;
                    _clipMessage.Value = true;
                }

                if (ea < _minAmplitude.Value)
                {
                    _amplitude.Value = _minAmplitude.Value + _amplitudeOffset.Value - pr;
                    _clipMessage.Value = true;
                }
            }
        }
    }

}
