/*
 * Answers CALCulate:CLIMits:FAIL? with a stored boolean result. InitializeDataObject must run
 * before AddScpi, because AddScpi reads the parameter's data element. If the measurement is busy,
 * each query first waits for it to finish, then returns the stored value.
 */
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;
using Keysight.SA.Ccl.Extensions;
using Keysight.SA.Data;
using Keysight.Ccl.Api.UI;
using Agilent.SA.Utils;
using Agilent.SA.Data;
using Agilent.SA.InstInterfaces;


namespace Agilent.SA.Application
{
    public class CalcClimitsFail
    {
        private delegate bool ListCalcClimitsFailQueryDelegate();

        private ApplicationBase _application;
        private IDataDictionary _data;

        /// <summary>
        /// Result flag reported by the query; InitializeDataObject creates it with value and
        /// default both false.
        /// </summary>
        private IBooleanParameter _calcClimitsFailResult;
       
        public CalcClimitsFail(ApplicationBase application)
        {
            this._application = application;
            _data = _application.DataDictionary;
        }

        public void InitializeDataObject()
        {
            _calcClimitsFailResult = new BooleanParameter();
            _calcClimitsFailResult.Key = "Calculate Climits Fail";
            _calcClimitsFailResult.DefaultValue = false;
            _calcClimitsFailResult.Value = false;
            _calcClimitsFailResult.SaveRecallType = SaveRecallTypes.None | SaveRecallTypes.VerifySelfRecallVersion;
        }

        public void AddScpi(ScpiTree theTree)
        {
            ScpiNode calcNode = ApplicationBase.FindOrCreateScpiNode(theTree.Root, "CALCulate");

            ScpiNode climitsNode = ApplicationBase.FindOrCreateScpiNode(calcNode, "CLIMits");

            // The query reads and reports the inner boolean element of the result parameter.
            BooleanDataElement boolDataElement = (BooleanDataElement)_calcClimitsFailResult.DataElement.InnerDataElement;
            QueryUIAction calcClimitsFail = new QueryUIAction(new ListCalcClimitsFailQueryDelegate(ClimitsFailCommand), boolDataElement);
            ScpiParameter calcClimitsFailParam = new BoolParameter(boolDataElement);
            ScpiQuery scpiQuery = new ScpiQuery(null, calcClimitsFail, calcClimitsFailParam);

            ScpiNode failSCPI = new ScpiNode("FAIL", null, scpiQuery);

            climitsNode.AddChild(failSCPI);
        }

        private bool ClimitsFailCommand()
        {
            MeasurementBase currentMeas = _application.CurrentMeasurement as MeasurementBase;
            //settings like input amp and atten are grouped with trace acquisition, call wait to make sure all setting is done
            if (!currentMeas.IsIdle())
            {
                // Blocks until the running measurement completes before the flag is read; an idle
                // measurement skips the wait.
                currentMeas.WaitMeasureDone();
            }

            return _calcClimitsFailResult.Value;
        }
    }
}
