/*
 * Boolean power sweep state that applies the same limit check as its alias. With tracking enabled,
 * FirstChange reverts an on or off change that would put the amplitude, or the amplitude plus the
 * power range when the sweep is on, outside the min and max limits, and sets the clip message.
 * Adjust copies the alias into this state only when the change was instigated by
 * PowerSweepStateAliasDepInfo.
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
    /// DependencyInfo for PowerSweepStateDepInfo
    /// </summary>
    public class PowerSweepStateDepInfo : SourceParamsBaseDepInfo
    {
        static private Type[] _sups = { typeof(PowerSweepStateAliasDepInfo) };

        /// <summary>
        /// PowerSweepStateDepInfo constructor
        /// </summary>
        /// <param name="info"></param>
        public PowerSweepStateDepInfo(IDataDictionary info)
            : base(info["SourcePowerSweepState"], info, _sups)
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
            if (_powerSweepState.Value.Equals(true))
            {
                ampl1 = ampl + _powerRange.Value;
                
            }
            else
            {
                ampl1 = ampl;
            }

            // Both ends are tested, so turning the sweep off can also be reverted if the base
            // amplitude alone is out of range.
            if (ampl < _minAmplitude.Value || ampl > _maxAmplitude.Value ||
                ampl1 < _minAmplitude.Value || ampl1 > _maxAmplitude.Value)
            {
                _powerSweepState.Value = _powerSweepState.PreviousValue;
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

            // For any other instigator the state is left untouched.
            if (instigator is PowerSweepStateAliasDepInfo)
            {
                // Step maps to false; every other alias value maps to true.
                if ((ExternalSourceSweepMode)_powerSweepStateAlias.Value == ExternalSourceSweepMode.Step)
                {
                    _externalObj.Value = false;
                }
                else
                {
                    _externalObj.Value = true;
                }
            }
        }
    }
}
