/*
 * Works out which radio-standard preset file applies to an application from its current settings,
 * reads that file into a nested Hashtable, and lets callers react when any setting that picks the
 * file changes. GetPresetStdPath turns the standard, and for some standards the device type,
 * Bluetooth packet type or band-class setting, into the path of an existing .BIN file.
 * LoadStandardData reads that file through the serialization service and keeps the result in a
 * single static cache keyed by path, so every application shares it. The measurement overload
 * narrows the table to application name, then measurement name. SubscribeEvents and
 * UnsubscribeEvents attach or detach one handler on those setting parameters.
 */
using System;
using System.Collections;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Utils;
using Keysight.SA.Data;
using Path = System.IO.Path;
using File = System.IO.File;

namespace Agilent.SA.Application
{
    public class StandardPreset
    {
        /// <summary>
        /// Path of the file most recently read; it is compared against the newly resolved path to
        /// decide whether the cached table can be reused.
        /// </summary>
        private static string _currentStandardPath;
        /// <summary>
        /// Table recalled from the file at the cached path; it is replaced only when a different,
        /// non-null path is resolved.
        /// </summary>
        private static Hashtable _currentStandardData;
        /// <summary>
        /// Returns null when no preset file matches, without clearing the cache. When the resolved
        /// path equals the last one, the cached table comes back without reading the file again.
        /// </summary>
        public static Hashtable LoadStandardData(ApplicationBase app)
        {
            var standardPath = GetPresetStdPath(app);
            if (standardPath == null)
                return null;
            if (standardPath == _currentStandardPath)
                return _currentStandardData;
            // The cache fields are updated only after Recall returns, so a failing read leaves the
            // previous path and table in place.
            _currentStandardData = Serialize.SerializeService.Recall(standardPath);
            _currentStandardPath = standardPath;
            return _currentStandardData;
        }
        /// <summary>
        /// The recalled table is nested two levels deep: the outer key is the application name and
        /// the inner key is the measurement name. Null is returned when either level is missing or
        /// is not a Hashtable.
        /// </summary>
        public static Hashtable LoadStandardData(MeasurementBase meas)
        {
            var standards = LoadStandardData(meas.ParentApplication as ApplicationBase);
            // The comparison with true also covers a null table, because a null-conditional
            // Contains yields null rather than false.
            if (standards?.Contains(meas.ParentApplication.Name) == true)
            {
                var appStandards = standards[meas.ParentApplication.Name] as Hashtable;
                return appStandards?[meas.Name] as Hashtable;
            }
            return null;
        }
        /// <summary>
        /// Every candidate path is checked with File.Exists before it is returned, so a non-null
        /// result names a file that existed at the time of the check. Null is returned when the
        /// application has no radio standard parameter or no candidate file exists.
        /// </summary>
        private static string GetPresetStdPath(ApplicationBase app)
        {
            var dataDictionary = app.DataDictionary;
            var radioStandardParam = dataDictionary[Names.RadioStandard] as IEnumParameter;
            if (radioStandardParam == null)
                return null;
            // Preset files live in a "standard" subfolder of the application's default data
            // directory, and each base file name is the SCPI name of the selected standard.
            var standardPath = Path.Combine(SaveRecallHelper.GetDataDefaultDirectory(app.ScpiName), @"standard");
            var stdFileName = EnumUtils.GetScpiName((Types.RadioStandard)radioStandardParam.Value, null);
            // For Bluetooth, only the name with the packet type appended is tried, and only when a
            // packet type parameter exists. There is no fallback to the plain standard name.
            if ((Types.RadioStandard)radioStandardParam.Value == Types.RadioStandard.BT)
            {
                IEnumParameter packetTypeParam = dataDictionary[Names.BluetoothPacketType] as IEnumParameter;
                if (packetTypeParam != null)
                {
                    stdFileName = stdFileName + "_" + packetTypeParam.Value;
                    string fullPath = Path.Combine(standardPath, stdFileName + ".BIN");
                    if (File.Exists(fullPath))
                    {
                        return fullPath;
                    }
                }
            }
            else if ((Types.RadioStandard)radioStandardParam.Value == Types.RadioStandard.TETRA)
            {
                // For TETRA, the device-specific file (the name with _BTS for a base device,
                // otherwise _MS) is tried before the plain name.
                string fullPath = null;
                IEnumParameter<Types.RadioDevice> radioDeviceParam = dataDictionary["Radio Device"] as IEnumParameter<Types.RadioDevice>;
                if (radioDeviceParam != null)
                {
                    fullPath = Path.Combine(standardPath, stdFileName + "_" + ((radioDeviceParam.Value == Types.RadioDevice.RadioDeviceBase) ? "BTS" : "MS") + ".BIN");

                    if (File.Exists(fullPath))
                    {
                        return fullPath;
                    }
                }
                fullPath = Path.Combine(standardPath, stdFileName + ".BIN");

                if (File.Exists(fullPath))
                {
                    return fullPath;
                }
            }
            else
            {
                // For other standards, the plain name is tried first, then the device-specific
                // name, then the band-class value appended to the name built so far.
                IEnumParameter<Types.RadioDevice> radioDeviceParam = dataDictionary["Radio Device"] as IEnumParameter<Types.RadioDevice>;
                IEnumParameter parameter = dataDictionary[Names.Is97d98dBandClass] as IEnumParameter;
                string fullPath = Path.Combine(standardPath, stdFileName + ".BIN");

                if (File.Exists(fullPath))
                {
                    return fullPath;
                }
                if (radioDeviceParam != null)
                {
                    // stdFileName keeps the device suffix, so the band-class step extends it. For
                    // a standard named N on a base device, the candidates are N.BIN, then
                    // N_BTS.BIN, then N_BTS_<band-class value>.BIN.
                    stdFileName = stdFileName + "_" + ((radioDeviceParam.Value == Types.RadioDevice.RadioDeviceBase) ? "BTS" : "MS");
                    fullPath = Path.Combine(standardPath, stdFileName + ".BIN");

                    if (File.Exists(fullPath))
                    {
                        return fullPath;
                    }
                }
                if (parameter != null)
                {
                    stdFileName = stdFileName + "_" + parameter.Value;
                    fullPath = Path.Combine(standardPath, stdFileName + ".BIN");

                    if (File.Exists(fullPath))
                    {
                        return fullPath;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Nothing is subscribed unless the radio standard parameter exists. That parameter fires
        /// the handler on both value change and data touch, while the device, band-class and
        /// packet-type parameters fire it only on value change and only when they exist.
        /// </summary>
        public static void SubscribeEvents(IDataDictionary dic, EventHandler changed)
        {
            var param = dic.SafeGet<IEnumParameter>(Names.RadioStandard);
            if (param == null)
                return;
            param.AfterValueChanged += changed;
            param.AfterDataTouched += changed;
            var rdParam = dic.SafeGet<IEnumParameter<Types.RadioDevice>>("Radio Device");
            if (rdParam != null)
                rdParam.AfterValueChanged += changed;
            var is97d98d = dic.SafeGet<IEnumParameter>(Names.Is97d98dBandClass);
            if (is97d98d != null)
                is97d98d.AfterValueChanged += changed;
            var pkt = dic.SafeGet<IEnumParameter>(Names.BluetoothPacketType);
            if (pkt != null)
                pkt.AfterValueChanged += changed;
        }
        /// <summary>
        /// Detaches the handler from the same parameters used by SubscribeEvents. Call it with the
        /// same dictionary and delegate so that each removal matches an earlier addition.
        /// </summary>
        public static void UnsubscribeEvents(IDataDictionary dic, EventHandler changed)
        {
            var param = dic.SafeGet<IEnumParameter>(Names.RadioStandard);
            if (param == null)
                return;
            param.AfterValueChanged -= changed;
            param.AfterDataTouched -= changed;
            var rdParam = dic.SafeGet<IEnumParameter>("Radio Device");
            if (rdParam != null)
                rdParam.AfterValueChanged -= changed;
            var is97d98d = dic.SafeGet<IEnumParameter>(Names.Is97d98dBandClass);
            if (is97d98d != null)
                is97d98d.AfterValueChanged -= changed;
            var pkt = dic.SafeGet<IEnumParameter>(Names.BluetoothPacketType);
            if (pkt != null)
                pkt.AfterValueChanged -= changed;
        }
    }
}
