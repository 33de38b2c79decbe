// Stand-ins for the instrument host's services, registered with InstrumentServiceProvider: the message service
// (error queue, advisories, status bits), the system data service, the system application, the application container and its events,
// the physics status and request factories and the SCPI server's settings.
using System;
using System.Collections;
using System.Collections.Generic;

using Agilent.SA.Types;
using Common.DR;
using Keysight.Ccl.Api;
using Keysight.SA.Data;

namespace Agilent.SA.InstInterfaces
{
    /// <summary>Posts errors and messages; keeps the state of every status bit it is told to set or clear.</summary>
    public interface IMessageService
    {
        void PostErrorMsg(ScpiStatusNumber number, string message);
        void PostWarningMsg(ScpiStatusNumber number, string message);
        void PostAdvisoryMsg(string message);
        void ClearMsgLine();
        void SetStatusBit(StatusBit bit);
        void SetStatusBit(StatusBit bit, string customMessage);
        void ClearStatusBit(StatusBit bit);
    }

    public class MessageService : IMessageService
    {
        private readonly List<string> _advisories = new List<string>();
        private readonly Dictionary<StatusBit, string> _setBits = new Dictionary<StatusBit, string>();

        /// <summary>Raised with the SCPI error number and text of each posted error or warning.</summary>
        public event Action<int, string> ErrorPosted;

        /// <summary>The advisory messages posted, oldest first.</summary>
        public IList<string> Advisories
        {
            get { return _advisories; }
        }

        public void PostErrorMsg(ScpiStatusNumber number, string message)
        {
            if (ErrorPosted != null)
            {
                ErrorPosted((int)number, message);
            }
        }

        public void PostWarningMsg(ScpiStatusNumber number, string message)
        {
            PostErrorMsg(number, message);
        }

        public void PostAdvisoryMsg(string message)
        {
            lock (_advisories)
            {
                _advisories.Add(message);
            }
        }

        public void ClearMsgLine()
        {
        }

        public void SetStatusBit(StatusBit bit)
        {
            SetStatusBit(bit, null);
        }

        /// <summary>Sets the register bit; an alias sets its base bit, with the alias's message.</summary>
        public void SetStatusBit(StatusBit bit, string customMessage)
        {
            lock (_setBits)
            {
                _setBits[bit.BaseStatusBit] = customMessage ?? bit.AliasMsg;
            }
        }

        /// <summary>Clears the register bit; an alias clears its base bit.</summary>
        public void ClearStatusBit(StatusBit bit)
        {
            lock (_setBits)
            {
                _setBits.Remove(bit.BaseStatusBit);
            }
        }

        /// <summary>True while the register bit of the bit (the base bit of an alias) is set.</summary>
        public bool IsStatusBitSet(StatusBit bit)
        {
            lock (_setBits)
            {
                return _setBits.ContainsKey(bit.BaseStatusBit);
            }
        }
    }

    /// <summary>The host's container of the loaded applications.</summary>
    public interface IApplicationContainer
    {
        object CurrentApplication { get; }
        object GetApplication(string name);
        void Advise(IApplicationContainerEvents sink, ContainerEventType type);
    }

    public enum ContainerEventType
    {
        ApplicationLoaded,
        PreApplicationSwitched,
        PostApplicationSwitched,
        ApplicationRemoved,
    }

    /// <summary>Told by the application container when an application is loaded or becomes the current one.</summary>
    public interface IApplicationContainerEvents
    {
        void OnApplicationLoaded(object sender, ContainerEventArgs args);
        void PreApplicationSwitched(object sender, ContainerEventArgs args);
        void PostApplicationSwitched(object sender, ContainerEventArgs args);
        void OnApplicationRemoved(object sender, ContainerEventArgs args);
    }

    public class ContainerEventArgs : EventArgs
    {
        public IApplicationInfo m_applicationInfo;

        public ContainerEventArgs(IApplicationInfo applicationInfo)
        {
            m_applicationInfo = applicationInfo;
        }
    }

    public class ApplicationContainer : IApplicationContainer
    {
        private readonly Dictionary<string, object> _applications = new Dictionary<string, object>();
        private readonly List<KeyValuePair<IApplicationContainerEvents, ContainerEventType>> _sinks =
            new List<KeyValuePair<IApplicationContainerEvents, ContainerEventType>>();
        private readonly HashSet<object> _loaded = new HashSet<object>();
        private object _currentApplication;

        /// <summary>
        /// Setting it to another application tells the advised sinks before and after the switch; an application
        /// is loaded when it first becomes the current one.
        /// </summary>
        public object CurrentApplication
        {
            get { return _currentApplication; }
            set
            {
                if (value == _currentApplication)
                {
                    return;
                }
                Notify(ContainerEventType.PreApplicationSwitched, value);
                _currentApplication = value;
                bool loaded = !_loaded.Add(value);
                Notify(loaded ? ContainerEventType.PostApplicationSwitched : ContainerEventType.ApplicationLoaded, value);
            }
        }

        public void Add(string name, object application)
        {
            _applications[name] = application;
        }

        public void Advise(IApplicationContainerEvents sink, ContainerEventType type)
        {
            _sinks.Add(new KeyValuePair<IApplicationContainerEvents, ContainerEventType>(sink, type));
        }

        private void Notify(ContainerEventType type, object application)
        {
            Agilent.SA.Application.IApplication app = application as Agilent.SA.Application.IApplication;
            ContainerEventArgs args = new ContainerEventArgs(app == null ? null : app.ApplicationInfo);
            foreach (KeyValuePair<IApplicationContainerEvents, ContainerEventType> sink in _sinks.ToArray())
            {
                if (sink.Value != type)
                {
                    continue;
                }
                switch (type)
                {
                    case ContainerEventType.ApplicationLoaded: sink.Key.OnApplicationLoaded(this, args); break;
                    case ContainerEventType.PreApplicationSwitched: sink.Key.PreApplicationSwitched(this, args); break;
                    case ContainerEventType.PostApplicationSwitched: sink.Key.PostApplicationSwitched(this, args); break;
                }
            }
        }

        public object GetApplication(string name)
        {
            object application;
            return _applications.TryGetValue(name, out application) ? application : null;
        }

        /// <summary>The applications added.</summary>
        public IEnumerable<object> Applications
        {
            get { return _applications.Values; }
        }
    }

    public class SystemDataService : ISystemDataService
    {
        public SystemDataService(IDataDictionary dictionary)
        {
            DataDictionary = dictionary;
        }

        public IDataDictionary DataDictionary { get; private set; }

        public Keysight.SA.Data.IParameter this[string key]
        {
            get { return DataDictionary[key] as Keysight.SA.Data.IParameter; }
        }
    }

    /// <summary>
    /// The system application: owns the system dictionary and the resolver of the system's rules, and keeps the
    /// step and knob providers the system's numeric parameters have when it is created, to preset them later.
    /// </summary>
    public class SystemApplication : ISystemApplication
    {
        /// <summary>The product family whose attributes the hardware table lists.</summary>
        public string ProductFamily { get; private set; }

        private readonly List<Action> _presetProviders = new List<Action>();

        public SystemApplication(IDataDictionary dictionary)
        {
            DataDictionary = dictionary;
            ProductFamily = "X-Series";
            Resolver = new DependencyResolver();
            foreach (DictionaryEntry entry in dictionary)
            {
                INumericParameter numeric = entry.Value as INumericParameter;
                INumericParameterArray array = entry.Value as INumericParameterArray;
                if (numeric != null)
                {
                    StepRPGProviderInfo providers = new StepRPGProviderInfo(numeric);
                    _presetProviders.Add(() => providers.RecallStepRPGProvider(numeric));
                }
                else if (array != null)
                {
                    StepRPGProviderInfo providers = new StepRPGProviderInfo(array);
                    _presetProviders.Add(() => providers.RecallStepRPGProvider(array));
                }
            }
        }

        public IDataDictionary DataDictionary { get; private set; }

        public DependencyResolver Resolver { get; private set; }

        /// <summary>Defers the resolves of the system's rules and of every application's (a preset or recall is under way).</summary>
        public void DependencyDeferResolve()
        {
            Resolver.DeferResolve();
            ApplicationContainer container = InstrumentServiceProvider.GetService<IApplicationContainer>() as ApplicationContainer;
            if (container != null)
            {
                foreach (object application in container.Applications)
                {
                    ((Agilent.SA.Application.IApplication)application).DependencyDeferResolve();
                }
            }
        }

        public void DependencyResolve(DependencyResolveType type)
        {
            Resolver.Resolve(type);
        }

        public void PresetStepRPGProviders()
        {
            foreach (Action preset in _presetProviders)
            {
                preset();
            }
        }
    }
}

namespace Agilent.SA.InstInterfaces
{
    using Agilent.SAPhysics;

    /// <summary>The physics of this machine: a simulation, there being no measurement hardware.</summary>
    public class PhysicsStatusProvider : IPhysicsStatusProvider
    {
        public PhysicsStatusProvider()
        {
            IsSimulatedServer = true;
        }

        public bool IsSimulatedServer { get; set; }

        /// <summary>How often a status update was asked for.</summary>
        public int ProcessDataCalls { get; private set; }

        public void ProcessData()
        {
            ProcessDataCalls++;
        }
    }

    public class PhysicsRequestFactories : IPhysicsRequestFactories
    {
        private readonly PhysicsRequestFactory _factory = new PhysicsRequestFactory();

        /// <param name="externalSources">The external sources connected, as PhysicsRequestFactory.AddSources reads them.</param>
        public PhysicsRequestFactories(string externalSources)
        {
            _factory.AddSources(externalSources);
        }

        public object SAPhysicsRequestFactory
        {
            get { return _factory; }
        }
    }

    /// <summary>Keeps the SCPI server's settings.</summary>
    public class ScpiServer : IScpiServer, IScpiInfo
    {
        public bool InstrumentLockScpiFilterEnabled { get; set; }

        public bool DisableGpib { get; set; }
    }
}
