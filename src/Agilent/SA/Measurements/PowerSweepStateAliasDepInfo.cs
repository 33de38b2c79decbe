/*
 * Enumerated Step/Ramp alias of the boolean power sweep state. With tracking enabled, FirstChange
 * rejects a switch that would put the start amplitude, or for Ramp the end amplitude (plus the
 * power range), outside the min and max limits. A rejected switch restores the previous value and
 * raises the clip message. Adjust mirrors the boolean state into the alias whenever the resolver
 * reports an instigator. PowerSweepStateDepInfo lists this type in its array, and this one lists
 * that type.
 */
using System;
using Common.DR;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Keysight.SA.Data;
using PnameSA.Agilent.SA.ApplicationNames;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// DependencyInfo for PowerSweepStateAlias
    /// </summary>
    public class PowerSweepStateAliasDepInfo : SourceParamsBaseDepInfo
    {
        static private Type[] _sups = { typeof(PowerSweepStateDepInfo) };

        /// <summary>
        /// PowerSweepStateAlias constructor
        /// </summary>
        /// <param name="info"></param>
        public PowerSweepStateAliasDepInfo(IDataDictionary info)
            : base(info["SourcePowerSweepStateAlias"], info, _sups)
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

            double ampl = _amplitude.Value - _amplitudeOffset.Value;
            double ampl1;
            // Only Ramp includes the range; with Step, ampl1 equals ampl, so only the single
            // amplitude is checked.
            if ((ExternalSourceSweepMode)_powerSweepStateAlias.Value == ExternalSourceSweepMode.Ramp)
            {
                ampl1 = ampl + _powerRange.Value;
            }
            else
            {
                ampl1 = ampl;
            }

            if (ampl < _minAmplitude.Value || ampl > _maxAmplitude.Value ||
                ampl1 < _minAmplitude.Value || ampl1 > _maxAmplitude.Value)
            {
                // Example: amplitude 0, offset 0, range 20, max 10; switching to Ramp gives ampl1
                // 20, so the alias falls back to its previous value.
                _powerSweepStateAlias.Value = _powerSweepStateAlias.PreviousValue;
                _clipMessage.Value = true;
            }
          
        }

        /// <summary>
        /// Adjust
        /// </summary>
        public override void Adjust()
        {
            base.Adjust();

            DependencyInfo instigator = _dependencyResolver.Instigator;

            // With no instigator the alias keeps its current value.
            if (instigator != null)
            {
                if (_powerSweepState.Value == false)
                {
                    _externalObj.Value = ExternalSourceSweepMode.Step;
                }
                else
                {
                    _externalObj.Value = ExternalSourceSweepMode.Ramp;
                }

            }
        }
    }
}
