/*
 * Limits the center frequency to a band chosen by the maximum frequency that the platform database
 * records for the current RF input port, and keeps the last center frequency seen in each band;
 * all of this happens only when IoUtils.IsIfioAsRfio is true. Three companion classes copy Center
 * Frequency into IfValidCenterFrequency, RfLowValidCenterFrequency or
 * RfHighLowValidCenterFrequency when their own condition holds. The restrict class then sets the
 * band limits with SafeSetFreqMinMaxValue and restores the stored value for that band. When a
 * source frequency is supplied and the license check fails, the center frequency can follow that
 * source instead.
 */
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Keysight.SA.Data;
using System.Collections;

namespace Agilent.SA.Measurements
{
    using Common = global::Common;
    /// <summary>
    /// Restrict the range of CF
    /// </summary>
    public class CenterFreqBoundary
    {
        /// <summary>
        /// Band limits in the units of the frequency parameters: high RF 55e9 to 69e9, low RF 25e9
        /// to 29e9, IF 2e9 to 18e9. The RF band bottoms also act as thresholds on the port's
        /// maximum frequency in the Adjust methods below.
        /// </summary>
        public const double HighRfTopBoundary = 6.9E+10;
        public const double HighRfBottomBoundary = 5.5E+10;
        public const double LowRfTopBoundary = 29E+9;
        public const double LowRfBottomBoundary = 25E+9;
        public const double IfTopBoundary = 18E+9;
        public const double IfBottomBoundary = 2E+9;

        /// <summary>
        /// Safely set CF range.
        /// </summary>
        public static void SafeSetFreqMinMaxValue(IDoubleParameter param, double minVal, double maxVal)
        {
            // 'raw' set throws if it outside of native instrument ranage
            // but here if we do a straight set we might throw if, e.g., we grow the topfreq past
            // the gaurantee bottom
            if (maxVal < minVal)
            {
                // An inverted request collapses to a single point at minVal; for example, min 10
                // and max 5 becomes 10 to 10.
                maxVal = minVal;
            }
            //this is a trick, set min value first
            if (param.MinValue > maxVal)
            {
                // Example moving down: the current range is 55e9 to 69e9 and the new one is 2e9 to
                // 18e9. The current min 55e9 exceeds 18e9, so min goes to 2e9 first (2e9 to 69e9)
                // and then max goes to 18e9; setting max first would put it below the old min.
                param.MinValue = minVal;
                param.MaxValue = maxVal;
            }
            else
            {
                // Example moving up: the current range is 2e9 to 18e9 and the new one is 55e9 to
                // 69e9. Max goes to 69e9 first, then min goes to 55e9, so min never passes max.
                param.MaxValue = maxVal;
                param.MinValue = minVal;
            }
        }
    }

    public class CenterFrequencyRestrictDepInfo : Common.DR.DataObjDepInfo
    {
        public CenterFrequencyRestrictDepInfo(IDataDictionary data,System.Type[] superiors=null)
            : base(data.SafeGet<IFrequencyParameter>("Center Frequency"),data,superiors)
        {
            _centerFrequency = data.SafeGet<IFrequencyParameter>("Center Frequency");
            _rfInputPort = data.SafeGet<IEnumParameter>("RF Input Port");
            _pdb = data.SafeGet<Hashtable>("PlatformDatabase");
            _rfOutputPort = data.SafeGet<IEnumParameter>("RF Output Port");
        }

        /// <summary>
        /// Adds a source frequency that the center frequency may follow; without it, the license
        /// check in Adjust is skipped.
        /// </summary>
        public CenterFrequencyRestrictDepInfo(IDataDictionary data, IFrequencyParameter soureFreq, System.Type[] superiors = null)
            :this(data,superiors)
        {
            _sourceFreqency = soureFreq;
        }

        public override void Adjust()
        {
            base.Adjust();
            if (IoUtils.IsIfioAsRfio)
            {
                IFrequencyParameter ifs = _data.SafeGet<IFrequencyParameter>("IfValidCenterFrequency");
                IFrequencyParameter rfls = _data.SafeGet<IFrequencyParameter>("RfLowValidCenterFrequency");
                IFrequencyParameter rfhs = _data.SafeGet<IFrequencyParameter>("RfHighLowValidCenterFrequency");
                
                string key = IoUtils.ConvertInputPortValueToMaxFreqPdbKey((RfInputPort)_rfInputPort.Value);
                // Ports with no maximum-frequency key leave both the limits and the value
                // unchanged.
                if (key == null)
                {
                    return;
                }
                // The entry must exist and hold a boxed double for this cast. Example: 50e9 is not
                // above 55e9 but is above 25e9, so the low RF band 25e9 to 29e9 is chosen and the
                // stored low-band value is restored.
                double val = (double)_pdb[key];
                if (val > CenterFreqBoundary.HighRfBottomBoundary)
                {
                    CenterFreqBoundary.SafeSetFreqMinMaxValue(_centerFrequency, CenterFreqBoundary.HighRfBottomBoundary, CenterFreqBoundary.HighRfTopBoundary);
                    _centerFrequency.Value = rfhs.Value;
                }
                else if (val > CenterFreqBoundary.LowRfBottomBoundary)
                {
                    CenterFreqBoundary.SafeSetFreqMinMaxValue(_centerFrequency, CenterFreqBoundary.LowRfBottomBoundary, CenterFreqBoundary.LowRfTopBoundary);
                    _centerFrequency.Value = rfls.Value;
                }
                else
                {
                    CenterFreqBoundary.SafeSetFreqMinMaxValue(_centerFrequency, CenterFreqBoundary.IfBottomBoundary, CenterFreqBoundary.IfTopBoundary);
                    // Any port whose maximum is 25e9 or less falls into the IF band.
                    _centerFrequency.Value = ifs.Value;
                }
                // Runs after the band value is restored, so a copied source frequency overrides
                // it; this happens only when neither the input nor the output port is Rf1, Rf2 or
                // N6851_XO1.
                if (!LicenseUtil.IsInputOutputDifFreqSupport && _sourceFreqency != null)
                {
                    if ((RfInputPort)_rfInputPort.Value != RfInputPort.Rf1
                        && (RfInputPort)_rfInputPort.Value != RfInputPort.Rf2
                        && (RfInputPort)_rfInputPort.Value != RfInputPort.N6851_XO1
                        && (RfOutputPort)_rfOutputPort.Value != RfOutputPort.Rf1
                        && (RfOutputPort)_rfOutputPort.Value != RfOutputPort.Rf2
                        && (RfOutputPort)_rfOutputPort.Value != RfOutputPort.N6851_XO1)
                    {
                        _centerFrequency.Value = _sourceFreqency.Value;
                    }
                }
            }
        }
        
        private IFrequencyParameter _centerFrequency;
        private IEnumParameter _rfInputPort;
        private Hashtable _pdb;
        private IEnumParameter _rfOutputPort;
        private IFrequencyParameter _sourceFreqency;
    }

    public class IfVaildCenterFrequencyDepInfo : Common.DR.DataObjDepInfo
    {
        public IfVaildCenterFrequencyDepInfo(IDataDictionary data,System.Type[] superiors=null)
            : base(data.SafeGet<IFrequencyParameter>("IfValidCenterFrequency"),data,superiors)
        {
            _centerFrequency = data.SafeGet<IFrequencyParameter>("Center Frequency");
            _rfInputPort = data.SafeGet<IEnumParameter>("RF Input Port");
            _ifLastValidCf = data.SafeGet<IFrequencyParameter>("IfValidCenterFrequency");
        }

        public override void Adjust()
        {
            base.Adjust();
            if (IoUtils.IsIfioAsRfio)
            {
                // The IF slot is fed from the input port alone, Rf1 or Rf2, without consulting the
                // platform database.
                if ((RfInputPort)_rfInputPort.Value == RfInputPort.Rf1 || (RfInputPort)_rfInputPort.Value == RfInputPort.Rf2)
                {
                    _ifLastValidCf.Value = _centerFrequency.Value;
                }
            }
        }

        private IFrequencyParameter _centerFrequency;
        private IEnumParameter _rfInputPort;
        private IFrequencyParameter _ifLastValidCf;
    }

    public class RfLowVaildCenterFrequencyDepInfo: Common.DR.DataObjDepInfo
    {
        public RfLowVaildCenterFrequencyDepInfo(IDataDictionary data,System.Type[] superiors=null)
            : base(data.SafeGet<IFrequencyParameter>("RfLowValidCenterFrequency"),data,superiors)
        {
            _centerFrequency = data.SafeGet<IFrequencyParameter>("Center Frequency");
            _rfInputPort = data.SafeGet<IEnumParameter>("RF Input Port");
            _rfLastLowValidCf = data.SafeGet<IFrequencyParameter>("RfLowValidCenterFrequency");
            _pdb = data.SafeGet<Hashtable>("PlatformDatabase");
        }

        public override void Adjust()
        {
            base.Adjust();
            if (IoUtils.IsIfioAsRfio)
            {
                string key = null;
                    key = IoUtils.ConvertInputPortValueToMaxFreqPdbKey((RfInputPort)_rfInputPort.Value);
                    if (key == null)
                    {
                        return;
                    }
                    // Records when the port maximum lies strictly between 18e9 and 55e9, for
                    // example 26.5e9; a maximum of exactly 55e9 is recorded by neither RF class.
                    if ((double)_pdb[key] < CenterFreqBoundary.HighRfBottomBoundary
                        && (double)_pdb[key] > CenterFreqBoundary.IfTopBoundary)
                    {
                        _rfLastLowValidCf.Value = _centerFrequency.Value;
                    }
            }
        }
        private IFrequencyParameter _centerFrequency;
        private IEnumParameter _rfInputPort;
        private IFrequencyParameter _rfLastLowValidCf;
        private Hashtable _pdb;
    }

    public class RfHighVaildCenterFrequencyDepInfo: Common.DR.DataObjDepInfo
    {
        public RfHighVaildCenterFrequencyDepInfo(IDataDictionary data,System.Type[] superiors=null)
            : base(data.SafeGet<IFrequencyParameter>("RfHighLowValidCenterFrequency"),data,superiors)
        {
            _centerFrequency = data.SafeGet<IFrequencyParameter>("Center Frequency");
            _rfInputPort = data.SafeGet<IEnumParameter>("RF Input Port");
            _rfLastHighValidCf = data.SafeGet<IFrequencyParameter>("RfHighLowValidCenterFrequency");
            _pdb = data.SafeGet<Hashtable>("PlatformDatabase");
        }

        public override void Adjust()
        {
            base.Adjust();
            string key = null;
            if (IoUtils.IsIfioAsRfio)
            {
                                key = IoUtils.ConvertInputPortValueToMaxFreqPdbKey((RfInputPort)_rfInputPort.Value);
                if (key == null)
                {
                    return;
                }
                // Uses the same strict threshold as the restrict class's high band, so the high
                // slot is updated exactly when that band would be chosen.
                if ((double)_pdb[key] > CenterFreqBoundary.HighRfBottomBoundary)
                {
                    _rfLastHighValidCf.Value = _centerFrequency.Value;
                }
            }
        }
        private IFrequencyParameter _centerFrequency;
        private IEnumParameter _rfInputPort;
        private IFrequencyParameter _rfLastHighValidCf;
        private Hashtable _pdb;
    }
}
