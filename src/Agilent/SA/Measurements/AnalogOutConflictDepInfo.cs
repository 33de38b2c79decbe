using System;
using Common.DR;
using Keysight.SA.Data;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Agilent.SA.Application;

namespace Agilent.SA.Measurements
{
    /// <summary>
    /// Class for the Analog Out Conflict data dependency
    /// </summary>
    public class AnalogOutConflictDepInfo : DataObjDepInfo
    {
        /// <summary>
        /// The only fixed superior is AnalogOutDepInfo, so this dependency is evaluated after
        /// Analog Out has settled. Any additionalSuperiors are merged into this list.
        /// </summary>
        static private Type[] _superiors = new Type[] { typeof(AnalogOutDepInfo) };

        private ActionEngine _actionEngine;
        private IMeasurement _meas;

        /// <summary>
        ///  Initializes a new instance of the <see cref="AnalogOutConflictDepInfo" /> class.
        /// </summary>
        /// <param name="meas">
        ///  The measurement.
        /// </param>
        public AnalogOutConflictDepInfo(IMeasurement meas)
            : this(meas, null, null)
        {
        }

        /// <summary>
        ///  Initializes a new instance of the <see cref="AnalogOutConflictDepInfo" /> class.
        /// </summary>
        /// <param name="meas">
        ///  The measurement.
        /// </param>
        /// <param name="engine">
        ///  The <see cref="ActionEngine" /> .
        ///  Used to control an alternate AnalogOutConflict action engine behavior. Typically this is used by FlexVNA
        ///  to provide a different behavior for the Conflict Action.
        /// </param>
        /// <param name="additionalSuperiors">
        ///  The additional superiors.
        ///  Used by derived measurements to indicate that the direct superior is derived.
        /// </param>
        public AnalogOutConflictDepInfo(IMeasurement meas, ActionEngine engine, Type[] additionalSuperiors)
            : base(
                 meas.DataDictionary["Analog Out Conflict"],
                                  meas.DataDictionary,
                                  DependencyInfo.GenerateMergedSuperiors(_superiors, additionalSuperiors),
                                  null
                                  )
        {
            this._meas = meas;
            // A null engine falls back to the default engine, built on the same data dictionary. A
            // supplied engine is used as is.
            if (engine == null)
                this._actionEngine = new ActionEngine(meas.DataDictionary);
            else
                this._actionEngine = engine;
        }

        /// <summary>
        /// FirstChange
        /// </summary>
        public override void FirstChange()
        {
            // An inactive measurement leaves the conflict parameter and the status bit untouched.
            if (!this._meas.IsActive)
                return;
            this._actionEngine.FirstChange();
        }

        /// <summary>
        /// Adjust
        /// </summary>
        public override void Adjust()
        {
            if (!this._meas.IsActive)
                return;
            this._actionEngine.Adjust();
        }

        /// <summary>
        /// Class for the Action Engine for Analog Out Conflict DD
        /// </summary>
        public class ActionEngine
        {
            /// <summary>
            /// This flag is static, so every ActionEngine instance shares it. The status bit is set
            /// or cleared only on a transition, and a clear from one instance also clears a bit
            /// that another instance set.
            /// </summary>
            protected static bool _warningConditionSet;
            private IEnumParameter _analogOut;
            private IBooleanParameter _analogOutConflict;
            private MeasEnumSupportTable<AnalogOutMode> _measSupportTable;

            /// <summary>
            ///  Initializes a new instance of the <see cref="ActionEngine" /> class.
            /// </summary>
            /// <param name="data">
            ///  The data.
            /// </param>
            public ActionEngine(IDataDictionary data)
            {
                // These lookups use 'as', so an entry of another type gives null. The first Adjust
                // would then throw a NullReferenceException.
                this._analogOut = data["Analog Out"] as IEnumParameter;
                this._analogOutConflict = data["Analog Out Conflict"] as IBooleanParameter;
                this._measSupportTable = data["AnalogOutSupported"] as MeasEnumSupportTable<AnalogOutMode>;
            }

            #region Methods
            /// <summary>
            /// FirstChange
            /// </summary>
            public virtual void FirstChange()
            {
            }

            /// <summary>
            /// Adjust
            /// </summary>
            public virtual void Adjust()
            {
                // Both steps read the same Analog Out mode. One updates the conflict parameter and
                // the other updates the instrument status bit.
                SetOrClearConflict();
                SetOrClearWarning();
            }

            /// <summary>
            /// This Method Sets Analog Out Conflict if Analog Out Mode Conflict Exists.
            /// Clears Analog Out Conflict If Analog Out Mode Does Not Have Conflict.
            /// </summary>
            protected void SetOrClearConflict()
            {
                AnalogOutMode mode = (AnalogOutMode)this._analogOut.Value;
                if (this._measSupportTable[mode].ConflictExists)
                {
                    // The parameter is written only when its value differs, so an Adjust with no
                    // change in mode writes nothing.
                    if (!this._analogOutConflict.Value)
                        this._analogOutConflict.Value = true;
                }
                else if (this._analogOutConflict.Value)
                    this._analogOutConflict.Value = false;
            }

            /// <summary>
            /// This Method Sets Analog Out Settings Conflict Flag if Analog Out Mode requires warning.
            /// Clears Analog Out Settings Conflict Flag if Analog Out Mode does not Require warning.
            /// </summary>
            protected void SetOrClearWarning()
            {
                AnalogOutMode mode = (AnalogOutMode)this._analogOut.Value;
                if (this._measSupportTable[mode].RequiresWarning)
                {
                    // The message service is called only when the shared flag changes state, so
                    // repeated Adjust calls do not reissue the same set or clear.
                    if (!_warningConditionSet)
                    {
                        IMessageService msgService = InstrumentServiceProvider.GetService<IMessageService>();
                        msgService.SetStatusBit(StatusQuestionableIntegrity.AnalogOutSettingsConflict);
                        _warningConditionSet = true;
                    }
                }
                else
                {
                    if (_warningConditionSet == true)
                    {
                        IMessageService msgService = InstrumentServiceProvider.GetService<IMessageService>();
                        msgService.ClearStatusBit(StatusQuestionableIntegrity.AnalogOutSettingsConflict);
                        _warningConditionSet = false;
                    }
                }
            }

            /// <summary>
            /// Method to check for the existence of conflci between Analog
            /// Out and Detector
            /// </summary>
            /// <param name="det"></param>
            /// <returns></returns>
            public static bool PossibleDetectorConflict(Detector det)
            {
                // Only the negative peak, sample and positive peak detectors return true. Every
                // other detector returns false.
                return ((det == Detector.NegativePeak) || (det == Detector.Sample) || (det == Detector.PositivePeak));
            }
            #endregion

            #region Properties
            /// <summary>
            ///  Get the analog out.
            /// </summary>
            /// <value>
            ///  The analog out.
            /// </value>
            public IEnumParameter AnalogOut
            {
                get { return this._analogOut; }
            }

            /// <summary>
            ///  Gets the analog out conflict.
            /// </summary>
            /// <value>
            ///  The analog out conflict.
            /// </value>
            public IBooleanParameter AnalogOutConflict
            {
                get { return this._analogOutConflict; }
            }

            /// <summary>
            ///  Gets the measurement support table.
            /// </summary>
            /// <value>
            ///  The measurement support table.
            /// </value>
            public MeasEnumSupportTable<AnalogOutMode> MeasSupportTable
            {
                get { return this._measSupportTable; }
            }    
            #endregion       
        }
    }
}
