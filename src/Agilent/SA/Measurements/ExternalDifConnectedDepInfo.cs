/*
 * Derives the external DIF connected flag from two source flags, one for USB and one for LAN. The
 * two small source classes wrap those flags with no superiors of their own, and the combined class
 * lists them by type name as its superiors. On each adjustment it writes true if either source is
 * true and false otherwise.
 */
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Common.DR;

namespace Agilent.SA.Measurements
{
    public class ExternalDifConnectedDepInfo : DataObjDepInfo
    {
        private IBooleanParameter _externalDifConnected;
        private IBooleanParameter _usbExternalDifConnected;
        private IBooleanParameter _lanExternalDifConnected;

        public ExternalDifConnectedDepInfo(IDataDictionary data)
            : base(data.SafeGet<IBooleanParameter>("ExternalDifConnected"), data, _superiors)
        {
            _externalDifConnected = _externalObj as IBooleanParameter;
            _usbExternalDifConnected = data.SafeGet<IBooleanParameter>("UsbExternalDifConnected");
            _lanExternalDifConnected = data.SafeGet<IBooleanParameter>("LanExternalDifConnected");
        }

        /// <summary>
        /// Adds nothing to the base on first change; the OR of the two sources is only computed in
        /// Adjust.
        /// </summary>
        public override void FirstChange()
        {
            base.FirstChange();
        }

        public override void Adjust()
        {
            base.Adjust();

            // Example: USB true and LAN false gives true; both false gives false.
            if (_lanExternalDifConnected.Value || _usbExternalDifConnected.Value)
            {
                _externalDifConnected.Value = true;
            }
            else
            {
                _externalDifConnected.Value = false;
            }
        }

        /// <summary>
        /// Static, so it is already set when the constructor passes it to the base.
        /// </summary>
        private static string[] _superiors = { typeof(UsbExternalDifConnectedDepInfo).Name, typeof(LanExternalDifConnectedDepInfo).Name };
    }

    public class UsbExternalDifConnectedDepInfo : DataObjDepInfo
    {
        public UsbExternalDifConnectedDepInfo(IDataDictionary data)
            : base(data.SafeGet<IBooleanParameter>("UsbExternalDifConnected"), data, _superiors)
        {
        }

        /// <summary>
        /// An empty list, so this source flag declares no superiors.
        /// </summary>
        private static string[] _superiors = new string[] { };
    }

    public class LanExternalDifConnectedDepInfo : DataObjDepInfo
    {
        public LanExternalDifConnectedDepInfo(IDataDictionary data)
            : base(data.SafeGet<IBooleanParameter>("LanExternalDifConnected"), data, _superiors)
        {
        }

        private static string[] _superiors = new string[] { };
    }
}
