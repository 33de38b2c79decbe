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
