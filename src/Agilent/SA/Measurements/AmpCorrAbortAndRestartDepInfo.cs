/*
 * Decides whether a change to an amplitude-correction entry should run the base abort-and-restart
 * behaviour. It does this by checking whether the changed correction touches the RF input port now
 * in use. When the instigator is a parameter-array dependency, Adjust reads the correction's port
 * at the changed index and looks up that port's device through GetCorrectionDevice. It then asks
 * IsAbortNeeded, and if that says no, retries with the previous port or the previous device, so
 * moving a correction off the active input also restarts. Any other instigator goes straight to
 * base.Adjust.
 */
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    public class AmpCorrAbortAndRestartDepInfo : GeneralAbortAndRestartDepInfo
    {
        /// <summary>
        /// Static superior list handed to the base constructor and shared by every instance; the
        /// only entry is CorrectionRestartDepInfo.
        /// </summary>
        private static System.Type[] _superiors = { typeof(CorrectionRestartDepInfo) };
        
        public AmpCorrAbortAndRestartDepInfo(IMeasurement meas)
            : base(meas, _superiors)
        {

        }

        public override void Adjust()
        {
            if (Instigator is ParameterArrayDepInfo)
            {
                // The changed index selects the same correction entry in the port array and in
                // each of the device arrays.
                var changedIndex = (Instigator as ParameterArrayDepInfo).ChangedIndex;

                var currAmpCorrPorts = _theMeas.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionPort>>("AmpcorRfPort");
                var currAmpCorrPort = currAmpCorrPorts[changedIndex];

                // Null comes back for a port with no device array, such as RF1, and is treated as
                // RfCorrectionRFIODevice.None below.
                var currCorrDevice = GetCorrectionDevice(changedIndex, currAmpCorrPort.Value);

                bool needAbort = false;
                var value = currCorrDevice == null ? RfCorrectionRFIODevice.None : currCorrDevice.Value;
                // First check: the correction's current port together with that port's current
                // device.
                needAbort = IsAbortNeeded(currAmpCorrPort.Value, value);
                // A port change is checked again with the old port. Example: input is RFIO1 and a
                // correction moves from RFIO1 to RF1; the RF1 check fails, but RFIO1 with a device
                // other than None passes, so the restart still happens.
                if (!needAbort && Instigator is AmpcorRfPortDepInfo)
                {
                    currCorrDevice = GetCorrectionDevice(changedIndex, currAmpCorrPort.PreviousValue);
                    value = currCorrDevice == null ? RfCorrectionRFIODevice.None : currCorrDevice.Value;
                    needAbort = IsAbortNeeded(currAmpCorrPort.PreviousValue, value);
                }
                else if (!needAbort)
                {
                    // For a device change, the device array is picked by the instigator's name
                    // rather than by the correction's current port.
                    if (Instigator.Name.Equals("AmpcorRFIO1Device") || Instigator.Name.Equals("AmpcorRFIO2Device") ||
                        Instigator.Name.Equals("AmpcorRFIO3Device") || Instigator.Name.Equals("AmpcorRFIO4Device") ||
                        Instigator.Name.Equals("AmpcorRFIOHDDevice") || Instigator.Name.Equals("AmpcorRFIOFDDevice"))
                    {
                        currCorrDevice = _theMeas.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>(Instigator.Name)[changedIndex];
                        // PreviousValue is used here so that switching an active device to None
                        // still restarts, since the old device was in effect.
                        value = currCorrDevice == null ? RfCorrectionRFIODevice.None : currCorrDevice.PreviousValue;
                        needAbort = IsAbortNeeded(currAmpCorrPort.Value, value);
                    }
                }
                
                // When no check matched, the change is ignored and base.Adjust is not called.
                if (needAbort)
                    base.Adjust(); 
            }
            else
                 base.Adjust(); 
        }
        /// <summary>
        /// Maps a correction port to the entry at changedIndex in that port's device array; ports
        /// other than the six RFIO, HD and FD ports return null.
        /// </summary>
        private IEnumParameter<RfCorrectionRFIODevice> GetCorrectionDevice(int changedIndex, RfCorrectionPort rfCorrectionPort)
        {
            IEnumParameter<RfCorrectionRFIODevice> rfCorrDeviceObj = null;
            var currCorrRfio1Dev = _theMeas.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("AmpcorRFIO1Device");
            var currCorrRfio2Dev = _theMeas.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("AmpcorRFIO2Device");
            var currCorrRfio3Dev = _theMeas.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("AmpcorRFIO3Device");
            var currCorrRfio4Dev = _theMeas.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("AmpcorRFIO4Device");
            var currCorrRfioHDDev = _theMeas.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("AmpcorRFIOHDDevice");
            var currCorrRfioFDDev = _theMeas.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("AmpcorRFIOFDDevice");


            if (rfCorrectionPort == RfCorrectionPort.RFIO1)
            {
                rfCorrDeviceObj = currCorrRfio1Dev[changedIndex];
            }
            else if (rfCorrectionPort == RfCorrectionPort.RFIO2)
            {
                rfCorrDeviceObj = currCorrRfio2Dev[changedIndex];
            }
            else if (rfCorrectionPort == RfCorrectionPort.RFIO3)
            {
                rfCorrDeviceObj = currCorrRfio3Dev[changedIndex];
            }
            else if (rfCorrectionPort == RfCorrectionPort.RFIO4)
            {
                rfCorrDeviceObj = currCorrRfio4Dev[changedIndex];
            }
            else if (rfCorrectionPort == RfCorrectionPort.RFHD)
            {
                rfCorrDeviceObj = currCorrRfioHDDev[changedIndex];
            }
            else if (rfCorrectionPort == RfCorrectionPort.RFFD)
            {
                rfCorrDeviceObj = currCorrRfioFDDev[changedIndex];
            }
            return rfCorrDeviceObj;
        }

        /// <summary>
        /// Rules: RF input with port RF1 always aborts, and so does Bypass input with RF1. An RFIO,
        /// FD or HD input with the matching correction port aborts only when a device is set; for
        /// example, input RFIO2, port RFIO2 and device None gives false. Every other combination
        /// gives false.
        /// </summary>
        private bool IsAbortNeeded(RfCorrectionPort rfCorrectionPort, RfCorrectionRFIODevice rfCorrDevice)
        {
            bool needAbort = false;
            // The input port is read again on every call, so each of the up to two checks in
            // Adjust sees the current selection.
            var inputPort = _theMeas.DataDictionary.SafeGetValue<RfInputPort>("RF Input Port");
            if (inputPort == RfInputPort.RF && (rfCorrectionPort == RfCorrectionPort.RF1) )
                needAbort = true;
            else if ((inputPort == RfInputPort.RFIO1 && rfCorrectionPort == RfCorrectionPort.RFIO1) ||
                     (inputPort == RfInputPort.RFIO2 && rfCorrectionPort == RfCorrectionPort.RFIO2) ||
                     (inputPort == RfInputPort.RFIO3 && rfCorrectionPort == RfCorrectionPort.RFIO3) ||
                     (inputPort == RfInputPort.RFIO4 && rfCorrectionPort == RfCorrectionPort.RFIO4) ||
                     (inputPort == RfInputPort.RFFD && rfCorrectionPort == RfCorrectionPort.RFFD) ||
                     (inputPort == RfInputPort.RFHD && rfCorrectionPort == RfCorrectionPort.RFHD))
            {
                if (rfCorrDevice != RfCorrectionRFIODevice.None)
                    needAbort = true;
            }
            else if (inputPort == RfInputPort.Bypass && rfCorrectionPort == RfCorrectionPort.RF1)
                needAbort = true; 
            return needAbort; 
        }
    }
}
