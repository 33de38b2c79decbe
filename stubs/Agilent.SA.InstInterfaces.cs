// Stand-in for the instrument host's service interfaces (Agilent.SA.InstInterfaces): the service provider,
// the data dictionary and container contracts and the host services the program's code asks for.
using System;
using System.Collections;
using System.Collections.Generic;

using Agilent.SA.Serialize;

namespace Agilent.SA.InstInterfaces
{
    /// <summary>The host's registry of services: one instance per service type.</summary>
    public static class InstrumentServiceProvider
    {
        private static readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();

        public static T GetService<T>() where T : class
        {
            lock (_services)
            {
                object service;
                return _services.TryGetValue(typeof(T), out service) ? (T)service : null;
            }
        }

        public static void AddService<T>(T service) where T : class
        {
            lock (_services)
            {
                _services[typeof(T)] = service;
            }
        }

        public static void Clear()
        {
            lock (_services)
            {
                _services.Clear();
            }
        }
    }

    public interface IDataDictionary : ISaveRecallable, IEnumerable
    {
        object this[string key] { get; set; }
        IDataDictionary Parent { get; }
        object SyncRoot { get; }
        ICollection Keys { get; }
        void Add(string key, object value);
        void Remove(string key);
        void Clear();
        bool Contains(string key);
        bool Contains(string key, bool searchParents);
        object SafeGet(string key);
        object SafeGet(string key, bool searchParents);
        T SafeGet<T>(string key);
        T SafeGetIfExists<T>(string key);
        T SafeGetValue<T>(string key);
    }

    public interface IDataContainer
    {
        IDataDictionary DataDictionary { get; }
    }
}

namespace Agilent.SA.InstInterfaces
{
    using System.Diagnostics;

    public enum DiagRuntimeCategory
    {
        Applications,
        Measurement,
        Miscellaneous,
    }

    /// <summary>The diagnostic runtime log.</summary>
    public interface IDiagRuntimeData
    {
        void AddCodeMarker(DiagRuntimeCategory category, string context);
        void AddCodeMarker(DiagRuntimeCategory category, string context, string message);
        void AddCodeMarkerIf(TraceLevel level, DiagRuntimeCategory category, string context, string message);
        void AddElapsedMs(DiagRuntimeCategory category, string context, string message, long elapsedMs);
    }

    /// <summary>Times an interval and reports it to the diagnostic runtime log, when there is one.</summary>
    public class DiagRuntimeIntervalTimer
    {
        private readonly Stopwatch _watch = Stopwatch.StartNew();
        private readonly string _context;
        private readonly DiagRuntimeCategory _category;
        private readonly string _paramInfo;

        public DiagRuntimeIntervalTimer(string context, DiagRuntimeCategory category, TraceLevel startLevel, string paramInfo)
        {
            _context = context;
            _category = category;
            _paramInfo = paramInfo;
        }

        public static DiagRuntimeIntervalTimer CreateDiagTimerIf(bool condition, string context, DiagRuntimeCategory category, TraceLevel startLevel)
        {
            return condition ? new DiagRuntimeIntervalTimer(context, category, startLevel, string.Empty) : null;
        }

        public void Stop()
        {
            Stop(_paramInfo);
        }

        public void Stop(string message)
        {
            _watch.Stop();
            IDiagRuntimeData log = InstrumentServiceProvider.GetService<IDiagRuntimeData>();
            if (log != null)
            {
                log.AddElapsedMs(_category, _context, message, _watch.ElapsedMilliseconds);
            }
        }
    }

    /// <summary>Saves and recalls the instrument state and the power-on settings.</summary>
    public interface IStateManager
    {
        bool RecallingPonPersistent { get; }
        void SavePowerOnSettings();
        void SaveLastState();
        void SavePowerOnPersistents(IDataDictionary dictionary);
        void SavePowerOnPersistents(IDataDictionary dictionary, string path);
        void RecallPowerOnPersistents(IDataDictionary dictionary, string path);
        void SaveState(string path, FileType fileType);
        void RecallState(string path);
    }

    /// <summary>The system application: the owner of the system dictionary.</summary>
    public interface ISystemApplication
    {
        IDataDictionary DataDictionary { get; }
        string ProductFamily { get; }
        void DependencyDeferResolve();
        void DependencyResolve(DependencyResolveType type);
        void PresetStepRPGProviders();
    }

    /// <summary>The system data: the dictionary of the instrument-wide parameters.</summary>
    public interface ISystemDataService
    {
        IDataDictionary DataDictionary { get; }
        Keysight.SA.Data.IParameter this[string key] { get; }
    }
}

namespace Agilent.SA.InstInterfaces
{
    /// <summary>Describes an application: its names and its active measurement.</summary>
    public interface IApplicationInfo
    {
        string Name { get; }
        string ScpiName { get; }
        string HelpFileName { get; }
        string HelpWindowTitle { get; }
        IMeasurementInfo ActiveMeasurement { get; }
        bool HasScpiName(string name);
    }

    /// <summary>Describes a measurement and its views.</summary>
    public interface IMeasurementInfo
    {
        string Name { get; }
        List<IViewInfo> ViewInfos { get; }
        IViewInfo ActiveViewInfo { get; set; }
    }

    public interface IViewInfo
    {
        string Name { get; }
        string Label { get; }
        bool IsSelectable { get; }
        bool IsUserGen { get; }
        IEnumerable<IResultInfo> Results { get; }
        IResultInfo ActiveResult { get; set; }
    }

    public interface IResultInfo
    {
        int Number { get; }
        string Name { get; }
    }

    public enum NotificationCategory
    {
        MeasurementActivated,
        MeasurementDeactivated,
    }

    /// <summary>Tells listeners when a measurement of a mode is activated or deactivated.</summary>
    public interface IModeMeasSwitchNotifier
    {
        void AddListener(NotificationCategory category, Action listener);
        void RemoveListener(NotificationCategory category, Action listener);
    }
}

namespace Agilent.SA.InstInterfaces
{
    /// <summary>The state of the instrument's physics server.</summary>
    public interface IPhysicsStatusProvider
    {
        /// <summary>True when the physics runs as a simulation, without measurement hardware.</summary>
        bool IsSimulatedServer { get; }

        /// <summary>Makes the physics process and report its status now.</summary>
        void ProcessData();
    }

    /// <summary>The factories of physics requests.</summary>
    public interface IPhysicsRequestFactories
    {
        object SAPhysicsRequestFactory { get; }
    }

    /// <summary>The SCPI server of the instrument.</summary>
    public interface IScpiServer
    {
        /// <summary>True while an instrument lock lets only the locking client's SCPI through.</summary>
        bool InstrumentLockScpiFilterEnabled { get; set; }
    }

    /// <summary>The SCPI interfaces' configuration.</summary>
    public interface IScpiInfo
    {
        bool DisableGpib { get; }
    }
}

namespace Agilent.SA.InstInterfaces
{
    /// <summary>The instrument's table of the active (current) values shared between applications.</summary>
    public interface IActiveDatabase
    {
    }
}
