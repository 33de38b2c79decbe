/*
 * Registers three SCPI queries under CALCulate: DATA with a trace suffix, and COMPress and PEAKs
 * as its children, each routed to the current measurement. AddScpi builds DATA first because the
 * other two nodes are attached to the node it returns. All three share one numeric suffix element
 * built from the zero-base flag and the maximum suffix. Each query's QueryUIAction receives the
 * suffix and parameter data elements in the same order as its handler's arguments, and the handler
 * forwards them to the measurement that is active when the query runs.
 */
using System.Linq;
using Keysight.SA.Data;
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;
using Keysight.SA.Data.CdfExtensions;

namespace Agilent.SA.Application
{
    public class CalcDataCompPeak
    {
        /// <summary>
        /// These signatures fix the argument order the query actions must supply: trace index
        /// first, then the SCPI parameters in declaration order.
        /// </summary>
        private delegate ListValue ListCalcDataQueryDelegate(int index);
        private delegate ListValue ListCalcDataCompressQueryDelegate(int index, CalcDataCompressType compType, double soffset, double length, double roffset, int rlimit);
        private delegate ListValue ListCalcDataPeakQueryDelegate(int index, double threshold, double excursion, CalcDataPeakType peakType, CalcDataPeakLineType lineType);
        
        /// <summary>
        /// Zero defaults for omitted optional arguments; ExecCompress reads a zero length as the
        /// rest of the trace, a zero record offset as one record and a zero limit as no limit.
        /// </summary>
        public const double DEF_SOFFSET = 0;
        public const double DEF_LENGTH = 0;
        public const double DEF_ROFFSET = 0;
        public const int DEF_RLIMIT = 0;
        public const double DEF_THRESHOLD = 0;
        public const double DEF_EXCURSION = 0;
        //
        private ApplicationBase _application;
        /// <summary>
        /// Largest trace suffix accepted; it is paired with _isZeroBase when AddScpi builds the
        /// suffix element.
        /// </summary>
        private int _maxNumOfSuffix;
        private bool _isZeroBase;

        
        /// <summary>
        /// Constructor for CalcDataCompr/Peak class
        /// </summary>
        /// <param name="maxNumOfSuffix">number of max suffix for SCPI Command</param>
        /// <param name="isZeroBase">whether (Measurement) Trace is zero base or 1 base</param>
        /// <param name="application">Application implementing application</param>
        public CalcDataCompPeak(int maxNumOfSuffix, bool isZeroBase, ApplicationBase application)
        {
            _maxNumOfSuffix = maxNumOfSuffix;
            _isZeroBase = isZeroBase;
            _application = application;
        }

        public void AddScpi(ScpiTree theTree)
        {
            // One suffix element is shared by all three nodes, so they accept the same trace
            // numbers.
            SANumericSuffixDataElement numericSuffix = new SANumericSuffixDataElement(_isZeroBase, _maxNumOfSuffix, false);

            ScpiNode calcNode = ApplicationBase.FindOrCreateScpiNode(theTree.Root, "CALCulate");

            ScpiNode dataNode = AddScpiData(calcNode, numericSuffix);

            ScpiNode compressNode = AddScpiCompress(dataNode, numericSuffix);

            ScpiNode peakNode = AddScpiPeak(dataNode, numericSuffix);
        }

        public ScpiNode AddScpiData(ScpiNode calcNode, NumericSuffixDataElement numericSuffix)
        {
            ListParameter resultListParam = ScpiListQuery.ListQueryParameter; //just default
            ListDataElement resultList = resultListParam.DataElement;

            QueryUIAction calcDataTraceDataQuery = new QueryUIAction(new ListCalcDataQueryDelegate(DataCommand), resultList, numericSuffix);
            ScpiParameter[] returnParam = { resultListParam };
            ScpiQuery scpiQuery = new ScpiQuery(null, calcDataTraceDataQuery, returnParam);
            // An existing DATA node is reused as found and keeps its own query; only a newly
            // created node gets the trace data query. The suffix is assigned in either case.
            ScpiNode dataQueryNode = calcNode.FindChild("DATA");
            if (dataQueryNode == null)
            {
                dataQueryNode = new ScpiNode("DATA", null, scpiQuery);
            }
            calcNode.AddChild(dataQueryNode);
            dataQueryNode.NumericSuffix = numericSuffix;

            return dataQueryNode;
        }


        public ScpiNode AddScpiCompress(ScpiNode dataNode, NumericSuffixDataElement numericSuffix)
        {
            ListParameter resultListParam = ScpiListQuery.ListQueryParameter; //just default
            ListDataElement resultList = resultListParam.DataElement;

            // Block is the default compress type, although the type argument itself is not
            // optional.
            EnumDataElement enumCompuute = new EnumDataElement(CalcDataCompressType.Block);
            DoubleDataElement soffsetParam = new DoubleDataElement(DEF_SOFFSET, AccuracyFactory.Relative(10));
            DoubleDataElement lengthParam = new DoubleDataElement(DEF_LENGTH, AccuracyFactory.Relative(10));
            DoubleDataElement roffsetParam = new DoubleDataElement(DEF_ROFFSET, AccuracyFactory.Relative(10));
            IntDataElement rLimitParam = new IntDataElement(DEF_RLIMIT);

            // Data elements follow CompressCommand's argument order after the suffix; reordering
            // one side without the other would mismatch the values.
            QueryUIAction calcDataTraceCompQuery = new QueryUIAction(new ListCalcDataCompressQueryDelegate(CompressCommand), resultList, numericSuffix, enumCompuute, soffsetParam, lengthParam, roffsetParam,
                rLimitParam);
            EnumParameter compTypeParam = new EnumParameter(enumCompuute);
            DecimalNumericParameter soffsetParameter = new DecimalNumericParameter(soffsetParam);
            DecimalNumericParameter lengthParameter = new DecimalNumericParameter(lengthParam);
            DecimalNumericParameter roffsetParameter = new DecimalNumericParameter(roffsetParam);
            DecimalNumericParameter<int> rlimitParameter = new DecimalNumericParameter<int>(rLimitParam);
            // Only the compress type is required; the remaining arguments fall back to the DEF_
            // values.
            soffsetParameter.IsOptional = true;
            lengthParameter.IsOptional = true;
            roffsetParameter.IsOptional = true;
            rlimitParameter.IsOptional = true;

            ScpiParameter[] compInputParams = { compTypeParam, soffsetParameter, lengthParameter, roffsetParameter, rlimitParameter };

            ScpiParameter[] compReturnParam = { resultListParam };
            ScpiQuery compQuery = new ScpiQuery(compInputParams, calcDataTraceCompQuery, compReturnParam);

            ScpiNode compNode = new ScpiNode("COMPress", null, compQuery);

            dataNode.AddChild(compNode);

            return compNode;
        }

        public ScpiNode AddScpiPeak(ScpiNode dataNode, NumericSuffixDataElement numericSuffix)
        {
            ListParameter resultListParam = ScpiListQuery.ListQueryParameter; //just default
            ListDataElement resultList = resultListParam.DataElement;

            DoubleDataElement thresholdParam = new DoubleDataElement(DEF_THRESHOLD, AccuracyFactory.Relative(10));
            DoubleDataElement excursionParam = new DoubleDataElement(DEF_EXCURSION, AccuracyFactory.Relative(10));
            EnumDataElement enumPeakType = new EnumDataElement(CalcDataPeakType.Amplitude);
            EnumDataElement enumPeakLineType = new EnumDataElement(CalcDataPeakLineType.All);

            // Element order matches PeakCommand: suffix, threshold, excursion, peak type, line
            // type.
            QueryUIAction calcDataTracePeakQuery = new QueryUIAction(new ListCalcDataPeakQueryDelegate(PeakCommand), resultList,
                numericSuffix, thresholdParam, excursionParam, enumPeakType, enumPeakLineType);

            DecimalNumericParameter thresholdParameter = new DecimalNumericParameter(thresholdParam);
            DecimalNumericParameter excursionParameter = new DecimalNumericParameter(excursionParam);
            EnumParameter peakParam = new EnumParameter(enumPeakType);
            EnumParameter lineParam = new EnumParameter(enumPeakLineType);
            // Threshold and excursion must be given; peak type defaults to Amplitude and line type
            // to All.
            peakParam.IsOptional = true;
            lineParam.IsOptional = true;

            ScpiParameter[] peakInputParams = { thresholdParameter, excursionParameter, peakParam, lineParam };
            ScpiParameter[] peakReturnParam = { resultListParam };
            ScpiQuery peakQuery = new ScpiQuery(peakInputParams, calcDataTracePeakQuery, peakReturnParam);

            ScpiNode peakNode = new ScpiNode("PEAKs", null, peakQuery);

            dataNode.AddChild(peakNode);

            return peakNode;
        }

        /// <summary>
        /// CurrentMeasurement is read on every call, so the trace comes from whichever measurement
        /// is active when the query arrives.
        /// </summary>
        private ListValue DataCommand(int index)
        {
            //valid index will be passed in via the scpi
            MeasurementBase currentMeas = _application.CurrentMeasurement as MeasurementBase;
            ListValue res = currentMeas.GetCalcDataTrace(index);
            return res;
        }

        private ListValue CompressCommand(int index, CalcDataCompressType compType, double soffset, double length, double roffset, int rlimit)
        {
            //valid index will be passed in via the scpi
            MeasurementBase currentMeas = _application.CurrentMeasurement as MeasurementBase;
            // The compress settings are passed through as received, with no range check at this
            // level.
            ListValue res = currentMeas.GetCalcDataCompTrace(index, compType, soffset, length, roffset, rlimit);
            return res;
        }

        private ListValue PeakCommand(int index, double threshold, double excursion, CalcDataPeakType peakType, CalcDataPeakLineType lineType)
        {
            //valid index will be passed in via the scpi
            MeasurementBase currentMeas = _application.CurrentMeasurement as MeasurementBase;
            // Threshold, excursion and both enum choices are passed through as received.
            ListValue res = currentMeas.GetCalcDataPeakTrace(index, threshold, excursion, peakType, lineType);
            return res;
        }
    }        
}
