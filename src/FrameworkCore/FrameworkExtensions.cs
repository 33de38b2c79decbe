/*
 * Guards a connect and a disconnect action so each runs only on a real state change. Connect acts
 * only when disconnected and Disconnect only when connected, both under one lock. Disposal
 * performs a final disconnect and then turns every call into a no-op.
 */
using System;


namespace FrameworkCore
{
    public class SingleEventConnectionManager : Agilent.SA.Instrument.Shared.DisposableBase
    {
        private object _stateLock = new object();
        private bool _disposed;

        private Action OnConnect;
        private Action OnDisconnect;

        public SingleEventConnectionManager(Action onConnect, Action onDisconnect)
        {
            Agilent.SA.Utils.AssertUtil.DebugAssert("Connect action must not be null", onConnect != null);
            Agilent.SA.Utils.AssertUtil.DebugAssert("Disconnect action must not be null", onDisconnect != null);

            OnConnect = onConnect;
            OnDisconnect = onDisconnect;

            IsConnected = false;
        }

        public bool IsConnected { get; private set; }

        public void Connect()
        {
            lock (_stateLock)
            {
                if (_disposed)
                    return;

                if (IsConnected)
                    return;

                // The flag is set before the action runs, so an exception from OnConnect leaves
                // the manager reporting connected.
                IsConnected = true;
                OnConnect();
            }
        }

        public void Disconnect()
        {
            lock (_stateLock)
            {
                if (_disposed)
                    return;

                if (!IsConnected)
                    return;

                IsConnected = false;
                OnDisconnect();
            }
        }

        /// <summary>
        /// Disconnect takes the lock already held here; C# locks are reentrant, so this succeeds.
        /// _disposed is set only afterwards, so the final disconnect action still runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (_stateLock)
                {
                    if (!_disposed)
                    {
                        Disconnect();
                        _disposed = true;
                        OnConnect = null;
                        OnDisconnect = null;
                    }
                }
            }
            base.Dispose(disposing);
        }
    }
}
