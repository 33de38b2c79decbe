/*
 * Turns a dictionary of named measurement values into comma-separated text and into plain .NET
 * types. ConstructCsvResults writes the four DataFileHeader lines and the optional pre-parameter
 * line. It then writes one line per parameter from BuildResultTable, which copies the selected
 * keys out of the DataDictionary, renames them through NameConversionTable and adds
 * AdditionalItemTable entries. ConvertCollectionToStringRaw lays values out as columns instead,
 * and ConvertCollectionToStdTypes copies them into plain arrays, strings and scalars. Numbers pass
 * through the SCPI conversions, which replace NaN and infinities with large finite values, and
 * DataFileHeader fills its text from SerializeService.
 */
namespace Agilent.SA.Application
{
    #region USING
    using System;
    using System.IO;
    using System.Collections;
    using Keysight.SA.Data;
    using Keysight.Ccl.Api;
    using Keysight.Ccl.Api.UI;
    using Agilent.SA.Serialize;
    using Agilent.Common.MemoryManager;
    using Keysight.NativeMemory.Arrays;
    using Agilent.SA.Utils;
    using System.IO.Compression;
    using Agilent.SA.Dsp.Arithmetic;
    using Agilent.SA.Dsp.WindowedDFT;
    using System.Collections.Generic;
    using Agilent.SA.Types;
    using ListValue = Keysight.Ccl.Api.UI.ListValue;
    #endregion

    /// <summary>
    /// The constructor leaves _header null, so a derived class must set it before any CSV writer
    /// runs, because WriteFileHeaders reads it.
    /// </summary>
    public abstract class DataExportSerializerBase : DataSerializerBase
    {
        #region Constants
        protected const string RET = "\r\n";
        protected const string COMMA = ",";
        #endregion

        #region protected members

        /// <summary>
        /// Names of the DataDictionary entries that BuildResultTable exports. The Keys getter casts
        /// this to string[], so it has to hold a string array.
        /// </summary>
        protected ICollection _keys;
        protected DataDictionary _dataDictionary;
        protected DataFileHeader _header;
        /// <summary>
        /// Optional line written right after the file header lines; null or empty writes nothing.
        /// </summary>
        protected string _preParamHeader;
        /// <summary>
        /// Maps an exported key to the name it is written under; the renaming is applied after the
        /// values are read.
        /// </summary>
        protected System.Collections.Hashtable _nameConversionTable;
        /// <summary>
        /// Extra key/value pairs that are added to the result only when their key is not already
        /// present.
        /// </summary>
        protected System.Collections.Hashtable _additionalItemTable;
        /// <summary>
        /// Lock object shared with the measurement. Derived classes hold it together with
        /// DataObject.SyncRoot while they read results.
        /// </summary>
        protected object _measSyncRoot;

        #endregion

        protected DataExportSerializerBase(object measSyncObject, string[] keys, DataDictionary dic)
        {
            _measSyncRoot = measSyncObject;
            _keys = keys;
            _dataDictionary = dic;
            _nameConversionTable = new Hashtable();
            _additionalItemTable = new Hashtable();
        }

        public string[] Keys
        {
            get { return (string[])_keys; }
            set { _keys = value; }
        }

        public System.Collections.Hashtable NameConversionTable
        {
            get { return _nameConversionTable; }
            set { _nameConversionTable = value; }
        }

        public System.Collections.Hashtable AdditionalItemTable
        {
            get { return _additionalItemTable; }
            set { _additionalItemTable = value; }
        }

        /// <summary>
        /// A null writer writes nothing. Otherwise this writes the header lines, the pre-parameter
        /// line, and then one line per BuildResultTable entry, in key order.
        /// </summary>
        protected virtual void ConstructCsvResults(TextWriter tw)
        {
            if (tw == null)
            {
                return;
            }

            WriteFileHeaders(tw);
            WritePreParamHeaders(tw);

            // SortedList orders the lines with the default comparer, so all keys, renamed and
            // additional ones included, must be comparable with one another.
            SortedList d = GetSortedList(BuildResultTable());
            ConvertCollectionToString(tw, d, "");
        }

        protected virtual SortedList GetSortedList(Hashtable src) //make virtual function for future expansion
        {
            return new SortedList(src);
        }

        protected virtual Hashtable BuildResultTable()
        {
            // Clone makes a separate shallow copy, so the renaming and adding below change only
            // this table and not the collection DataDictionary returned.
            Hashtable d = (Hashtable)DataDictionary.GetDataCollectionWithNoConversion(_dataDictionary, _keys, null).Clone();

            foreach (object key in _keys)
            {
                // Special case: Handle ISetParameter because DataDictionary.GetDataCollection strips information
                ISetParameter param = _dataDictionary[key] as ISetParameter;
                if (param != null)
                {
                    d[key] = param.Value;
                }
            }

            //Do any additional conversion
            //Convert Name field
            if (NameConversionTable.Count != 0)
            {
                // A rename removes the old key and adds the value under the new name. If that name
                // is already in the table, Hashtable.Add throws ArgumentException. Example: {Span:
                // 1e6} with the mapping Span→FreqSpan ends as {FreqSpan: 1e6}.
                foreach (DictionaryEntry de in NameConversionTable)
                {
                    if (d.Contains((de.Key)))
                    {
                        object val = d[de.Key];
                        d.Remove(de.Key);
                        d.Add(de.Value, val);
                    }
                }
            }

            //Add additional items
            if (AdditionalItemTable.Count != 0)
            {
                foreach (DictionaryEntry de in AdditionalItemTable)
                {
                    // Existing keys win, so an additional item never replaces a measured value.
                    if (!d.Contains(de.Key))
                    {
                        d.Add(de.Key, de.Value);
                    }
                }
            }

            return d;
        }

        /// <summary>
        /// Same layout as ConstructCsvResults, but it writes the caller's parameters directly, with
        /// no renaming and no additional items.
        /// </summary>
        protected virtual void ConstructCustomCsvResults(TextWriter tw, Hashtable parameters)
        {
            if (tw == null)
            {
                return;
            }

            WriteFileHeaders(tw);
            WritePreParamHeaders(tw);

            SortedList d = new SortedList(parameters);
            ConvertCollectionToString(tw, d, "");
        }

        /// <summary>
        /// Write file headers.
        /// </summary>
        /// <param name="tw">StreamWriter</param>
        protected virtual void WriteFileHeaders(TextWriter tw)
        {
            // Writes four lines in fixed order: data type, description, version and model, then
            // options and format version.
            tw.WriteLine(_header.DataHeaderLine1);
            tw.WriteLine(_header.DataHeaderLine2);
            tw.WriteLine(_header.DataHeaderLine3);
            tw.WriteLine(_header.DataHeaderLine4);
        }

        /// <summary>
        /// Write Pre-Param Header.
        /// </summary>
        /// <param name="tw">StreamWriter</param>
        protected virtual void WritePreParamHeaders(TextWriter tw)
        {
            if (!string.IsNullOrEmpty(_preParamHeader))
            {
                tw.WriteLine(_preParamHeader);
            }
        }

        /// <summary>
        /// Writes each header on its own line; a null or empty array writes nothing.
        /// </summary>
        protected virtual void WriteResultsHeaders(TextWriter tw, string[] resultHeaders)
        {
            if (resultHeaders == null || (resultHeaders.Length < 1))
                return;

            foreach (string header in resultHeaders)
            {
                tw.WriteLine(header);
            }
        }

        /// <summary>
        /// Writes one line per entry: the header prefix and the key, then each element preceded by
        /// a comma, then RET. Example: key Span with double[] {1, NaN} and an empty header gives
        /// Span,1,9.91E+37. The branches are tested in order, so a value matching several types
        /// takes the first one. A value of no listed type is written as one field, and a null value
        /// leaves that field empty after the comma.
        /// </summary>
        protected virtual void ConvertCollectionToString(TextWriter tw, IDictionary d, string header)
        {
            if (tw == null)
            {
                return;
            }

            foreach (DictionaryEntry de in d)
            {
                tw.Write(header + de.Key);
                if (de.Value is IParameterArray)
                {
                    foreach (IParameter param in (IParameterArray)de.Value)
                    {
                        tw.Write(COMMA);
                        tw.Write(ConvertToScpiEquivalent(param.Value));
                    }
                }

                else if (de.Value is ListValue)
                {
                    ListValue l = (ListValue)de.Value;
                    foreach (object obj in l.ToArray())
                    {
                        tw.Write(COMMA);
                        tw.Write(ConvertToScpiEquivalent(obj));
                    }
                }

                else if (de.Value is Array)
                {
                    foreach (object obj in (Array)de.Value)
                    {
                        tw.Write(COMMA);
                        tw.Write(ConvertToScpiEquivalent(obj));
                    }
                }

                else if (de.Value is ArraySegmentEx<float>)
                {
                    foreach (object obj in (ArraySegmentEx<float>)de.Value)
                    {
                        tw.Write(COMMA);
                        tw.Write(ConvertFloatToScpiEquivalent((float)obj));
                    }
                }

                else if (de.Value is SingleArray)
                {
                    foreach (object obj in (SingleArray)de.Value)
                    {
                        tw.Write(COMMA);
                        tw.Write(ConvertFloatToScpiEquivalent((float)obj));
                    }
                }

                else if (de.Value is ArraySegmentEx<double>)
                {
                    foreach (object obj in (ArraySegmentEx<double>)de.Value)
                    {
                        tw.Write(COMMA);
                        tw.Write(ConvertDoubleToScpiEquivalent((double)obj));
                    }
                }

                else if (de.Value is DoubleArray)
                {
                    foreach (object obj in (DoubleArray)de.Value)
                    {
                        tw.Write(COMMA);
                        tw.Write(ConvertDoubleToScpiEquivalent((double)obj));
                    }
                }

                else
                {
                    tw.Write(COMMA);
                    tw.Write(ConvertToScpiEquivalent(de.Value));
                }

                tw.Write(RET);
            }
        }

        /// <summary>
        /// Copies entries into output with string keys and plain .NET values. Parameter arrays
        /// become object arrays of their converted values, lists and arrays become typed arrays,
        /// and native float and double buffers become float[] and double[]. Enums become their
        /// names, and double, float, int, bool and string pass through unchanged. Any other type
        /// raises a debug assertion and is copied as is. A key already in output makes Add throw.
        /// </summary>
        protected void ConvertCollectionToStdTypes(IDictionary input, IDictionary output)
        {
            foreach (DictionaryEntry de in input)
            {
                // ToString turns integer keys such as 3 into "3", so keys of different types can
                // share one output dictionary.
                string key = de.Key.ToString();
                if (de.Value is IParameterArray)
                {
                    ArrayList values = new ArrayList();
                    foreach (IParameter param in (IParameterArray)de.Value)
                    {
                        values.Add(ConvertToScpiEquivalent(param.Value));
                    }
                    output.Add(key, values.ToArray());
                }

                else if (de.Value is ListValue)
                {                    
                    ListValue l = (ListValue)de.Value;
                    output.Add(key, ConvertToStdArray(l.ToArray(), l.ElementType));
                }

                else if (de.Value is Array)
                {
                    // An empty array is skipped, so its key is missing from output. Otherwise the
                    // runtime type of the first element is used as the element type for the whole
                    // array.
                    Array phonyArray = de.Value as Array;
                    if (phonyArray.Length > 0)
                    {
                        output.Add(key, ConvertToStdArray(phonyArray, phonyArray.GetValue(0).GetType()));
                    }
                }

                else if (de.Value is ArraySegmentEx<float>)
                {
                    ArraySegmentEx<float> o = de.Value as ArraySegmentEx<float>;
                    output.Add(key, o.ToArray());
                }

                else if (de.Value is SingleArray)
                {
                    SingleArray o = de.Value as SingleArray;
                    output.Add(key, ConvertToStdArray(o));
                }

                else if (de.Value is ArraySegmentEx<double>)
                {
                    ArraySegmentEx<double> o = de.Value as ArraySegmentEx<double>;
                    output.Add(key, o.ToArray());
                }

                else if (de.Value is DoubleArray)
                {
                    DoubleArray o = de.Value as DoubleArray;
                    output.Add(key, ConvertToStdArray(o));
                }

                else if (de.Value.GetType().IsEnum) // This is our std type hardcoded in DataDictionary.cs (GetDataCollection keyword list)
                {
                    output.Add(key, Enum.GetName(de.Value.GetType(), de.Value));
                }

                else if (de.Value is Double ||
                    de.Value is Single ||
                    de.Value is Int32 ||
                    de.Value is Boolean ||
                    de.Value is String)
                {
                    output.Add(key, de.Value);
                }
                else
                {
                    AssertUtil.DebugAssert(
                        "DataExportSerializerBase.ConvertCollectionToStdTypes",
                        false,
                        String.Format("key={0}: Value type({1}) is not supported as a standard type.", key, de.Value.GetType()));

                    output.Add(key, de.Value);
                }
            }
        }

        /// <summary>
        /// Builds a typed copy of arr: enum values become their names, and double, float, int and
        /// bool become arrays of that type. IsAssignableFrom is also true when elementType is a
        /// base type or interface of the target, such as object, so such types take the Double
        /// branch, and every element must then unbox as a double. Any other element type returns
        /// null.
        /// </summary>
        protected Array ConvertToStdArray(Array arr, Type elementType)
        {
            Array arrStd = null;

            if (elementType.IsEnum) // This is our std type hardcoded in DataDictionary.cs (GetDataCollection keyword list)
            {
                arrStd = new String[arr.Length];
                for (int i = 0; i < arr.Length; i++)
                {
                    // Enum.GetName gives null for a value with no named member, which leaves a
                    // null entry.
                    arrStd.SetValue(Enum.GetName(elementType, arr.GetValue(i)), i);
                }
            }

            else if (elementType.IsAssignableFrom(typeof(Double)))
            {
                arrStd = new Double[arr.Length];
                for (int i = 0; i < arr.Length; i++)
                {
                    arrStd.SetValue((Double)arr.GetValue(i), i);
                }
            }

            else if (elementType.IsAssignableFrom(typeof(Single)))
            {
                arrStd = new Single[arr.Length];
                for (int i = 0; i < arr.Length; i++)
                {
                    arrStd.SetValue((Single)arr.GetValue(i), i);
                }
            }

            else if (elementType.IsAssignableFrom(typeof(Int32)))
            {
                arrStd = new Int32[arr.Length];
                for (int i = 0; i < arr.Length; i++)
                {
                    arrStd.SetValue((Int32)arr.GetValue(i), i);
                }
            }

            else if (elementType.IsAssignableFrom(typeof(Boolean)))
            {
                arrStd = new Boolean[arr.Length];
                for (int i = 0; i < arr.Length; i++)
                {
                    arrStd.SetValue((Boolean)arr.GetValue(i), i);
                }
            }

            return arrStd;
        }
        /// <summary>
        /// Copies the native buffer into a new managed array of the same length; null in gives null
        /// out.
        /// </summary>
        protected float[] ConvertToStdArray(SingleArray arr)
        {
            if (arr == null)
                return null;

            float[] arrStd = new float[arr.Length];
            arr.CopyTo(arrStd);
            return arrStd;
        }

        protected double[] ConvertToStdArray(DoubleArray arr)
        {
            if (arr == null)
                return null;

            double[] arrStd = new double[arr.Length];
            arr.CopyTo(arrStd);
            return arrStd;
        }

        /// <summary>
        /// Writes entries as columns: an optional header row, then one row per element index up to
        /// the longest array. Scalars appear only in the first row, and shorter arrays leave empty
        /// fields. Example: entries {0: double[]{1,2,3}, 1: 5.0} with headers A,B give the rows A,B
        /// then 1,5 then 2, then 3, each on its own line.
        /// </summary>
        protected void ConvertCollectionToStringRaw(TextWriter tw, IDictionary d, string[] headers)
        {
            if (tw == null)
            {
                return;
            }

            int maxArrayIndex = 0;
            bool firstField = true;
            int i = 0;

            foreach (DictionaryEntry de in d)
            {
                // Header fields are comma-separated in entry order. When headers is shorter than
                // the dictionary, the extra columns get an empty header field.
                if (headers != null)
                {
                    if (firstField == false)
                    {
                        tw.Write(COMMA);
                    }
                    else
                    {
                        firstField = false;
                    }
                    if (i < headers.Length)
                    {
                        tw.Write(headers[i]);
                    }
                    i++;
                }
                // Each branch only raises maxArrayIndex to that value's length. Any other value,
                // null included, counts as one row.
                if (de.Value is IParameterArray)
                {
                    if (((IParameterArray)de.Value).Size > maxArrayIndex)
                    {
                        maxArrayIndex = ((IParameterArray)de.Value).Size;
                    }
                }

                else if (de.Value is ListValue)
                {
                    if (((ListValue)de.Value).Length > maxArrayIndex)
                    {
                        maxArrayIndex = ((ListValue)de.Value).Length;
                    }
                }

                else if (de.Value is Array)
                {
                    if (((Array)de.Value).Length > maxArrayIndex)
                    {
                        maxArrayIndex = ((Array)de.Value).Length;
                    }
                }

                else if (de.Value is ArraySegmentEx<float>)
                {
                    if (((ArraySegmentEx<float>)de.Value).Length > maxArrayIndex)
                    {
                        maxArrayIndex = ((ArraySegmentEx<float>)de.Value).Length;
                    }
                }

                else if (de.Value is SingleArray)
                {
                    if (((SingleArray)de.Value).Length > maxArrayIndex)
                    {
                        maxArrayIndex = ((SingleArray)de.Value).Length;
                    }
                }

                else if (de.Value is ArraySegmentEx<double>)
                {
                    if (((ArraySegmentEx<double>)de.Value).Length > maxArrayIndex)
                    {
                        maxArrayIndex = ((ArraySegmentEx<double>)de.Value).Length;
                    }
                }

                else if (de.Value is DoubleArray)
                {
                    if (((DoubleArray)de.Value).Length > maxArrayIndex)
                    {
                        maxArrayIndex = ((DoubleArray)de.Value).Length;
                    }
                }
                else if (1 > maxArrayIndex)
                {
                    maxArrayIndex = 1;
                }
            }

            // Zero means every entry was an empty array. The header row has already been written
            // at this point and is left without a line break.
            if (maxArrayIndex == 0)
            {
                return;
            }

            // write one line at a time
            tw.WriteLine();
            // The WriteLine just above ends the header row, or writes an empty line when headers
            // is null. Each row writes a field for every entry, so every row has the same number
            // of columns.
            for (int element = 0; element < maxArrayIndex; element++)
            {
                firstField = true;
                foreach (DictionaryEntry de in d)
                {
                    if (firstField == false)
                    {
                        tw.Write(COMMA);
                    }
                    else
                    {
                        firstField = false;
                    }

                    if (de.Value is IParameterArray)
                    {
                        if (element < ((IParameterArray)de.Value).Size)
                        {
                            tw.Write(ConvertToScpiEquivalent(((IParameterArray)de.Value)[element].Value));
                        }
                    }

                    else if (de.Value is ListValue)
                    {
                        if (element < ((ListValue)de.Value).Length)
                        {
                            tw.Write(ConvertToScpiEquivalent(((ListValue)de.Value)[element]));
                        }
                    }

                    else if (de.Value is Array)
                    {
                        if (element < ((Array)de.Value).Length)
                        {
                            tw.Write(ConvertToScpiEquivalent(((Array)de.Value).GetValue(element)));
                        }
                    }

                    else if (de.Value is ArraySegmentEx<float>)
                    {
                        if (element < ((ArraySegmentEx<float>)de.Value).Length)
                        {
                            tw.Write(ConvertFloatToScpiEquivalent(((ArraySegmentEx<float>)de.Value)[element]));
                        }
                    }

                    else if (de.Value is SingleArray)
                    {
                        if (element < ((SingleArray)de.Value).Length)
                        {
                            tw.Write(ConvertFloatToScpiEquivalent(((SingleArray)de.Value)[element]));
                        }
                    }

                    else if (de.Value is ArraySegmentEx<double>)
                    {
                        if (element < ((ArraySegmentEx<double>)de.Value).Length)
                        {
                            tw.Write(ConvertDoubleToScpiEquivalent(((ArraySegmentEx<double>)de.Value)[element]));
                        }
                    }

                    else if (de.Value is DoubleArray)
                    {
                        if (element < ((DoubleArray)de.Value).Length)
                        {
                            tw.Write(ConvertDoubleToScpiEquivalent(((DoubleArray)de.Value)[element]));
                        }
                    }

                    else if (element < 1)
                    {
                        // A scalar is written only in row 0; later rows leave its column empty.
                        tw.Write(ConvertToScpiEquivalent(de.Value));
                    }
                }
                tw.WriteLine();
            }
        }
        /// <summary>
        /// Maps NaN to 9.91E+37 and negative or positive infinity to -9.9E+37 or 9.9E+37, following
        /// the SCPI convention, so exported numbers are always finite. Any other value is returned
        /// unchanged.
        /// </summary>
        public static float ConvertFloatToScpiEquivalent(float value)
        {
            if (float.IsNaN(value)) { return 9.91E+37f; }
            else if (float.IsNegativeInfinity(value)) { return -9.9E+37f; }
            else if (float.IsPositiveInfinity(value)) { return 9.9E+37f; }
            else return value;
        }

        public static double ConvertDoubleToScpiEquivalent(double value)
        {
            if (double.IsNaN(value)) { return 9.91E+37; }
            else if (double.IsNegativeInfinity(value)) { return -9.9E+37; }
            else if (double.IsPositiveInfinity(value)) { return 9.9E+37; }
            else return value;
        }

        /// <summary>
        /// Only boxed double and float are converted; every other value, null included, is returned
        /// as given.
        /// </summary>
        public static object ConvertToScpiEquivalent(object value)
        {
            if (value is double)
            {
                return ConvertDoubleToScpiEquivalent((double)value);
            }
            if (value is float)
            {
                return ConvertFloatToScpiEquivalent((float)value);
            }
            return value;
        }

    }

    //--------------------------------------------------------------------------
    public class DataFileHeader
    {
        readonly DataFileType _dataFileType;
        string _dataFileDescription;
        string _version;
        private string _modelNumber;
        private string _optionList;
        string _fileFormatVersion;

        /// <summary>
        /// These three getters read SerializeService at call time, unlike the cached fields filled
        /// by LoadData.
        /// </summary>
        public string GetModel()
        {
            return SerializeService.Model;
        }

        public string GetVersion()
        {
            return SerializeService.FirmwareVersion;
        }

        public string GetOptions()
        {
            return SerializeService.Options;
        }

        /// <summary>
        /// Captures model, firmware version and options at construction. The description stays null
        /// until it is set.
        /// </summary>
        public DataFileHeader(DataFileType type)
        {
            _dataFileType = type;
            LoadData();
        }

        /// <summary>
        /// Overwrites the cached model, version and options with current SerializeService values
        /// and resets the format version to 01, discarding anything set through the properties.
        /// </summary>
        public void LoadData()
        {
            _modelNumber = SerializeService.Model;
            _version = SerializeService.FirmwareVersion;
            _optionList = SerializeService.Options;
            _fileFormatVersion = "01";
        }

        /// <summary>
        /// Always returns true; no comparison is made.
        /// </summary>
        public bool CompareInstrToFileVersion()
        {
            return true;
        }

        /// <summary>
        /// The name of the DataFileType value, e.g. MeasResult.
        /// </summary>
        public string DataHeaderLine1
        {
            get { return _dataFileType.ToString(); }
        }

        public DataFileType DataType
        {
            get { return _dataFileType; }
        }

        public string FileDescription
        {
            get { return _dataFileDescription; }
            set { _dataFileDescription = value; }
        }

        /// <summary>
        /// Alias for FileDescription. While the description is null, WriteLine writes an empty line
        /// for it.
        /// </summary>
        public string DataHeaderLine2
        {
            get { return FileDescription; }
            set { FileDescription = value; }
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }

        public string ModelNo
        {
            get { return _modelNumber; }
            set { _modelNumber = value; }
        }

        public string OptionList
        {
            get { return _optionList; }
            set { _optionList = value; }
        }

        public string FileFormatVersion
        {
            get { return _fileFormatVersion; }
            set { _fileFormatVersion = value; }
        }

        /// <summary>
        /// Reads as version,model. The setter trims the ends and splits on commas, so "1.0,X1"
        /// gives version 1.0 and model X1. The text needs at least one comma, or indexing
        /// lstrArr[1] throws IndexOutOfRangeException. Parts after a second comma are dropped, and
        /// a null or empty value leaves both fields unchanged. The switch has only a default case,
        /// so every file type parses the same way.
        /// </summary>
        public string DataHeaderLine3
        {
            get { return (_version + "," + _modelNumber); }
            set
            {
                string tmp = value;
                if (tmp != null && tmp != "")
                {
                    tmp = tmp.Trim();
                    switch (_dataFileType)
                    {
                        default:
                            string[] lstrArr;
                            lstrArr = tmp.Split(new char[] { ',' });
                            _version = lstrArr[0];
                            _modelNumber = lstrArr[1];
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads as options,format version, e.g. "OPT1,01". The setter follows the same split rules
        /// as DataHeaderLine3; inner parts are not trimmed, so "a, b" gives " b".
        /// </summary>
        public string DataHeaderLine4
        {
            get { return (_optionList + "," + _fileFormatVersion); }
            set
            {
                string tmp = value;
                if (tmp != null && tmp != "")
                {
                    tmp = tmp.Trim();
                    switch (_dataFileType)
                    {
                        default:
                            string[] lstrArr;
                            lstrArr = tmp.Split(new char[] { ',' });
                            _optionList = lstrArr[0];
                            _fileFormatVersion = lstrArr[1];
                            break;
                    }
                }
            }
        }
    }
}
