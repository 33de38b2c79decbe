/*
 * Gives a measurement's view the display and window state it shares with other views: a window
 * state, a display title, active window and view names, and a selected window number kept per view
 * name. The constructor builds these parameters and hands them, together with a ScpiExtender, to
 * DataCollector. InitializeDisplayTitle then records SCPI paths on that extender. Afterwards
 * AddScpi applies the extender to the tree and discards it, so the title setup has to happen
 * before AddScpi. Setting SelectedWindow also updates the active result of the current view and
 * writes that result's name to ActiveWindowName.
 */
using System;
using System.Collections.Generic;
using Keysight.SA.AppCommon;
using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Keysight.Ccl.Api.UI.Scpi;
using StringParameter = Keysight.SA.Data.StringParameter;

namespace Agilent.SA.Application
{
    /// <summary>
    /// MeasurementViewAdapter class exposes some common needs for each Measurment's View class,
    /// which implements the IView interface. e.g. DisplayTitle, FormatViewAsEnum, SelectedWindow.
    /// </summary>
    public class MeasurementViewAdapter
    {
        #region Consturctor and Destructor
        /// <summary>
        /// MeasurementViewAdapter is constructed using an IMeasurement instance, which is the measurement this
        /// MeasurementViewAdapter class is supporting. 
        /// </summary>
        /// <param name="meas"></param>
        public MeasurementViewAdapter(IMeasurement meas)
        {
            // The measurement must be set first because InitializeParameters and the Collect call
            // both go through it.
            _measurement = meas;

            // The parameters have to exist before DataCollector.Collect receives this object. This
            // virtual call runs any override before the body of the derived constructor.
            InitializeParameters();

            // useful for application/measurement where scpi name is created dynamically
            _scpiExtender = new ScpiExtender();

            DataCollector.Collect(this, _measurement.DataDictionary, false, _scpiExtender);
        }

        protected virtual void InitializeParameters()
        {
            var sysDataService = InstrumentServiceProvider.GetService<ISystemDataService>();

            _displayEnable = sysDataService.DataDictionary.SafeGet<IBooleanParameter>("DisplayEnable");

            _windowState = new EnumParameter<WindowState>(true, null);
            _windowState.CustomerVisible = false; 
            _windowState.Key = "WindowState";
            _windowState.DefaultValue = Agilent.SA.Types.WindowState.EntireScreen;
            _windowState.Value = _windowState.DefaultValue;
            // CURRENT and DONTSAVE set how each parameter is saved and recalled. Here
            // ActiveWindowName is the only one set to DONTSAVE; the others use CURRENT.
            _windowState.SaveRecallType = SaveTypes.CURRENT;

            _displayTitle = new StringParameter();
            _displayTitle.Key = "DisplayTitle";
            _displayTitle.DefaultValue = "";
            _displayTitle.Value = _displayTitle.DefaultValue;
            _displayTitle.SaveRecallType = SaveTypes.CURRENT;

            _activeWindowName = new StringParameter();
            _activeWindowName.Key = "ActiveWindowName";
            _activeWindowName.DefaultValue = "";
            _activeWindowName.Value = _activeWindowName.DefaultValue;
            _activeWindowName.SaveRecallType = SaveTypes.DONTSAVE;

            _activeViewName = new StringParameter();
            _activeViewName.Key = "ActiveViewName";
            _activeViewName.DefaultValue = "";
            _activeViewName.Value = _activeViewName.DefaultValue;
            _activeViewName.SaveRecallType = SaveTypes.CURRENT;
        }

        public void AddScpi(ScpiTree theTree)
        {
            CreateScpi(theTree);
            // The extender is released after one use, so a later AddScpi adds no view SCPI, and
            // InitializeDisplayTitle would then have no extender to record paths on.
            _scpiExtender = null;
        }

        protected virtual void CreateScpi(ScpiTree theTree)
        {
            var factory = new SAScpiFactory();
            factory.GroupName = _measurement.Name;
            factory.ScpiTree = theTree;

            if (_scpiExtender != null)
            {
                // Skipped when AddScpi has already run once, because the extender is then null.
                ScpiUtil.AddScpiExtender(factory, _scpiExtender, _measurement.Name, "Meas View SCPI");
            }
        }
        #endregion

        #region DisplayTitle
        public enum DisplayTitleScpi
        {
            MeasNodeRequired, // [:SENSe]:<ScpiName>:ANNotation:TITLe:DATA
            MeasNodeOptional, // DISPlay[:<ScpiName>]:ANNotation:TITLe:DATA
            MeasNodeOmitted,  // DISPlay:ANNotation:TITLe:DATA
            None            // create the DisplayTitle parameter but add no SCPI for it
        }

        /// <summary>
        /// Sets the title's default and current value, then records the command and query paths for
        /// the chosen form. None matches no branch, so only the value is set.
        /// </summary>
        public void InitializeDisplayTitle(string defaultDisplayTitle, DisplayTitleScpi scpiType)
        {
            _displayTitle.DefaultValue = defaultDisplayTitle;
            _displayTitle.Value = _displayTitle.DefaultValue;

            string display = "DISPlay";
            string annotationTrace = "ANNotation:TITLe:DATA";

            if (scpiType == DisplayTitleScpi.MeasNodeOmitted)
            {
                // Gives "DISPlay:ANNotation:TITLe:DATA", with no measurement node.
                string temp = string.Format("{0}:{1}", display, annotationTrace);

                _scpiExtender.SetScpiCommand(_displayTitle, temp);
                _scpiExtender.SetScpiQuery(_displayTitle, temp);
            }

            if (scpiType == DisplayTitleScpi.MeasNodeOptional || scpiType == DisplayTitleScpi.MeasNodeRequired)
            {
                // Without a ScpiName the method only raises a debug assertion and adds no SCPI,
                // though the default title has already been applied.
                if (string.IsNullOrWhiteSpace(_measurement.ScpiName))
                {
                    AssertUtil.DebugAssert("MeasurementViewAdapter.InitializeDisplayTitle(" + defaultDisplayTitle + ", "
                        + scpiType.ToString() + ")", false,
                        "ScpiName has not been given to the measurement. Give it before calling this method.");
                }
                else
                {
                    string format = null;
                    if (scpiType == DisplayTitleScpi.MeasNodeOptional)
                        format = "{0}[:{1}]:{2}";
                    else if (scpiType == DisplayTitleScpi.MeasNodeRequired)
                        format = "{0}:{1}:{2}";
                    else
                    {
                        AssertUtil.DebugAssert("MeasurementViewAdapter.InitializeDisplayTitle(" + defaultDisplayTitle + ", "
                            + scpiType.ToString() + ")", false, "scpiType not supported");
                        return;
                    }

                    // scpi name is given after initializing the class
                    // scpi commands must be created after the scpi name is given in the application base.
                    string temp = string.Format(format, display, _measurement.ScpiName, annotationTrace);
                    _scpiExtender.SetScpiCommand(_displayTitle, temp);
                    _scpiExtender.SetScpiQuery(_displayTitle, temp);

                    if (_measurement.ScpiAliasNames != null)
                    {
                        // Each alias name goes into the same format, so every alias path has the
                        // same shape as the main path.
                        foreach (string aliasName in _measurement.ScpiAliasNames)
                        {
                            string aliasTemp = string.Format(format, display, aliasName, annotationTrace);
                            _scpiExtender.SetScpiAlias(_displayTitle, aliasTemp, true, true);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// DisplayTitle property provides access to its StringParameter object.
        /// The value of the DisplayTItle is same as  the active view name or
        /// the active window name. For example, "Main Peaks", "Ranking", "Spectrum"
        /// </summary>
        public IStringParameter DisplayTitle
        {
            get { return _displayTitle; }
        }
        #endregion

        #region WindowState
        public IEnumParameter WindowState
        {
            get { return _windowState; }
        }
        #endregion

        #region ValuesRefCounts
        /// <summary>
        /// Null until SetValuesRefCountsCallback stores a callback; the value is then available to
        /// code in the same assembly.
        /// </summary>
        internal Func<string> ValuesRefCounts = null;
        public void SetValuesRefCountsCallback(Func<string> cb)
        {
            ValuesRefCounts = cb;
        }
        #endregion

        #region SelectedWindow
        /// <summary>
        /// SelectedWindow property presents the active window number, 1 based.
        /// For example, if this is a MPK, it can be either 1 to 5.
        /// If this is Ranking, then it can be either 1 or 2.
        /// </summary>
        public int SelectedWindow
        {
            // Reads ActiveViewName from the measurement's data dictionary, then looks up that
            // view's stored window number. It falls back to 1 when the parameter is missing or the
            // view was never registered through Add.
            get
            {
                IStringParameter activeViewName = _measurement.DataDictionary.SafeGet<IStringParameter>("ActiveViewName");

                if (activeViewName != null)
                {
                    string viewName = activeViewName.Value;

                    if (_selectedWindowCollection.ContainsKey(viewName))
                        return _selectedWindowCollection[viewName].Value;
                }

                return 1;
            }
            set
            {
                // The setter does nothing when the active view is missing or has no entry in the
                // collection, so a stored value never belongs to an unregistered view.
                IStringParameter activeViewName = _measurement.DataDictionary.SafeGet<IStringParameter>("ActiveViewName");

                if (activeViewName != null)
                {
                    string viewName = activeViewName.Value;

                    if (_selectedWindowCollection.ContainsKey(viewName))
                    {
                        _selectedWindowCollection[viewName].Value = value;

                        // The number is stored before the active result is changed, so a getter
                        // called during the update already sees the new window.
                        UpdateActiveWindowName(value);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the view info whose name matches the active view info. Within it, the first result
        /// whose Number equals the window number becomes the ActiveResult, and that result's name
        /// is written to ActiveWindowName. If no result matches, neither value changes.
        /// </summary>
        private void UpdateActiveWindowName(int nextWindowNumber)
        {
            // iterate all trace infos and find active trace by comparing trace name
            List<IViewInfo> traceInfos = _measurement.MeasurementInfo.ViewInfos;

            string traceName = _measurement.MeasurementInfo.ActiveViewInfo.Name;

            IStringParameter activeWindowName = _measurement.DataDictionary.SafeGet<IStringParameter>("ActiveWindowName");

            foreach (IViewInfo traceInfo in traceInfos)
            {
                if (traceInfo.Name == traceName)
                {
                    foreach (IResultInfo resultInfo in traceInfo.Results)
                    {
                        if (resultInfo.Number == nextWindowNumber)
                        {
                            traceInfo.ActiveResult = resultInfo;

                            activeWindowName.Value = resultInfo.Name;
                            // The break only leaves the loop over results; the outer loop still
                            // checks any further view info with the same name.
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The first registration for a view name wins; a duplicate name is ignored and not added
        /// to either collection. The parameter is also added to the measurement's data dictionary
        /// under the view name as its key.
        /// </summary>
        public void Add(string viewName, IIntParameter selWindowParam)
        {
            if (!_selectedWindowCollection.ContainsKey(viewName))
            {
                _selectedWindowCollection.Add(viewName, selWindowParam);
                _measurement.DataDictionary.Add(viewName, selWindowParam);
            }
        }

        public Dictionary<string, IIntParameter> SelectedWindowCollection
        {
            get { return _selectedWindowCollection; }
        }
        #endregion

        internal virtual void Preset()
        {
            foreach (KeyValuePair<string, IIntParameter> item in _selectedWindowCollection)
            {
                // Resets every registered view to window 1. This does not call
                // UpdateActiveWindowName, so the active result and ActiveWindowName keep their
                // current values.
                item.Value.Value = 1;
            }
        }

        #region Members
        // important members
        protected IMeasurement _measurement = null;

        private IEnumParameter _windowState = null;
        private IStringParameter _displayTitle = null;
        private IStringParameter _activeWindowName = null;
        private IStringParameter _activeViewName = null;
        private IBooleanParameter _displayEnable = null;

        /// <summary>
        /// Keyed by view name, and filled only through Add.
        /// </summary>
        private Dictionary<string, IIntParameter> _selectedWindowCollection = new Dictionary<string, IIntParameter>();

        // will be null after initialization
        protected ScpiExtender _scpiExtender= null;
        protected ScpiTree _applicationTree = null;
        #endregion
    }
}
