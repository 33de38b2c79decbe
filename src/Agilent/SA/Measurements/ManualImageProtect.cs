/*
 * Controls whether the ImageProtect setting is usable and whether the ImageProtect system resource
 * lock is held. ImageProtectStateDepInfo only wraps the state parameter. ImageProtectDepInfo lists
 * it as superior by class name, enables the ImageProtect parameter to match the state, and then
 * acquires or releases the lock.
 */
using Agilent.SA.InstInterfaces;
using Agilent.SA.Application;
using Keysight.SA.Data;
using Agilent.SA.Types;
using Agilent.SAPhysics;

namespace Agilent.SA.Measurements
{
    using Common = global::Common;
    public class ImageProtectStateDepInfo : Common.DR.DataObjDepInfo
    {
        public ImageProtectStateDepInfo(IDataDictionary data)
            : base(data.SafeGet<IBooleanParameter>("ImageProtectState"), data)
        {
        }
    }

    public class ImageProtectDepInfo : Common.DR.DataObjDepInfo
    {
        public ImageProtectDepInfo(IDataDictionary data, IMeasurement meas)
            : base(data.SafeGet<IEnumParameter>("ImageProtect"),
            new string[] { typeof(ImageProtectStateDepInfo).Name })
        {
            _meas = meas;
            // _externalObj is the ImageProtect parameter passed to the base constructor.
            _imageProtect = (IEnumParameter)_externalObj;
            _imageProtectState = data.SafeGet<IBooleanParameter>("ImageProtectState");
            _physicsResourceLockProvider =
                InstrumentServiceProvider.GetService<IPhysicsResourceLockProvider>();
            _resourceList = new System.Collections.Generic.List<System.Enum>();
            _resourceList.Add(Agilent.SAPhysics.ResourceLock.ResourcesToAcquireEnum.ImageProtect);
            ConnectDataTouchedEvent();
        }
        
        public override void FirstChange()
        {
            // The first change only settles the lock; enabling follows the state on later adjusts.
            AdjustSystemResourceLocks();
        }

        public override void Adjust()
        {
            // setting the entire parameter class is enabled or disabled
            if(_imageProtectState.Value)
            {
                _imageProtect.Enabled = true;
            }
            else
            {
                _imageProtect.Enabled = false;
            }
            AdjustSystemResourceLocks();
        }

        private void AdjustSystemResourceLocks()
        {
            // The lock is held only while the measurement is active, uses standard physics locks,
            // the state is on and ImageProtect is Bypass. Any other combination releases it, for
            // example switching away from Bypass or turning the state off.
            if (_meas.IsActive && _meas.UseStandardPhysicsLocks &&
                _imageProtectState.Value &&
                _imageProtect.Value.Equals(SWPreselectionEnum.Bypass))
            {
                _physicsResourceLockProvider.AcquireSystemResourceLocks(_resourceList, true);
            }
            else
            {
                _physicsResourceLockProvider.ReleaseFromSystemResourceLocks(_resourceList, true);
            }
        }

        private IEnumParameter _imageProtect;
        private IBooleanParameter _imageProtectState;
        private IPhysicsResourceLockProvider _physicsResourceLockProvider;
        private System.Collections.Generic.List<System.Enum> _resourceList;
        private IMeasurement _meas;
    }
}
