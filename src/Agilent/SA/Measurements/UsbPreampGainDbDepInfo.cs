/*
 * Keeps the USB preamp gain parameter in step with the connected flag: 10.0 when connected and 0.0
 * otherwise, with the connection node as its only superior.
 */
using System;
using Agilent.SA.InstInterfaces;
using Common.DR;
using Keysight.SA.Data;

namespace Agilent.SA.Measurements
{
    public class UsbPreampGainDbDepInfo : DataObjDepInfo
    {
        private IRelativeAmplitudeParameter m_UsbPreampGainDb;
        private IBooleanParameter m_UsbPreampConnected;
        private static System.Type[] m_superiors = new System.Type[] { typeof(UsbPreampConnectionDepInfo) };

        public UsbPreampGainDbDepInfo(IDataDictionary dict)
            : base(dict.SafeGet<IRelativeAmplitudeParameter>("UsbPreampGainDb"), dict, m_superiors)
        {
            m_UsbPreampGainDb = dict.SafeGet<IRelativeAmplitudeParameter>("UsbPreampGainDb");
            m_UsbPreampConnected = dict.SafeGet<IBooleanParameter>("External Usb Preamp Connected");
        }

        public override void Adjust()
        {
            // Overwrites the gain on every adjust, so an earlier value does not survive. Example:
            // connected true gives 10.0.
            m_UsbPreampGainDb.Value = m_UsbPreampConnected.Value ? 10.0 : 0.0;
        }
    }
}
