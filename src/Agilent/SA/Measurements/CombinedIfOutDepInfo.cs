/*
 * Derives one "Combined IF Out" mode from three separate IF output settings, and holds an aux IF
 * hardware resource lock while that mode is on and the platform supports it. The superiors are
 * AuxIfOutDepInfo, ExtIfOutDepInfo and IF2OutDepInfo. On both first change and adjust, it
 * recomputes the combined value and then acquires or releases the lock from that fresh value. The
 * resource list is static and shared by every instance.
 */
using Agilent.SA.Application;
using Agilent.SA.Application.ResourceCatalog;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Agilent.SAPhysics;
using Agilent.SAPhysics.ResourceLock;
using Common.DR;
using Keysight.SA.Ccl.Extensions;
using Keysight.SA.Data;
using System.Collections;
using System.Collections.Generic;

namespace Agilent.SA.Measurements
{
    public class CombinedIfOutDepInfo : DataObjDepInfo
    {
        /// <summary>
        /// Holds only AUX_IF_RESOURCE; this is the set that is acquired and released.
        /// </summary>
        protected static List<System.Enum> _auxIfResourceList;

        private IEnumParameter<AuxIFOutMode> _combinedIfOut;
        private IEnumParameter<AuxIFOutMode> _auxIfOut;
        private IBooleanParameter _extIfOut;
        private IBooleanParameter _if2Out;
        private IMeasurement _meas;

        // add more SA-1318 [BEGIN]
        protected static readonly string[] _superiors = { typeof(AuxIfOutDepInfo).Name, typeof(ExtIfOutDepInfo).Name, typeof(IF2OutDepInfo).Name };
        // add more SA-1318 [END]

        public CombinedIfOutDepInfo(IMeasurement meas)
            : base(meas.DataDictionary.SafeGet<IEnumParameter<AuxIFOutMode>>("Combined IF Out"), meas.DataDictionary, _superiors)
        {
            _meas = meas;

            _combinedIfOut = _externalObj as IEnumParameter<AuxIFOutMode>;
            _auxIfOut = meas.DataDictionary.SafeGet<IEnumParameter<AuxIFOutMode>>("Aux IF Out");
            _extIfOut = meas.DataDictionary.SafeGet<IBooleanParameter>("ExtIFOut");
            _if2Out = meas.DataDictionary.SafeGet<IBooleanParameter>("IF2Out");

            // Only the first instance constructed fills the list; later instances reuse it.
            if (_auxIfResourceList == null)
            {
                _auxIfResourceList = new List<System.Enum>();
                _auxIfResourceList.Add(ResourcesToAcquireEnum.AUX_IF_RESOURCE);
            }
        }

        public override void FirstChange()
        {
            UpdateCombinedValue();
            // Order matters: AdjustSystemResourceLocks reads _combinedIfOut, so the combined value
            // must be updated first.
            AdjustSystemResourceLocks();
        }

        public override void Adjust()
        {
            UpdateCombinedValue();
            AdjustSystemResourceLocks();
        }

        private void UpdateCombinedValue()
        {
            // When this measurement is not the active one, the combined value is left unchanged;
            // the lock step that follows makes its own activity check.
            if (!ModeMeasSwitchEventDepInfo.IsThisMeasActive(_meas))
            {
                return;
            }

            AuxIFOutMode newValue = AuxIFOutMode.OFF;

            // Priority is ExtIFOut, then IF2Out, then the aux mode. For example, ExtIFOut false,
            // IF2Out true and aux IF_32_MSAMPLES gives IF_2_OUT.
            if (_extIfOut.Value)
            {
                newValue = AuxIFOutMode.EXT_IF_OUT;
            }
            else if (_if2Out.Value)
            {
                newValue = AuxIFOutMode.IF_2_OUT;
            }
            else
            {
                newValue = _auxIfOut.Value;
            }

            if (_combinedIfOut.Value != newValue)
            {
                _combinedIfOut.Value = newValue;
            }
        }

        // local resource locking
        private void AdjustSystemResourceLocks()
        {
            // Locks are only touched for an active measurement that uses standard physics locks;
            // otherwise any existing lock state is left as is.
            if (_meas.IsActive && _meas.UseStandardPhysicsLocks)
            {
                IPhysicsResourceLockProvider iprlp = InstrumentServiceProvider.GetService<IPhysicsResourceLockProvider>();

                AssertUtil.DebugAssert(typeof(CombinedIfOutDepInfo).Name + "AdjustSystemResourceLocks()", iprlp != null, "Could not find IPhysicsResourceLockProvider");

                // OFF releases the aux IF resource. Any other mode acquires it only when the
                // platform database flags that output as available.
                if (_combinedIfOut.Value == AuxIFOutMode.OFF)
                {
                    ReleaseFromSystemResourceLocks(iprlp);
                }
                else
                {
                    Hashtable platformDatabase = _meas.DataDictionary.SafeGet<Hashtable>("PlatformDatabase");
                    bool isSupported = false;
                    switch (_combinedIfOut.Value)
                    {
                        case AuxIFOutMode.EXT_IF_OUT:
                            {
                                isSupported = platformDatabase.SafeGet<bool>("ExtIFOutAvailable", false, false);
                                break;
                            }
                        case AuxIFOutMode.IF_2_OUT:
                            {
                                isSupported = platformDatabase.SafeGet<bool>("IF2OutAvailable", false, false);
                                break;
                            }
                        // All three sample-count modes share the aux IF availability flag, as does
                        // any mode not listed, through the default case.
                        case AuxIFOutMode.IF_16_MSAMPLES:
                        case AuxIFOutMode.IF_32_MSAMPLES:
                        case AuxIFOutMode.IF_48_MSAMPLES:
                            {
                                isSupported = platformDatabase.SafeGet<bool>("AuxIFOutAvailable", false, false);
                                break;
                            }
                        case AuxIFOutMode.OFF:
                            {
                                isSupported = false;    // SA-2016
                                break;
                            }
                        default:
                            {
                                isSupported = platformDatabase.SafeGet<bool>("AuxIFOutAvailable", false, false);
                                break;
                            }
                    }
                    // When the output is not supported, nothing is acquired or released, so the
                    // lock state stays as it was.
                    if (isSupported)
                    {
                        AcquireSystemResourceLocks(iprlp);
                    }
                }
            }
        }

        /// <summary>
        /// Both lock helpers are overridable and return the provider's result, which the callers in
        /// this class do not use.
        /// </summary>
        protected virtual bool ReleaseFromSystemResourceLocks(IPhysicsResourceLockProvider iprlp)
        {
            return iprlp.ReleaseFromSystemResourceLocks(_auxIfResourceList, false);
        }

        protected virtual bool AcquireSystemResourceLocks(IPhysicsResourceLockProvider iprlp)
        {
            return iprlp.AcquireSystemResourceLocks(_auxIfResourceList, false);
        }
    }
}
