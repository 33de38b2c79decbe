/*
 * Validates an edit to the source power range. FirstChange switches power sweep on, then, with
 * tracking enabled, checks the sweep end amplitude (amplitude minus offset plus range) against the
 * min and max amplitude. On a violation it rewrites the range so that the end lands exactly on the
 * crossed bound and sets the clip message. Unlike the SourceParamsBaseDepInfo nodes, it derives
 * from DataObjDepInfo and looks up each parameter itself in the constructor.
 */
using System;
using Common.DR;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using PnameSA.Agilent.SA.ApplicationNames;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// DependencyInfo for PowerRange
    /// </summary>
    internal class PowerRangeDepInfo : DataObjDepInfo
    {
        static Type[] _sups = new Type[] { };

        private IBooleanParameter _trackingEnabled;
        private IRelativeAmplitudeParameter _amplitudeOffset;
        private IAmplitudeParameter _amplitude;
        private IBooleanParameter _powerSweepState;

        private IRelativeAmplitudeParameter _powerRange;
        private IAmplitudeParameter _minAmplitude;
        private IAmplitudeParameter _maxAmplitude;
        private IBooleanParameter _clipMessage;

        public PowerRangeDepInfo(IDataDictionary info)
            : base(info["SourcePowerRange"], info, _sups, null)
        {
            _trackingEnabled = info.SafeGet<IBooleanParameter>("SourceTrackingEnabled");
            _amplitudeOffset = info.SafeGet<IRelativeAmplitudeParameter>("SourceAmplitudeOffset");
            _amplitude = info.SafeGet<IAmplitudeParameter>("SourceAmplitude");
            _powerSweepState = info.SafeGet<IBooleanParameter>("SourcePowerSweepState");

            // The node's own object is treated as the range being edited; it must be a relative
            // amplitude parameter or the cast throws.
            _powerRange = (IRelativeAmplitudeParameter)_externalObj;
            _minAmplitude = info.SafeGet<IAmplitudeParameter>("SourceMinAmplitude");
            _maxAmplitude = info.SafeGet<IAmplitudeParameter>("SourceMaxAmplitude");
            _clipMessage = info.SafeGet<IBooleanParameter>("SourceClipMessage");

            ConnectDataTouchedEvent();
        }

        public override void FirstChange()
        {
            base.FirstChange();

            // Changing the range implies a power sweep, so the state is turned on before the
            // limits are checked; this happens even when tracking is off.
            if (!_powerSweepState.Value)
            {
                _powerSweepState.Value = true;
            }

            if (_trackingEnabled.Value.Equals(false))
            {
                return;
            }  
                 
            double ampl = _amplitude.Value - _amplitudeOffset.Value;
            double ampl1;
            if (_powerSweepState.Value)
            {
                ampl1 = ampl + _powerRange.Value;
            }
            else
            {
                ampl1 = ampl;
            }

            if (ampl1 < _minAmplitude.Value)
            {
                // Range = min − (amplitude − offset). Example: amplitude -10, offset 0, min -40,
                // range -50 gives end -60, so the range becomes -30 and the end becomes -40.
                _powerRange.Value = _minAmplitude.Value - _amplitude.Value + _amplitudeOffset.Value;
                _clipMessage.Value = true;
            }
            else if (ampl1 > _maxAmplitude.Value)
            {
                // Same solution for the upper bound: range = max − (amplitude − offset).
                _powerRange.Value = _maxAmplitude.Value - _amplitude.Value + _amplitudeOffset.Value;
                _clipMessage.Value = true;
            }
        }
    }
}
