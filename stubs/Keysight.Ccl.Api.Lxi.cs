// Stands in for the Keysight CCL LXI mDNS service (namespace Keysight.Ccl.Api.Lxi). There is no mDNS
// responder here: no other device can claim the name, so the resolved service name is the desired one,
// and the resolved host name is this machine's.
using System;
using System.Net;

namespace Keysight.Ccl.Api.Lxi
{
    /// <summary>
    /// The instrument's mDNS settings. One instance at a time: Instance makes it, Dispose ends it, and the
    /// next Instance makes a new one.
    /// </summary>
    public sealed class MdnsMediator : IDisposable
    {
        private static readonly object InstanceLock = new object();
        private static MdnsMediator _instance;

        private MdnsMediator()
        {
            DesiredServiceName = Dns.GetHostName();
            MdnsEnabled = true;
        }

        public static MdnsMediator Instance
        {
            get
            {
                lock (InstanceLock)
                {
                    if (_instance == null)
                    {
                        _instance = new MdnsMediator();
                    }
                    return _instance;
                }
            }
        }

        /// <summary>The service name asked for; it starts as this machine's host name.</summary>
        public string DesiredServiceName { get; set; }

        public string ResolvedServiceName
        {
            get { return DesiredServiceName; }
        }

        public string ResolvedHostName
        {
            get { return Dns.GetHostName(); }
        }

        /// <summary>Whether mDNS is on; LXI devices start with it on.</summary>
        public bool MdnsEnabled { get; set; }

        public void Dispose()
        {
            lock (InstanceLock)
            {
                if (_instance == this)
                {
                    _instance = null;
                }
            }
        }
    }
}
