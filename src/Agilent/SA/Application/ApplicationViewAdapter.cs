/*
 * Builds the application-level display SCPI commands and keeps a map from each measurement to its
 * MeasurementViewAdapter. The constructor registers zoom, tile and view-test immediate actions on
 * a private ScpiExtender, and adds display annotation parameters through LocalStateFactory.
 * AddScpi then runs CreateScpi, which attaches that extender to a factory over the application's
 * SCPI tree and adds the window-select command and the value ref-count diagnostic query. Only
 * under the Classic presentation does it also add the DISPlay:VIEW:ADVanced user-view commands.
 * Window selection goes to the UI callbacks SelectedWindowSet/SelectedWindowGet in other
 * presentations, and to the current measurement's view adapter in Classic. Each user-view command
 * checks DisplayEnable and the active view, then raises an event on the virtual view manager.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq; 
using Keysight.SA.Data; 
using Keysight.SA.AppCommon; 
using Agilent.SA.InstInterfaces;
using Agilent.SA.Utils;
using Keysight.Ccl.Api;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.UIAdapters;
using Keysight.Ccl.Api.UI.Scpi;
using Agilent.SA.Types;
using StringParameter = Keysight.Ccl.Api.UI.Scpi.StringParameter;

namespace Agilent.SA.Application
{
    /// <summary>
    /// Ties the application's SCPI tree to display and view state; the constructor must run before
    /// AddScpi, because AddScpi consumes the extender the constructor fills.
    /// </summary>
    public class ApplicationViewAdapter
    {
        /// <summary>
        /// Taken from the application in the constructor and read again in CreateScpi; while it is
        /// null, AddSelectedWindow and AddDiagScpi add nothing.
        /// </summary>
        private ScpiTree _applicationTree = null;
        private IApplication _application = null;
        private ScpiExtender _scpiExtender = null;
        /// <summary>
        /// These actions are registered on _scpiExtender; each callback runs when its SCPI command
        /// executes.
        /// </summary>
        private ImmediateAction _zoomAction = null;
        private ImmediateAction _tileAction = null;
        private ImmediateAction _testPresentation = null;

        /// <summary>
        /// This is used by the UI for applications that cannot normally
        /// support user views. E.g., Pulse Profile
        /// </summary>
        public bool SupportsUserViews { get; set; }

        /// <summary>
        /// Lets the GetViewList overloads, which return through an out parameter, be wrapped as a
        /// QueryUIAction.
        /// </summary>
        private delegate void OutDelegate<T>(out T value);
        /// <summary>
        /// Run by DIAGnostic:TEST:VIEWs; if it is null, that command does nothing.
        /// </summary>
        public Action TestAllViewsAction { get; set; }
        /// <summary>
        /// Used by the window-select command only when the presentation is not Classic;
        /// SetSelectedWindowSetCallback assigns the same field.
        /// </summary>
        public Action<int> SelectedWindowSet;
        public Func<int> SelectedWindowGet;
        /// <summary>
        /// Keyed by measurement instance; filled and emptied by AddMeasurementViewAdapter and
        /// RemoveMeasurementViewAdapter.
        /// </summary>
        protected Dictionary<IMeasurement, MeasurementViewAdapter> _measurementViewAdapters = new Dictionary<IMeasurement, MeasurementViewAdapter>();
        /// <summary>
        /// System-wide display enable flag; every user-view command throws a settings-conflict
        /// error while it is false.
        /// </summary>
        private IBooleanParameter _displayEnable;
        /// <summary>
        /// Last window number set through the select command, starting at 1; the query falls back
        /// to it when no other source answers.
        /// </summary>
        private int _activeWindowNum = 1;

        /// <summary>
        /// The extender is created before InitializeParameters because that method registers the
        /// immediate actions on it. theApp must also be an ApplicationBase, since
        /// InitializeParameters casts it.
        /// </summary>
        public ApplicationViewAdapter(IApplication theApp)
        {
            _application = theApp;
            _applicationTree = theApp.ApplicationTree;
			_scpiExtender = new ScpiExtender();
            SupportsUserViews = true;
            InitializeParameters();
        }
        private void InitializeParameters()
        {
            // Uses the application's own ScpiExtender rather than _scpiExtender, so
            // LocalStateFactory's parameters and their SCPI commands belong to the application and
            // are not tied to AddScpi.
            using (StateFactoryManager manager = new StateFactoryManager(
                _application.DataDictionary, ((ApplicationBase)_application).ScpiExtender))
            {
                manager.Add(new LocalStateFactory(), true);
            }
            // register zoom Imm Actions
            //zoom
            _zoomAction = new ImmediateAction();
            // Switches the current measurement's WindowState to ZOOM; with no application or no
            // current measurement, the command has no effect.
            _zoomAction.CallbackDelegate = (Action)(() =>
            {
                if (_application != null && _application.CurrentMeasurement != null)
                {
                    IEnumParameter enumWindowState = _application.CurrentMeasurement.DataDictionary["WindowState"] as IEnumParameter;
                    enumWindowState.Value = Agilent.SA.Types.WindowState.ZOOM;
                }
            });

            // The command exists only on the local extender until CreateScpi hands that extender
            // to the SCPI factory.
            _scpiExtender.SetImmediateActionCommand(_zoomAction, "DISPlay:WINDow:FORMat:ZOOM");

            //tile
            _tileAction = new ImmediateAction();
            // Same as zoom, but sets TILE on the current measurement's WindowState.
            _tileAction.CallbackDelegate = (Action)(() =>
            {
                if (_application != null && _application.CurrentMeasurement != null)
                {
                    IEnumParameter enumWindowState = _application.CurrentMeasurement.DataDictionary["WindowState"] as IEnumParameter;
                    enumWindowState.Value = Agilent.SA.Types.WindowState.TILE;
                }
            });
            _scpiExtender.SetImmediateActionCommand(_tileAction, "DISPlay:WINDow:FORMat:TILE");

            //Test Presentation
            _testPresentation = new ImmediateAction();
            _testPresentation.CallbackDelegate = (Action)(() =>
            {
                if (TestAllViewsAction != null)
                {
                    TestAllViewsAction.Invoke();
                }
            });
            // Diagnostic hook; the next line hides it from customer-visible command lists.
            _scpiExtender.SetImmediateActionCommand(_testPresentation, "DIAGnostic:TEST:VIEWs");
            _testPresentation.CustomerVisible = false;
            ISystemDataService sys = InstrumentServiceProvider.GetService<ISystemDataService>();
            // Read once here and kept, so later user-view commands check the live parameter value
            // instead of looking it up again.
            _displayEnable = sys.DataDictionary.SafeGet<IBooleanParameter>("DisplayEnable");
        }
        /// <summary>
        /// Call this once, after any handlers that need the extender are attached. A second call
        /// would find _scpiExtender null and skip the zoom, tile and test commands, but it would
        /// add the window-select and diagnostic nodes again.
        /// </summary>
        internal void AddScpi()
        {
            CreateScpi();
            // This is here to allow applications to hide their graticules by 
            // adding a event handler before Scpi are set up. After App.SetUpScpi is called,
            // we never need to access the SCpiExtender member again.
            _scpiExtender = null; // for GC 
        }
		/// <summary>
		/// Virtual so derived applications can extend the command set. It reads ApplicationTree
		/// again because the tree may have been set up after the constructor ran.
		/// </summary>
		protected virtual void CreateScpi()
        {
            _applicationTree = _application.ApplicationTree;
            SAScpiFactory factory = new SAScpiFactory();

            factory.GroupName = _application.Name;
            factory.ScpiTree = _applicationTree;

            // Null once AddScpi has finished, so the extender's commands are only ever attached on
            // the first pass.
            if (_scpiExtender != null)
            {
                ScpiUtil.AddScpiExtender(factory, _scpiExtender, _application.Name, "App View SCPI");
            }
            AddSelectedWindow();
            AddDiagScpi();

            // Both conditions must hold: SupportsUserViews lets an application opt out, and user
            // views exist only under the Classic presentation.
            if (SupportsUserViews)
            {
                IPresentation ipres = InstrumentServiceProvider.GetService<IPresentation>();
                if (ipres != null && ipres.CurrentPresentation == UiType.Classic)
                    CreateDispView(_applicationTree);
            }
        }

        /// <summary>
        /// Adds DISPlay:WINDow[:SELect] as a command and query. Both share the single
        /// IntDataElement iData: the command reads its argument from it, and the query writes its
        /// result into it.
        /// </summary>
        private void AddSelectedWindow()
        {
            if (_applicationTree == null)
                return;
            // The initial value is whatever _activeWindowNum holds when the tree is built, which
            // is 1 unless a window was already selected.
            IntDataElement iData = new IntDataElement(_activeWindowNum);
            IPresentation pres = InstrumentServiceProvider.GetService<IPresentation>();

            CommandUIAction cmdWindowSelect = new CommandUIAction(new Action<int>(win =>
            {
                try
                {
                    // A null presentation service falls into the Classic branch. Only a non-null,
                    // non-Classic presentation routes to the UI callback.
                    if ((pres != null) && (pres.CurrentPresentation != UiType.Classic))
                    {
                        if (SelectedWindowSet != null)
                            SelectedWindowSet(win);
                    }
                    else
                    {
                        MeasurementViewAdapter mva = GetViewAdapter(_application.CurrentMeasurement);
                        if (mva != null)
                            mva.SelectedWindow = win;
                    }
                    // Recorded even when no callback or adapter took the value, so a later query
                    // returns the number that was sent.
                    _activeWindowNum = win;
                }
                catch (Exception ex)
                {
                    // Any failure is reported to the SCPI client as an execution error, with the
                    // original exception as the inner exception.
                    throw new InstrumentException(
                        ScpiStatusNumber.SCPI_ERROR_EXECUTION_ERROR, ex);
                }
            }), null, new IScpiSetting[] { iData });

            QueryUIAction queWindowSelect = new QueryUIAction(new Func<int>(() =>
            {
                // The default answer is the cached number. It is returned when the non-Classic
                // callback is missing, when Classic has no adapter for the current measurement, or
                // when a NullReferenceException is swallowed.
                int windowSelected = _activeWindowNum;
                try
                {
                    if (pres.CurrentPresentation != UiType.Classic)
                    {
                        if (SelectedWindowGet != null)
                            windowSelected = SelectedWindowGet();
                    }
                    else
                    {
                        MeasurementViewAdapter mva = GetViewAdapter(_application.CurrentMeasurement);
                        if (mva != null)
                            return mva.SelectedWindow;
                    }
                }
                catch (NullReferenceException)
                {
                    // typically happens when creating other measurement
                }
                catch (Exception ex)
                {
                    throw new InstrumentException(
                        ScpiStatusNumber.SCPI_ERROR_EXECUTION_ERROR, ex);
                }
                // For example, after DISP:WIND 3 in a non-Classic UI with no SelectedWindowGet,
                // the query returns 3.
                return windowSelected;
            }), iData, null);

            ScpiNumericParameter<int> numWindowSelect = new ScpiNumericParameter<int>(iData);

            ScpiCommand cmd = new ScpiCommand(new ScpiParameter[] { numWindowSelect }, cmdWindowSelect);
            ScpiQuery query = new ScpiQuery(null, queWindowSelect, new ScpiParameter[] { numWindowSelect });
            // The select node is added only if DISPlay:WINDow already exists in the tree; it is
            // never created here.
            ScpiNode selectedWindow = _applicationTree.FindNode("DISPlay:WINDow");
            if (selectedWindow != null)
            {
                selectedWindow.AddChild("[SELect]", cmd, query);
            }
        }
        /// <summary>
        /// Adds the query-only DIAGnostic:MEMory:VALREFCOUNTS?, which needs both the DIAGnostic and
        /// MEMory nodes to exist already.
        /// </summary>
        private void AddDiagScpi()
        {
            if (_applicationTree == null)
                return;

            // Captured by the query lambda and never reassigned, so an empty string is the answer
            // whenever no adapter supplies one.
            string values = string.Empty;
            StringDataElement valueRefCounts = new StringDataElement(values);

            QueryUIAction queValueRefCounts = new QueryUIAction(new Func<string>(() =>
            {
                string valueStrings = values;
                try
                {
                    IMeasurement currentMeas = _application.CurrentMeasurement;
                    // The adapter's ValuesRefCounts delegate is called only when the current
                    // measurement has an adapter and that delegate is set.
                    if (currentMeas != null && _measurementViewAdapters.ContainsKey(currentMeas) &&
                        _measurementViewAdapters[currentMeas].ValuesRefCounts != null)
                            valueStrings = _measurementViewAdapters[currentMeas].ValuesRefCounts();
                }
                catch (NullReferenceException)
                {
                    // typically happens when creating other measurement
                }
                catch (Exception ex)
                {
                    throw new InstrumentException(
                        ScpiStatusNumber.SCPI_ERROR_EXECUTION_ERROR, ex);
                }
                return valueStrings;
            }), valueRefCounts, null);

            StringParameter parValueRefCounts = new StringParameter(valueRefCounts);
            ScpiQuery valueRefQuery = new ScpiQuery(null, queValueRefCounts, new ScpiParameter[] { parValueRefCounts });
            ScpiNode diagNode = _applicationTree.FindNode("DIAGnostic");
            if (diagNode != null)
            {
                ScpiNode memNode = diagNode.FindChild("MEMory");
                if (memNode != null)
                    memNode.AddChild("VALREFCOUNTS", null, valueRefQuery);
            }
        }
        #region Measurement View Adapter Code
        /// <summary>
        /// meas must be a MeasurementBase or the cast throws InvalidCastException, and adding the
        /// same measurement twice makes Dictionary.Add throw ArgumentException.
        /// </summary>
        internal void AddMeasurementViewAdapter(IMeasurement meas)
        {
            _measurementViewAdapters.Add(meas, ((MeasurementBase)meas).ViewAdapter);
        }
        /// <summary>
        /// Removing a measurement that was never added is a no-op.
        /// </summary>
        internal void RemoveMeasurementViewAdapter(IMeasurement meas)
        {
            if (_measurementViewAdapters.ContainsKey(meas))
                _measurementViewAdapters.Remove(meas);
        }
        /// <summary>
        /// Returns null both for a null measurement and for one that was never registered; callers
        /// in this class check for null.
        /// </summary>
        public MeasurementViewAdapter GetViewAdapter(IMeasurement meas)
        {
            if (meas != null && _measurementViewAdapters.ContainsKey(meas))
                return _measurementViewAdapters[meas];
            return null;
        }
        #endregion

        /// <summary>
        /// Same effect as assigning SelectedWindowSet directly.
        /// </summary>
        public void SetSelectedWindowSetCallback(Action<int> callback)
        {
            SelectedWindowSet = callback;
        }

        /// <summary>
        /// Same effect as assigning SelectedWindowGet directly.
        /// </summary>
        public void SetSelectedWindowGetCallback(Func<int> callback)
        {
            SelectedWindowGet = callback;
        }

        /// <summary>
        /// Builds the DISPlay:VIEW:ADVanced subtree, creating the DISPlay, VIEW and ADVanced nodes
        /// when they are missing. It returns early for a non-Classic presentation but proceeds when
        /// there is no presentation service.
        /// </summary>
        private void CreateDispView(ScpiTree theTree)
        {
            IPresentation ipres = InstrumentServiceProvider.GetService<IPresentation>();
            if (ipres != null && ipres.CurrentPresentation != UiType.Classic)
                return;

            ScpiNode display = theTree.FindNode("DISPlay");
            if (display == null)
            {
                display = theTree.AddNodeToRoot( new ScpiNode("DISPlay") );
            }
            ScpiNode viewNode = display.FindChild("VIEW");
            if (viewNode == null)
            {
                viewNode = display.AddChild(new ScpiNode("VIEW"));
            }

            ScpiNode advancedNode = viewNode.FindChild("ADVanced");
            if (advancedNode == null)
            {
                advancedNode = viewNode.AddChild("ADVanced");
            }

            //Cmd DISPlay:VIEW:ADVanced:RENAme <newname>

            Action<string> drvNewName = (newName) => RenameUserView(newName);
            // Each command has its own StringDataElement; the parsed SCPI argument lands there and
            // is passed to the bound action.
            StringDataElement userViewNewdData = new StringDataElement("");
            StringParameter parUserViewNewName = new StringParameter(userViewNewdData);
            CommandUIAction actViewAdvRename = new CommandUIAction(drvNewName, null, new IScpiSetting[] { userViewNewdData });
            ScpiCommand cmdUserViewAdvRename = new ScpiCommand(new ScpiParameter[] { parUserViewNewName }, actViewAdvRename);
            // REName renames the active user view to the string argument.
            ScpiNode viewAdvUserRename = new ScpiNode("REName", cmdUserViewAdvRename, null);
            advancedNode.AddChild(viewAdvUserRename);

            //Cmd DISPLAY:VIEW:ADVanced:DELete
             Action drvDelete = () => DeleteUserView();
             Action drvDeleteAll = () => DeleteAll();

            // The delete commands take no parameters, because both act on whatever view state is
            // current.
            CommandUIAction actionViewDelete = new CommandUIAction(drvDelete, null, null);
            CommandUIAction actionViewAllDelete = new CommandUIAction(drvDeleteAll, null, null);
            ScpiCommand cmdUserViewDelete = new ScpiCommand(null, actionViewDelete);
            ScpiCommand cmdViewAllDelete = new ScpiCommand(null, actionViewAllDelete);
            // DELete removes only the active view, and only if it is user-generated.
            ScpiNode viewAdvDelete = new ScpiNode("DELete", cmdUserViewDelete, null);
            advancedNode.AddChild(viewAdvDelete);
                        // The hidden child DELete:ALL removes every user view of the active
                        // measurement.
                        ScpiNode viewAllDelete = new ScpiNode("ALL", cmdViewAllDelete, null);
                        viewAllDelete.CustomerVisible = false;
            viewAdvDelete.AddChild(viewAllDelete);
            // NAME <name> creates a new user view through CreateUserView.
            Action<string> drvCreate = (name) => CreateUserView(name);

            StringDataElement nameForUsercreate = new StringDataElement("");
            StringParameter parNameForUserCreate = new StringParameter(nameForUsercreate);
            CommandUIAction actionViewCreate = new CommandUIAction(drvCreate, null, new IScpiSetting[] { nameForUsercreate });
            ScpiCommand cmdViewCreate = new ScpiCommand(new ScpiParameter[] { parNameForUserCreate }, actionViewCreate);
            ScpiNode viewAdvCreate = new ScpiNode("NAME", cmdViewCreate, null);
            advancedNode.AddChild(viewAdvCreate);

            //Cmd DISPlay:VIEW:ADVanced[:USER]:CATalog
            // View catalog
            StringDataElement userViewList = new StringDataElement("", 0, (NumericConstraint)1024);
            // CATalog? on ADVanced lists every selectable view of the active measurement,
            // including built-in views.
            QueryUIAction actionViewList = new QueryUIAction(new OutDelegate<string>(GetViewList), null, new IScpiSetting[] { userViewList });
            StringParameter userViewParam = new StringParameter(userViewList);
            ScpiQuery cmdViewList = new ScpiQuery(null, actionViewList, new ScpiParameter[] { userViewParam });
            ScpiNode viewAdvanced = new ScpiNode("CATalog", null, cmdViewList);
            advancedNode.AddChild(viewAdvanced);

            // User view catalog
            ScpiNode viewAdvUser = advancedNode.FindChild("USER");
            // An existing USER node is reused, so the user catalog is attached under it and not
            // under a duplicate.
            if (viewAdvUser == null)
            {
                viewAdvUser = advancedNode.AddChild("USER");
            }
            StringDataElement userViewAdvList = new StringDataElement("", 0, (NumericConstraint)1024);
            // USER:CATalog? lists only user-generated views.
            QueryUIAction actionUserViewAdvList = new QueryUIAction(new OutDelegate<string>(GetUserViewList), null, new IScpiSetting[] { userViewAdvList });
            StringParameter userViewAdvParam = new StringParameter(userViewAdvList);
            ScpiQuery cmdUserViewAdvList = new ScpiQuery(null, actionUserViewAdvList, new ScpiParameter[] { userViewAdvParam });
            ScpiNode viewAdvUserCatalog = new ScpiNode("CATalog", null, cmdUserViewAdvList);
            viewAdvUser.AddChild(viewAdvUserCatalog);
            //DISPlay:VIEW:ADVanced:SELect <name>

            Action<string> drvSelectedView = (selName) => SelectView(selName);
            // Returns the active view's name; with no active view it throws an illegal-parameter
            // error instead of returning an empty string.
            Func<string> drvGetActiveView =  () =>
                {
                    IVirtualViewManager vvm = InstrumentServiceProvider.GetService<IVirtualViewManager>();
                    if (vvm.ActiveView != null)
                       return vvm.ActiveView.ViewInfo.Name;
                    else
                       throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_ILLEGAL_PARAMETER_VALUE,new Exception("No active view"));
                    };  

            StringDataElement viewName = new StringDataElement("");
            StringParameter parViewName = new StringParameter(viewName);
            CommandUIAction actionViewSelect = new CommandUIAction(drvSelectedView, null, new IScpiSetting[] { viewName });
            // The query writes the active view name into the same viewName element that the SELect
            // command reads its argument from.
            QueryUIAction actionViewSelectQuery = new QueryUIAction(drvGetActiveView, viewName, null);
            
            ScpiCommand cmdViewSelect = new ScpiCommand(new ScpiParameter[] { parViewName }, actionViewSelect);
            ScpiQuery cmdViewSelectQuery = new ScpiQuery(null, actionViewSelectQuery, new ScpiParameter[] { parViewName });

            ScpiNode viewAdvUserSelect = new ScpiNode("SELect", cmdViewSelect, cmdViewSelectQuery);
            advancedNode.AddChild(viewAdvUserSelect);
        }
        private void GetUserViewList(out string userviews)
        {
            GetViewList(out userviews, true);
        }
        private void GetViewList(out string views)
        {
            GetViewList(out views, false);
        }
        /// <summary>
        /// Joins the names of the filtered views of the active measurement with commas and no
        /// spaces. For example, with views A (selectable) and B (selectable and user-generated),
        /// user=false gives "A,B" and user=true gives "B". No match gives an empty string.
        /// </summary>
        private void GetViewList(out string views, bool user)
        {
            views = "";
            IVirtualViewManager vvm = InstrumentServiceProvider.GetService<IVirtualViewManager>();
            Agilent.SA.Utils.AssertUtil.DebugAssert("MeasurementViewAdapter.GetUserViewList()", vvm != null, "vvm is null", "cannot get IVirtualViewManager");
            IVirtualView vv = vvm.ActiveView;
            if (vv == null)
            {
                // Throws a query error when there is no active view, so an empty catalog always
                // means the active measurement has no matching views.
                throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_QUERY_ERROR, new Exception("Cannot catalog Views when there is no active screen"));
            }
            // The flag puts a comma before every name except the first, so the result has no
            // leading or trailing separator.
            bool first = true;
            List<IViewInfo> filteredViewInfos = null;
            if (!user) // provide the recall list
            {
                filteredViewInfos = vv.MeasurementInfo.ViewInfos.FindAll(item => item.IsSelectable);
            }
            else
            {
                // provide the user view list
                filteredViewInfos = vv.MeasurementInfo.ViewInfos.FindAll(item => item.IsUserGen);
            }
            foreach (IViewInfo vInfo in filteredViewInfos)
            {
                if (!first)
                    views = views + ",";

                views = views + vInfo.Name;
                first = false;
            }
        }
        /// <summary>
        /// Checks run in order: a non-empty name, display enabled, then the name must match one of
        /// the active measurement's view infos. Selectable and non-selectable views both count.
        /// With no active view, the method returns without raising anything.
        /// </summary>
        private void SelectView(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_MISSING_PARAMETER, new Exception("Illegar parameter value"));
            }
            
            if (!_displayEnable.Value )
            {
                throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_SETTINGS_CONFLICT, new Exception("View SCPI cannot be used when Display is disabled"));
            }
            IVirtualViewManager vvm = InstrumentServiceProvider.GetService<IVirtualViewManager>();
            IVirtualView vv = vvm.ActiveView;
            if (vv != null)
            {
                 // The comparison ignores case, so "spectrum" finds a view named "Spectrum". The
                 // name is still raised exactly as the client sent it.
                 if (vv.MeasurementInfo.ViewInfos.FirstOrDefault(item => String.Compare(item.Name, name, true) == 0) == null)
                 {
                     throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_ILLEGAL_PARAMETER_VALUE, new Exception("View with the name " + name + " does not exist"));
                 }
                // Always selectView
                ((IVirtualUserViewManager)vvm).RaiseSelect(name);
            }
        }
        /// <summary>
        /// Rejects an empty name, a disabled display, a missing active view, and a name that
        /// matches an existing user view ignoring case. A built-in view with the same name does not
        /// block creation.
        /// </summary>
        private void CreateUserView(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_MISSING_PARAMETER, new Exception("Illegar parameter value"));
            }
            if (!_displayEnable.Value)
            {
                throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_SETTINGS_CONFLICT, new Exception("UserView SCPI cannot be used when Display is disabled"));
            }
            IVirtualViewManager vvm = InstrumentServiceProvider.GetService<IVirtualViewManager>();
            if (vvm.ActiveView == null)
            {
                throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_PROGRAM_RUNTIME_ERROR, new Exception("Cannot create UserView without an active screen"));
            }
            if (vvm.ActiveView.MeasurementInfo.ViewInfos.FirstOrDefault(item => item.IsUserGen && String.Compare(item.Name, name, true) == 0) != null)
            {
                throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_ILLEGAL_PARAMETER_VALUE, new Exception("User View with the name " + name + " exists"));
            }
            ((IVirtualUserViewManager)vvm).RaiseCreate(name);
        }
        /// <summary>
        /// Acts on the measurement's ActiveViewInfo. If that is null, nothing is raised and no
        /// error is reported; if it is a built-in view, a runtime error names its label.
        /// </summary>
        private void DeleteUserView()
        {
            if (!_displayEnable.Value)
            {
                throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_SETTINGS_CONFLICT, new Exception("UserView SCPI cannot be used when Display is disabled"));
            }
            IVirtualViewManager vvm = InstrumentServiceProvider.GetService<IVirtualViewManager>();
            if (vvm.ActiveView == null)
            {
                throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_PROGRAM_RUNTIME_ERROR, new Exception("Cannot delete UserView without an active screen"));
            }
            IViewInfo info = vvm.ActiveView.MeasurementInfo.ActiveViewInfo;
            if (info != null)
            {
                if (!info.IsUserGen)
                {
                    throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_PROGRAM_RUNTIME_ERROR, new Exception(info.Label + " is not a user view"));
                }
                ((IVirtualUserViewManager)vvm).RaiseDelete();
            }
        }
        /// <summary>
        /// RaiseDelete takes no name and acts on the selected view, so each user view is selected
        /// first and then deleted. The select-then-delete order is what makes each pass remove that
        /// view.
        /// </summary>
        private void DeleteAll()
        {
            if (!_displayEnable.Value)
            {
                throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_SETTINGS_CONFLICT, new Exception("UserView SCPI cannot be used when Display is disabled"));
            }
            IVirtualViewManager vvm = InstrumentServiceProvider.GetService<IVirtualViewManager>();
            if (vvm.ActiveView == null)
            {
                throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_PROGRAM_RUNTIME_ERROR, new Exception("Cannot delete UserView without an active screen"));
            }
           
            if (vvm.ActiveView.MeasurementInfo.ViewInfos != null)
            {
                foreach (IViewInfo info in vvm.ActiveView.MeasurementInfo.ViewInfos)
                {
                    if (info.IsUserGen)
                    {
                       // SelectView runs its own name and display checks again for each view in
                       // the loop.
                       SelectView(info.Name);
                       ((IVirtualUserViewManager)vvm).RaiseDelete();
                    }
                }
            }
        }
        /// <summary>
        /// The new name must not match any user view ignoring case. That includes the active view's
        /// own name, so renaming "Mine" to "MINE" is rejected. Both MeasurementInfo.ActiveViewInfo
        /// and the active view's ViewInfo must be user-generated before the rename is raised.
        /// </summary>
        private void RenameUserView(string newName)
        {
            if (string.IsNullOrEmpty(newName))
            {
                throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_MISSING_PARAMETER, new Exception("Illegar parameter value"));
            }
            if (!_displayEnable.Value)
            {
                throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_SETTINGS_CONFLICT, new Exception("UserView SCPI cannot be used when Display is disabled"));
            }
            IVirtualViewManager vvm = InstrumentServiceProvider.GetService<IVirtualViewManager>();
            if (vvm.ActiveView == null)
            {
                throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_PROGRAM_RUNTIME_ERROR, new Exception("Cannot rename UserView without an active screen"));
            }
            if (vvm.ActiveView.MeasurementInfo.ViewInfos.FirstOrDefault(item => item.IsUserGen && String.Compare(item.Name, newName, true) == 0) != null)
            {
                throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_ILLEGAL_PARAMETER_VALUE, new Exception("User view with the name " + newName + " already exists"));
            }
            // ActiveViewInfo is used without a null check here, unlike in DeleteUserView.
            if (!vvm.ActiveView.MeasurementInfo.ActiveViewInfo.IsUserGen)
            {
                throw new InstrumentException(ScpiStatusNumber.SCPI_ERROR_ILLEGAL_PARAMETER_VALUE, new Exception("Active view is not a user view"));
            }
            IVirtualView theView = vvm.ActiveView;
            if (theView != null && theView.ViewInfo.IsUserGen)
            {
                ((IVirtualUserViewManager)vvm).RaiseRename(newName);
            }
        }
        /// <summary>
        /// Supplies the display annotation and graticule parameters and binds each visible one to
        /// its SCPI command. SkipDataCollect is set in the constructor, before InitializeFactory
        /// runs.
        /// </summary>
        private class LocalStateFactory : StateFactoryBase
        {
            public LocalStateFactory() : base("ApplicationViewStateFactory")
            {
                SkipDataCollect = true;
            }
            /// <summary>
            /// base.InitializeFactory runs first, and then each parameter is added before
            /// SetScpiCommand binds it, since binding refers to an added parameter.
            /// </summary>
            protected internal override void InitializeFactory()
            {
                base.InitializeFactory();
                // Measurement bar visibility; it starts and resets to shown.
                BooleanParameter measBarVisible = new BooleanParameter()
                {
                    Key = "MeasBarVisible",
                    DisplayName = "Meas Bar",
                    DefaultValue = true,
                    Value = true,
                    SaveRecallType = 22,
                };
                Add(measBarVisible);
                SetScpiCommand(measBarVisible, ":DISPlay:ANNotation:MBAR[:STATe]");

                // Whole-screen annotation switch; on by default.
                BooleanParameter scrAnnotEnable = new BooleanParameter()
                {
                    Key = "ScreenAnnotState",
                    DisplayName = "Screen",
                    DefaultValue = true,
                    Value = true,
                    SaveRecallType = 22,
                };
                Add(scrAnnotEnable);
                SetScpiCommand(scrAnnotEnable, "DISPlay:ANNotation:SCReen[:STATe]");

                // Active-function area visibility; on by default.
                BooleanParameter scrtxtFuncAPulseEnable = new BooleanParameter()
                {
                    Key = "ActiveFunctionVisible",
                    DisplayName = "Active Function",
                    DefaultValue = true,
                    Value = true,
                    SaveRecallType = 22,
                };
                Add(scrtxtFuncAPulseEnable);
                SetScpiCommand(scrtxtFuncAPulseEnable, ":DISPlay:ACTivefunc[:STATe]");

                // Graticule grid on/off. It has no DisplayName or SaveRecallType, and its command
                // path carries the TRACe<> suffix placeholder.
                BooleanParameter gratEnable = new BooleanParameter()
                {
                    Key = "GraticuleState",
                    DefaultValue = true,
                    Value = true
                };
                Add(gratEnable);
                SetScpiCommand(gratEnable, "DISPlay:WINDow:TRACe<>:GRATicule:GRID[:STATe]");

                // Trace annotation is the only annotation here that is off by default.
                BooleanParameter traceAnnotEnable = new BooleanParameter()
                {
                    Key = "TraceAnnotState",
                    DisplayName = "Trace",
                    DefaultValue = false,
                    Value = false,
                };
                Add(traceAnnotEnable);
                SetScpiCommand(traceAnnotEnable, "DISPlay:ANNotation:TRACe[:STATe]");

                // Holds whether the trace annotation control is shown to the user; it starts
                // Hidden and has no SCPI command.
                EnumParameter<KeyState> traceAnnotSupport = new EnumParameter<KeyState>(true)
                {
                    Key = "TraceAnnotSupport",
                    DefaultValue = KeyState.Hidden,
                    Value = KeyState.Hidden,
                    SaveRecallType = 0,
                };
                Add(traceAnnotSupport);

            }
        }

    }
}
