// Stand-in for the instrument's physics layer (Agilent.SAPhysics): the system resource locks, the physics
// request factory and its compatible-sources request, which looks for external sources on the instrument's
// buses. This machine has no VISA buses: the sources "connected" are the ones a setting names (platform "External Sources").
using System;
using System.Collections.Generic;

using Agilent.SA.InstInterfaces;

namespace Agilent.SA.InstInterfaces
{
    /// <summary>Takes and gives back the instrument-wide hardware resources a measurement needs.</summary>
    public interface IPhysicsResourceLockProvider
    {
        bool AcquireSystemResourceLocks(List<Enum> resources, bool wait);
        bool ReleaseFromSystemResourceLocks(List<Enum> resources, bool wait);
        void ReleaseAllSystemResourceLocks();
    }
}

namespace Agilent.SAPhysics
{
    /// <summary>Keeps the resources held; a resource is held once however often it is acquired.</summary>
    public class PhysicsResourceLockProvider : IPhysicsResourceLockProvider
    {
        private readonly HashSet<Enum> _held = new HashSet<Enum>();

        public bool IsHeld(Enum resource)
        {
            lock (_held)
            {
                return _held.Contains(resource);
            }
        }

        public bool AcquireSystemResourceLocks(List<Enum> resources, bool wait)
        {
            lock (_held)
            {
                foreach (Enum resource in resources)
                {
                    _held.Add(resource);
                }
            }
            return true;
        }

        public void ReleaseAllSystemResourceLocks()
        {
            lock (_held)
            {
                ReleaseFromSystemResourceLocks(new List<Enum>(_held), false);
            }
        }

        public bool ReleaseFromSystemResourceLocks(List<Enum> resources, bool wait)
        {
            lock (_held)
            {
                foreach (Enum resource in resources)
                {
                    _held.Remove(resource);
                }
            }
            return true;
        }
    }

    /// <summary>Builds physics requests by name.</summary>
    public class PhysicsRequestFactory
    {
        private readonly List<CompatibleSources.CompatibleSource> _connectedSources = new List<CompatibleSources.CompatibleSource>();

        /// <summary>Adds the sources a setting names: "manufacturer,model,serial number,VISA address,type" entries separated by ';'.</summary>
        public void AddSources(string setting)
        {
            foreach (string entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] f = entry.Split(',');
                _connectedSources.Add(new CompatibleSources.CompatibleSource(f[0].Trim(), f[1].Trim(), f[2].Trim(), f[3].Trim(), f[4].Trim()));
            }
        }

        public object ConstructRequest(string name)
        {
            if (name == "CompatibleSources")
            {
                return new CompatibleSources.CompatibleSourcesRequest(_connectedSources);
            }
            throw new ArgumentException("Unknown physics request: " + name, "name");
        }
    }
}

namespace Agilent.SAPhysics.ResourceLock
{
    public enum ResourcesToAcquireEnum
    {
        AUX_IF_RESOURCE,
        ImageProtect,
    }
}

namespace Agilent.SAPhysics.CompatibleSources
{
    using System.Linq;

    /// <summary>An external source found on one of the instrument's buses.</summary>
    public class CompatibleSource
    {
        public CompatibleSource(string manufacturer, string model, string serialNumber, string visaAddress, string sourceType)
        {
            Manufacturer = manufacturer;
            Model = model;
            SerialNumber = serialNumber;
            VisaAddress = visaAddress;
            SourceType = sourceType;
        }

        public string Manufacturer { get; private set; }
        public string Model { get; private set; }
        public string SerialNumber { get; private set; }
        public string VisaAddress { get; private set; }
        public string SourceType { get; private set; }
    }

    public enum CompatibleSourcesRequestType
    {
        All,
        AllGpib,
        AllTcpIp,
        AllUsb,
        AllVxi11,
        FromVisaAddress,
    }

    public class CompleteEventArgs : EventArgs
    {
        public CompleteEventArgs(CompatibleSource[] sources)
        {
            CompatibleSources = sources;
        }

        public CompatibleSource[] CompatibleSources { get; private set; }
    }

    public delegate void CompleteEventHandler(object sender, CompleteEventArgs args);

    /// <summary>Looks for the connected sources on one bus, or at one VISA address, and reports them on Complete.</summary>
    public class CompatibleSourcesRequest
    {
        private readonly IEnumerable<CompatibleSource> _connected;

        public CompatibleSourcesRequest(IEnumerable<CompatibleSource> connected)
        {
            _connected = connected;
        }

        public event CompleteEventHandler Complete;

        public CompatibleSourcesRequestType RequestType { get; set; }
        public string VisaAddress { get; set; }

        public void Process(bool wait)
        {
            CompatibleSource[] found = _connected.Where(Matches).ToArray();
            CompleteEventHandler complete = Complete;
            if (complete != null)
            {
                complete(this, new CompleteEventArgs(found));
            }
        }

        private bool Matches(CompatibleSource source)
        {
            string address = source.VisaAddress ?? string.Empty;
            switch (RequestType)
            {
                case CompatibleSourcesRequestType.AllGpib: return address.StartsWith("GPIB", StringComparison.OrdinalIgnoreCase);
                case CompatibleSourcesRequestType.AllTcpIp: return address.StartsWith("TCPIP", StringComparison.OrdinalIgnoreCase);
                case CompatibleSourcesRequestType.AllUsb: return address.StartsWith("USB", StringComparison.OrdinalIgnoreCase);
                case CompatibleSourcesRequestType.AllVxi11: return address.StartsWith("ILB", StringComparison.OrdinalIgnoreCase);
                case CompatibleSourcesRequestType.FromVisaAddress: return string.Equals(address, VisaAddress, StringComparison.OrdinalIgnoreCase);
                default: return true;
            }
        }
    }
}

namespace Agilent.SAPhysics.ExternalMixing
{
    /// <summary>An external-mixer setup handed to the physics: its IF type.</summary>
    public class MixerSetup
    {
        public MixerSetup(Agilent.Physics.IFTypes ifType)
        {
            IFType = ifType;
        }

        public Agilent.Physics.IFTypes IFType { get; private set; }
    }
}
