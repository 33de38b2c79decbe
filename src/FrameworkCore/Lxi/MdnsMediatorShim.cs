/*
 * Lazily caches the library's shared mDNS mediator behind a lock and lets callers dispose it.
 * After Dispose, the next Instance read fetches the library instance again.
 */
namespace FrameworkCore.Lxi
{
    public static class MdnsMediatorShim
    {
        private static object _stateLock = new object();
        private static Keysight.Ccl.Api.Lxi.MdnsMediator _instance = null;

        public static Keysight.Ccl.Api.Lxi.MdnsMediator Instance
        {
            get
            {
                lock (_stateLock)
                {
                    if (_instance == null)
                    {
                        _instance = Keysight.Ccl.Api.Lxi.MdnsMediator.Instance;
                    }
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Clears the cache under the lock but disposes outside it. Exceptions from disposal are
        /// swallowed.
        /// </summary>
        public static void Dispose()
        {
            Keysight.Ccl.Api.Lxi.MdnsMediator temp = null;
            lock (_stateLock)
            {
                temp = _instance;
                _instance = null;
            }

            if (temp != null)
            {
                try
                {
                    temp.Dispose();
                }
                catch
                {
                }
            }
        }
    }
}
