/*
 * Derives the external DIF ready flag the same way: on each adjustment it is set true when either
 * the USB or the LAN ready flag is true, and false when both are false. The USB and LAN classes
 * wrap the two source flags with empty superior lists, and the combined class names them by type
 * name as its superiors. There is no first-change override here, so a first change does only what
 * the base does.
 */
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Common.DR;

namespace Agilent.SA.Measurements
{
    public class ExternalDifReadyDepInfo : DataObjDepInfo
    {
        private IBooleanParameter _externalDifReady;
        private IBooleanParameter _usbExternalDifReady;
        private IBooleanParameter _lanExternalDifReady;

        public ExternalDifReadyDepInfo(IDataDictionary data)
            : base(data.SafeGet<IBooleanParameter>("ExternalDifReady"), data, _superiors)
        {
            _externalDifReady = data.SafeGet<IBooleanParameter>("ExternalDifReady");
            _usbExternalDifReady = data.SafeGet<IBooleanParameter>("UsbExternalDifReady");
            _lanExternalDifReady = data.SafeGet<IBooleanParameter>("LanExternalDifReady");
        }

        public override void Adjust()
        {
            base.Adjust();

            // Example: LAN true and USB false gives true.
            if (_lanExternalDifReady.Value || _usbExternalDifReady.Value)
            {
                _externalDifReady.Value = true;
            }
            else
            {
                _externalDifReady.Value = false;
            }
        }

        /// <summary>
        /// Static, so it is set before the constructor hands it to the base.
        /// </summary>
        private static string[] _superiors = { typeof(UsbExternalDifReadyDepInfo).Name, typeof(LanExternalDifReadyDepInfo).Name };
    }

    public class UsbExternalDifReadyDepInfo : DataObjDepInfo
    {
        public UsbExternalDifReadyDepInfo(IDataDictionary data)
            : base(data.SafeGet<IBooleanParameter>("UsbExternalDifReady"), data, _superiors)
        {
        }

        /// <summary>
        /// An empty list, so this source flag declares no superiors.
        /// </summary>
        private static string[] _superiors = new string[] { };
    }

    public class LanExternalDifReadyDepInfo : DataObjDepInfo
    {
        public LanExternalDifReadyDepInfo(IDataDictionary data)
            : base(data.SafeGet<IBooleanParameter>("LanExternalDifReady"), data, _superiors)
        {
        }

        private static string[] _superiors = new string[] { };
    }
}
