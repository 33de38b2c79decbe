// Stand-in for the instrument's shared library (Agilent.SA.Instrument.Shared): the base of disposable objects.
using System;

namespace Agilent.SA.Instrument.Shared
{
    /// <summary>Dispose() calls Dispose(true) once; derived classes release their resources there.</summary>
    public abstract class DisposableBase : IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}

namespace Agilent.SA.Instrument.Shared
{
    /// <summary>A disposable object that may be handed across application domains.</summary>
    public abstract class DisposableMarshalByRefBase : MarshalByRefObject, IDisposable
    {
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>The acquisition buffers: whether a client buffers remote acquisitions itself.</summary>
    public static class AcqBufferBase
    {
        public static bool EnableClientSideBuffering { get; set; }
    }

    public enum XFamilyMarket
    {
        HasMainframe,
    }

    /// <summary>The product families and their attributes, read from the hardware table.</summary>
    public static class ProductNames
    {
        public static bool ProductFamilyHasAttribute(string productFamily, XFamilyMarket attribute)
        {
            Agilent.SA.InstInterfaces.ISystemDataService system =
                Agilent.SA.InstInterfaces.InstrumentServiceProvider.GetService<Agilent.SA.InstInterfaces.ISystemDataService>();
            System.Collections.Hashtable platform = system == null ? null : system.DataDictionary.SafeGet<System.Collections.Hashtable>("PlatformDatabase");
            return Agilent.SA.Types.ExtensionMethods.SafeGet<bool>(platform, attribute.ToString());
        }
    }
}
