/*
 * Owns a private boolean flag that it sets to true when a change to amplitude corrections should
 * restart the measurement; AmpCorrAbortAndRestartDepInfo lists this type as its superior. Adjust
 * does nothing while the multiport adapter is in use. Edits to correction data, interpolation, RF
 * port or RFIO devices set the flag only if corrections are applied globally and at least one
 * correction is on. Other instigators, or none, set it without that condition.
 */
using System;
using Agilent.SA.Types;
using Common.DR;
using Keysight.SA.Data;
using Agilent.SA.InstInterfaces;


namespace Agilent.SA.Measurements
{
    public class CorrectionRestartDepInfo : DataObjDepInfo
    {
        public CorrectionRestartDepInfo(IDataDictionary dict)
            : base(new BooleanParameter(), m_superiors)
        {
          
            // Data-touched events are connected so that writes to the watched parameters reach
            // this node.
            ConnectDataTouchedEvent();

            _dict = dict;
            _mpAdapterUsed = dict["Multiport Adapter Used"] as IBooleanParameter;
            _ampcorOnMeasLocal = _externalObj as IBooleanParameter;
           
            _correctionStates = dict["AmpcorState"] as IBooleanParameterArray;
            _allCorrections = dict["AmpcorApplyCorrections"] as IBooleanParameter;
            _ampcorY = dict["AmpcorY"] as IListParameterArray;
            _ampcorX = dict["AmpcorX"] as IListParameterArray;
            _freqInterpolation = dict["AmpcorFrequencyInterpolation"] as IEnumParameterArray;
            _ampcorRfPort = dict["AmpcorRfPort"] as IEnumParameterArray<RfCorrectionPort>;
            _ampcorRfio1Device = dict["AmpcorRFIO1Device"] as IEnumParameterArray<RfCorrectionRFIODevice>;
            _ampcorRfio2Device = dict["AmpcorRFIO2Device"] as IEnumParameterArray<RfCorrectionRFIODevice>;
            _ampcorRfio3Device = dict["AmpcorRFIO3Device"] as IEnumParameterArray<RfCorrectionRFIODevice>;
            _ampcorRfio4Device = dict["AmpcorRFIO4Device"] as IEnumParameterArray<RfCorrectionRFIODevice>;
            _ampcorRfioHdDevice = dict["AmpcorRFIOHDDevice"] as IEnumParameterArray<RfCorrectionRFIODevice>;
            _ampcorRfioFdDevice = dict["AmpcorRFIOFDDevice"] as IEnumParameterArray<RfCorrectionRFIODevice>;
        }

        public override void Adjust()
        {

            // Returning before base.Adjust means no base processing happens either while the
            // adapter is in use.
            if (_mpAdapterUsed.Value == true)
                return;
            
            base.Adjust();
            var inUse = false;
            // Example: with apply-all on and states [false, true, false], the loop finds true at
            // index 1 and stops. With apply-all off, inUse stays false whatever the states are.
            if (_allCorrections.Value)
            {
                for (int i = 0; i < _correctionStates.Size; i++)
                {
                    if (_correctionStates[i].Value)
                    {
                        inUse = true;
                        break;
                    }
                }
            }

            // With no instigator, the name check is skipped and the flag is set at the end.
            if (_dependencyResolver.Instigator != null)
            {
                if (_dependencyResolver.Instigator.Name.Equals("AmpcorY") ||
                    _dependencyResolver.Instigator.Name.Equals("AmpcorX") ||
                    _dependencyResolver.Instigator.Name.Equals("AmpcorFrequencyInterpolation") ||
                    _dependencyResolver.Instigator.Name.Equals("AmpcorRfPort") ||
                    _dependencyResolver.Instigator.Name.Equals("AmpcorRFIO1Device") ||
                    _dependencyResolver.Instigator.Name.Equals("AmpcorRFIO2Device") ||
                    _dependencyResolver.Instigator.Name.Equals("AmpcorRFIO3Device") ||
                    _dependencyResolver.Instigator.Name.Equals("AmpcorRFIO4Device") ||
                    _dependencyResolver.Instigator.Name.Equals("AmpcorRFIOHDDevice") ||
                    _dependencyResolver.Instigator.Name.Equals("AmpcorRFIOFDDevice"))
                {
                    // Editing data, the port or a device of a correction has no effect unless some
                    // correction is active; for example, changing X values while every state is
                    // off leaves the flag untouched.
                    if (!inUse) 
                        return;
                    _ampcorOnMeasLocal.Value = true;
                    return;
                }
            }

            // Reached for instigators not in the list above, such as AmpcorApplyCorrections or
            // AmpcorState, and when there is no instigator.
            _ampcorOnMeasLocal.Value = true;
        }

        
        private IBooleanParameter _mpAdapterUsed;
        private IBooleanParameterArray _correctionStates;
        private IBooleanParameter _allCorrections;
        private IBooleanParameter _ampcorOnMeasLocal;
        private IListParameterArray _ampcorY;
        private IListParameterArray _ampcorX;
        private IEnumParameterArray _freqInterpolation;
        private IEnumParameterArray<RfCorrectionPort> _ampcorRfPort;
        private IEnumParameterArray<RfCorrectionRFIODevice> _ampcorRfio1Device;
        private IEnumParameterArray<RfCorrectionRFIODevice> _ampcorRfio2Device;
        private IEnumParameterArray<RfCorrectionRFIODevice> _ampcorRfio3Device;
        private IEnumParameterArray<RfCorrectionRFIODevice> _ampcorRfio4Device;
        private IEnumParameterArray<RfCorrectionRFIODevice> _ampcorRfioHdDevice;
        private IEnumParameterArray<RfCorrectionRFIODevice> _ampcorRfioFdDevice;
        private IDataDictionary _dict;

        
        /// <summary>
        /// Names of the parameters and dependency nodes whose changes run Adjust.
        /// </summary>
        private static string[] m_superiors = 
            {
                "AmpcorApplyCorrections",
                "AmpcorState", 
                "AmpcorY", 
                "AmpcorX", 
                "AmpcorFrequencyInterpolation",
                "AmpcorRfPortDepInfo",
                "AmpcorRFIO1Device",
                "AmpcorRFIO2Device",
                "AmpcorRFIO3Device",
                "AmpcorRFIO4Device",
                "AmpcorRFIOHDDevice",
                "AmpcorRFIOFDDevice"
            }; 
    }
}
