/*
 * Reacts to the four LISN dependency nodes by setting SetupOnly and calling AbortAndRestart on an
 * active measurement that is not running. Otherwise it does nothing.
 */
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Common.DR;
using Keysight.SA.Data;
using System.Diagnostics.CodeAnalysis;

namespace Agilent.SA.Measurements
{
    public class SetupOnlyDepInfo : DataObjDepInfo
    {
        protected IBooleanParameter _contMode;
        protected IBooleanParameter _setupOnly;
        protected IMeasurement _meas;
        private static string[] _sups = new string[] { typeof(LISNTypeDepInfo).Name,
                                                    typeof(LISNUserPortLineDepInfo).Name,
                                                    typeof(LISNPEDepInfo).Name,
                                                    typeof(LISNHighPassDepInfo).Name};

        /// <summary>
        /// Constructor
        /// </summary>
        public SetupOnlyDepInfo(IMeasurement meas, IDataDictionary data) :
            base(data.SafeGet<IParameter>("SetupOnly"), data, _sups)
        {
			_setupOnly = data.SafeGet<IBooleanParameter>("SetupOnly");
			_contMode = _data.SafeGet<IBooleanParameter>("Continuous Mode");
            _meas = meas;
        }

        public override void Adjust()
        {
            // Example: with single mode and an idle, active measurement, SetupOnly becomes true
            // and a restart follows; with continuous mode on, both steps are skipped.
            if (!IsMeasRunning() && _meas.IsActive)
            {
                _setupOnly.Value = true;
                _meas.AbortAndRestart(true);
            }
        }

        /// <summary>
        /// Virtual, so subclasses can redefine running; here running means continuous mode is on or
        /// the measurement is not idle.
        /// </summary>
        public virtual bool IsMeasRunning()
        {
            return (_contMode.Value || !_meas.IsIdle());
        }

    }
}
