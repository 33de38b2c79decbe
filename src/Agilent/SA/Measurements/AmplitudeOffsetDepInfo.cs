/*
 * Clamps the source amplitude offset during FirstChange so that the output amplitude (amplitude
 * minus offset) stays within the min and max amplitude while tracking is enabled. When power sweep
 * is on, the far end (that value plus the power range) must also stay within them. Whenever the
 * offset is rewritten, the clip message flag is set. The fields it reads and writes are inherited
 * from SourceParamsBaseDepInfo.
 */
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using System;
using PnameSA.Agilent.SA.ApplicationNames;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// DependencyInfo for AmplitudeOffset
    /// </summary>
    public class AmplitudeOffsetDepInfo : SourceParamsBaseDepInfo
    {
        /// <summary>
        /// Empty type array handed to the base constructor.
        /// </summary>
        static private Type[] _sups = {};

        /// <summary>
        /// AmplitudeOffsetDepInfo constructor
        /// </summary>
        /// <param name="info"></param>
        public AmplitudeOffsetDepInfo(IDataDictionary info) : base(info["SourceAmplitudeOffset"], info, _sups)
        {
        }

        /// <summary>
        /// FirstChange
        /// </summary>
        public override void FirstChange()
        {
            base.FirstChange();

            if (_trackingEnabled.Value.Equals(false))
            {
                return;
            }    
        
            // Computed once from the incoming offset and not recomputed between the two checks in
            // each branch, so if both checks fire, the second assignment wins.
            double ampl = _amplitude.Value - _amplitudeOffset.Value;
            double ampl1;
            double powerRange;
            if (_powerSweepState.Value)
            {
                powerRange = _powerRange.Value;
            }
            else
            {
                powerRange = 0;
            }
            ampl1 = ampl+powerRange;

            //For solving clipping message we need first check negative or positive value _powerRange
            
            if(powerRange>=0)
            {
                if (ampl1 > _maxAmplitude.Value)
                {
                    // Example: amplitude 10, max 5, range 3, offset 0 gives ampl1 13; the new
                    // offset 8 makes ampl 2 and ampl1 exactly 5.
                    _amplitudeOffset.Value = _amplitude.Value - _maxAmplitude.Value + powerRange;
                    _clipMessage.Value = true;
                }
            
                if (ampl < _minAmplitude.Value)
                {
                    _amplitudeOffset.Value = _amplitude.Value - _minAmplitude.Value;
                    _clipMessage.Value = true;
                }
            }
            else
            {
                if (ampl > _maxAmplitude.Value)
                {
                    _amplitudeOffset.Value = _amplitude.Value - _maxAmplitude.Value;
                    _clipMessage.Value = true;
                }
            
                if (ampl1 < _minAmplitude.Value)
                {
                    // Example: amplitude -50, min -60, range -20 gives ampl1 -70; the new offset
                    // -10 makes ampl -40 and ampl1 exactly -60.
                    _amplitudeOffset.Value = _amplitude.Value - _minAmplitude.Value + powerRange;
                    _clipMessage.Value = true;
                }
            }

        }
        
    }
}
