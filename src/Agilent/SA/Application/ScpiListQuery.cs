/*
 * Builds SCPI query nodes whose answers are lists of doubles, and holds the list output settings
 * they share. One static ListParameter is created lazily and handed to every query that the three
 * CreateScpiNode overloads build. Those overloads cover a numeric-suffix index, a list argument,
 * or no argument. Because that instance is shared, SetDataFormat and SetByteOrder change settings
 * held by every node built here. InitListQueryParameter, which each CreateScpiNode call runs,
 * resets the output format, output parameter and byte order on that shared instance.
 */
using Keysight.Ccl.Api.UI;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;
using Keysight.SA.Data;
using Keysight.SA.Data.CdfExtensions;

namespace Agilent.SA.Application
{
    public class ScpiListQuery
    {
        public delegate Keysight.Ccl.Api.UI.ListValue ListNumericSuffixQueryDelegate(int index);
        public delegate Keysight.Ccl.Api.UI.ListValue ListParamQueryDelegate(Keysight.Ccl.Api.UI.ListValue val);
        public delegate Keysight.Ccl.Api.UI.ListValue ListQueryDelegate();

        /// <summary>
        /// One instance shared by every query this class creates, holding the data format and byte
        /// order settings.
        /// </summary>
        private static Keysight.Ccl.Api.UI.Scpi.ListParameter _listQueryParameter;

        public static Keysight.Ccl.Api.UI.Scpi.ListParameter ListQueryParameter
        {
            get
            {
                // Built on first access around a one-element zero double list that serves as the
                // initial data element. Its output starts as big endian.
                return _listQueryParameter ??
                       (_listQueryParameter =
                        new Keysight.Ccl.Api.UI.Scpi.ListParameter(new Keysight.Ccl.Api.UI.ListDataElement(new Keysight.Ccl.Api.UI.ListValue(new double[1])))
                            {DoLittleEndian = false, UseSadSingleDoublePatch = true});
            }
        }

        /// <summary>
        /// The query delegate receives the index taken from the node's numeric suffix, which is
        /// limited by isZeroBase and maxSuffix.
        /// </summary>
        public static ScpiNode CreateScpiNode(string mnemonic, bool isZeroBase, int maxSuffix, ListNumericSuffixQueryDelegate listQuery)
        {
            // The same suffix element is given to both the action and the node.
            SANumericSuffixDataElement suffix = new SANumericSuffixDataElement(isZeroBase, maxSuffix, false);
            InitListQueryParameter();
            QueryUIAction action;
            action = new QueryUIAction(listQuery, ListQueryParameter.DataElement, suffix);
            ScpiQuery query = new ScpiQuery(null, action, ListQueryParameter);
            ScpiNode node = new ScpiNode(mnemonic, null, query) { NumericSuffix = suffix };
            return node;
        }

        public static ScpiNode CreateScpiNode(string mnemonic, ListParamQueryDelegate listQuery)
        {
            var listValue = new Keysight.Ccl.Api.UI.ListDataElement(new Keysight.Ccl.Api.UI.ListValue(new double[1]));
            Keysight.Ccl.Api.UI.Scpi.DecimalNumericParameter doubleParameter = new DecimalNumericParameter(new Keysight.Ccl.Api.UI.DoubleDataElement(0.0, AccuracyFactory.Relative(10)));

            InitListQueryParameter();
            // Input and output are set on the shared instance. A later InitListQueryParameter
            // replaces OutputParameter but leaves this InputParameter in place.
            ListQueryParameter.InputParameter = doubleParameter;
            ListQueryParameter.OutputParameter = doubleParameter;
            // The one-entry parameter list makes this query take an argument. The same listValue
            // element serves as both the action's input and its output.
            ScpiQuery query = new ScpiQuery(new ScpiParameter[] { ListQueryParameter },
                                            new QueryUIAction(listQuery, listValue, listValue), ListQueryParameter);
            return new ScpiNode(mnemonic, null, query);
        }

        public static ScpiNode CreateScpiNode(string mnemonic, ListQueryDelegate listQuery)
        {
            var listValue = new Keysight.Ccl.Api.UI.ListDataElement(new Keysight.Ccl.Api.UI.ListValue(new double[1]));

            InitListQueryParameter();
            // The delegate takes no arguments, so only the shared parameter's data element is
            // passed as the result.
            QueryUIAction action = new QueryUIAction(listQuery, ListQueryParameter.DataElement);
            ScpiQuery query = new ScpiQuery(null, action, ListQueryParameter);
            return new ScpiNode(mnemonic, null, query);
        }

        public static void InitListQueryParameter()
        {
            // Runs on every CreateScpiNode call, so creating a node after SetDataFormat or
            // SetByteOrder returns the output to the no-prolog list format and big endian.
            ListQueryParameter.OutputFormat = ListResponseFormat.Ieee488ListNoProlog;
            ListQueryParameter.OutputParameter =
                new DecimalNumericParameter(
                    new DoubleDataElement(0.0, AccuracyFactory.Relative(10)));

            //what ListQueryParameter.DoLittleEndian actually does:
            //1) output: if true - little endian; false - big endian
            //2) Input: tell sa the client side is little endian or big endian
            //Here we reset ListQueryParameter.DoLittleEndian = false, so the output data is big endian
            ListQueryParameter.DoLittleEndian = false;
        }

        /// <summary>
        /// Full and Ascii select ASCII list input with no block prolog. Real32 and Real64,
        /// including the tuple variant, select block input with a prolog and float or double
        /// elements. Any other value leaves the settings unchanged.
        /// </summary>
        public static void SetDataFormat(Agilent.SA.Types.DataFormatType formatType)
        {
            switch (formatType)
            {
                case Agilent.SA.Types.DataFormatType.Full:
                case Agilent.SA.Types.DataFormatType.Ascii:
                    ListQueryParameter.EnableAsciiListInput = true;
                    ListQueryParameter.EnableBlockInput = false;
                    ListQueryParameter.OutputFormat = ListResponseFormat.Ieee488ListNoProlog;
                    ListQueryParameter.BlockElementType = typeof(byte);
                    break;
                case Agilent.SA.Types.DataFormatType.Real32:
                    ListQueryParameter.EnableAsciiListInput = false;
                    ListQueryParameter.EnableBlockInput = true;
                    ListQueryParameter.OutputFormat = ListResponseFormat.Ieee488ListWithProlog;
                    ListQueryParameter.BlockElementType = typeof(float);
                    break;
                case Agilent.SA.Types.DataFormatType.Real64:
                case Agilent.SA.Types.DataFormatType.Real64STupleWithOutCountIndex:
                    ListQueryParameter.EnableAsciiListInput = false;
                    ListQueryParameter.EnableBlockInput = true;
                    ListQueryParameter.OutputFormat = ListResponseFormat.Ieee488ListWithProlog;
                    ListQueryParameter.BlockElementType = typeof(double);
                    break;
            }
        }

        public static void SetByteOrder(Agilent.SA.Types.ByteOrderType type)
        {
            // LittleEndian gives true; every other value gives big endian.
            ListQueryParameter.DoLittleEndian =
                type == Agilent.SA.Types.ByteOrderType.LittleEndian ? true : false;
        }
    }
}
