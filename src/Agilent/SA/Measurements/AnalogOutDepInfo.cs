using System;
using Agilent.SA.InstInterfaces;
using Agilent.SA.Utils;
using Keysight.SA.Data;
using Common.DR;
using Agilent.SA.Types;
using Agilent.SA.Application;

namespace Agilent.SA.Measurements
{
    public class AnalogOutDepInfo : DataObjDepInfo
    {
        /// <summary>
        /// AnalogOutAutoDepInfo is the superior, so the Auto flag is settled before this Adjust
        /// reads it.
        /// </summary>
        private static Type[] _superiors = new Type[1] { typeof(AnalogOutAutoDepInfo) };
        private AnalogOutDepInfo.ActionEngine _actionEngine;
        private IMeasurement _meas;

		/// <summary>
        ///  Initializes a new instance of the <see cref="AnalogOutDepInfo" /> class.
        /// </summary>
        /// <param name="meas">
        ///  The measurement.
        /// </param>
        public AnalogOutDepInfo(IMeasurement meas)
          : this(meas, default(AnalogOutMode), null, null)
        {
        }

        /// <summary>
        ///  Initializes a new instance of the <see cref="AnalogOutDepInfo" /> class.
        /// </summary>
        /// <param name="meas">
        ///  The measurement.
        /// </param>
        /// <param name="autoModeDefault">
        ///  The auto Mode Default.
        /// </param>
        public AnalogOutDepInfo(IMeasurement meas, AnalogOutMode autoModeDefault)
          : this(meas, autoModeDefault, null, null)
        {
        }

        /// <summary>
        ///  Initializes a new instance of the <see cref="AnalogOutDepInfo" /> class.
        /// </summary>
        /// <param name="meas">
        ///  The measurement.
        /// </param>
        /// <param name="autoModeDefault">
        ///  The auto Mode Default.
        /// </param>
        /// <param name="engine">
        ///  The analog out action engine.
        ///  Used to control an alternate AnalogOut action engine behavior. Typically this is used by FlexVNA
        ///  to provide a different behavior for the Auto Mode Default Action.
        /// </param>
        /// <param name="additionalSuperiors">
        ///  The additional superiors.
        ///  Used by derived measurements to indicate that the direct superior is derived.
        /// </param>
        public AnalogOutDepInfo(IMeasurement meas, AnalogOutMode autoModeDefault, AnalogOutDepInfo.ActionEngine engine, Type[] additionalSuperiors)
          : base(meas.DataDictionary["Analog Out"], meas.DataDictionary, DependencyInfo.GenerateMergedSuperiors<Type>(AnalogOutDepInfo._superiors, additionalSuperiors), null)
        {
            this._meas = meas;
            // When an engine is supplied, the autoModeDefault argument is not applied to it. Only
            // a newly built engine receives it.
            if (engine == null)
                engine = new AnalogOutDepInfo.ActionEngine(meas.DataDictionary, autoModeDefault);
            this._actionEngine = engine;
        }

        /// <summary>
        /// First Change
        /// </summary>
        public override void FirstChange()
        {
            // An inactive measurement neither turns Auto off nor applies the auto default.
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
        ///  Gets or sets the auto mode default.
        /// </summary>
        /// <value>
        ///  The auto mode default.
        /// </value>
        public AnalogOutMode AutoModeDefault
        {
            get
            {
                // This forwards to the engine, so a change here alters the mode that the next
                // Adjust writes.
                return this._actionEngine.AutoModeDefault;
            }
            set
            {
                this._actionEngine.AutoModeDefault = value;
            }
        }

        /// <summary>
        ///  AnalogOutDepInfo Action Engine
        /// </summary>
        public class ActionEngine
        {
            private IEnumParameter _analogOut;
            private IBooleanParameter _analogOutAuto;
            private AnalogOutMode _autoModeDefault;
            /// <summary>
            /// This is true only while Adjust is writing Analog Out. FirstChange checks it to tell
            /// its own write apart from any other change.
            /// </summary>
            private bool _adjustInProcess;

            /// <summary>
            ///  Initializes a new instance of the <see cref="ActionEngine" /> class.
            /// </summary>
            /// <param name="data">
            ///  The data.
            /// </param>
            public ActionEngine(IDataDictionary data)
              : this(data, default(AnalogOutMode))
            {
            }

            /// <summary>
            ///  Initializes a new instance of the <see cref="ActionEngine" /> class.
            /// </summary>
            /// <param name="data">
            ///  The data.
            /// </param>
            /// <param name="autoModeDefault">
            ///  The auto Mode Default.
            /// </param>
            public ActionEngine(IDataDictionary data, AnalogOutMode autoModeDefault)
            {
                this._analogOut = data["Analog Out"] as IEnumParameter;
                this._analogOutAuto = data["Analog Out Auto"] as IBooleanParameter;
                this._autoModeDefault = autoModeDefault;
            }

            /// <summary>
            /// First Change
            /// </summary>
            public virtual void FirstChange()
            {
                // While Adjust is writing Analog Out, Auto stays on. Any other change to Analog
                // Out turns Auto off.
                if (this._adjustInProcess)
                    return;
                if (this._analogOutAuto.Value)
                    this._analogOutAuto.Value = false;
            }

            /// <summary>
            /// Adjust
            /// </summary>
            public virtual void Adjust()
            {
                // Nothing is written when Auto is off or Analog Out already equals the auto
                // default.
                if (!this._analogOutAuto.Value || (AnalogOutMode)this._analogOut.Value == this._autoModeDefault)
                    return;
                // The flag brackets the write, so a FirstChange raised during it does not switch
                // Auto off.
                this._adjustInProcess = true;
                this._analogOut.Value = this._autoModeDefault;
                this._adjustInProcess = false;
            }

            /// <summary>
            ///  Gets the analog out.
            /// </summary>
            /// <value>
            ///  The analog out.
            /// </value>
            public IEnumParameter AnalogOut
            {
                get
                {
                    return this._analogOut;
                }
            }

            /// <summary>
            ///  Gets the analog out auto.
            /// </summary>
            /// <value>
            ///  The analog out auto.
            /// </value>
            public IBooleanParameter AnalogOutAuto
            {
                get
                {
                    return this._analogOutAuto;
                }
            }

            /// <summary>
            ///  Gets or sets auto mode default. The default auto mode
            ///  action will be taken when the auto mode is on
            /// </summary>
            /// <value>
            ///  The auto mode default.
            /// </value>
            public AnalogOutMode AutoModeDefault
            {
                get
                {
                    return this._autoModeDefault;
                }
                set
                {
                    this._autoModeDefault = value;
                }
            }
        }
    }
}
