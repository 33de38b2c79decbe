/*
 * Static helpers for external source control. On first use they bind to shared system-data
 * parameters that describe the selected source and a table of known sources, held as parallel
 * arrays indexed by row. ScanSources runs a compatible-sources physics request and blocks until
 * its completion handler stores the results in _sourcesConnected. UpdateSourceListParameters and
 * UpdateSourceVerifyState then read those results, so a scan has to come first. Row 0 of the table
 * is treated as reserved for an internal tracking generator, and the select and delete helpers
 * move the current row through SourceOrder and SourceOrderSelected.
 */
using System;
using System.Collections;
using System.Threading;
using Agilent.Physics;
using Agilent.SA.BaseInterfaces;
using Keysight.SA.Data;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Physics;
using Agilent.SA.Serialize;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Agilent.SAPhysics;
using Agilent.SAPhysics.CompatibleSources;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.Lxi;
using Keysight.Ccl.Api.UI;
using Keysight.SA.Utils;
using Agilent.SA.Application.ResourceCatalog.files;
using Agilent.SA.Messages;

namespace Agilent.SA.Application
{
    public class EscUtils
    {
        #region Functions

        /// <summary>
        /// Every public entry point calls this first. The flag is set only after all lookups
        /// finish, so an exception part way through leaves it false and the next call repeats the
        /// lookups. The cached references are shared by all callers for the life of the process.
        /// </summary>
        private static void GetSourceControlParameters()
        {
            if (_parametersLoaded)
            {
                return;
            }

            ISystemDataService data = InstrumentServiceProvider.GetService<ISystemDataService>();
            _lanAddress = data.DataDictionary.SafeGet<IStringParameter>("SourceLanAddress");
            _visaAddress = data.DataDictionary.SafeGet<IStringParameter>("SourceAddress");
            _model = data.DataDictionary.SafeGet<IStringParameter>("SrcSlctModel");
            _manufacturer = data.DataDictionary.SafeGet<IStringParameter>("SrcSlctManufacture");
            _serialNumber = data.DataDictionary.SafeGet<IStringParameter>("SrcSlctSerialNumber");
            _type = data.DataDictionary.SafeGet<IStringParameter>("SourceSlctType");
            _manufactureList = data.DataDictionary.SafeGet<IStringParameterArray>("SourceListManufacturer");
            _modelList = data.DataDictionary.SafeGet<IStringParameterArray>("SourceListModel");
            _serialNumberList = data.DataDictionary.SafeGet<IStringParameterArray>("SourceListSerialNumber");
            _visaAddressList = data.DataDictionary.SafeGet<IStringParameterArray>("SourceListAddress");
            _typeList = data.DataDictionary.SafeGet<IStringParameterArray>("SourceListType");
            _verifyStateList = data.DataDictionary.SafeGet<IEnumParameterArray>("SourceListVerifyState");
            _sourceOrder = data.DataDictionary.SafeGet<IIntParameter>("SourceOrder");
            _sourceSelected = data.DataDictionary.SafeGet<IIntParameter>("SourceOrderSelected");
            _sourceCount = data.DataDictionary.SafeGet<IIntParameter>("SourceCount");

            // The licensing flags come from the platform database hashtable and are unboxed
            // straight to bool.
            Hashtable platformData = data.DataDictionary.SafeGet<Hashtable>("PlatformDatabase");
            _sweptTgLicensed = (bool)platformData["SweptTgAvailable"];
            _steppedTgLicensed = (bool)platformData["SteppedTgAvailable"];
        
            _parametersLoaded = true;
        }

        /// <summary>
        /// Unlike the helpers that use the cache, this reads the dictionary entry on each call.
        /// </summary>
        public static CompatibleSource GetCompatibleSource()
        {
            ISystemDataService data = InstrumentServiceProvider.GetService<ISystemDataService>();

            return data.DataDictionary.SafeGet<CompatibleSource>("CompatibleSource"); 
        }

        /// <summary>
        /// Chooses the interface from the first three characters of the selected VISA address. For
        /// example, an address beginning "TCPIP0::" gives Sock and "USB0::" gives Usb. The
        /// comparison is case-sensitive, and an empty or unrecognised address gives None.
        /// </summary>
        public static VisaInterfaceType GetInterfaceType()
        {
            GetSourceControlParameters();

            string sourceVisa = _visaAddress.Value;
            if (sourceVisa != string.Empty)
            {
                if (sourceVisa.StartsWith("TCP"))
                    return VisaInterfaceType.Sock;
                else if (sourceVisa.StartsWith("USB"))
                    return VisaInterfaceType.Usb;
                else if (sourceVisa.StartsWith("ILB"))
                    return VisaInterfaceType.Vxi11;
                else if (sourceVisa.StartsWith("GPI"))
                    return VisaInterfaceType.Gpib;
                else
                    return VisaInterfaceType.None;
            }

            return VisaInterfaceType.None;
        }

        // test if GPIB support is enabled, not the same as GPIB HW check!
        public static bool IsGpibAvailable()
        {
            IScpiInfo si = InstrumentServiceProvider.GetService<IScpiInfo>();
            return !si.DisableGpib;
        }

        /// <summary>
        /// An empty visaAddress scans every instrument on the chosen interface, with an
        /// unrecognised interface scanning all of them. A non-empty address probes only that
        /// address. The call then blocks the caller for up to 60 seconds while it waits for the
        /// completion handler.
        /// </summary>
        public static void ScanSources(string visaAddress, ExternalSourceInterface scanInterface, bool stopApp)
        {
            GetSourceControlParameters();

            IPhysicsRequestFactories fact = InstrumentServiceProvider.GetService<IPhysicsRequestFactories>();

            PhysicsRequestFactory physicsFact = (PhysicsRequestFactory)fact.SAPhysicsRequestFactory;

            CompatibleSourcesRequest request = (CompatibleSourcesRequest)
                physicsFact.ConstructRequest("CompatibleSources");

            // The handler is attached before Process so that a completion raised during processing
            // is not missed.
            CompleteEventHandler completeHandler = new CompleteEventHandler(OnCompatibleSourcesComplete);
            request.Complete += completeHandler;

            if (visaAddress == string.Empty)
            {
                switch (scanInterface)
                {
                    case ExternalSourceInterface.Gpib:
                        request.RequestType = CompatibleSourcesRequestType.AllGpib;
                        break;
                    case ExternalSourceInterface.Lan:
                        request.RequestType = CompatibleSourcesRequestType.AllTcpIp;
                        break;
                    case ExternalSourceInterface.Usb:
                        request.RequestType = CompatibleSourcesRequestType.AllUsb;
                        break;
                    case ExternalSourceInterface.Vxi11:
                        request.RequestType = CompatibleSourcesRequestType.AllVxi11;
                        break;
                    default:
                        request.RequestType = CompatibleSourcesRequestType.All;
                        break;
                }
            }
            else
            {
                request.RequestType = CompatibleSourcesRequestType.FromVisaAddress;
                request.VisaAddress = visaAddress;
            }

            request.Process(true);

            // When asked, the current measurement is aborted and restarted while the scan is in
            // progress. Both the container and its current application may be absent, and then
            // this step is skipped.
            if (stopApp)
            {
                IApplicationContainer curApp = InstrumentServiceProvider.GetService<IApplicationContainer>();
                if (curApp != null)
                {
                    IApplication curIApp = curApp.CurrentApplication as IApplication;
                    if (curIApp != null)
                        curIApp.CurrentMeasurement.AbortAndRestart();
                }
            }

            // wait up to 60 seconds to find sources; should take about 40 (20 per USB VISA open/close)
            if (!_wait.WaitOne(TimeSpan.FromSeconds(60), false))
            {
                // something catastrophic happened
                _sourcesConnected = null;
            }

            // The handler is detached after the wait, whether it finished or timed out, so each
            // scan subscribes only once.
            request.Complete -= completeHandler;
        }

        /// <summary>
        /// Merges each scanned source into the table. Rows from 1 upward are checked in order, and
        /// the first row that is either empty or matches on type, serial and address
        /// (case-insensitive) is used. An empty row receives the source's details and increments
        /// SourceCount, while a matching row is only marked Verified. If the table has no such row,
        /// the source is not recorded. With updateSourceOrder, SourceOrder points at the row last
        /// written or matched.
        /// </summary>
        public static void UpdateSourceListParameters(bool updateSourceOrder)
        {
            GetSourceControlParameters();

            if (_sourcesConnected == null
                || _sourcesConnected.Length == 0)
            {
                // An empty or failed scan posts a system error and, if requested, moves
                // SourceOrder back to row 0.
                IMessageService msg = InstrumentServiceProvider.GetService<IMessageService>();
                msg.PostErrorMsg(ScpiStatusNumber.SystemError, ApplicationResourceHelper.GetMessage(ResourceCatalog.files.Common.CommonResources.MaxScpiQueueString));
                if (updateSourceOrder)
                    _sourceOrder.Value = 0;
                return;
            }

            foreach (CompatibleSource source in _sourcesConnected)
            {
                // try first to find an empty slot; skip first since it's reserved for internal
                // tg (if present)
                for (int i = 1; i < _visaAddressList.Size; i++)
                {
                    if (_visaAddressList[i].Value == string.Empty)
                    {
                        // found an empty slot; save params for connected esg
                        _manufactureList[i].Value = source.Manufacturer;
                        _modelList[i].Value = source.Model;
                        _serialNumberList[i].Value = source.SerialNumber;
                        _visaAddressList[i].Value = source.VisaAddress;
                        _typeList[i].Value = source.SourceType;
                        _verifyStateList[i].Value = ExternallSourceState.Verified;
                        _sourceCount.Value++;
                        if (updateSourceOrder)
                            _sourceOrder.Value = i;
                        break;
                    }
                    // if we can't find an empty slot, look for one that matches this esg (maybe 
                    // it was already there)
                    else if ((_typeList[i].Value.Equals(source.SourceType, StringComparison.OrdinalIgnoreCase))
                             && (_serialNumberList[i].Value.Equals(source.SerialNumber, StringComparison.OrdinalIgnoreCase))
                             && (_visaAddressList[i].Value.Equals(source.VisaAddress, StringComparison.OrdinalIgnoreCase)))
                    {
                        _verifyStateList[i].Value = ExternallSourceState.Verified;
                        // found a match; don't bother checking for an empty slot anymore
                        if (updateSourceOrder)
                            _sourceOrder.Value = i;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Checks only the first scanned source, comparing its serial number with the currently
        /// selected row. A null or empty scan result, or a different serial, marks that row
        /// Multiple. A match marks it Verified.
        /// </summary>
        public static void UpdateSourceVerifyState()
        {
            GetSourceControlParameters();

            if (_sourcesConnected == null
                || _sourcesConnected.Length == 0)
            {
                _verifyStateList[_sourceSelected.Value].Value = ExternallSourceState.Multiple;
                return;
            }

            if (_sourcesConnected[0].SerialNumber.Equals(_serialNumberList[_sourceSelected.Value].Value,
                                                         StringComparison.OrdinalIgnoreCase))
            {
                _verifyStateList[_sourceSelected.Value].Value = ExternallSourceState.Verified;
            }
            else
            {
                _verifyStateList[_sourceSelected.Value].Value = ExternallSourceState.Multiple;
            }
        }

        /// <summary>
        /// Runs when the physics request completes, possibly on another thread. It publishes the
        /// results before signalling, so the waiting ScanSources sees them once it wakes.
        /// </summary>
        private static void OnCompatibleSourcesComplete(object sender, object args)
        {
            _sourcesConnected = ((CompleteEventArgs)args).CompatibleSources;
            _wait.Set();
        }

        // Called when a new source in the list is selected.  Updates the selected 
        // source to the one at the index selected in the table.
        public static void SelectSource()
        {
            // The table's current row becomes the active selection; no bounds check is made here.
            GetSourceControlParameters();

            _sourceSelected.Value = _sourceOrder.Value;
        }

        // Deletes the indexed source from the Source List and renumbers the
        // remaining sources accordingly.  Clears source selected if the selected
        // index is equal to the deleted source.
        public static void DeleteSource()
        {
            // Rows are deleted only when the index is above tgPresent. That value is 1 when either
            // tracking generator is licensed and 0 otherwise.
            GetSourceControlParameters();

            int index = _sourceOrder.Value;

            // Source at index 0 is reserved for internally available TG (either swept or stepped)
            int tgPresent = (SweptTgLicensed || SteppedTgLicensed) ? 1 : 0;
            if (index > tgPresent)
            {
                _visaAddressList[index].Value = string.Empty;
                _modelList[index].Value = string.Empty;
                _manufactureList[index].Value = string.Empty;
                _serialNumberList[index].Value = string.Empty;
                _typeList[index].Value = string.Empty;
                _verifyStateList[index].Value = ExternallSourceState.Unknown;
                _sourceCount.Value--;
                if (_sourceSelected.Value == index)
                {
                    _sourceSelected.Value = 0;
                    _visaAddress.Value = string.Empty;
                    _manufacturer.Value = string.Empty;
                    _model.Value = string.Empty;
                    _type.Value = string.Empty;
                    _serialNumber.Value = string.Empty;
                }

                // Compacts the table by shifting later rows up one place until the next row is
                // empty or the end is reached, then clears that last row. For example, with rows 1
                // to 4 filled, deleting row 2 copies row 3 into 2 and row 4 into 3, then clears
                // row 4.
                for (int i = index; i < _visaAddressList.Size; i++)
                {
                    if (i + 1 == _visaAddressList.Size || _visaAddressList[i + 1].Value == string.Empty)
                    {
                        _visaAddressList[i].Value = string.Empty;
                        _modelList[i].Value = string.Empty;
                        _manufactureList[i].Value = string.Empty;
                        _serialNumberList[i].Value = string.Empty;
                        _typeList[i].Value = string.Empty;
                        _verifyStateList[i].Value = ExternallSourceState.Unknown;
                        break;
                    }
                    else
                    {
                        _visaAddressList[i].Value = _visaAddressList[i + 1].Value;
                        _modelList[i].Value = _modelList[i + 1].Value;
                        _manufactureList[i].Value = _manufactureList[i + 1].Value;
                        _serialNumberList[i].Value = _serialNumberList[i + 1].Value;
                        _typeList[i].Value = _typeList[i + 1].Value;
                        _verifyStateList[i].Value = _verifyStateList[i + 1].Value;
                    }
                }
                // A selection below the deleted row is unchanged, and one above it is shifted down
                // to follow its moved row. SourceOrder is then moved to the row before the deleted
                // one.
                if (_sourceSelected.Value > index)
                    _sourceSelected.Value--;

                _sourceOrder.Value = index - 1;
            }
        }

        /// <summary>
        /// Builds a temporary section holding the system application's dictionary (keyed by its
        /// type name) and the current application's dictionary (keyed by its name), then applies a
        /// forced preset to them. This requires a current application that implements IApplication.
        /// </summary>
        public static void DoSourcePreset()
        {
            GetSourceControlParameters();
            IApplicationContainer ac = InstrumentServiceProvider.GetService<IApplicationContainer>();
            ISystemApplication a = InstrumentServiceProvider.GetService<ISystemApplication>();
            IApplication app = ac.CurrentApplication as IApplication;
            IDataDictionary lSection = new DataDictionary("ApplicationContainer");
            lSection[a.GetType().Name] = a.DataDictionary;
            lSection[app.Name] = app.DataDictionary;
            app.PresetDataObjects(lSection, SaveRecallType.PresetForced);
        }

        /// <summary>
        /// The source frequency is saFreq·mult/denom + offset. For example, 1e9 Hz with mult 2,
        /// denom 1 and offset 10e6 gives 2.01e9 Hz. A denom of 0 gives infinity or NaN, as double
        /// division does.
        /// </summary>
        public static double CalcSourceFreq(double saFreq, double mult, double denom, double offset)
        {
            GetSourceControlParameters();

            return (saFreq * mult / denom) + offset;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Cached list of ESCs connected to the SA
        /// </summary>
        public static CompatibleSource[] CompatibleSource { get { return _sourcesConnected; } }

        /// <summary>
        /// True only when the selected source type exactly equals TgType, using an ordinal,
        /// case-sensitive string comparison.
        /// </summary>
        public static bool InternalSource()
        {
            GetSourceControlParameters();

            if (!(_type.Value == TgType))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// The license is queried on every access; nothing is cached.
        /// </summary>
        public static bool EscLicensed
        {
            get
            {
                // determines if ESC feature is licensed
                return LicenseUtil.IsFeatureLicensed("ExternalSourceControl");
            }
        }

        /// <summary>
        /// Both TG flags are read once, during the first parameter load, and keep that value
        /// afterwards.
        /// </summary>
        public static bool SweptTgLicensed
        {
            get
            {
                GetSourceControlParameters();
                return _sweptTgLicensed;
            }
        }

        public static bool SteppedTgLicensed
        {
            get
            {
                GetSourceControlParameters();
                return _steppedTgLicensed;
            }
        }

        #endregion

        #region Private data

        /// <summary>
        /// Static fields, so the cache and the scan results are shared by every caller in the
        /// process.
        /// </summary>
        static bool _parametersLoaded = false;

        static IStringParameter _lanAddress;
        static IStringParameter _visaAddress;
        static IStringParameter _model;
        static IStringParameter _manufacturer;
        static IStringParameter _serialNumber;
        static IStringParameter _type;
        static IStringParameterArray _manufactureList;
        static IStringParameterArray _modelList;
        static IStringParameterArray _serialNumberList;
        static IStringParameterArray _visaAddressList;
        static IStringParameterArray _typeList;
        static IEnumParameterArray _verifyStateList;
        static IIntParameter _sourceOrder;
        static IIntParameter _sourceSelected;
        static IIntParameter _sourceCount;

        /// <summary>
        /// Auto-reset: each Set releases one wait and then returns to unsignalled for the next
        /// scan.
        /// </summary>
        private static AutoResetEvent _wait = new AutoResetEvent(false);
        /// <summary>
        /// Null until a scan completes, and set to null again when a scan times out.
        /// </summary>
        private static CompatibleSource[] _sourcesConnected = null;

        static bool _sweptTgLicensed;
        static bool _steppedTgLicensed;

        /// <summary>
        /// The selected-source type string that InternalSource treats as the internal tracking
        /// generator.
        /// </summary>
        public static string TgType = "TrackingGenerator";

        #endregion
    }

}
