/*
 * Groups undo/redo units into one entry that is labelled lazily and applied as a batch against a
 * measurement. The base item replays its units in insertion order and wraps the batch in
 * DeferResolve/Resolve so the measurement resolves once. The subclasses swap the redo step for a
 * callback, and the save/recall variants snapshot the whole state to a temporary file when they
 * are built, recall it on undo and then delete it. The preselector variant also puts a frequency
 * parameter back to its previous value.
 */
using Agilent.SA.Instrument.Shared;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Agilent.SA.Application;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Serialize;
using Agilent.SA.Utils;

namespace Keysight.SA.Data
{
    public class UndoRedoItem : DisposableBase, IUndoRedoItem
    {
        protected IMeasurement _measurement;

        private Func<string> _labelFunc;

        protected object _source;

        /// <summary>
        /// Holds units in the order they were added; Undo and Redo both walk this order from the
        /// start.
        /// </summary>
        protected List<IUndoRedoUnit> _undoRedoUnits = new List<IUndoRedoUnit>();

        public UndoRedoItem(object changeSource, IMeasurement meas, Func<string> labelFunc, bool onlysrcChange = false)
        {
            _measurement = meas;
            _labelFunc = labelFunc;
            _source = changeSource;
            OnlySourceChange = onlysrcChange;
        }

        public Func<string> LabelFunc
        {
            get { return _labelFunc; }
            set { _labelFunc = value; }
        }

        public object Source
        {
            get { return _source; }
        }

        public bool OnlySourceChange
        {
            get;
            set;
        }

        #region IUndoRedoItem Members
        /// <summary>
        /// Name for this change to be shown in the menu
        /// </summary>
        public string Label
        {
            get
            {
                if (_labelFunc != null)
                    return _labelFunc();
                else
                    return string.Empty;
            }
        }
        /// <summary>
        /// Adds an undo/redo unit to a collection
        /// </summary>
        /// <param name="unit"></param>
        public virtual void Add(IUndoRedoUnit unit)
        {
            // In source-only mode the first unit is kept and every later one is dropped, because
            // Redo replays only index 0.
            if (OnlySourceChange && _undoRedoUnits.Count == 1)
                return;

            // Units with a non-empty name are unique by name; a second unit named "Span" is
            // ignored, while units with null or empty names are always appended.
            if (!String.IsNullOrEmpty(unit.Name)
                && this._undoRedoUnits.Find(entry => entry.Name == unit.Name) != null)
                return; // check duplication

            this._undoRedoUnits.Add(unit);
        }
        /// <summary>
        /// Restore old value
        /// </summary>
        public virtual void Undo()
        {
            Trace.WriteLine("Undoing: " + this.Label);
            // Deferring resolution lets all units restore their values before the measurement
            // resolves once at the end.
            _measurement.DeferResolve();
            this._undoRedoUnits.ForEach(
              unit =>
              {
                  Trace.WriteLine(unit.ToString());
                  unit.Undo();
              });
            _measurement.Resolve();
        }

        /// <summary>
        /// Apply redo to value
        /// </summary>
        public virtual void Redo()
        {
            // Source-only redo replays just the first unit and skips DeferResolve/Resolve; an item
            // with no units does nothing.
            if (OnlySourceChange)
            {
                if (this._undoRedoUnits.Count > 0)
                    this._undoRedoUnits[0].Redo();
            }
            else
            {
                _measurement.DeferResolve();
                this._undoRedoUnits.ForEach(
                    unit => { unit.Redo(); });
                _measurement.Resolve();
            }
        }

        public List<IUndoRedoUnit> Units
        {
            get
            {
                return _undoRedoUnits;
            }
        }

        /// <summary>
        /// Parameters match by their own Equals, strings match when CompareTo returns 0, and every
        /// other source type, or a null source, never matches.
        /// </summary>
        public bool IsSourceEqual(object changeSource)
        {
            if (_source == null)
                return false;

            if (_source is IParameter)
                return _source.Equals(changeSource);

            if (_source is string && changeSource is string && ((string)_source).CompareTo(changeSource) == 0)
                return true;
            return false;
        }

        #endregion
    }

    /// <summary>
    /// Undo is inherited from the base and replays the units, while Redo runs the stored action
    /// instead of the units.
    /// </summary>
    public class ActionUndoRedoItem : UndoRedoItem
    {
        Action _action;
        public ActionUndoRedoItem(IMeasurement meas, string changeSource, Func<string> labelFunc, Action action)
          : base(changeSource, meas, labelFunc)
        {
            _action = action;
        }

        public override void Redo()
        {
            if (_action != null)
                _action();
        }
    }

    public class SaveRecallUndoRedoItem : UndoRedoItem
    {
        string _stateFile = null;
        Action _action;

        /// <summary>
        /// Passes a null measurement, so Undo falls back to the IStateManager service to recall the
        /// saved state.
        /// </summary>
        public SaveRecallUndoRedoItem(string changeSource, Func<string> labelFunc, Action action)
          : base(changeSource, null, labelFunc)
        {
            _action = action;
            // With disk access disabled or no state manager, _stateFile stays null and Undo later
            // does nothing.
            if (LicenseUtil.IsDiskAccessAllowed)
            {
                var annServ = InstrumentServiceProvider.GetService<IStateManager>();
                if (annServ == null)
                    return;
                // GetTempFileName creates an empty .tmp file. Only its unique name is reused with
                // a .state extension, and the .tmp file is deleted before the state is written.
                string tempFile = Path.GetTempFileName();
                _stateFile = tempFile.Replace(".tmp", ".state");
                File.Delete(tempFile);
                annServ.SaveState(_stateFile, FileType.Binary);
            }
        }

        public SaveRecallUndoRedoItem(IMeasurement meas, string changeSource, Func<string> labelFunc, Action action)
          : base(changeSource, meas, labelFunc)
        {
            _action = action;
            if (LicenseUtil.IsDiskAccessAllowed)
            {
                string tempFile = Path.GetTempFileName();
                _stateFile = tempFile.Replace(".tmp", ".state");
                File.Delete(tempFile);
                meas.SaveState(MeasStates.ALL, _stateFile, FileType.Binary);
            }
        }

        public override void Undo()
        {
            if (!String.IsNullOrEmpty(_stateFile))
            {
                var annServ = InstrumentServiceProvider.GetService<IStateManager>();
                // The measurement takes priority; the global state manager is used only when the
                // item was built without one.
                if (this._measurement != null)
                    this._measurement.RecallState(_stateFile);
                else if (annServ != null)
                    annServ.RecallState(_stateFile);
                // The snapshot file is deleted right after it is recalled.
                File.Delete(_stateFile);
            }
        }

        public override void Redo()
        {
            if (_action != null)
                _action();
        }

        /// <summary>
        /// Overridden to do nothing, since this item restores a full state snapshot rather than
        /// separate units.
        /// </summary>
        public override void Add(IUndoRedoUnit unit) { }
    }

    public class PreselectorCenterUndoRedoItem : SaveRecallUndoRedoItem
    {
        IFrequencyParameter m_preselAdj;

        public PreselectorCenterUndoRedoItem(IFrequencyParameter preselAdj, string changeSource, Func<string> labelFunc, Action action)
          : base(changeSource, labelFunc, action)
        {
            this.m_preselAdj = preselAdj;
        }

        public override void Undo()
        {
            // The saved state is recalled first, and only then is the preselector adjustment set
            // back to its PreviousValue, so the recall does not overwrite that value.
            base.Undo();
            this.m_preselAdj.Value = this.m_preselAdj.PreviousValue;
        }
    }
}
