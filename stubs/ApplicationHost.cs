// Stand-ins for the instrument host's part in running an SA application (Agilent.SA.InstInterfaces): the hosted
// application contract, the application and measurement descriptions, the view manager, the undo history, the
// internal source, alignment, remote-measurement and sequencer services, and the registry of static resets; the
// measurement server finds any loaded application's measurement, the internal source keeps its list sequence.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Agilent.SA.Serialize;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.SA.Data;

namespace Agilent.SA.InstInterfaces
{
    /// <summary>An application the host loads: it adds its commands to the host's SCPI tree.</summary>
    public interface IHostedApplication
    {
        void CreateScpi(ScpiTree tree);
    }

    public delegate void StaticResetDelegate();

    /// <summary>Keeps the methods that reset static state, per type, for a restart of the applications.</summary>
    public static class StaticResetHandler
    {
        private static readonly Dictionary<Type, StaticResetDelegate> _resets = new Dictionary<Type, StaticResetDelegate>();

        public static void Register(Type type, StaticResetDelegate reset)
        {
            lock (_resets)
            {
                _resets[type] = reset;
            }
        }

        /// <summary>Resets the static state of every registered type, as a restart of the applications does.</summary>
        public static void ResetAll()
        {
            List<StaticResetDelegate> resets;
            lock (_resets)
            {
                resets = new List<StaticResetDelegate>(_resets.Values);
            }
            foreach (StaticResetDelegate reset in resets)
            {
                reset();
            }
        }
    }

    /// <summary>The description of a loaded application.</summary>
    public class ApplicationInfo : IApplicationInfo
    {
        private readonly List<string> _scpiNames;

        public ApplicationInfo(string name, params string[] scpiNames)
        {
            Name = name;
            _scpiNames = new List<string>(scpiNames);
            HelpFileName = name + ".chm";
            HelpWindowTitle = name;
        }

        public string Name { get; private set; }

        public string ScpiName
        {
            get { return _scpiNames[0]; }
        }

        public string HelpFileName { get; private set; }
        public string HelpWindowTitle { get; private set; }
        public IMeasurementInfo ActiveMeasurement { get; set; }

        public bool HasScpiName(string name)
        {
            return _scpiNames.Exists(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>The description of a measurement: its views, each with its results.</summary>
    public class MeasurementInfo : IMeasurementInfo
    {
        public MeasurementInfo(string name)
        {
            Name = name;
            ViewInfos = new List<IViewInfo>();
        }

        public string Name { get; private set; }
        public List<IViewInfo> ViewInfos { get; private set; }
        public IViewInfo ActiveViewInfo { get; set; }

        /// <summary>A measurement with one view, "Normal", showing one result.</summary>
        public static MeasurementInfo CreateDefaultMeasInfo(string name, string displayName)
        {
            MeasurementInfo info = new MeasurementInfo(name);
            ViewInfo view = new ViewInfo("Normal", displayName ?? name);
            info.ViewInfos.Add(view);
            info.ActiveViewInfo = view;
            return info;
        }
    }

    public class ViewInfo : IViewInfo
    {
        private readonly List<IResultInfo> _results = new List<IResultInfo>();

        public ViewInfo(string name, string label)
        {
            Name = name;
            Label = label;
            IsSelectable = true;
            _results.Add(new ResultInfo(1, label));
            ActiveResult = _results[0];
        }

        public string Name { get; private set; }
        public string Label { get; private set; }
        public bool IsSelectable { get; private set; }

        public void Rename(string name)
        {
            Name = name;
            Label = name;
        }
        public bool IsUserGen { get; set; }

        public IEnumerable<IResultInfo> Results
        {
            get { return _results; }
        }

        public IResultInfo ActiveResult { get; set; }
    }

    public class ResultInfo : IResultInfo
    {
        public ResultInfo(int number, string name)
        {
            Number = number;
            Name = name;
        }

        public int Number { get; private set; }
        public string Name { get; private set; }
    }

    public enum UiType
    {
        Classic,
        Touch,
    }

    /// <summary>Which user interface presents the instrument.</summary>
    public interface IPresentation
    {
        UiType CurrentPresentation { get; }
    }

    public interface IVirtualViewPresentation
    {
        void SaveOrResetDirtyLayout(bool reset);
    }

    public interface IVirtualView
    {
        IViewInfo ViewInfo { get; }
        IMeasurementInfo MeasurementInfo { get; }
    }

    /// <summary>Knows the view on screen; Update takes the current application's active measurement.</summary>
    public interface IVirtualViewManager
    {
        IVirtualView ActiveView { get; }
        void Update();
    }

    /// <summary>User-defined views: select, create, delete and rename.</summary>
    public interface IVirtualUserViewManager
    {
        void RaiseSelect(string name);
        void RaiseCreate(string name);
        void RaiseDelete();
        void RaiseRename(string name);
    }

    public interface IInternalSourceCtrl
    {
        bool IsStarted { get; }
        void Start();
        void Stop();
        void DoImportSequence(List<string> lines);
        void DoExportSequence(StreamWriter writer);
    }

    public interface IInternalSourceCtrlDataService
    {
        IDataDictionary DataDictionary { get; }
    }

    public interface IAlignmentService
    {
        object StateLock { get; }
    }

    public interface IRemoteConnectionInfoManager
    {
        event EventHandler AppMeasControlEventHandler;
    }

    /// <summary>Finds any loaded application's measurement by "application:measurement".</summary>
    public interface IMeasurementServer
    {
        object GetMeasurement(string name);
    }

    public interface IMultiMeasurementSequencer
    {
        void Pause();
        void Resume();
    }

    public interface ISaveRecallService
    {
        string GetDataDefaultDirectory(DataContainerType type, object context);
        void DoExportDataToFile(ref string path, DataContainerType type, int flag);
        bool DoImportDataFromFile(string path, DataContainerType type, int flag);
    }

    public interface IDeviceDataServiceContainer
    {
        bool WriteDataToDevice(DeviceDataType type);
    }
}

namespace Agilent.SA.InstInterfaces
{
    /// <summary>The classic (keyboard and front panel) user interface presents the instrument.</summary>
    public class Presentation : IPresentation
    {
        public UiType CurrentPresentation
        {
            get { return UiType.Classic; }
        }
    }

    /// <summary>
    /// The view on screen: the active view of the active measurement of the current application; user views are
    /// added to, renamed in and deleted from that measurement's views.
    /// </summary>
    public class VirtualViewManager : IVirtualViewManager, IVirtualUserViewManager
    {
        private IVirtualView _activeView;

        public IVirtualView ActiveView
        {
            get { return _activeView; }
        }

        public void Update()
        {
            IApplicationContainer container = InstrumentServiceProvider.GetService<IApplicationContainer>();
            Agilent.SA.Application.IApplication app = container == null ? null : container.CurrentApplication as Agilent.SA.Application.IApplication;
            IMeasurementInfo measurement = app == null || app.ApplicationInfo == null ? null : app.ApplicationInfo.ActiveMeasurement;
            _activeView = measurement == null ? null : new VirtualView(measurement);
        }

        public void RaiseSelect(string name)
        {
            IViewInfo view = _activeView.MeasurementInfo.ViewInfos.Find(v => v.Name == name);
            if (view != null)
            {
                _activeView.MeasurementInfo.ActiveViewInfo = view;
            }
        }

        public void RaiseCreate(string name)
        {
            ViewInfo view = new ViewInfo(name, name) { IsUserGen = true };
            _activeView.MeasurementInfo.ViewInfos.Add(view);
            _activeView.MeasurementInfo.ActiveViewInfo = view;
        }

        public void RaiseDelete()
        {
            IMeasurementInfo measurement = _activeView.MeasurementInfo;
            if (measurement.ActiveViewInfo != null && measurement.ActiveViewInfo.IsUserGen)
            {
                measurement.ViewInfos.Remove(measurement.ActiveViewInfo);
                measurement.ActiveViewInfo = measurement.ViewInfos[0];
            }
        }

        public void RaiseRename(string name)
        {
            ViewInfo view = _activeView.MeasurementInfo.ActiveViewInfo as ViewInfo;
            if (view != null && view.IsUserGen)
            {
                view.Rename(name);
            }
        }

        private class VirtualView : IVirtualView
        {
            public VirtualView(IMeasurementInfo measurement)
            {
                MeasurementInfo = measurement;
            }

            public IMeasurementInfo MeasurementInfo { get; private set; }

            public IViewInfo ViewInfo
            {
                get { return MeasurementInfo.ActiveViewInfo; }
            }
        }
    }

}

namespace Agilent.SA.InstInterfaces
{
    /// <summary>
    /// The undo history: each user action opens an item that the changes it makes add their units to; a closed
    /// item with units can be undone, then redone.
    /// </summary>
    public class UndoRedoManager : IUndoRedoManager
    {
        private readonly Stack<IUndoRedoItem> _undo = new Stack<IUndoRedoItem>();
        private readonly Stack<IUndoRedoItem> _redo = new Stack<IUndoRedoItem>();

        public IUndoRedoItem CurrentUndoRedoItem { get; private set; }

        public void Begin(IUndoRedoItem item)
        {
            CurrentUndoRedoItem = item;
        }

        public void End()
        {
            if (CurrentUndoRedoItem != null && CurrentUndoRedoItem.Units.Count > 0)
            {
                _undo.Push(CurrentUndoRedoItem);
                _redo.Clear();
            }
            CurrentUndoRedoItem = null;
        }

        /// <summary>Undoes the last item; false when there is nothing to undo.</summary>
        public bool Undo()
        {
            if (_undo.Count == 0)
            {
                return false;
            }
            IUndoRedoItem item = _undo.Pop();
            item.Undo();
            _redo.Push(item);
            return true;
        }

        public bool Redo()
        {
            if (_redo.Count == 0)
            {
                return false;
            }
            IUndoRedoItem item = _redo.Pop();
            item.Redo();
            _undo.Push(item);
            return true;
        }
    }
}

namespace Agilent.SA.InstInterfaces
{
    /// <summary>Finds a measurement of the applications the container knows, by "application:measurement".</summary>
    public class MeasurementServer : IMeasurementServer
    {
        private readonly IApplicationContainer _container;

        public MeasurementServer(IApplicationContainer container)
        {
            _container = container;
        }

        public object GetMeasurement(string name)
        {
            string[] parts = name.Split(new[] { ':' }, 2);
            Agilent.SA.Application.IApplication app = _container.GetApplication(parts[0]) as Agilent.SA.Application.IApplication;
            Agilent.SA.Application.IMeasurement measurement = null;
            if (app != null && parts.Length == 2)
            {
                app.Measurements.TryGetValue(parts[1], out measurement);
            }
            return measurement;
        }
    }

    /// <summary>
    /// The internal source: started or stopped; its list sequence is the lines of the source part of a sequence
    /// file, written back under the file's "### Source ###" header.
    /// </summary>
    public class InternalSourceCtrl : IInternalSourceCtrl
    {
        private readonly List<string> _sequence = new List<string>();

        public bool IsStarted { get; private set; }

        /// <summary>The lines of the source sequence.</summary>
        public IList<string> Sequence
        {
            get { return _sequence.AsReadOnly(); }
        }

        public void Start()
        {
            IsStarted = true;
        }

        public void Stop()
        {
            IsStarted = false;
        }

        public void DoImportSequence(List<string> lines)
        {
            _sequence.Clear();
            _sequence.AddRange(lines);
        }

        public void DoExportSequence(StreamWriter writer)
        {
            writer.WriteLine("### Source ###");
            _sequence.ForEach(writer.WriteLine);
        }
    }
}
