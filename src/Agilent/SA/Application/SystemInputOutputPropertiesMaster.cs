/////////////////////////////////////////////////////
////  SystemInputOutputPropertiesMaster.cs
////
////  This is the master implementation for System IO settings,
////  including some settings relating to hi-speed digital input.
////  It will be referenced by the SAInputOutputCurrentProxy class,
////  which acts as a ISAInputOutputPropertiesDownloader implementation so
////  IO panels can get the current committed setting values.
/////

#pragma warning disable 1591  // Disable warnings for XML document generation

using System;
using System.Collections.Generic;
using System.Linq;
using Agilent.Physics;          // IFTypes
using Agilent.SA.InstInterfaces; // InstrumentServiceProvider, ISystemDataService
using Agilent.SA.Utils;         // AssertUtil, IoUtils, IoUtilsCalcs, ExtMixUtil
using Agilent.SA.MAC;           // SAInputOutputCurrentProxy, ActiveSignalInputCurrentProxy, BbiqInputCurrentProxy
using Agilent.SA.Types;         // SignalInput, AnalogOutMode, ReferenceOscillator
using Agilent.SAPhysics.ExternalMixing; // MixerSetup
using Keysight.SA.Data;      // IEnumParameter<_>, IBooleanParameter, IListParameterArray

namespace Agilent.SA.Application
{

    /// <summary>
    /// This is the master implementation of the ISAInputOutputProperties class
    /// ISAInputOutputPropertiesUploader and
    /// ISAInputOutputPropertiesDownloader.
    /// </summary>
    /// <remarks>Only one task (typically the Spectrum Analyzer 
    /// application) should upload properties to the singleton instance of this
    /// class.
    /// All other clients should only use ISAInputOutputPropertiesDownloader
    /// to download these values.</remarks>
    public class SystemInputOutputPropertiesMaster : StaticResetBase,
        ISAInputOutputProperties, IActiveSignalInput, IBbiqInputProperties
    {
        /// <summary>
        /// connectWhenAdd is false, so Add only records a pairing. Nothing is subscribed until
        /// ConnectEvents runs at the end of SubscribeToReadOnlyParameterChanges.
        /// </summary>
        private EventConnectionManager _eventManager
            = new EventConnectionManager(useAfterValueChanged: false, 
                connectWhenAdd: false);

        /// <summary>
        /// Private constructor; use Instance to access the singleton.
        /// </summary>
        private SystemInputOutputPropertiesMaster() : base(null)
        {
        }

        #region Singleton Implementation
        /// <summary>
        /// Access this manager's one instance
        /// </summary>
        public static SystemInputOutputPropertiesMaster Instance
        {
            // This can still return null when the system data service is not registered yet. Each
            // access retries creation until it succeeds.
            get
            {
                // Creation is lazy. Either this getter or RegisterWithMAC performs it, and
                // whichever comes first wins.
                if (_theInstance == null)
                    CreateInstance();

                return _theInstance;
            }
        }

        /// <summary>
        /// Call this method to create the singleton instance of this class
        ///  and register it, so that Instance will no longer return null
        ///  (once the system data service is registered).
        /// </summary>
        public static void RegisterWithMAC()
        {
            // This returns silently when the system data service is missing. A later call to this
            // method or to Instance completes the registration.
            if (_theInstance == null)
                CreateInstance();
        }

        /// <summary>
        /// Create this manager's one instance
        /// </summary>
        private static void CreateInstance()
        {
            // Creation happens at most once per Reset cycle. Without this check, a second instance
            // would subscribe the same parameters again and replace the proxies' target.
            if (_theInstance != null)
                return;// instance was already created

            // The parameter references must be cached before the instance is built. Subscription
            // and the shadow refresh dereference these static fields directly.
            if (!CacheSystemParameters())
                return;// no system data service yet; a later call creates the instance

            // The instance is assigned before subscribing because the handlers are instance
            // methods. A re-entrant call to CreateInstance then returns at the guard instead of
            // building a second instance.
            _theInstance = new SystemInputOutputPropertiesMaster();

            // Read-only parameters are subscribed here.
            // R/W parameters are subscribed here, so our shadows
            // will be valid when the IO drivers are created.
            _theInstance.SubscribeToReadOnlyParameterChanges();
            
            // hook up our static instances to the downloader interface pointers
            SAInputOutputCurrentProxy.SystemCurrentPropertyValues
                = _theInstance;
            // The same object serves all three downloader roles, so all three proxies read one
            // shared set of shadows.
            ActiveSignalInputCurrentProxy.SystemCurrentPropertyValues
                = _theInstance;
            BbiqInputCurrentProxy.SystemCurrentPropertyValues
                = _theInstance;
        }

        /// <summary>
        /// Make sure this class has cached references to the current system parameters. 
        /// </summary>
        /// <returns></returns>
        protected static bool CacheSystemParameters()
        {
            // Parameter references are fetched once and kept until Reset clears the flag.
            // Parameters added to the dictionary later are not looked up again.
            if (_systemParametersCached)
            {
                return true; //already did cache
            }

            // No service means the system is not up yet. False is returned with every reference
            // left untouched, so callers must be prepared to retry.
            ISystemDataService sysData = InstrumentServiceProvider.GetService<ISystemDataService>();
            if (sysData == null)
            {
                return false;
            }

            _inputPort = sysData.DataDictionary.SafeGet<IEnumParameter<SignalInput>>("Input Port");
            // HwHasBBIQ is the only parameter whose absence is tolerated. It is null-checked in
            // subscription and in its handler, while every other reference is dereferenced without
            // a check.
            _hasBbiqHw = sysData.DataDictionary.SafeGet<IBooleanParameter>("HwHasBBIQ");
            _analogOut = sysData.DataDictionary.SafeGet<IEnumParameter<AnalogOutMode>>("Analog Out");
            _analogOutConflict = sysData.DataDictionary.SafeGet<IBooleanParameter>("Analog Out Conflict");
            _auxIFFreq = sysData.DataDictionary.SafeGet<IFrequencyParameter>("Aux IF Freq");
            _combinedIFOut = sysData.DataDictionary.SafeGet<IEnumParameter<AuxIFOutMode>>("Combined IF Out");
             _dcCoupled = sysData.DataDictionary.SafeGet<IEnumParameter<InputCoupling>>("Input Coupling");
            _externalReferenceFreqLockBW = sysData.DataDictionary.SafeGet<IEnumParameter<ExtRefLockBwType>>("ExtFreqRefLockBW");
            _externalReferenceFrequency = sysData.DataDictionary.SafeGet<IFrequencyParameter>("Ext. FreqRef");
            _frequencyReferenceSource = sysData.DataDictionary.SafeGet<IEnumParameter<ReferenceOscillator>>("Reference Oscillator");
            _rfInputPort = sysData.DataDictionary.SafeGet<IEnumParameter<RfInputPort>>("RF Input Port");
            _rfSignalInput = sysData.DataDictionary.SafeGet<IEnumParameter<RFSignalInput>>("RF Signal Input");
            _trigger1Out = sysData.DataDictionary.SafeGet<IEnumParameter<TrigOutMode>>("Trig1Out");
            _trigger1OutPolarity = sysData.DataDictionary.SafeGet<IEnumParameter<Slope>>("Trig1OutPolarity");
            _trigger2Out = sysData.DataDictionary.SafeGet<IEnumParameter<TrigOutMode>>("Trig2Out");
            _trigger2OutPolarity = sysData.DataDictionary.SafeGet<IEnumParameter<Slope>>("Trig2OutPolarity");
            _trigger3Out = sysData.DataDictionary.SafeGet<IEnumParameter<TrigOutMode>>("Trig3Out");
            _trigger3OutPolarity = sysData.DataDictionary.SafeGet<IEnumParameter<Slope>>("Trig3OutPolarity");
            _trigger4Out = sysData.DataDictionary.SafeGet<IEnumParameter<TrigOutMode>>("Trig4Out");
            _trigger4OutPolarity = sysData.DataDictionary.SafeGet<IEnumParameter<Slope>>("Trig4OutPolarity");
            _pxiAnaTriggerOut = sysData.DataDictionary.SafeGet<IEnumParameter<TrigOutMode>>("Pxi Analyzer Trigger Out");
            _pxiAnaTriggerOutPolarity = sysData.DataDictionary.SafeGet<IEnumParameter<Slope>>("Pxi Analyzer Trigger Out Polarity");
            _pxiAnaTriggerOutLine = sysData.DataDictionary.SafeGet<IIntParameter>("Pxi Analyzer Trigger Out Line");
            _pxiSrcTriggerOut = sysData.DataDictionary.SafeGet<IEnumParameter<TrigOutMode>>("Pxi Source Trigger Out");
            _pxiSrcTriggerOutPolarity = sysData.DataDictionary.SafeGet<IEnumParameter<Slope>>("Pxi Source Trigger Out Polarity");
            _pxiSrcTriggerOutLine = sysData.DataDictionary.SafeGet<IIntParameter>("Pxi Source Trigger Out Line");
            _useRFPreselector = sysData.DataDictionary.SafeGet<IBooleanParameter>("EMIPreselectorState");
            _iobCustomOutput = sysData.DataDictionary.SafeGet<IIntParameter>("IobCustomOutput");

            _ampcorApplyCorrections = sysData.DataDictionary.SafeGet<IBooleanParameter>("AmpcorApplyCorrections");

            _ampcorState = sysData.DataDictionary.SafeGet<IBooleanParameterArray>("AmpcorState");
            _ampcorRfPort = sysData.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionPort>>("AmpcorRfPort");
            _ampcorRFIO1Device = sysData.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("AmpcorRFIO1Device");
            _ampcorRFIO2Device = sysData.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("AmpcorRFIO2Device");
            _ampcorRFIO3Device = sysData.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("AmpcorRFIO3Device");
            _ampcorRFIO4Device = sysData.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("AmpcorRFIO4Device");
            _ampcorRFIOHDDevice = sysData.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("AmpcorRFIOHDDevice");
            _ampcorRFIOFDDevice = sysData.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("AmpcorRFIOFDDevice");
            _ampcorFrequencyInterpolation = sysData.DataDictionary.SafeGet<IEnumParameterArray<EnumLogLin>>("AmpcorFrequencyInterpolation");
            _ampcorX = sysData.DataDictionary.SafeGet<IListParameterArray>("AmpcorX");
            _ampcorY = sysData.DataDictionary.SafeGet<IListParameterArray>("AmpcorY");
            _MPAdapterAmpcorApplyCorrections = sysData.DataDictionary.SafeGet<IBooleanParameter>("MPAdapterAmpcorApplyCorrections");
            _MPAdapterAmpcorState = sysData.DataDictionary.SafeGet<IBooleanParameterArray>("MPAdapterAmpcorState");
            _MPAdapterAmpcorRfPort = sysData.DataDictionary.SafeGet<IEnumParameterArray<MPAdapterRfCorrectionPort>>("MPAdapterAmpcorRfPort");
            _MPAdapterAmpcorRFIO0Device = sysData.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("MPAdapterAmpcorRFIO0Device");
            _MPAdapterAmpcorRFIO1Device = sysData.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("MPAdapterAmpcorRFIO1Device");
            _MPAdapterAmpcorRFIO2Device = sysData.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("MPAdapterAmpcorRFIO2Device");
            _MPAdapterAmpcorRFIO3Device = sysData.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("MPAdapterAmpcorRFIO3Device");
            _MPAdapterAmpcorRFIO4Device = sysData.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("MPAdapterAmpcorRFIO4Device");
            _MPAdapterAmpcorRFIO5Device = sysData.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("MPAdapterAmpcorRFIO5Device");
            _MPAdapterAmpcorRFIO6Device = sysData.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("MPAdapterAmpcorRFIO6Device");
            _MPAdapterAmpcorRFIO7Device = sysData.DataDictionary.SafeGet<IEnumParameterArray<RfCorrectionRFIODevice>>("MPAdapterAmpcorRFIO7Device");
            _MPAdapterAmpcorFrequencyInterpolation = sysData.DataDictionary.SafeGet<IEnumParameterArray<EnumLogLin>>("MPAdapterAmpcorFrequencyInterpolation");
            _MPAdapterAmpcorX = sysData.DataDictionary.SafeGet<IListParameterArray>("MPAdapterAmpcorX");
            _MPAdapterAmpcorY = sysData.DataDictionary.SafeGet<IListParameterArray>("MPAdapterAmpcorY");

            _useMPAdapter = sysData.DataDictionary.SafeGet<IBooleanParameter>("Multiport Adapter Used");
            _MPAdapterGPSOut = sysData.DataDictionary.SafeGet<IBooleanParameter>("Multiport Adapter GPS Out");
            _MPAdapterInputPort = sysData.DataDictionary.SafeGet<IEnumParameter<MultiportAdapterInputPort>>("Multiport Adapter Input Port");
            _MPAdapterOutputPort = sysData.DataDictionary.SafeGet<IIntParameter>("Multiport Adapter Output Port");
            _MPAdapterPreamp = sysData.DataDictionary.SafeGet<IBooleanParameter>("Multiport Adapter Preamp");
            _serviceLoMode = sysData.DataDictionary.SafeGet<IEnumParameter<ServiceLoModeType>>("ServiceLoMode");
            _bbiqInput = sysData.DataDictionary.SafeGet<IEnumParameter<BbiqSignalInput>>("BBIQ SignalInput");
            _bbiqInputImpedanceI = sysData.DataDictionary.SafeGet<IEnumParameter<BbiqInputImpedance>>("BBIQ InputImpedance I");
            _bbiqInputImpedanceQ = sysData.DataDictionary.SafeGet<IEnumParameter<BbiqInputImpedance>>("BBIQ InputImpedance Q");
            _bbiqInputConfigI = sysData.DataDictionary.SafeGet<IEnumParameter<BbiqInputConfig>>("BBIQ InputConfig I");
            _bbiqInputConfigQ = sysData.DataDictionary.SafeGet<IEnumParameter<BbiqInputConfig>>("BBIQ InputConfig Q");
            _bbiqInputSkewI = sysData.DataDictionary.SafeGet<ITimeParameter>("BBIQ InputSkew I");
            _bbiqInputSkewQ = sysData.DataDictionary.SafeGet<ITimeParameter>("BBIQ InputSkew Q");
            _bbiqExtIGainDb = sysData.DataDictionary.SafeGet<IRelativeAmplitudeParameter>("BBIQ ExtIGain");
            _bbiqExtQGainDb = sysData.DataDictionary.SafeGet<IRelativeAmplitudeParameter>("BBIQ ExtQGain");
            _bbiqQgainCoupled = sysData.DataDictionary.SafeGet<IBooleanParameter>("BBIQ QgainCoupled");
            _bbiqRefImpedance = sysData.DataDictionary.SafeGet<IImpedanceParameter>("BBIQ RefImpedance");

            // The flag is set only after every lookup has run. An exception part way through
            // leaves it false, and the next call tries the whole list again.
            _systemParametersCached = true;

            return _systemParametersCached;
        }

        /// <summary>
        /// Subscribe to read-only parameter change events so we can notify our
        /// consumer about external changes.
        /// </summary>
        private void SubscribeToReadOnlyParameterChanges()
        {
            // The order of Add calls does not matter for correctness, because nothing fires before
            // ConnectEvents and the full refresh follows it.
            _eventManager.Add(_inputPort, OnInputPortValueChanged);
            // This null check must stay in step with the one in OnHasBbiqHwValueChanged. Both
            // allow a dictionary without the BBIQ hardware flag.
            if (_hasBbiqHw != null) // check for null allows backward compatibility w/o Bbiq
                _eventManager.Add( _hasBbiqHw, OnHasBbiqHwValueChanged);
            _eventManager.Add(_analogOut, OnAnalogOut_ValueChanged);
            _eventManager.Add(_analogOutConflict, OnAnalogOutConflict_ValueChanged);
            _eventManager.Add(_auxIFFreq, OnAuxIFFreq_ValueChanged);
            _eventManager.Add(_combinedIFOut, OnCombinedIFOut_ValueChanged);
            _eventManager.Add(_dcCoupled, OnDCCoupled_ValueChanged);
            _eventManager.Add(_externalReferenceFreqLockBW, OnExternalReferenceFreqLockBW_ValueChanged);
            _eventManager.Add(_externalReferenceFrequency, OnExternalReferenceFrequency_ValueChanged);
            _eventManager.Add(_frequencyReferenceSource, OnFrequencyReferenceSource_ValueChanged);
            _eventManager.Add(_rfInputPort, OnRFInputPort_ValueChanged);
            _eventManager.Add(_rfSignalInput, OnRFSignalInput_ValueChanged);
            _eventManager.Add(_trigger1Out, OnTrigger1Out_ValueChanged);
            _eventManager.Add(_trigger1OutPolarity, OnTrigger1OutPolarityValueChanged);
            _eventManager.Add(_trigger2Out, OnTrigger2Out_ValueChanged);
            _eventManager.Add(_trigger2OutPolarity, OnTrigger2OutPolarity_ValueChanged);
            _eventManager.Add(_trigger3Out, OnTrigger3Out_ValueChanged);
            _eventManager.Add(_trigger3OutPolarity, OnTrigger3OutPolarityValueChanged);
            _eventManager.Add(_trigger4Out, OnTrigger4Out_ValueChanged);
            _eventManager.Add(_trigger4OutPolarity, OnTrigger4OutPolarity_ValueChanged);
            _eventManager.Add(_pxiAnaTriggerOut, OnPxiAnaTriggerOut_ValueChanged);
            _eventManager.Add(_pxiAnaTriggerOutPolarity, OnPxiAnaTriggerOutPolarity_ValueChanged);
            _eventManager.Add(_pxiAnaTriggerOutLine, OnPxiAnaTriggerOutLine_ValueChanged);
            _eventManager.Add(_pxiSrcTriggerOut, OnPxiSrcTriggerOut_ValueChanged);
            _eventManager.Add(_pxiSrcTriggerOutPolarity, OnPxiSrcTriggerOutPolarity_ValueChanged);
            _eventManager.Add(_pxiSrcTriggerOutLine, OnPxiSrcTriggerOutLine_ValueChanged);
            _eventManager.Add(_useRFPreselector, OnUseRFPreselector_ValueChanged);
            _eventManager.Add(_iobCustomOutput, OnIobCustomOutput_ValueChanged);
            _eventManager.Add(_useMPAdapter, OnUseMPAdapter_ValueChanged);
            _eventManager.Add(_MPAdapterInputPort, OnMPAdapterInputPort_ValueChanged);
            _eventManager.Add(_MPAdapterPreamp, OnMPAdapterPreamp_ValueChanged);
            _eventManager.Add(_serviceLoMode, OnServiceLoMode_ValueChanged);
            _eventManager.Add(_ampcorApplyCorrections, OnAmpcorApplyCorrections_ValueChanged);
            // Array parameters are subscribed element by element. Each element raises its own
            // event, and the handler recovers the index from the sender.
            SubscribeToReadOnlyParameterArrayChanges(_ampcorState, OnAmpcorState_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_ampcorRfPort, OnAmpcorRfPort_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_ampcorRFIO1Device, OnAmpcorRFIO1Device_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_ampcorRFIO2Device, OnAmpcorRFIO2Device_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_ampcorRFIO3Device, OnAmpcorRFIO3Device_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_ampcorRFIO4Device, OnAmpcorRFIO4Device_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_ampcorRFIOHDDevice, OnAmpcorRFIOHdDevice_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_ampcorRFIOFDDevice, OnAmpcorRFIOFdDevice_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_ampcorFrequencyInterpolation, OnAmpcorFrequencyInterpolation_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_ampcorX, OnAmpcorX_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_ampcorY, OnAmpcorY_ValueChanged);
            _eventManager.Add(_MPAdapterAmpcorApplyCorrections, OnMPAdapterAmpcorApplyCorrections_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_MPAdapterAmpcorState, OnMPAdapterAmpcorState_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_MPAdapterAmpcorRfPort, OnMPAdapterAmpcorRfPort_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_MPAdapterAmpcorRFIO0Device, OnMPAdapterAmpcorRFIO0Device_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_MPAdapterAmpcorRFIO1Device, OnMPAdapterAmpcorRFIO1Device_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_MPAdapterAmpcorRFIO2Device, OnMPAdapterAmpcorRFIO2Device_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_MPAdapterAmpcorRFIO3Device, OnMPAdapterAmpcorRFIO3Device_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_MPAdapterAmpcorRFIO4Device, OnMPAdapterAmpcorRFIO4Device_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_MPAdapterAmpcorRFIO5Device, OnMPAdapterAmpcorRFIO5Device_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_MPAdapterAmpcorRFIO6Device, OnMPAdapterAmpcorRFIO6Device_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_MPAdapterAmpcorRFIO7Device, OnMPAdapterAmpcorRFIO7Device_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_MPAdapterAmpcorFrequencyInterpolation, OnMPAdapterAmpcorFrequencyInterpolation_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_MPAdapterAmpcorX, OnMPAdapterAmpcorX_ValueChanged);
            SubscribeToReadOnlyParameterArrayChanges(_MPAdapterAmpcorY, OnMPAdapterAmpcorY_ValueChanged);
            _eventManager.Add(_bbiqInput, OnBbiqInputValueChanged);
            _eventManager.Add(_bbiqInputImpedanceI, OnBbiqInputImpedanceIValueChanged);
            _eventManager.Add(_bbiqInputImpedanceQ, OnBbiqInputImpedanceQValueChanged);
            _eventManager.Add(_bbiqInputConfigI, OnBbiqInputConfigIValueChanged);
            _eventManager.Add(_bbiqInputConfigQ, OnBbiqInputConfigQValueChanged);
            _eventManager.Add(_bbiqInputSkewI, OnBbiqInputSkewIValueChanged);
            _eventManager.Add(_bbiqInputSkewQ, OnBbiqInputSkewQValueChanged);
            _eventManager.Add(_bbiqExtIGainDb, OnBbiqExtIGainDbValueChanged);
            _eventManager.Add(_bbiqExtQGainDb, OnBbiqExtQGainDbValueChanged);
            _eventManager.Add(_bbiqQgainCoupled, OnBbiqQgainCoupledValueChanged);
            _eventManager.Add(_bbiqRefImpedance, OnBbiqRefImpedance_ValueChanged);

            // Events are connected before the shadows are filled. A change that arrives after
            // connecting is caught by a handler, and anything earlier is picked up by the refresh
            // that follows. Reversing the order would leave a gap where a change is lost.
            _eventManager.ConnectEvents();  // create event subscriptions
            // The shadows are filled here, before the proxies are assigned in CreateInstance.
            // Downloader clients therefore never read an instance whose shadows are still
            // defaults.
            UpdateAllShadowCopies();        // initialize data shadows
        }

        /// <summary>
        /// Specialized helper method to go through read-only parameter arrays
        /// and connect our value shadow cache to all items when they are changed.
        /// </summary>
        /// <param name="paramArray">parameter array whose default value changed event we will subscribe to</param>
        /// <param name="onValueChangedHandler">handler to receive notification with parameter array in 'sender'</param>
        /// <remarks>This works for read-only parameters.  Parameter change events
        /// for read/write parameters with revert should be done separately.</remarks>
        private void SubscribeToReadOnlyParameterArrayChanges(IParameterArray paramArray,
            EventHandler onValueChangedHandler)
        {
            // Size is read once. Only the elements present at subscription time get a handler, so
            // elements added later would not update the shadows.
            for (int i = 0, numItems = paramArray.Size; i < numItems; ++i)
            {
                // Every element shares one handler, and the handler tells the elements apart with
                // FindIndex(sender).
                _eventManager.Add(paramArray[i], onValueChangedHandler.Invoke);
            }
        }

        /// <summary>
        /// Refresh all the read-only shadows from the parameter values they are parsed from
        /// </summary>
        internal void UpdateAllShadowCopies()
        {
            // The handlers are called directly, with each parameter passed as the sender. Array
            // handlers can then locate their index exactly as they do when a real event arrives.
            OnInputPortValueChanged(_inputPort, EventArgs.Empty);
            // This call follows the input port refresh, so the second UpdateActiveInputFlags call
            // sees both current values. The first call, made from the input port handler, may
            // still use the previous hardware flag.
            OnHasBbiqHwValueChanged(_hasBbiqHw, EventArgs.Empty);
            OnAnalogOut_ValueChanged(_analogOut, EventArgs.Empty);
            OnAnalogOutConflict_ValueChanged(_analogOutConflict, EventArgs.Empty);
            OnCombinedIFOut_ValueChanged(_combinedIFOut, EventArgs.Empty);
            OnAuxIFFreq_ValueChanged(_auxIFFreq, EventArgs.Empty);
            OnDCCoupled_ValueChanged(_dcCoupled, EventArgs.Empty);
            OnExternalReferenceFreqLockBW_ValueChanged(_externalReferenceFreqLockBW, EventArgs.Empty);
            OnExternalReferenceFrequency_ValueChanged(_externalReferenceFrequency, EventArgs.Empty);
            OnFrequencyReferenceSource_ValueChanged(_frequencyReferenceSource, EventArgs.Empty);
            OnRFInputPort_ValueChanged(_rfInputPort, EventArgs.Empty);
            OnRFSignalInput_ValueChanged(_rfSignalInput, EventArgs.Empty);
            OnTrigger1Out_ValueChanged(_trigger1Out, EventArgs.Empty);
            OnTrigger1OutPolarityValueChanged(_trigger1OutPolarity, EventArgs.Empty);
            OnTrigger2Out_ValueChanged(_trigger2Out, EventArgs.Empty);
            OnTrigger2OutPolarity_ValueChanged(_trigger2OutPolarity, EventArgs.Empty);
            OnTrigger3Out_ValueChanged(_trigger3Out, EventArgs.Empty);
            OnTrigger3OutPolarityValueChanged(_trigger3OutPolarity, EventArgs.Empty);
            OnTrigger4Out_ValueChanged(_trigger4Out, EventArgs.Empty);
            OnTrigger4OutPolarity_ValueChanged(_trigger4OutPolarity, EventArgs.Empty);
            OnPxiAnaTriggerOut_ValueChanged(_pxiAnaTriggerOut, EventArgs.Empty);
            OnPxiAnaTriggerOutPolarity_ValueChanged(_pxiAnaTriggerOutPolarity, EventArgs.Empty);
            OnPxiAnaTriggerOutLine_ValueChanged(_pxiAnaTriggerOutLine, EventArgs.Empty);
            OnPxiSrcTriggerOut_ValueChanged(_pxiSrcTriggerOut, EventArgs.Empty);
            OnPxiSrcTriggerOutPolarity_ValueChanged(_pxiSrcTriggerOutPolarity, EventArgs.Empty);
            OnPxiSrcTriggerOutLine_ValueChanged(_pxiSrcTriggerOutLine, EventArgs.Empty);
            OnUseRFPreselector_ValueChanged(_useRFPreselector, EventArgs.Empty);
            OnIobCustomOutput_ValueChanged(_iobCustomOutput, EventArgs.Empty);
            OnUseMPAdapter_ValueChanged(_useMPAdapter, EventArgs.Empty);
            OnMPAdapterInputPort_ValueChanged(_MPAdapterInputPort, EventArgs.Empty);
            OnMPAdapterPreamp_ValueChanged(_MPAdapterPreamp, EventArgs.Empty);
            OnServiceLoMode_ValueChanged(_serviceLoMode, EventArgs.Empty);
            OnAmpcorApplyCorrections_ValueChanged(_ampcorApplyCorrections, EventArgs.Empty);
            // The shadow array must be sized before the loop, because the handler writes by index.
            // Reallocating here discards every earlier value, including entries a handler would
            // have kept.
            _ampcorStateValues = new bool[_ampcorState.Size];
            foreach (IBooleanParameter param in _ampcorState)
            {
                OnAmpcorState_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            // The port shadow is freshly allocated, so a port value rejected by the availability
            // check leaves that element at the enum default rather than at the previous value.
            _ampcorRfPortValues = new RfCorrectionPort[_ampcorRfPort.Size];
            foreach (IEnumParameter<RfCorrectionPort> param in _ampcorRfPort)
            {
                OnAmpcorRfPort_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _ampcorRFIO1DeviceValues = new RfCorrectionRFIODevice[_ampcorRFIO1Device.Size];
            foreach (IEnumParameter<RfCorrectionRFIODevice> param in _ampcorRFIO1Device)
            {
                OnAmpcorRFIO1Device_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _ampcorRFIO2DeviceValues = new RfCorrectionRFIODevice[_ampcorRFIO2Device.Size];
            foreach (IEnumParameter<RfCorrectionRFIODevice> param in _ampcorRFIO2Device)
            {
                OnAmpcorRFIO2Device_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _ampcorRFIO3DeviceValues = new RfCorrectionRFIODevice[_ampcorRFIO3Device.Size];
            foreach (IEnumParameter<RfCorrectionRFIODevice> param in _ampcorRFIO3Device)
            {
                OnAmpcorRFIO3Device_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _ampcorRFIO4DeviceValues = new RfCorrectionRFIODevice[_ampcorRFIO4Device.Size];
            foreach (IEnumParameter<RfCorrectionRFIODevice> param in _ampcorRFIO4Device)
            {
                OnAmpcorRFIO4Device_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _ampcorRFIOHDDeviceValues = new RfCorrectionRFIODevice[_ampcorRFIOHDDevice.Size];
            foreach (IEnumParameter<RfCorrectionRFIODevice> param in _ampcorRFIOHDDevice)
            {
                OnAmpcorRFIOHdDevice_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _ampcorRFIOFDDeviceValues = new RfCorrectionRFIODevice[_ampcorRFIOFDDevice.Size];
            foreach (IEnumParameter<RfCorrectionRFIODevice> param in _ampcorRFIOFDDevice)
            {
                OnAmpcorRFIOFdDevice_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _ampcorFrequencyInterpolationValues = new EnumLogLin[_ampcorFrequencyInterpolation.Size];
            foreach (IEnumParameter<EnumLogLin> param in _ampcorFrequencyInterpolation)
            {
                OnAmpcorFrequencyInterpolation_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            // The list starts empty. Elements are visited in order, so each handler call hits the
            // append branch with i equal to Count.
            _ampcorXValues = new List<double[]>(); 
            foreach (IListParameter param in _ampcorX)
            {
                OnAmpcorX_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            // Same as the X list: rebuilt from empty and filled in element order.
            _ampcorYValues = new List<double[]>(); 
            foreach (IListParameter param in _ampcorY)
            {
                OnAmpcorY_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            OnMPAdapterAmpcorApplyCorrections_ValueChanged(_MPAdapterAmpcorApplyCorrections, EventArgs.Empty);
            // The Multiport Adapter arrays follow the same rule: size first, then fill each
            // element through its handler.
            _MPAdapterAmpcorStateValues = new bool[_MPAdapterAmpcorState.Size];
            foreach (IBooleanParameter param in _MPAdapterAmpcorState)
            {
                OnMPAdapterAmpcorState_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _MPAdapterAmpcorRfPortValues = new MPAdapterRfCorrectionPort[_MPAdapterAmpcorRfPort.Size];
            foreach (IEnumParameter<MPAdapterRfCorrectionPort> param in _MPAdapterAmpcorRfPort)
            {
                OnMPAdapterAmpcorRfPort_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _MPAdapterAmpcorRFIO0DeviceValues = new RfCorrectionRFIODevice[_MPAdapterAmpcorRFIO0Device.Size];
            foreach (IEnumParameter<RfCorrectionRFIODevice> param in _MPAdapterAmpcorRFIO0Device)
            {
                OnMPAdapterAmpcorRFIO0Device_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _MPAdapterAmpcorRFIO1DeviceValues = new RfCorrectionRFIODevice[_MPAdapterAmpcorRFIO1Device.Size];
            foreach (IEnumParameter<RfCorrectionRFIODevice> param in _MPAdapterAmpcorRFIO1Device)
            {
                OnMPAdapterAmpcorRFIO1Device_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _MPAdapterAmpcorRFIO2DeviceValues = new RfCorrectionRFIODevice[_MPAdapterAmpcorRFIO2Device.Size];
            foreach (IEnumParameter<RfCorrectionRFIODevice> param in _MPAdapterAmpcorRFIO2Device)
            {
                OnMPAdapterAmpcorRFIO2Device_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _MPAdapterAmpcorRFIO3DeviceValues = new RfCorrectionRFIODevice[_MPAdapterAmpcorRFIO3Device.Size];
            foreach (IEnumParameter<RfCorrectionRFIODevice> param in _MPAdapterAmpcorRFIO3Device)
            {
                OnMPAdapterAmpcorRFIO3Device_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _MPAdapterAmpcorRFIO4DeviceValues = new RfCorrectionRFIODevice[_MPAdapterAmpcorRFIO4Device.Size];
            foreach (IEnumParameter<RfCorrectionRFIODevice> param in _MPAdapterAmpcorRFIO4Device)
            {
                OnMPAdapterAmpcorRFIO4Device_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _MPAdapterAmpcorRFIO5DeviceValues = new RfCorrectionRFIODevice[_MPAdapterAmpcorRFIO5Device.Size];
            foreach (IEnumParameter<RfCorrectionRFIODevice> param in _MPAdapterAmpcorRFIO5Device)
            {
                OnMPAdapterAmpcorRFIO5Device_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _MPAdapterAmpcorRFIO6DeviceValues = new RfCorrectionRFIODevice[_MPAdapterAmpcorRFIO6Device.Size];
            foreach (IEnumParameter<RfCorrectionRFIODevice> param in _MPAdapterAmpcorRFIO6Device)
            {
                OnMPAdapterAmpcorRFIO6Device_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _MPAdapterAmpcorRFIO7DeviceValues = new RfCorrectionRFIODevice[_MPAdapterAmpcorRFIO7Device.Size];
            foreach (IEnumParameter<RfCorrectionRFIODevice> param in _MPAdapterAmpcorRFIO7Device)
            {
                OnMPAdapterAmpcorRFIO7Device_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _MPAdapterAmpcorFrequencyInterpolationValues = new EnumLogLin[_MPAdapterAmpcorFrequencyInterpolation.Size];
            foreach (IEnumParameter<EnumLogLin> param in _MPAdapterAmpcorFrequencyInterpolation)
            {
                OnMPAdapterAmpcorFrequencyInterpolation_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            // Rebuilt from empty; the handler appends or pads as each element is visited.
            _MPAdapterAmpcorXValues = new List<double[]>(); 
            foreach (IListParameter param in _MPAdapterAmpcorX)
            {
                OnMPAdapterAmpcorX_ValueChanged(param, EventArgs.Empty); // shadow cache
            }
            _MPAdapterAmpcorYValues = new List<double[]>(); 
            foreach (IListParameter param in _MPAdapterAmpcorY)
            {
                OnMPAdapterAmpcorY_ValueChanged(param, EventArgs.Empty); // shadow cache
            }

            // BBIQ Parameters 
            OnBbiqInputValueChanged( _bbiqInput, EventArgs.Empty );
            OnBbiqInputImpedanceIValueChanged( _bbiqInputImpedanceI, EventArgs.Empty );
            OnBbiqInputImpedanceQValueChanged( _bbiqInputImpedanceQ, EventArgs.Empty );
            OnBbiqInputConfigIValueChanged( _bbiqInputConfigI, EventArgs.Empty );
            OnBbiqInputConfigQValueChanged( _bbiqInputConfigQ, EventArgs.Empty );
            OnBbiqInputSkewIValueChanged( _bbiqInputSkewI, EventArgs.Empty );
            OnBbiqInputSkewQValueChanged( _bbiqInputSkewQ, EventArgs.Empty );
            OnBbiqExtIGainDbValueChanged( _bbiqExtIGainDb, EventArgs.Empty );
            OnBbiqExtQGainDbValueChanged( _bbiqExtQGainDb, EventArgs.Empty );
            OnBbiqQgainCoupledValueChanged( _bbiqExtQGainDb, EventArgs.Empty );
            OnBbiqRefImpedance_ValueChanged( _bbiqRefImpedance, EventArgs.Empty );
        }

        /// <summary>
        /// Handle the system input port value is changed. 
        /// </summary>
        /// <param name="sender">system input port parameter</param>
        /// <param name="e">event args</param>
        private void OnInputPortValueChanged(object sender, EventArgs e)
        {
            _inputPortValue = _inputPort.Value;

            // The active-input flags depend on both the input port and the hardware flag, so they
            // are recomputed whenever either one changes.
            UpdateActiveInputFlags();
        }

        /// <summary>
        /// Update combined active flags for BaseBand and RF inputs, making sure both are not active
        /// and that BaseBand is active only when the BBIQ Hardware is present.
        /// This is meant to be called in response to changing active inputs or installing new HW
        /// (e.g. new PXA HW, X-Brick upgrade, or BB option install)
        /// </summary>
        private void UpdateActiveInputFlags()
        {
            // After every call exactly one of _rfIsActive and _bbIsActive is true. Any input other
            // than BasebandIQ selects RF.
            switch ( _inputPortValue )
            {
                // not BBIQ
                default:
                    _rfIsActive = true;
                    _bbIsActive = false;
                    break;
                // BBIQ case
                case SignalInput.BasebandIQ:
                    // BasebandIQ is honoured only when the hardware flag is set. Without the
                    // hardware, the selection falls back to RF so consumers never see both flags
                    // false.
                    if ( _hasBbiqHwValue )
                    {
                        _bbIsActive = true;
                        _rfIsActive = false;
                    }
                    else
                    {
                        _bbIsActive = false;
                        _rfIsActive = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// Handle the system BBIQ HW present value change.
        /// Seperated out so it can be hooked before existing apps (IR installed in Base) don't have it.
        /// </summary>
        /// <param name="sender">system input port parameter</param>
        /// <param name="e">event args</param>
        private void OnHasBbiqHwValueChanged(object sender, EventArgs e)
        {
            // A missing HwHasBBIQ parameter is treated as no baseband hardware. This keeps
            // BasebandIQ falling back to RF.
            if ( _hasBbiqHw != null )
                _hasBbiqHwValue = _hasBbiqHw.Value;
            else
                _hasBbiqHwValue = false;

            // A change in hardware presence can flip an existing BasebandIQ selection between
            // baseband and RF, so the flags are recomputed here too.
            UpdateActiveInputFlags();
        }

        /// <summary>
        /// Handle the Analog Out parameter value is changed. 
        /// </summary>
        /// <param name="sender">Analog Out parameter</param>
        /// <param name="e">event args</param>
        private void OnAnalogOut_ValueChanged(object sender, EventArgs e)
        {
            _analogOutValue = _analogOut.Value;
        }

        /// <summary>
        /// Handle the Analog Out Conflict parameter value is changed. 
        /// </summary>
        /// <param name="sender">Analog Out Conflict parameter</param>
        /// <param name="e">event args</param>
        private void OnAnalogOutConflict_ValueChanged(object sender, EventArgs e)
        {
            _analogOutConflictValue = _analogOutConflict.Value;
        }

        /// <summary>
        /// Handle the combined IF out value is changed. 
        /// </summary>
        /// <param name="sender">combined IF out parameter</param>
        /// <param name="e">event args</param>
        private void OnCombinedIFOut_ValueChanged(object sender, EventArgs e)
        {
            _combinedIFOutValue = _combinedIFOut.Value;
        }

        /// <summary>
        /// Handle the aux IF freq value is changed. 
        /// </summary>
        /// <param name="sender">aux IF freq parameter</param>
        /// <param name="e">event args</param>
        private void OnAuxIFFreq_ValueChanged(object sender, EventArgs e)
        {
            _auxIFFreqValue = _auxIFFreq.Value;
        }

        /// <summary>
        /// Handle the DC Coupled value is changed. 
        /// </summary>
        /// <param name="sender">DC Coupled parameter</param>
        /// <param name="e">event args</param>
        private void OnDCCoupled_ValueChanged(object sender, EventArgs e)
        {
            _dcCoupledValue = _dcCoupled.Value;
        }
        /// <summary> 
        /// Handle the External Reference Freq Lock BW value is changed. 
        /// </summary>
        /// <param name="sender">External Reference Freq Lock BW parameter</param>
        /// <param name="e">event args</param> 
        private void OnExternalReferenceFreqLockBW_ValueChanged(object sender, EventArgs e)
        { 
            _externalReferenceFreqLockBWValue = _externalReferenceFreqLockBW.Value;
        }
        /// <summary> 
        /// Handle the External Reference Frequency value is changed. 
        /// </summary>
        /// <param name="sender">External Reference Frequency parameter</param>
        /// <param name="e">event args</param> 
        private void OnExternalReferenceFrequency_ValueChanged(object sender, EventArgs e)
        { 
            _externalReferenceFrequencyValue = _externalReferenceFrequency.Value;
        }
        /// <summary> 
        /// Handle the Frequency Reference Source value is changed. 
        /// </summary>
        /// <param name="sender">Frequency Reference Source parameter</param>
        /// <param name="e">event args</param> 
        private void OnFrequencyReferenceSource_ValueChanged(object sender, EventArgs e)
        { 
            _frequencyReferenceSourceValue = _frequencyReferenceSource.Value;
        }
        /// <summary> 
        /// Handle the RF Input Port value is changed. 
        /// </summary>
        /// <param name="sender">RF Input Port parameter</param>
        /// <param name="e">event args</param> 
        private void OnRFInputPort_ValueChanged(object sender, EventArgs e)
        { 
            _rfInputPortValue = _rfInputPort.Value;
        }
        /// <summary> 
        /// Handle the RF Signal Input value is changed. 
        /// </summary>
        /// <param name="sender">RF Signal Input parameter</param>
        /// <param name="e">event args</param> 
        private void OnRFSignalInput_ValueChanged(object sender, EventArgs e)
        { 
            _rfSignalInputValue = _rfSignalInput.Value;
        }

        /// <summary> 
        /// Handle the Trigger Out value is changed. 
        /// </summary>
        /// <param name="sender">Trigger Out parameter</param>
        /// <param name="e">event args</param> 
        private void OnTrigger1Out_ValueChanged(object sender, EventArgs e)
        { 
            _trigger1OutValue = _trigger1Out.Value;
        }
        /// <summary> 
        /// Handle the Trigger Out Polarity value is changed. 
        /// </summary>
        /// <param name="sender">Trigger Out Polarity parameter</param>
        /// <param name="e">event args</param> 

        private void OnTrigger1OutPolarityValueChanged(object sender, EventArgs e)
        { 
            _trigger1OutPolarityValue = _trigger1OutPolarity.Value;
        }
        /// <summary> 
        /// Handle the Trigger Out value is changed. 
        /// </summary>
        /// <param name="sender">Trigger Out parameter</param>
        /// <param name="e">event args</param> 
        private void OnTrigger2Out_ValueChanged(object sender, EventArgs e)
        { 
            _trigger2OutValue = _trigger2Out.Value;
        }
        /// <summary> 
        /// Handle the Trigger Out Polarity value is changed. 
        /// </summary>
        /// <param name="sender">Trigger Out Polarity parameter</param>
        /// <param name="e">event args</param> 
        private void OnTrigger2OutPolarity_ValueChanged(object sender, EventArgs e)
        { 
            _trigger2OutPolarityValue = _trigger2OutPolarity.Value;
        }
        /// <summary> 
        /// Handle the Trigger Out value is changed. 
        /// </summary>
        /// <param name="sender">Trigger Out parameter</param>
        /// <param name="e">event args</param> 
        private void OnTrigger3Out_ValueChanged(object sender, EventArgs e)
        { 
            _trigger3OutValue = _trigger3Out.Value;
        }
        /// <summary> 
        /// Handle the Trigger Out Polarity value is changed. 
        /// </summary>
        /// <param name="sender">Trigger Out Polarity parameter</param>
        /// <param name="e">event args</param> 
        private void OnTrigger3OutPolarityValueChanged(object sender, EventArgs e)
        { 
            _trigger3OutPolarityValue = _trigger3OutPolarity.Value;
        }
        /// <summary> 
        /// Handle the Trigger Out value is changed. 
        /// </summary>
        /// <param name="sender">Trigger Out parameter</param>
        /// <param name="e">event args</param> 
        private void OnTrigger4Out_ValueChanged(object sender, EventArgs e)
        { 
            _trigger4OutValue = _trigger4Out.Value;
        }
        /// <summary> 
        /// Handle the Trigger Out Polarity value is changed. 
        /// </summary>
        /// <param name="sender">Trigger Out Polarity parameter</param>
        /// <param name="e">event args</param> 
        private void OnTrigger4OutPolarity_ValueChanged(object sender, EventArgs e)
        { 
            _trigger4OutPolarityValue = _trigger4OutPolarity.Value;
        }
        /// <summary> 
        /// Handle the PXI Analog Trigger Out value is changed. 
        /// </summary>
        /// <param name="sender">PXI Analog Trigger Out parameter</param>
        /// <param name="e">event args</param> 
        private void OnPxiAnaTriggerOut_ValueChanged(object sender, EventArgs e)
        { 
            _pxiAnaTriggerOutValue = _pxiAnaTriggerOut.Value;
        }
        /// <summary> 
        /// Handle the PXI Analog Trigger Out Polarity value is changed. 
        /// </summary>
        /// <param name="sender">PXI Analog Trigger Out Polarity parameter</param>
        /// <param name="e">event args</param> 
        private void OnPxiAnaTriggerOutPolarity_ValueChanged(object sender, EventArgs e)
        { 
            _pxiAnaTriggerOutPolarityValue = _pxiAnaTriggerOutPolarity.Value;
        }
        /// <summary> 
        /// Handle the PXI Analog Trigger Out Line value is changed. 
        /// </summary>
        /// <param name="sender">PXI Analog Trigger Out Line parameter</param>
        /// <param name="e">event args</param> 
        private void OnPxiAnaTriggerOutLine_ValueChanged(object sender, EventArgs e)
        { 
            _pxiAnaTriggerOutLineValue = _pxiAnaTriggerOutLine.Value;
        }
        /// <summary> 
        /// Handle the PXI Source Trigger Out value is changed. 
        /// </summary>
        /// <param name="sender">PXI Source Trigger Out parameter</param>
        /// <param name="e">event args</param> 
        private void OnPxiSrcTriggerOut_ValueChanged(object sender, EventArgs e)
        { 
            _pxiSrcTriggerOutValue = _pxiSrcTriggerOut.Value;
        }
        /// <summary> 
        /// Handle the PXI Source Trigger Out Polarity value is changed. 
        /// </summary>
        /// <param name="sender">PXI Source Trigger Out Polarity parameter</param>
        /// <param name="e">event args</param> 
        private void OnPxiSrcTriggerOutPolarity_ValueChanged(object sender, EventArgs e)
        { 
            _pxiSrcTriggerOutPolarityValue = _pxiSrcTriggerOutPolarity.Value;
        }
        /// <summary> 
        /// Handle the PXI Source Trigger Out Line value is changed. 
        /// </summary>
        /// <param name="sender">PXI Source Trigger Out Line parameter</param>
        /// <param name="e">event args</param> 
        private void OnPxiSrcTriggerOutLine_ValueChanged(object sender, EventArgs e)
        { 
            _pxiSrcTriggerOutLineValue = _pxiSrcTriggerOutLine.Value;
        }
        /// <summary> 
        /// Handle the Use RF Preselector value is changed. 
        /// </summary>
        /// <param name="sender">Use RF Preselector parameter</param>
        /// <param name="e">event args</param> 
        private void OnUseRFPreselector_ValueChanged(object sender, EventArgs e)
        { 
            _useRFPreselectorValue = _useRFPreselector.Value;
        }

        /// <summary>
        /// Handle the IOB Custom Output value is changed. 
        /// </summary>
        /// <param name="sender">IOB Custom Output parameter</param>
        /// <param name="e">event args</param> 
        private void OnIobCustomOutput_ValueChanged(object sender, EventArgs e)
        { 
            _iobCustomOutputValue = _iobCustomOutput.Value;
        }

        /// <summary> 
        /// Handle the Use Multiport Adapter value is changed. 
        /// </summary>
        /// <param name="sender">Use Multiport Adapter parameter</param>
        /// <param name="e">event args</param> 
        private void OnUseMPAdapter_ValueChanged(object sender, EventArgs e)
        { 
            _useMPAdapterValue = _useMPAdapter.Value;
        }

        /// <summary> 
        /// Handle the Multiport Adapter Input Port value is changed. 
        /// </summary>
        /// <param name="sender">Multiport Adapter Input Port parameter</param>
        /// <param name="e">event args</param> 
        private void OnMPAdapterInputPort_ValueChanged(object sender, EventArgs e)
        { 
            _MPAdapterInputPortValue = _MPAdapterInputPort.Value;
        }

        /// <summary> 
        /// Handle the Multiport Adapter Preamp value is changed. 
        /// </summary>
        /// <param name="sender">Multiport Adapter Preamp parameter</param>
        /// <param name="e">event args</param> 
        private void OnMPAdapterPreamp_ValueChanged(object sender, EventArgs e)
        { 
            _MPAdapterPreampValue = _MPAdapterPreamp.Value;
        }

        /// <summary> 
        /// Handle the Service Lo Mode value is changed. 
        /// </summary>
        /// <param name="sender">Service Lo Mode parameter</param>
        /// <param name="e">event args</param> 
        private void OnServiceLoMode_ValueChanged(object sender, EventArgs e)
        { 
            _serviceLoModeValue = _serviceLoMode.Value;
        }
        /// <summary> 
        /// Handle the Ampcor Apply Corrections value is changed. 
        /// </summary>
        /// <param name="sender">Ampcor Apply Corrections parameter</param>
        /// <param name="e">event args</param> 
        private void OnAmpcorApplyCorrections_ValueChanged(object sender, EventArgs e)
        { 
            _ampcorApplyCorrectionsValue = _ampcorApplyCorrections.Value;
        }
        /// <summary> 
        /// Handle the Ampcor State value is changed. 
        /// </summary>
        /// <param name="sender">Ampcor State parameter</param>
        /// <param name="e">event args</param> 
        private void OnAmpcorState_ValueChanged(object sender, EventArgs e)
        { 
            // i starts at -1 so that, if FindIndex fails, the assert message reports -1 instead of
            // a stale index.
            int i = -1; 
            try
            {
                i = _ampcorState.FindIndex(sender); 
                _ampcorStateValues[i] = _ampcorState[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnAmpcorState_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the Ampcor Rf Port value is changed. 
        /// </summary>
        /// <param name="sender">Ampcor Rf Port parameter</param>
        /// <param name="e">event args</param> 
        private void OnAmpcorRfPort_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                // The index comes from the sender, so one handler serves the whole port array.
                i = _ampcorRfPort.FindIndex(sender); 
                RfCorrectionPort param = _ampcorRfPort[i].Value;
                // Only ports that IoUtils reports as available are stored. Otherwise the element
                // keeps its previous shadow, which is the enum default right after a refresh.
                if (IoUtils.IsAmpCorrRfPortAvailable(param))
                {
                    _ampcorRfPortValues[i] = param;
                }
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnAmpcorRfPort_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the Ampcor RFIO1 Device value is changed. 
        /// </summary>
        /// <param name="sender">Ampcor RFIO1 Device parameter</param>
        /// <param name="e">event args</param> 
        private void OnAmpcorRFIO1Device_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                i = _ampcorRFIO1Device.FindIndex(sender); 
                _ampcorRFIO1DeviceValues[i] = _ampcorRFIO1Device[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnAmpcorRFIO1Device_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the Ampcor RFIO2 Device value is changed. 
        /// </summary>
        /// <param name="sender">Ampcor RFIO2 Device parameter</param>
        /// <param name="e">event args</param> 
        private void OnAmpcorRFIO2Device_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                i = _ampcorRFIO2Device.FindIndex(sender); 
                _ampcorRFIO2DeviceValues[i] = _ampcorRFIO2Device[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnAmpcorRFIO2Device_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the Ampcor RFIO3 Device value is changed. 
        /// </summary>
        /// <param name="sender">Ampcor RFIO3 Device parameter</param>
        /// <param name="e">event args</param> 
        private void OnAmpcorRFIO3Device_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                i = _ampcorRFIO3Device.FindIndex(sender); 
                _ampcorRFIO3DeviceValues[i] = _ampcorRFIO3Device[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnAmpcorRFIO3Device_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the Ampcor RFIO4 Device value is changed. 
        /// </summary>
        /// <param name="sender">Ampcor RFIO4 Device parameter</param>
        /// <param name="e">event args</param> 
        private void OnAmpcorRFIO4Device_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                i = _ampcorRFIO4Device.FindIndex(sender); 
                _ampcorRFIO4DeviceValues[i] = _ampcorRFIO4Device[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnAmpcorRFIO4Device_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the Ampcor RFIOHd Device value is changed. 
        /// </summary>
        /// <param name="sender">Ampcor RFIOHd Device parameter</param>
        /// <param name="e">event args</param> 
        private void OnAmpcorRFIOHdDevice_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                i = _ampcorRFIOHDDevice.FindIndex(sender); 
                _ampcorRFIOHDDeviceValues[i] = _ampcorRFIOHDDevice[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnAmpcorRFIOHdDevice_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the Ampcor RFIOFd Device value is changed. 
        /// </summary>
        /// <param name="sender">Ampcor RFIOFd Device parameter</param>
        /// <param name="e">event args</param> 
        private void OnAmpcorRFIOFdDevice_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                i = _ampcorRFIOFDDevice.FindIndex(sender); 
                _ampcorRFIOFDDeviceValues[i] = _ampcorRFIOFDDevice[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnAmpcorRFIOFdDevice_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the Ampcor Frequency Interpolation value is changed. 
        /// </summary>
        /// <param name="sender">Ampcor Frequency Interpolation parameter</param>
        /// <param name="e">event args</param> 
        private void OnAmpcorFrequencyInterpolation_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                i = _ampcorFrequencyInterpolation.FindIndex(sender); 
                _ampcorFrequencyInterpolationValues[i] = _ampcorFrequencyInterpolation[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnAmpcorFrequencyInterpolation_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the Ampcor X value is changed. 
        /// </summary>
        /// <param name="sender">Ampcor X parameter</param>
        /// <param name="e">event args</param> 
        private void OnAmpcorX_ValueChanged(object sender, EventArgs e)
        { 
            // i starts at -1 so a failing FindIndex shows up as index -1 in the assert message.
            int i = -1; 
            try
            {
                // FindIndex locates the element that raised the event, because one handler is
                // shared by every element of the array. The padding below relies on that index, so
                // FindIndex must finish before the list is touched.
                i = _ampcorX.FindIndex(sender); 
                // Expand list if necessary in case parameters don't really change one at a time
                while (i > _ampcorXValues.Count)
                {
                    // A placeholder stays an empty array until its own element's handler runs and
                    // replaces it.
                    _ampcorXValues.Add(new double[0]);
                }
                double[] result = (double[])_ampcorX[i].Value.ToArray();
                // After padding, i is either equal to Count, and the value is appended, or below
                // it, and the slot is overwritten. It can never be past the end.
                if (i == _ampcorXValues.Count)
                {
                    _ampcorXValues.Add(result);
                }
                else
                {
                    _ampcorXValues[i] = result;
                }
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnAmpcorX_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the Ampcor Y value is changed. 
        /// </summary>
        /// <param name="sender">Ampcor Y parameter</param>
        /// <param name="e">event args</param> 
        private void OnAmpcorY_ValueChanged(object sender, EventArgs e)
        { 
            // i starts at -1 so a failing FindIndex shows up as index -1 in the assert message.
            int i = -1; 
            try
            {
                // Same rule as AmpcorX: pad any gap with empty arrays, then append when i equals
                // Count, otherwise overwrite. Example: Count 0 and i 2 gives two placeholders,
                // then the value at index 2.
                i = _ampcorY.FindIndex(sender); 
                // Expand list if necessary in case parameters don't really change one at a time
                while (i > _ampcorYValues.Count)
                {
                    _ampcorYValues.Add(new double[0]);
                }
                double[] result = (double[])_ampcorY[i].Value.ToArray();
                if (i == _ampcorYValues.Count)
                {
                    _ampcorYValues.Add(result);
                }
                else
                {
                    _ampcorYValues[i] = result;
                }
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnAmpcorY_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the MPAdapter Ampcor Apply Corrections value is changed. 
        /// </summary>
        /// <param name="sender">MPAdapter Ampcor Apply Corrections parameter</param>
        /// <param name="e">event args</param> 
        private void OnMPAdapterAmpcorApplyCorrections_ValueChanged(object sender, EventArgs e)
        { 
            _MPAdapterAmpcorApplyCorrectionsValue = _MPAdapterAmpcorApplyCorrections.Value;
        }
        /// <summary> 
        /// Handle the MPAdapter Ampcor State value is changed. 
        /// </summary>
        /// <param name="sender">MPAdapter Ampcor State parameter</param>
        /// <param name="e">event args</param> 
        private void OnMPAdapterAmpcorState_ValueChanged(object sender, EventArgs e)
        { 
            // i starts at -1 so a failing FindIndex shows up as index -1 in the assert message.
            // Failures leave the element unchanged.
            int i = -1; 
            try
            {
                i = _MPAdapterAmpcorState.FindIndex(sender); 
                _MPAdapterAmpcorStateValues[i] = _MPAdapterAmpcorState[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnMPAdapterAmpcorState_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the MPAdapter Ampcor Rf Port value is changed. 
        /// </summary>
        /// <param name="sender">MPAdapter Ampcor Rf Port parameter</param>
        /// <param name="e">event args</param> 
        private void OnMPAdapterAmpcorRfPort_ValueChanged(object sender, EventArgs e)
        { 
            // Unlike the main port array, every reported value is stored here, with no
            // availability filter.
            int i = -1; 
            try
            {
                i = _MPAdapterAmpcorRfPort.FindIndex(sender); 
                _MPAdapterAmpcorRfPortValues[i] = _MPAdapterAmpcorRfPort[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnMPAdapterAmpcorRfPort_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the MPAdapter Ampcor RFIO0 Device value is changed. 
        /// </summary>
        /// <param name="sender">MPAdapter Ampcor RFIO0 Device parameter</param>
        /// <param name="e">event args</param> 
        private void OnMPAdapterAmpcorRFIO0Device_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                i = _MPAdapterAmpcorRFIO0Device.FindIndex(sender); 
                _MPAdapterAmpcorRFIO0DeviceValues[i] = _MPAdapterAmpcorRFIO0Device[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnMPAdapterAmpcorRFIO0Device_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the MPAdapter Ampcor RFIO1 Device value is changed. 
        /// </summary>
        /// <param name="sender">MPAdapter Ampcor RFIO1 Device parameter</param>
        /// <param name="e">event args</param> 
        private void OnMPAdapterAmpcorRFIO1Device_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                i = _MPAdapterAmpcorRFIO1Device.FindIndex(sender); 
                _MPAdapterAmpcorRFIO1DeviceValues[i] = _MPAdapterAmpcorRFIO1Device[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnMPAdapterAmpcorRFIO1Device_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the MPAdapter Ampcor RFIO2 Device value is changed. 
        /// </summary>
        /// <param name="sender">MPAdapter Ampcor RFIO2 Device parameter</param>
        /// <param name="e">event args</param> 
        private void OnMPAdapterAmpcorRFIO2Device_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                i = _MPAdapterAmpcorRFIO2Device.FindIndex(sender); 
                _MPAdapterAmpcorRFIO2DeviceValues[i] = _MPAdapterAmpcorRFIO2Device[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnMPAdapterAmpcorRFIO2Device_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the MPAdapter Ampcor RFIO3 Device value is changed. 
        /// </summary>
        /// <param name="sender">MPAdapter Ampcor RFIO3 Device parameter</param>
        /// <param name="e">event args</param> 
        private void OnMPAdapterAmpcorRFIO3Device_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                i = _MPAdapterAmpcorRFIO3Device.FindIndex(sender); 
                _MPAdapterAmpcorRFIO3DeviceValues[i] = _MPAdapterAmpcorRFIO3Device[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnMPAdapterAmpcorRFIO3Device_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the MPAdapter Ampcor RFIO4 Device value is changed. 
        /// </summary>
        /// <param name="sender">MPAdapter Ampcor RFIO4 Device parameter</param>
        /// <param name="e">event args</param> 
        private void OnMPAdapterAmpcorRFIO4Device_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                i = _MPAdapterAmpcorRFIO4Device.FindIndex(sender); 
                _MPAdapterAmpcorRFIO4DeviceValues[i] = _MPAdapterAmpcorRFIO4Device[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnMPAdapterAmpcorRFIO4Device_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the MPAdapter Ampcor RFIO5 Device value is changed. 
        /// </summary>
        /// <param name="sender">MPAdapter Ampcor RFIO5 Device parameter</param>
        /// <param name="e">event args</param> 
        private void OnMPAdapterAmpcorRFIO5Device_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                i = _MPAdapterAmpcorRFIO5Device.FindIndex(sender); 
                _MPAdapterAmpcorRFIO5DeviceValues[i] = _MPAdapterAmpcorRFIO5Device[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnMPAdapterAmpcorRFIO5Device_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the MPAdapter Ampcor RFIO6 Device value is changed. 
        /// </summary>
        /// <param name="sender">MPAdapter Ampcor RFIO6 Device parameter</param>
        /// <param name="e">event args</param> 
        private void OnMPAdapterAmpcorRFIO6Device_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                i = _MPAdapterAmpcorRFIO6Device.FindIndex(sender); 
                _MPAdapterAmpcorRFIO6DeviceValues[i] = _MPAdapterAmpcorRFIO6Device[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnMPAdapterAmpcorRFIO6Device_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the MPAdapter Ampcor RFIO7 Device value is changed. 
        /// </summary>
        /// <param name="sender">MPAdapter Ampcor RFIO7 Device parameter</param>
        /// <param name="e">event args</param> 
        private void OnMPAdapterAmpcorRFIO7Device_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                i = _MPAdapterAmpcorRFIO7Device.FindIndex(sender); 
                _MPAdapterAmpcorRFIO7DeviceValues[i] = _MPAdapterAmpcorRFIO7Device[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnMPAdapterAmpcorRFIO7Device_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the MPAdapter Ampcor Frequency Interpolation value is changed. 
        /// </summary>
        /// <param name="sender">MPAdapter Ampcor Frequency Interpolation parameter</param>
        /// <param name="e">event args</param> 
        private void OnMPAdapterAmpcorFrequencyInterpolation_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                i = _MPAdapterAmpcorFrequencyInterpolation.FindIndex(sender); 
                _MPAdapterAmpcorFrequencyInterpolationValues[i] = _MPAdapterAmpcorFrequencyInterpolation[i].Value;
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnMPAdapterAmpcorFrequencyInterpolation_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the MPAdapter Ampcor X value is changed. 
        /// </summary>
        /// <param name="sender">MPAdapter Ampcor X parameter</param>
        /// <param name="e">event args</param> 
        private void OnMPAdapterAmpcorX_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                // Same padding rule as AmpcorX, applied to the Multiport Adapter list. The list
                // only ever grows here; nothing in this handler shrinks it.
                i = _MPAdapterAmpcorX.FindIndex(sender); 
                // Expand list if necessary in case parameters don't really change one at a time
                while (i > _MPAdapterAmpcorXValues.Count)
                {
                    _MPAdapterAmpcorXValues.Add(new double[0]);
                }
                double[] result = (double[])_MPAdapterAmpcorX[i].Value.ToArray();
                if (i == _MPAdapterAmpcorXValues.Count)
                {
                    _MPAdapterAmpcorXValues.Add(result);
                }
                else
                {
                    _MPAdapterAmpcorXValues[i] = result;
                }
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnMPAdapterAmpcorX_ValueChanged), $"index {i} update failed", ex);
            }
        }
        /// <summary> 
        /// Handle the MPAdapter Ampcor Y value is changed. 
        /// </summary>
        /// <param name="sender">MPAdapter Ampcor Y parameter</param>
        /// <param name="e">event args</param> 
        private void OnMPAdapterAmpcorY_ValueChanged(object sender, EventArgs e)
        { 
            int i = -1; 
            try
            {
                // Same padding rule as AmpcorX, applied to the Multiport Adapter Y list.
                i = _MPAdapterAmpcorY.FindIndex(sender); 
                // Expand list if necessary in case parameters don't really change one at a time
                while (i > _MPAdapterAmpcorYValues.Count)
                {
                    _MPAdapterAmpcorYValues.Add(new double[0]);
                }
                double[] result = (double[])_MPAdapterAmpcorY[i].Value.ToArray();
                if (i == _MPAdapterAmpcorYValues.Count)
                {
                    _MPAdapterAmpcorYValues.Add(result);
                }
                else
                {
                    _MPAdapterAmpcorYValues[i] = result;
                }
            }
            catch (Exception ex)
            {
                AssertUtil.DebugAssert("SystemIoPropertiesMaster", false,
                    nameof(OnMPAdapterAmpcorY_ValueChanged), $"index {i} update failed", ex);
            }
        }

        #region BBIQ Event Registration
        /// <summary> 
        /// Handle the BbiqInput is changed. 
        /// </summary>
        /// <param name="sender">BbiqInput parameter</param>
        /// <param name="e">event args</param> 
        private void OnBbiqInputValueChanged(object sender, EventArgs e)
        { 
            _bbiqInputValue = _bbiqInput.Value;
        }
        /// <summary> 
        /// Handle the InputImpedance for I is changed. 
        /// </summary>
        /// <param name="sender">InputImpedance for I parameter</param>
        /// <param name="e">event args</param> 
        private void OnBbiqInputImpedanceIValueChanged(object sender, EventArgs e)
        { 
            _bbiqInputImpedanceIValue = _bbiqInputImpedanceI.Value;
        }
        /// <summary> 
        /// Handle the InputImpedance for Q is changed. 
        /// </summary>
        /// <param name="sender">InputImpedance for Q parameter</param>
        /// <param name="e">event args</param> 
        private void OnBbiqInputImpedanceQValueChanged(object sender, EventArgs e)
        {
            _bbiqInputImpedanceQValue = _bbiqInputImpedanceQ.Value;
        }
        /// <summary>
        /// Handle the InputConfig for I is changed.
        /// </summary>
        /// <param name="sender">InputConfig for I parameter</param>
        /// <param name="e">event args</param>
        private void OnBbiqInputConfigIValueChanged(object sender, EventArgs e)
        {
            _bbiqInputConfigIValue = _bbiqInputConfigI.Value;
        }
        /// <summary>
        /// Handle the InputConfig for Q is changed.
        /// </summary>
        /// <param name="sender">InputConfig for Q parameter</param>
        /// <param name="e">event args</param>
        private void OnBbiqInputConfigQValueChanged(object sender, EventArgs e)
        {
            _bbiqInputConfigQValue = _bbiqInputConfigQ.Value;
        }
        /// <summary> 
        /// Handle the InputSkew is changed. 
        /// </summary>
        /// <param name="sender">InputSkew parameter</param>
        /// <param name="e">event args</param> 
        private void OnBbiqInputSkewIValueChanged(object sender, EventArgs e)
        { 
            _bbiqInputSkewIValue = _bbiqInputSkewI.Value;
        }
        /// <summary> 
        /// Handle the InputSkew is changed. 
        /// </summary>
        /// <param name="sender">InputSkew parameter</param>
        /// <param name="e">event args</param> 
        private void OnBbiqInputSkewQValueChanged(object sender, EventArgs e)
        { 
            _bbiqInputSkewQValue = _bbiqInputSkewQ.Value;
        }
        /// <summary> 
        /// Handle the ExtGain is changed. 
        /// </summary>
        /// <param name="sender">ExtGain parameter</param>
        /// <param name="e">event args</param> 
        private void OnBbiqExtIGainDbValueChanged(object sender, EventArgs e)
        { 
            _bbiqExtIGainDbValue = _bbiqExtIGainDb.Value;
        }
        /// <summary> 
        /// Handle the ExtGain is changed. 
        /// </summary>
        /// <param name="sender">ExtGain parameter</param>
        /// <param name="e">event args</param> 
        private void OnBbiqExtQGainDbValueChanged(object sender, EventArgs e)
        { 
            _bbiqExtQGainDbValue = _bbiqExtQGainDb.Value;
        }
        /// <summary> 
        /// Handle the QgainCoupled is changed. 
        /// </summary>
        /// <param name="sender">QgainCoupled parameter</param>
        /// <param name="e">event args</param> 
        private void OnBbiqQgainCoupledValueChanged(object sender, EventArgs e)
        { 
            _bbiqQgainCoupledValue = _bbiqQgainCoupled.Value;
        }
        /// <summary> 
        /// Handle the BbiqRefImpedance value is changed. 
        /// </summary>
        /// <param name="sender">BbiqRefImpedance parameter</param>
        /// <param name="e">event args</param> 
        private void OnBbiqRefImpedance_ValueChanged(object sender, EventArgs e)
        {
            _bbiqRefImpedanceValue = _bbiqRefImpedance.Value;
        }
        #endregion
        #endregion
        #region Public Properties for Dynamic ISAInputOutputPropertiesDownloader Members
        /// <summary>
        /// Current system input like "RF Input", test "BB I"
        /// </summary>
        public SignalInput InputPort
        {
            get
            {
                // There is no cache check here. The value is the shadow last written by the input
                // port handler.
                return _inputPortValue;
            }
        }

        /// <summary>
        /// Return true if BaseBand is the active input and BBIQ HW exists. False in default fallback state.
        /// Source of truths is "Input Port" parameter.
        /// </summary>
        public bool BasebaseIsActive
        {
            get
            {
                // This is never true while RfIsActive is true. UpdateActiveInputFlags always sets
                // exactly one of the two.
                return _bbIsActive;
            }
        }

        /// <summary>
        /// Return true if RF or Microwave is the active input (anything but BaseBand).  Source of truths is
        /// "Input Port" parameter.
        /// </summary>
        public bool RfIsActive
        {
            get
            {
                // This is true for every input except BasebandIQ with hardware present.
                return _rfIsActive;
            }
        }

        /// <summary>
        /// Returns the conversion factor that converts from square of voltage to dBm for the active input
        /// Based on the values of key parameters like RFInputPort and BBIQ InputType (depending on input),
        /// stored in the IO Instance.
        /// </summary>
        /// <remarks>
        /// We don't know what other settings (like ADC frequency - which could affect ADC mismatch) might affect this
        /// calculation, so currently it is not cached.  We may need to cache this at a later time to improve performance.
        /// </remarks>
        public double GetVoltsSqToDbm()
        {
            // Nothing is cached. The factor is recomputed from the four shadows on every call, so
            // it follows the latest input port, RF port, BBIQ input and reference impedance.
            return IoUtilsCalcs.GetVoltsSqToDbmForInput( _inputPortValue, _rfInputPortValue,
                _bbiqInputValue, _bbiqRefImpedanceValue );
        }

        /// <summary>
        /// Returns the conversion factor that converts from square of voltage to dBm for the active input
        /// Based on the values of key parameters like RFInputPort and BBIQ InputType (depending on input),
        /// stored in the IO Instance.
        /// As a float, for use in CalcArithmeticFloat, etc.
        /// </summary>
        public float GetVoltsSqToDbmAsFloat()
        {
            // This uses the same four shadows as GetVoltsSqToDbm, only through the float variant.
            return IoUtilsCalcs.GetVoltsSqToDbmForInputAsFloat( _inputPortValue, _rfInputPortValue,
                _bbiqInputValue, _bbiqRefImpedanceValue );
        }

        /// <summary>
        /// Checks whether the currently selected input port requires impedance correction
        /// </summary>
        public bool RequiresImpedanceCorrection
        {
            get
            {
                // This is derived from the input port shadow on each read.
                return IoUtilsCalcs.GetInputRequiresImpedanceCorrection( _inputPortValue );
            }
        }

        /// <summary>
        /// Current value for Analog Output for BBIQ.
        /// Note value may be out of date!  See AnalogOutConflict for indication of this.
        /// </summary>
        public AnalogOutMode AnalogOut
        {
            get
            {
                // This only fetches parameter references when they are missing. It neither
                // refreshes the returned shadow nor creates an instance.
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _analogOutValue;
            }
            set
            {
                // DoReadOnlyException has an empty body, so an assigned value is discarded without
                // any error.
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for Analog Out Conflict
        /// </summary>
        public bool AnalogOutConflict
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _analogOutConflictValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Get and set for Aux Intermediate Freq
        /// Output property download
        /// </summary>
        public double AuxIFFreq
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _auxIFFreqValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for Combined IF Out
        /// </summary>
        public AuxIFOutMode AuxIFOut
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _combinedIFOutValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for Input Port DC Coupling
        /// </summary>
        public bool DCCoupled
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                // The coupling enum is turned into a bool by the base class helper. The enum value
                // itself stays in the shadow.
                return SAInputOutputPropertiesBase.ToBool(_dcCoupledValue);
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary> 
        /// Current value for External Reference Freq Lock Bw. 
        /// </summary>
        public ExtRefLockBwType ExternalReferenceFreqLockBW
        { 
            get
            { 
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
 
                return _externalReferenceFreqLockBWValue; 
            }
            set
            {
                DoReadOnlyException();
            }
        } 
        /// <summary> 
        /// Current value for External Reference Frequency. 
        /// </summary>
        public double ExternalReferenceFrequency
        { 
            get
            { 
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
 
                return _externalReferenceFrequencyValue; 
            }
            set
            {
                DoReadOnlyException();
            }
        } 
        /// <summary> 
        /// Current value for Frequency Reference Source. 
        /// </summary>
        public ReferenceOscillator FrequencyReferenceSource
        { 
            get
            { 
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
 
                return _frequencyReferenceSourceValue; 
            }
            set
            {
                DoReadOnlyException();
            }
        }
        /// <summary>
        /// Current value for RF Input Port.
        /// </summary>
        public RfInputPort RFInputPort
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _rfInputPortValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for RF Signal Input.
        /// </summary>
        public RFSignalInput RFSignalInput
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _rfSignalInputValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }
        
        /// <summary>
        /// Structure to track whether we have a system resource lock
        /// </summary>
        /// <remarks>
        /// This is a transient tracking parameter, which should not need to be uploaded or downloaded.
        /// </remarks>
        public Guid SystemResourcesLock
        {
            get
            {
                // The lock is read from the current application on every access; no shadow is
                // kept. Each missing link in the chain yields Guid.Empty.
                IApplicationContainer appCon = InstrumentServiceProvider.GetService<IApplicationContainer>();
                if (appCon == null)
                {
                    return Guid.Empty;
                }
                IApplication app = appCon.CurrentApplication as IApplication;
                if (app == null)
                {
                    return Guid.Empty;
                }
                if (app.DataDictionary == null)
                {
                    return Guid.Empty;
                }
                // Guid.Empty is also returned when the application has no ResourceLock entry.
                if (!app.DataDictionary.Contains("ResourceLock"))
                {
                    return Guid.Empty;
                }
                // The entry must hold a boxed Guid. Unboxing any other type throws
                // InvalidCastException.
                return (Guid)(app.DataDictionary["ResourceLock"]);
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for Trigger Out.
        /// </summary>
        public TrigOutMode Trigger1Out
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _trigger1OutValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for Trigger Out Polarity.
        /// </summary>
        public Slope Trigger1OutPolarity
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _trigger1OutPolarityValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for Trigger Out.
        /// </summary>
        public TrigOutMode Trigger2Out
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _trigger2OutValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for Trigger Out Polarity.
        /// </summary>
        public Slope Trigger2OutPolarity
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _trigger2OutPolarityValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for Trigger Out.
        /// </summary>
        public TrigOutMode Trigger3Out
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _trigger3OutValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for Trigger Out Polarity.
        /// </summary>
        public Slope Trigger3OutPolarity
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _trigger3OutPolarityValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for Trigger Out.
        /// </summary>
        public TrigOutMode Trigger4Out
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _trigger4OutValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for Trigger Out Polarity.
        /// </summary>
        public Slope Trigger4OutPolarity
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _trigger4OutPolarityValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// IOB Custom Output parameter
        /// </summary>
        public int IobCustomOutput
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _iobCustomOutputValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for PXI Analog Trigger Out.
        /// </summary>
        public TrigOutMode PxiAnaTriggerOut
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _pxiAnaTriggerOutValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for PXI Analog Trigger Out Polarity.
        /// </summary>
        public Slope PxiAnaTriggerOutPolarity
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _pxiAnaTriggerOutPolarityValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for PXI Analog Trigger Out Line.
        /// </summary>
        public int PxiAnaTriggerOutLine
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _pxiAnaTriggerOutLineValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for PXI Source Trigger Out.
        /// </summary>
        public TrigOutMode PxiSrcTriggerOut
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _pxiSrcTriggerOutValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for PXI Source Trigger Out Polarity.
        /// </summary>
        public Slope PxiSrcTriggerOutPolarity
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _pxiSrcTriggerOutPolarityValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for PXI Source Trigger Out Line.
        /// </summary>
        public int PxiSrcTriggerOutLine
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _pxiSrcTriggerOutLineValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for Use RF Preselector.
        /// </summary>
        public bool UseRFPreselector
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _useRFPreselectorValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Current value for Mixer Setup.
        /// </summary>
        public MixerSetup MixerSetup
        {
            get
            {
                // The mixer setup comes live from ExtMixUtil rather than from a shadow here, so it
                // needs no cache check.
                return ExtMixUtil.GetLatestMixerSetup();
            }
            set
            {
                DoReadOnlyException();
            }
        }
        /// <summary>
        /// Current value for mixer setup IF type used in extmix calculations
        /// </summary>
        public IFTypes MixerSetupIFType
        {
            get
            {
                // Also read live from ExtMixUtil on each access.
                return ExtMixUtil.LatestIFType;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary> 
        /// Current value for Use Multiport Adapter. 
        /// </summary>
        public bool UseMPAdapter
        { 
            get
            { 
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
 
                return _useMPAdapterValue; 
            }
            set
            {
                DoReadOnlyException();
            }
        } 
        /// <summary> 
        /// Current value for Multiport Adapter Input Port. 
        /// </summary>
        public MultiportAdapterInputPort MPAdapterInputPort
        { 
            get
            { 
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
 
                return _MPAdapterInputPortValue; 
            }
            set
            {
                DoReadOnlyException();
            }
        } 
        /// <summary> 
        /// Current value for Multiport Adapter Preamp. 
        /// </summary>
        public bool MPAdapterPreamp
        { 
            get
            { 
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
 
                return _MPAdapterPreampValue; 
            }
            set
            {
                DoReadOnlyException();
            }
        } 
 
        /// <summary>
        /// Current Diagnostic Service LO Control Mode
        /// </summary>
        public ServiceLoModeType ServiceLoMode
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }

                return _serviceLoModeValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns whether amplitude correction should be applied at all.
        /// Does not indicate which correction IDs are enabled.
        /// </summary>
        public bool AmpcorApplyCorrections
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _ampcorApplyCorrectionsValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns whether each of the 4 usable BINIO ports in an array is enabled.
        /// </summary>
        public bool[] AmpcorState
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                // The shadow array itself is returned, not a copy, so later handler writes show up
                // in it. A full refresh allocates a new array, however, and earlier holders keep
                // the old one.
                return _ampcorStateValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns the RF port corresponding to each of the 4 usable BINIO ports in an array.
        /// </summary>
        public RfCorrectionPort[] AmpcorRfPort
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                // The returned array is the live shadow. Elements rejected by the availability
                // check keep their previous values.
                return _ampcorRfPortValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns the RFIO Input device corresponding to correction index 1 for each of the 4 RF ports.
        /// </summary>
        public RfCorrectionRFIODevice[] AmpcorRFIO1Device
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _ampcorRFIO1DeviceValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns the RFIO Input device corresponding to correction indiex 2 for each of the 4 RF ports.
        /// </summary>
        public RfCorrectionRFIODevice[] AmpcorRFIO2Device
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _ampcorRFIO2DeviceValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns the RFIO Input device corresponding to correction index 3 for each of the 4 RF ports.
        /// </summary>
        public RfCorrectionRFIODevice[] AmpcorRFIO3Device
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _ampcorRFIO3DeviceValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns the RFIO Input device corresponding to correction index 4 for each of the 4 RF ports.
        /// </summary>
        public RfCorrectionRFIODevice[] AmpcorRFIO4Device
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _ampcorRFIO4DeviceValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns the RFIO Input device of the HD correction for each of the RF ports.
        /// </summary>
        public RfCorrectionRFIODevice[] AmpcorRFIOHDDevice
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _ampcorRFIOHDDeviceValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns the RFIO Input device of the FD correction for each of the RF ports.
        /// </summary>
        public RfCorrectionRFIODevice[] AmpcorRFIOFDDevice
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _ampcorRFIOFDDeviceValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns whether in each of the 4 individual corrections the 2x2 interpolation is logarithmic or linear.
        /// </summary>
        public EnumLogLin[] AmpcorFrequencyInterpolation
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _ampcorFrequencyInterpolationValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns a list of 4 arrays of the frequency points used in the 2x2 (x) corrections.
        /// </summary>
        public List<double[]> AmpcorX
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                // The live shadow list is returned. A caller holding it keeps the old list after a
                // full refresh replaces the field.
                return _ampcorXValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns a list of 4 arrays of the correction values used in the 2x2 (y) corrections.
        /// </summary>
        public List<double[]> AmpcorY
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                // As with AmpcorX, this is the live list, and after a full refresh callers must
                // fetch it again.
                return _ampcorYValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns whether amplitude correction should be applied at all to the Multiport Adapter.
        /// Does not indicate which correction IDs are enabled.
        /// </summary>
        public bool MPAdapterAmpcorApplyCorrections
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _MPAdapterAmpcorApplyCorrectionsValue;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns whether each of the 8 usable BINIO ports in an array is enabled in the Multiport Adapter.
        /// </summary>
        public bool[] MPAdapterAmpcorState
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _MPAdapterAmpcorStateValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns the RF port corresponding to each of the 8 usable BINIO ports in an array in the Multiport Adapter.
        /// </summary>
        public MPAdapterRfCorrectionPort[] MPAdapterAmpcorRfPort
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _MPAdapterAmpcorRfPortValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns the RFIO Input device corresponding to Multiport Adapter correction index 0 for each of the 8 RF ports.
        /// </summary>
        public RfCorrectionRFIODevice[] MPAdapterAmpcorRFIO0Device
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _MPAdapterAmpcorRFIO0DeviceValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns the RFIO Input device corresponding to Multiport Adapter correction index 1 for each of the 8 RF ports.
        /// </summary>
        public RfCorrectionRFIODevice[] MPAdapterAmpcorRFIO1Device
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _MPAdapterAmpcorRFIO1DeviceValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns the RFIO Input device corresponding to Multiport Adapter correction index 2 for each of the 8 RF ports.
        /// </summary>
        public RfCorrectionRFIODevice[] MPAdapterAmpcorRFIO2Device
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _MPAdapterAmpcorRFIO2DeviceValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns the RFIO Input device corresponding to Multiport Adapter correction index 3 for each of the 8 RF ports.
        /// </summary>
        public RfCorrectionRFIODevice[] MPAdapterAmpcorRFIO3Device
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _MPAdapterAmpcorRFIO3DeviceValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns the RFIO Input device corresponding to Multiport Adapter correction index 4 for each of the 8 RF ports.
        /// </summary>
        public RfCorrectionRFIODevice[] MPAdapterAmpcorRFIO4Device
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _MPAdapterAmpcorRFIO4DeviceValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns the RFIO Input device corresponding to Multiport Adapter correction index 5 for each of the 8 RF ports.
        /// </summary>
        public RfCorrectionRFIODevice[] MPAdapterAmpcorRFIO5Device
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _MPAdapterAmpcorRFIO5DeviceValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns the RFIO Input device corresponding to Multiport Adapter correction index 6 for each of the 8 RF ports.
        /// </summary>
        public RfCorrectionRFIODevice[] MPAdapterAmpcorRFIO6Device
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _MPAdapterAmpcorRFIO6DeviceValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns the RFIO Input device corresponding to Multiport Adapter correction index 7 for each of the 8 RF ports.
        /// </summary>
        public RfCorrectionRFIODevice[] MPAdapterAmpcorRFIO7Device
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _MPAdapterAmpcorRFIO7DeviceValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns whether in each of the 8 individual corrections the 2x2 interpolation is logarithmic or linear for the Multiport Adapter.
        /// </summary>
        public EnumLogLin[] MPAdapterAmpcorFrequencyInterpolation
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _MPAdapterAmpcorFrequencyInterpolationValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns a list of 8 arrays of the frequency points used in the 2x2 (x) corrections for the Multiport Adapter.
        /// </summary>
        public List<double[]> MPAdapterAmpcorX
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _MPAdapterAmpcorXValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Returns a list of 8 arrays of the correction values used in the 2x2 (y) corrections for the Multiport Adapter.
        /// </summary>
        public List<double[]> MPAdapterAmpcorY
        {
            get
            {
                if (!_systemParametersCached)
                {
                    CacheSystemParameters();
                }
                return _MPAdapterAmpcorYValues;
            }
            set
            {
                DoReadOnlyException();
            }
        }

        /// <summary>
        /// Setters of the read-only properties end here and are ignored.
        /// </summary>
        private void DoReadOnlyException()
        {
        }
        #endregion

        #region Public Properties for Dynamic ISABbiqInputPropertiesDownloader Members
        /// <summary>
        /// Returns whether the BBIQ hardware is active or not (Does not indicate whether test has strayed from BB Mode)
        /// </summary>
        public bool HasBbiqHw
        {
            get
            {
                // This reads the shadow without a cache check. It is false when the HwHasBBIQ
                // parameter is missing.
                return _hasBbiqHwValue;
            }
        }

        /// <summary>
        /// Accessor to the BBIQ signal input setting.
        /// </summary>
        public BbiqSignalInput BbiqSignalInput
        {
            get
            {
                return _bbiqInputValue;
            }
        }

        /// <summary>
        /// Accessor to the impedance mode used for I (hardware dependent).
        /// </summary>
        public BbiqInputImpedance InputImpedanceI
        {
            get
            {
                return _bbiqInputImpedanceIValue;
            }
        }

        /// <summary>
        /// Accessor to the impedance mode used for Q (hardware dependent).
        /// </summary>
        public BbiqInputImpedance InputImpedanceQ
        {
            get
            {
                return _bbiqInputImpedanceQValue;
            }
        }

        /// <summary>
        /// Accessor to the input configuration mode used for I.
        /// </summary>
        public BbiqInputConfig InputConfigI
        {
            get
            {
                return _bbiqInputConfigIValue;
            }
        }

        /// <summary>
        /// Accessor to the input configuration mode used for Q.
        /// </summary>
        public BbiqInputConfig InputConfigQ
        {
            get
            {
                return _bbiqInputConfigQValue;
            }
        }



        /// <summary>
        /// Accessor to the skew adjustment for I (hardware dependent).
        /// </summary>
        public double InputSkewI
        {
            get
            {
                return _bbiqInputSkewIValue;
            }
        }

        /// <summary>
        /// Accessor to the skew adjustment for Q (hardware dependent).
        /// </summary>
        public double InputSkewQ
        {
            get
            {
                return _bbiqInputSkewQValue;
            }
        }

        /// <summary>
        /// Accessor to the external amplibute gain adjustment value for I (usually set to zero, ignored by some hardware).
        /// </summary>
        public double ExtGainI
        {
            get
            {
                return _bbiqExtIGainDbValue;
            }
        }

        /// <summary>
        /// Accessor to the extenrnal amplibute gain adjustment value for Q (usually set to zero, ignored by some hardware).
        /// </summary>
        public double ExtGainQ
        {
            get
            {
                return _bbiqExtQGainDbValue;
            }
        }

        /// <summary>
        /// Accessor to the gain coupled mode.
        /// </summary>
        public bool ExtGainQCoupled
        {
            get
            {
                return _bbiqQgainCoupledValue;
            }
        }

        /// <summary>
        /// Accessor to the reference input impedance.
        /// </summary>
        public double BbiqReferenceImpedance
        {
            get
            {
                return _bbiqRefImpedanceValue;
            }
        }
        #endregion

        #region StaticResetBase overrides
        /// <summary>
        /// Property for derived class to define which function is to be used for static
        /// state reset.
        /// </summary>
        protected override StaticResetDelegate StaticStateResetMethod
        {
            get
            {
                // Reset is what the base class runs when static state is reset. It tears down the
                // singleton and all cached references.
                return new StaticResetDelegate(Reset);
            }
        }

        /// <summary>
        /// Original code always created new instance after last dispose, which
        /// triggers race condition with App "Change vs. Current" comparisons (bug 107263).
        /// </summary>
        protected override bool ResetOnLastDispose
        {
            get
            {
                // Returning false keeps the singleton alive after the last dispose. Only an
                // explicit static reset removes it.
                return false;
            }
        }

        /// <summary>
        /// Method called when singleton is "deleted" via Reset(bool fullReset), which should only be called from App and tests.
        /// </summary>
        private static void Reset()
        {
            // With no instance, nothing is cleared, not even _systemParametersCached.
            if (_theInstance == null)
            {
                return;
            }

            // Disposing first disconnects events, so the parameters stop calling into this
            // instance before their references are dropped.
            _theInstance.Dispose();
            // The next call to Instance or RegisterWithMAC builds a fresh instance and subscribes
            // again.
            _theInstance = null;

            // Clearing the flag makes the next creation fetch every parameter reference again
            // instead of reusing the dropped ones.
            _systemParametersCached = false;

            _inputPort = null;
            _hasBbiqHw = null;
            _analogOut = null;
            _analogOutConflict = null;
            _auxIFFreq = null;
            _combinedIFOut = null;
            _dcCoupled = null;
            _externalReferenceFreqLockBW = null;
            _externalReferenceFrequency = null;
            _frequencyReferenceSource = null;
            _rfInputPort = null;
            _rfSignalInput = null;
            _trigger1Out = null;
            _trigger1OutPolarity = null;
            _trigger2Out = null;
            _trigger2OutPolarity = null;
            _trigger3Out = null;
            _trigger3OutPolarity = null;
            _trigger4Out = null;
            _trigger4OutPolarity = null;
            _pxiAnaTriggerOut = null;
            _pxiAnaTriggerOutPolarity = null;
            _pxiAnaTriggerOutLine = null;
            _pxiSrcTriggerOut = null;
            _pxiSrcTriggerOutPolarity = null;
            _pxiSrcTriggerOutLine = null;
            _useRFPreselector = null;
            _iobCustomOutput = null;
            _ampcorApplyCorrections = null; 
            _ampcorState = null; 
            _ampcorRfPort = null; 
            _ampcorRFIO1Device = null; 
            _ampcorRFIO2Device = null; 
            _ampcorFrequencyInterpolation = null; 
            _ampcorX = null; 
            _ampcorY = null; 
            _MPAdapterAmpcorApplyCorrections = null; 
            _MPAdapterAmpcorState = null; 
            _MPAdapterAmpcorRfPort = null; 
            _MPAdapterAmpcorRFIO0Device = null; 
            _MPAdapterAmpcorRFIO1Device = null; 
            _MPAdapterAmpcorRFIO2Device = null; 
            _MPAdapterAmpcorRFIO3Device = null; 
            _MPAdapterAmpcorRFIO4Device = null; 
            _MPAdapterAmpcorRFIO5Device = null; 
            _MPAdapterAmpcorRFIO6Device = null; 
            _MPAdapterAmpcorRFIO7Device = null; 
            _MPAdapterAmpcorFrequencyInterpolation = null; 
            _MPAdapterAmpcorX = null; 
            _MPAdapterAmpcorY = null; 
            _useMPAdapter = null;
            _MPAdapterGPSOut = null;
            _MPAdapterInputPort = null;
            _MPAdapterOutputPort = null;
            _MPAdapterPreamp = null;

            _serviceLoMode = null;
            
            // BBIQ
            _bbiqInput = null;
            _bbiqInputImpedanceI = null;
            _bbiqInputImpedanceQ = null;
            _bbiqInputConfigI = null;
            _bbiqInputConfigQ = null;
            _bbiqInputSkewI = null;
            _bbiqInputSkewQ = null;
            _bbiqExtIGainDb= null;
            _bbiqExtQGainDb = null;
            _bbiqQgainCoupled = null;
            _bbiqRefImpedance = null;
        }

        #endregion // StaticResetBase overrides

#region Protected Members
        /// <summary>
        /// Called, with true, from StateManagers.IDispose,
        /// Dispose(false) can be called by the garbage collector.
        /// </summary>
        /// <param name="disposing">true if disposing, false if called by GC</param>
        protected override void Dispose(bool disposing)
        {
            // Events are disconnected only on an explicit dispose, not when the garbage collector
            // calls with false.
            if (disposing)
            {
                if (_eventManager != null)
                {
                    // Disconnecting here stops the parameters from invoking handlers on this
                    // disposed instance.
                    _eventManager.DisconnectClearEvents();
                }
            }

            // The base dispose runs after this class has released its subscriptions.
            base.Dispose(disposing);
        }
#endregion // Protected Members

        #region Private data fields
        /// <summary>
        /// Singleton instance of this class
        /// </summary>
        private static SystemInputOutputPropertiesMaster _theInstance;

        /// <summary>
        /// Use this field to keep track of whether this class has cached the current system parameters 
        /// </summary>
        protected static bool _systemParametersCached = false;

        #region Private Read-Only DataWrappers
        /// <summary>
        /// The parameter references are static, so they are shared across instances and outlive an
        /// instance until Reset. The shadow values below are per-instance fields.
        /// </summary>
        private static IEnumParameter<SignalInput> _inputPort;
        private static IBooleanParameter _hasBbiqHw;
        private static IEnumParameter<AnalogOutMode> _analogOut;
        private static IBooleanParameter _analogOutConflict;
        private static IFrequencyParameter _auxIFFreq;
        private static IEnumParameter<AuxIFOutMode> _combinedIFOut;
        private static IEnumParameter<InputCoupling> _dcCoupled;
        private static IEnumParameter<ExtRefLockBwType> _externalReferenceFreqLockBW;
        private static IFrequencyParameter _externalReferenceFrequency;
        private static IEnumParameter<ReferenceOscillator> _frequencyReferenceSource;
        private static IEnumParameter<RfInputPort> _rfInputPort;
        private static IEnumParameter<RFSignalInput> _rfSignalInput;
        private static IEnumParameter<TrigOutMode> _trigger1Out;
        private static IEnumParameter<Slope> _trigger1OutPolarity;
        private static IEnumParameter<TrigOutMode> _trigger2Out;
        private static IEnumParameter<Slope> _trigger2OutPolarity;
        private static IEnumParameter<TrigOutMode> _trigger3Out;
        private static IEnumParameter<Slope> _trigger3OutPolarity;
        private static IEnumParameter<TrigOutMode> _trigger4Out;
        private static IEnumParameter<Slope> _trigger4OutPolarity;
        private static IEnumParameter<TrigOutMode> _pxiAnaTriggerOut;
        private static IEnumParameter<Slope> _pxiAnaTriggerOutPolarity;
        private static IIntParameter       _pxiAnaTriggerOutLine;
        private static IEnumParameter<TrigOutMode> _pxiSrcTriggerOut;
        private static IEnumParameter<Slope> _pxiSrcTriggerOutPolarity;
        private static IIntParameter       _pxiSrcTriggerOutLine;
        private static IBooleanParameter   _useRFPreselector;
        private static IIntParameter  _iobCustomOutput;
        private static IBooleanParameter _ampcorApplyCorrections; 
        private static IBooleanParameterArray _ampcorState; 
        private static IEnumParameterArray<RfCorrectionPort> _ampcorRfPort; 
        private static IEnumParameterArray<RfCorrectionRFIODevice> _ampcorRFIO1Device; 
        private static IEnumParameterArray<RfCorrectionRFIODevice> _ampcorRFIO2Device; 
        private static IEnumParameterArray<RfCorrectionRFIODevice> _ampcorRFIO3Device; 
        private static IEnumParameterArray<RfCorrectionRFIODevice> _ampcorRFIO4Device; 
        private static IEnumParameterArray<RfCorrectionRFIODevice> _ampcorRFIOHDDevice; 
        private static IEnumParameterArray<RfCorrectionRFIODevice> _ampcorRFIOFDDevice; 
        private static IEnumParameterArray<EnumLogLin> _ampcorFrequencyInterpolation;        
        private static IListParameterArray _ampcorX; 
        private static IListParameterArray _ampcorY; 
        private static IBooleanParameter _MPAdapterAmpcorApplyCorrections; 
        private static IBooleanParameterArray _MPAdapterAmpcorState; 
        private static IEnumParameterArray<MPAdapterRfCorrectionPort> _MPAdapterAmpcorRfPort; 
        private static IEnumParameterArray<RfCorrectionRFIODevice> _MPAdapterAmpcorRFIO0Device; 
        private static IEnumParameterArray<RfCorrectionRFIODevice> _MPAdapterAmpcorRFIO1Device; 
        private static IEnumParameterArray<RfCorrectionRFIODevice> _MPAdapterAmpcorRFIO2Device; 
        private static IEnumParameterArray<RfCorrectionRFIODevice> _MPAdapterAmpcorRFIO3Device; 
        private static IEnumParameterArray<RfCorrectionRFIODevice> _MPAdapterAmpcorRFIO4Device; 
        private static IEnumParameterArray<RfCorrectionRFIODevice> _MPAdapterAmpcorRFIO5Device; 
        private static IEnumParameterArray<RfCorrectionRFIODevice> _MPAdapterAmpcorRFIO6Device; 
        private static IEnumParameterArray<RfCorrectionRFIODevice> _MPAdapterAmpcorRFIO7Device; 
        private static IEnumParameterArray<EnumLogLin> _MPAdapterAmpcorFrequencyInterpolation;        
        private static IListParameterArray _MPAdapterAmpcorX; 
        private static IListParameterArray _MPAdapterAmpcorY; 
        private static IBooleanParameter _useMPAdapter;
        private static IBooleanParameter _MPAdapterGPSOut;
        private static IEnumParameter<MultiportAdapterInputPort> _MPAdapterInputPort;
        private static IIntParameter  _MPAdapterOutputPort;
        private static IBooleanParameter _MPAdapterPreamp;

        private static IEnumParameter<ServiceLoModeType> _serviceLoMode;
        #endregion

        #region BBIQ Private Read-Only Data Wrappers 
        private static IEnumParameter<BbiqSignalInput> _bbiqInput;
        private static IEnumParameter<BbiqInputImpedance> _bbiqInputImpedanceI;
        private static IEnumParameter<BbiqInputImpedance> _bbiqInputImpedanceQ;
        private static IEnumParameter<BbiqInputConfig> _bbiqInputConfigI;
        private static IEnumParameter<BbiqInputConfig> _bbiqInputConfigQ;
        private static ITimeParameter _bbiqInputSkewI;
        private static ITimeParameter _bbiqInputSkewQ;
        private static IRelativeAmplitudeParameter _bbiqExtIGainDb;
        private static IRelativeAmplitudeParameter _bbiqExtQGainDb;
        private static IBooleanParameter _bbiqQgainCoupled;
        private static IImpedanceParameter _bbiqRefImpedance;
        #endregion
        #endregion

        #region Backing fields for read-only properties
        /// <summary>
        /// Backing field for input port item
        /// </summary>
        private SignalInput _inputPortValue;
        /// <summary>
        /// Backing field for when a BBIQ HW card is present.
        /// </summary>
        private bool _hasBbiqHwValue;
        /// <summary>
        /// Backing field for analog out item
        /// </summary>
        private AnalogOutMode _analogOutValue;
        /// <summary>
        /// Backing field for analog out conflict item
        /// </summary>
        private bool _analogOutConflictValue;
        /// <summary>
        /// Backing field for aux IF freq item
        /// </summary>
        private double _auxIFFreqValue;
        /// <summary>
        /// Backing field for combined IF out item
        /// </summary>
        private AuxIFOutMode _combinedIFOutValue;
        /// <summary>
        /// Backing field for DC Coupled item
        /// </summary>
        private InputCoupling _dcCoupledValue;
        /// <summary>
        /// Backing field for External Reference Freq Lock BW. 
        /// </summary>
        private ExtRefLockBwType _externalReferenceFreqLockBWValue;
        /// <summary>
        /// Backing field for External Reference Frequency. 
        /// </summary>
        private double _externalReferenceFrequencyValue;
        /// <summary>
        /// Backing field for Frequency Reference Source. 
        /// </summary>
        private ReferenceOscillator _frequencyReferenceSourceValue;
        /// <summary>
        /// Backing field for RF Input Port item
        /// </summary>
        private RfInputPort _rfInputPortValue;
        /// <summary>
        /// Backing field for RF Signal Input item
        /// </summary>
        private RFSignalInput _rfSignalInputValue;
        /// <summary>
        /// Backing field for Trigger Out item
        /// </summary>
        private TrigOutMode _trigger1OutValue;

        /// <summary>
        /// Backing field for Trigger Out Polarity item
        /// </summary>
        private Slope _trigger1OutPolarityValue;
        /// <summary>
        /// Backing field for Trigger Out item
        /// </summary>
        private TrigOutMode _trigger2OutValue;

        /// <summary>
        /// Backing field for Trigger Out Polarity item
        /// </summary>
        private Slope _trigger2OutPolarityValue;
        /// <summary>
        /// Backing field for Trigger Out item
        /// </summary>
        private TrigOutMode _trigger3OutValue;

        /// <summary>
        /// Backing field for Trigger Out Polarity item
        /// </summary>
        private Slope _trigger3OutPolarityValue;
        /// <summary>
        /// Backing field for Trigger Out item
        /// </summary>
        private TrigOutMode _trigger4OutValue;

        /// <summary>
        /// Backing field for Trigger Out Polarity item
        /// </summary>
        private Slope _trigger4OutPolarityValue;
        /// <summary>
        /// These are written only by their handlers and are read without further conversion by the
        /// matching getters.
        /// </summary>
        private TrigOutMode _pxiAnaTriggerOutValue;        
        private Slope _pxiAnaTriggerOutPolarityValue;       
        private int    _pxiAnaTriggerOutLineValue;          
        private TrigOutMode _pxiSrcTriggerOutValue;        
        private Slope _pxiSrcTriggerOutPolarityValue;       
        private int    _pxiSrcTriggerOutLineValue;          
        private bool   _useRFPreselectorValue;  

        /// <summary>
        /// Backing field for IOB Custom Output item
        /// </summary>
        private int _iobCustomOutputValue;

        private bool _ampcorApplyCorrectionsValue; 
        /// <summary>
        /// These stay null until UpdateAllShadowCopies allocates them. A handler running earlier
        /// would fail and be caught by its own catch block.
        /// </summary>
        private bool[] _ampcorStateValues; 
        private RfCorrectionPort[] _ampcorRfPortValues; 
        private RfCorrectionRFIODevice[] _ampcorRFIO1DeviceValues; 
        private RfCorrectionRFIODevice[] _ampcorRFIO2DeviceValues; 
        private RfCorrectionRFIODevice[] _ampcorRFIO3DeviceValues; 
        private RfCorrectionRFIODevice[] _ampcorRFIO4DeviceValues; 
        private RfCorrectionRFIODevice[] _ampcorRFIOHDDeviceValues; 
        private RfCorrectionRFIODevice[] _ampcorRFIOFDDeviceValues; 
        private EnumLogLin[] _ampcorFrequencyInterpolationValues; 
        /// <summary>
        /// The list grows by index inside the handlers, padding with empty arrays, rather than
        /// being sized from the parameter array.
        /// </summary>
        private List<double[]> _ampcorXValues; 
        private List<double[]> _ampcorYValues; 
        private bool _MPAdapterAmpcorApplyCorrectionsValue; 
        private bool[] _MPAdapterAmpcorStateValues; 
        private MPAdapterRfCorrectionPort[] _MPAdapterAmpcorRfPortValues; 
        private RfCorrectionRFIODevice[] _MPAdapterAmpcorRFIO0DeviceValues; 
        private RfCorrectionRFIODevice[] _MPAdapterAmpcorRFIO1DeviceValues; 
        private RfCorrectionRFIODevice[] _MPAdapterAmpcorRFIO2DeviceValues; 
        private RfCorrectionRFIODevice[] _MPAdapterAmpcorRFIO3DeviceValues; 
        private RfCorrectionRFIODevice[] _MPAdapterAmpcorRFIO4DeviceValues; 
        private RfCorrectionRFIODevice[] _MPAdapterAmpcorRFIO5DeviceValues; 
        private RfCorrectionRFIODevice[] _MPAdapterAmpcorRFIO6DeviceValues; 
        private RfCorrectionRFIODevice[] _MPAdapterAmpcorRFIO7DeviceValues; 
        private EnumLogLin[] _MPAdapterAmpcorFrequencyInterpolationValues; 
        private List<double[]> _MPAdapterAmpcorXValues; 
        private List<double[]> _MPAdapterAmpcorYValues; 
        /// <summary>
        /// These are filled by the refresh at creation and then by the matching handlers.
        /// </summary>
        private bool _useMPAdapterValue;
        private MultiportAdapterInputPort _MPAdapterInputPortValue;
        private bool _MPAdapterPreampValue;
        private ServiceLoModeType _serviceLoModeValue;

        /// <summary>
        /// Define whether we are in Baseband instead of RF/microwave mode.  Only valid when HardwareHasBBIQ == true.
        /// Or is always false.
        /// </summary>
        private bool _bbIsActive;
        /// <summary>
        /// True if the current mode is ready for RF/Microwave signals (not BBIQ)
        /// Note default State should have this set.
        /// Only changed in response to new Input Port (or new INST because of HwSwitch).
        /// </summary>
        private bool _rfIsActive;

        #region BBIQ Backing fields for read-only properties
        /// <summary>
        /// Backing field for the BBIQ input value.
        /// </summary>
        private BbiqSignalInput _bbiqInputValue;
        /// <summary>
        /// Backing field for the BBIQ input impedance for I.
        /// </summary>
        private BbiqInputImpedance _bbiqInputImpedanceIValue;
        /// <summary>
        /// Backing field for the BBIQ input impedance for Q.
        /// </summary>
        private BbiqInputImpedance _bbiqInputImpedanceQValue;
        /// <summary>
        /// Backing field for the BBIQ input config value for I.
        /// </summary>
        private BbiqInputConfig _bbiqInputConfigIValue;
        /// <summary>
        /// Backing field for the BBIQ input config value for Q.
        /// </summary>
        private BbiqInputConfig _bbiqInputConfigQValue;
        /// <summary>
        /// Backing field for the BBIQ input skew for I.
        /// </summary>
        private double _bbiqInputSkewIValue;
        /// <summary>
        /// Backing field for the BBIQ input skew for Q.
        /// </summary>
        private double _bbiqInputSkewQValue;
        /// <summary>
        /// Backing field for the BBIQ input external gain for I.
        /// </summary>
        private double _bbiqExtIGainDbValue;
        /// <summary>
        /// Backing field for the BBIQ input external gain for Q.
        /// </summary>
        private double _bbiqExtQGainDbValue;
        /// <summary>
        /// Backing field for the BBIQ input gain coupled flag.
        /// </summary>
        private bool _bbiqQgainCoupledValue;
        /// <summary>
        /// Backing field for the BBIQ reference impedance.
        /// </summary>
        private double _bbiqRefImpedanceValue;
        #endregion

        #endregion //Private Members
    }
}
