// Stand-in for the instrument's measurement application core (Agilent.SA.MAC): the base of singletons whose
// static state is reset when the applications restart, the proxies through which I/O panels read the current
// system input/output properties, and the MAC diagnostics switch.
using System;
using System.Diagnostics;

using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;

namespace Agilent.SA.MAC
{
    /// <summary>
    /// A disposable singleton whose static state can be reset: the reset method of the derived class is registered
    /// with the host's static-reset registry.
    /// </summary>
    public abstract class StaticResetBase : IDisposable
    {
        protected StaticResetBase(string name)
        {
            StaticResetHandler.Register(GetType(), StaticStateResetMethod);
        }

        protected abstract StaticResetDelegate StaticStateResetMethod { get; }

        /// <summary>Whether the static state is reset when the last user disposes of it.</summary>
        protected virtual bool ResetOnLastDispose
        {
            get { return true; }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing && ResetOnLastDispose)
            {
                StaticStateResetMethod();
            }
        }
    }

    /// <summary>The current system input/output settings, as I/O panels read them.</summary>
    public interface ISAInputOutputProperties
    {
    }

    /// <summary>The signal input that is active.</summary>
    public interface IActiveSignalInput
    {
    }

    /// <summary>The baseband I/Q input settings.</summary>
    public interface IBbiqInputProperties
    {
    }

    public static class SAInputOutputCurrentProxy
    {
        public static ISAInputOutputProperties SystemCurrentPropertyValues { get; set; }
    }

    public static class ActiveSignalInputCurrentProxy
    {
        public static IActiveSignalInput SystemCurrentPropertyValues { get; set; }
    }

    public static class BbiqInputCurrentProxy
    {
        public static IBbiqInputProperties SystemCurrentPropertyValues { get; set; }
    }

    public static class SAInputOutputPropertiesBase
    {
        /// <summary>True for DC coupling.</summary>
        public static bool ToBool(InputCoupling coupling)
        {
            return coupling == InputCoupling.DC;
        }
    }

    /// <summary>The MAC's diagnostic trace switch.</summary>
    public static class Diagnostics
    {
        private static readonly TraceSwitch _traceSwitch = new TraceSwitch("MAC", "Measurement application core");

        public static TraceSwitch TraceSwitch
        {
            get { return _traceSwitch; }
        }
    }
}
