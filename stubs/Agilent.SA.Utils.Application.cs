// Stand-in for the parts of the instrument's utility library (Agilent.SA.Utils) that the SA application uses:
// binding handlers to events by name, code timers, stack and list dumps, configuration facts.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Linq;
using System.Threading;

using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Agilent.SA.Utils
{
    /// <summary>Binds handlers to the .NET events of target objects by event name, and unbinds them.</summary>
    public class EventBindingManager
    {
        private readonly List<EventBindingInfo> _infoList = new List<EventBindingInfo>();

        public class EventBindingInfo
        {
            public EventBindingInfo(object target, Delegate callback, string eventName)
            {
                Target = target;
                Callback = callback;
                EventName = eventName;
            }

            public object Target { get; private set; }
            public Delegate Callback { get; private set; }
            public string EventName { get; private set; }

            internal bool IsBound { get; set; }

            internal bool SameAs(EventBindingInfo other)
            {
                return ReferenceEquals(Target, other.Target) && EventName == other.EventName && Equals(Callback, other.Callback);
            }

            internal void Bind()
            {
                if (!IsBound)
                {
                    Event.AddEventHandler(Target, Callback);
                    IsBound = true;
                }
            }

            internal void Unbind()
            {
                if (IsBound)
                {
                    Event.RemoveEventHandler(Target, Callback);
                    IsBound = false;
                }
            }

            private EventInfo Event
            {
                get
                {
                    EventInfo info = FindEvent(Target.GetType(), EventName);
                    if (info == null)
                    {
                        throw new ArgumentException(Target.GetType().Name + " has no event " + EventName);
                    }
                    return info;
                }
            }

            private static EventInfo FindEvent(Type type, string name)
            {
                EventInfo info = type.GetEvent(name);
                if (info != null)
                {
                    return info;
                }
                foreach (Type face in type.GetInterfaces())
                {
                    info = face.GetEvent(name);
                    if (info != null)
                    {
                        return info;
                    }
                }
                return null;
            }
        }

        /// <summary>The live list of bindings.</summary>
        public List<EventBindingInfo> InfoList
        {
            get { return _infoList; }
        }

        public void Add(EventBindingInfo info, bool bindNow)
        {
            _infoList.Add(info);
            if (bindNow)
            {
                info.Bind();
            }
        }

        public void Remove(object target, string eventName)
        {
            RemoveWhere(i => ReferenceEquals(i.Target, target) && i.EventName == eventName);
        }

        public void Remove(EventBindingInfo info)
        {
            RemoveWhere(i => i.SameAs(info));
        }

        private void RemoveWhere(Predicate<EventBindingInfo> match)
        {
            foreach (EventBindingInfo info in _infoList.FindAll(match))
            {
                info.Unbind();
                _infoList.Remove(info);
            }
        }

        public void Bind()
        {
            _infoList.ForEach(i => i.Bind());
        }

        public void Unbind()
        {
            _infoList.ForEach(i => i.Unbind());
        }
    }

    /// <summary>Code timers: the host's timer service writes named start/stop marks to the trace.</summary>
    public static class CodeTimer
    {
        public class Timer
        {
            private readonly Stopwatch _watch = Stopwatch.StartNew();

            public void Start(string mark)
            {
                Trace.WriteLine(string.Format("{0,8} ms start {1}", _watch.ElapsedMilliseconds, mark), "CodeTimer");
            }

            public void Stop(string mark)
            {
                Trace.WriteLine(string.Format("{0,8} ms stop {1}", _watch.ElapsedMilliseconds, mark), "CodeTimer");
            }
        }
    }

    public static class StackUtil
    {
        /// <summary>The stack of another thread cannot be read here; the thread is named instead.</summary>
        public static string GetThreadStackTrace(Thread thread)
        {
            return "thread " + thread.ManagedThreadId + " (" + thread.Name + "): stack not available";
        }
    }

    public static class ListValueUtil
    {
        /// <summary>One line per list parameter of the dictionary: its key and length.</summary>
        public static List<string> ListValueDump(Type owner, IDataDictionary dictionary)
        {
            List<string> lines = new List<string>();
            foreach (System.Collections.DictionaryEntry entry in dictionary)
            {
                IListParameter list = entry.Value as IListParameter;
                if (list != null && list.Value != null)
                {
                    lines.Add(owner.Name + "." + entry.Key + ": " + list.Value.Length);
                }
            }
            return lines;
        }
    }

    public static partial class XsaConfigUtil
    {
        /// <summary>The program runs as a standalone instrument application.</summary>
        public static bool IsStandalone
        {
            get { return true; }
        }
    }

    public static partial class IoUtils
    {
        /// <summary>External mixing needs its licence.</summary>
        public static bool ExtMixerIsLicensed
        {
            get { return LicenseUtil.IsFeatureLicensed("ExtMixer"); }
        }
    }
}

namespace Agilent.SA.Utils
{
    using Agilent.Physics;
    using Agilent.SA.Types;
    using Agilent.SAPhysics.ExternalMixing;

    /// <summary>Conversions of the input/output settings: volts squared to dBm, impedance correction.</summary>
    public static class IoUtilsCalcs
    {
        /// <summary>The dB to add to 10·log10(V²) to get dBm: 10·log10(1000 / R) for the input's impedance R.</summary>
        public static double GetVoltsSqToDbmForInput(SignalInput input, RfInputPort rfPort, BbiqSignalInput bbiqInput, double bbiqRefImpedance)
        {
            double impedance = input == SignalInput.BasebandIQ ? bbiqRefImpedance
                : rfPort == RfInputPort.Rf2 ? IoUtils.RF2_Impedance : 50.0;
            return 10.0 * Math.Log10(1000.0 / impedance);
        }

        public static float GetVoltsSqToDbmForInputAsFloat(SignalInput input, RfInputPort rfPort, BbiqSignalInput bbiqInput, double bbiqRefImpedance)
        {
            return (float)GetVoltsSqToDbmForInput(input, rfPort, bbiqInput, bbiqRefImpedance);
        }

        /// <summary>Baseband I/Q inputs are corrected for their reference impedance.</summary>
        public static bool GetInputRequiresImpedanceCorrection(SignalInput input)
        {
            return input == SignalInput.BasebandIQ;
        }
    }

    public static partial class ExtMixUtil
    {
        /// <summary>The mixer setup of the settings: its IF type.</summary>
        public static MixerSetup GetLatestMixerSetup()
        {
            return new MixerSetup(LatestIFType);
        }

        /// <summary>The system setting "ExtMixIFType".</summary>
        public static IFTypes LatestIFType
        {
            get { return IoUtils.SystemData.SafeGetValue<IFTypes>("ExtMixIFType"); }
        }
    }
}

namespace Agilent.SA.Utils
{
    /// <summary>Statistics over a range of a trace; "Mag" versions read I/Q pairs and work on their magnitudes.</summary>
    public static class MathUtilities
    {
        public static double Max(double[] data, int start, int length)
        {
            return Range(data, start, length).Max();
        }

        public static double Min(double[] data, int start, int length)
        {
            return Range(data, start, length).Min();
        }

        public static double Mean(double[] data, int start, int length)
        {
            return Range(data, start, length).Average();
        }

        public static double MagMax(double[] iq, int start, int length)
        {
            return Magnitudes(iq, start, length).Max();
        }

        public static double MagMin(double[] iq, int start, int length)
        {
            return Magnitudes(iq, start, length).Min();
        }

        public static double MagMean(double[] iq, int start, int length)
        {
            return Magnitudes(iq, start, length).Average();
        }

        /// <summary>The root of the mean square.</summary>
        public static double Rms(double[] data, bool isComplex, int start, int length)
        {
            IEnumerable<double> values = isComplex ? Magnitudes(data, start, length) : Range(data, start, length);
            return Math.Sqrt(values.Average(v => v * v));
        }

        /// <summary>The standard deviation (of the magnitudes for I/Q data).</summary>
        public static double SDevMag(double[] data, bool isComplex, int start, int length)
        {
            double[] values = (isComplex ? Magnitudes(data, start, length) : Range(data, start, length)).ToArray();
            double mean = values.Average();
            return Math.Sqrt(values.Average(v => (v - mean) * (v - mean)));
        }

        /// <summary>The mean of dB values taken in power: 10·log10 of the mean of 10^(x/10).</summary>
        public static double DBMean(double[] data, int start, int length)
        {
            return 10.0 * Math.Log10(Range(data, start, length).Average(v => Math.Pow(10.0, v / 10.0)));
        }

        /// <summary>The phases (radians) of count I/Q pairs from pair start.</summary>
        public static double[] CreatePhaseVec(double[] iq, int start, int count)
        {
            double[] phases = new double[count];
            for (int i = 0; i < count; i++)
            {
                phases[i] = Math.Atan2(iq[2 * (start + i) + 1], iq[2 * (start + i)]);
            }
            return phases;
        }

        /// <summary>Removes the 2π jumps between neighbouring phases.</summary>
        public static void unwrapVec(ref double[] phases)
        {
            double shift = 0;
            for (int i = 1; i < phases.Length; i++)
            {
                double step = phases[i] + shift - phases[i - 1];
                shift -= 2 * Math.PI * Math.Round(step / (2 * Math.PI));
                phases[i] += shift;
            }
        }

        /// <summary>The straight line through the values (against their index) by least squares.</summary>
        public static void leastSqMethod(double[] values, out double slope, out double offset)
        {
            int n = values.Length;
            double meanX = (n - 1) / 2.0;
            double meanY = values.Average();
            double sxy = 0;
            double sxx = 0;
            for (int i = 0; i < n; i++)
            {
                sxy += (i - meanX) * (values[i] - meanY);
                sxx += (i - meanX) * (i - meanX);
            }
            slope = sxx == 0 ? 0 : sxy / sxx;
            offset = meanY - slope * meanX;
        }

        /// <summary>The mean phase of the range, less delta.</summary>
        public static double averagePhase(double[] phases, int start, int length, double delta)
        {
            return Range(phases, start, length).Average() - delta;
        }

        private static IEnumerable<double> Range(double[] data, int start, int length)
        {
            return data.Skip(start).Take(length);
        }

        private static IEnumerable<double> Magnitudes(double[] iq, int start, int length)
        {
            for (int i = start; i < start + length; i++)
            {
                yield return Math.Sqrt(iq[2 * i] * iq[2 * i] + iq[2 * i + 1] * iq[2 * i + 1]);
            }
        }
    }

    public static partial class EnumUtils
    {
        /// <summary>The SCPI name of an enum member ([ScpiName], else its name) in upper case.</summary>
        public static string GetScpiName(Enum value, object context)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            return (field == null ? value.ToString() : Keysight.Ccl.Api.UI.ScpiText.ScpiNameOf(field)).ToUpperInvariant();
        }
    }

    public static partial class IoUtils
    {
        /// <summary>The dB to add to 10·log10(V²) to get dBm for the current input.</summary>
        public static double GetVoltsSqToDbmForInput()
        {
            return IoUtilsCalcs.GetVoltsSqToDbmForInput(SystemData.SafeGetValue<Agilent.SA.Types.SignalInput>("Input Port"),
                SystemData.SafeGetValue<Agilent.SA.Types.RfInputPort>("RF Input Port"),
                SystemData.SafeGetValue<Agilent.SA.Types.BbiqSignalInput>("BBIQ SignalInput"),
                SystemData.SafeGetValue<double>("BBIQ RefImpedance"));
        }
    }
}

namespace Agilent.SA
{
    /// <summary>The dictionary keys of the firmware's shared parameters.</summary>
    public static class Names
    {
        public const string RadioStandard = "Radio Standard";
        public const string BluetoothPacketType = "Bluetooth Packet Type";
        public const string Is97d98dBandClass = "Is97d98dBandClass";
        public const string EmcStandard = "EMC Standard";
    }
}

namespace Agilent.SA.Utils
{
    public static partial class LicenseUtil
    {
        /// <summary>Not a licence: an instrument without the secure-disk option may write its disk.</summary>
        public static bool IsDiskAccessAllowed
        {
            get { return true; }
        }
    }
}
