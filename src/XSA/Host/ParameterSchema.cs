/*
 * Loads a tab-separated parameter schema and turns its rows into parameter objects or tables of
 * plain values. The constructor keeps every non-blank, non-comment line as an array of cells. Fill
 * builds one parameter, or one array of parameters, per row of a named dictionary and adds it to a
 * data dictionary, while Table only parses each row's default. Create branches on the type column:
 * a bracketed size goes to CreateArray; otherwise CreateParameter picks the parameter class,
 * SetLimits applies min and max to numeric ones, and ParseValue and ParseNumber convert the text.
 * Enum names are resolved by FindEnum against this assembly's enum types, which are scanned once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

using Agilent.SA.InstInterfaces;
using Keysight.SA.Data;

namespace Xsa.Host
{
    /// <summary>
    /// Reads the parameter schema (ParameterSchema.tsv beside the program): one line per parameter,
    /// tab-separated: dictionary, key, type, default, enum type, min, max, and optionally the save/recall flags
    /// (SaveRecallType names joined by '|'; State|Preset when absent). A type ending in [n] makes an
    /// array of n elements; a list default is comma-separated numbers. The dictionary "platform" holds the hardware
    /// capability flags.
    /// </summary>
    public class ParameterSchema
    {
        public const string FileName = "ParameterSchema.tsv";

        private readonly List<string[]> _rows = new List<string[]>();

        public ParameterSchema(string path)
        {
            foreach (string line in File.ReadAllLines(path))
            {
                // Lines that are whitespace only, or whose first non-blank character is '#', are
                // skipped.
                if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#", StringComparison.Ordinal))
                {
                    continue;
                }
                string[] cells = line.Split('\t');
                // Dictionary, key, type and default are read by index on every row, so four cells
                // is the minimum; later columns are checked by length where they are used.
                if (cells.Length < 4)
                {
                    throw new InvalidDataException(FileName + ": too few columns in '" + line + "'");
                }
                _rows.Add(cells);
            }
        }

        /// <summary>The schema file beside the program.</summary>
        public static ParameterSchema Default
        {
            // A new schema is built on each get, so every access reads the file again.
            get { return new ParameterSchema(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FileName)); }
        }

        /// <summary>Adds the parameters of one dictionary of the schema to target.</summary>
        public void Fill(string dictionary, IDataDictionary target)
        {
            // Rows match the dictionary by exact, case-sensitive comparison and are added in file
            // order.
            foreach (string[] row in _rows.Where(r => r[0] == dictionary))
            {
                target.Add(row[1], Create(row));
            }
        }

        /// <summary>The entries of one dictionary of plain values, e.g. the hardware capability flags.</summary>
        public Hashtable Table(string dictionary)
        {
            Hashtable table = new Hashtable();
            foreach (string[] row in _rows.Where(r => r[0] == dictionary))
            {
                // Assigning through the indexer means a repeated key keeps the last row's value; a
                // "bool" row with default "true" stores a boxed true.
                table[row[1]] = ParseValue(row[2], row[3], null);
            }
            return table;
        }

        private static object Create(string[] row)
        {
            string type = row[2];
            Type enumType = row.Length > 4 && row[4].Length > 0 ? FindEnum(row[4]) : null;
            int bracket = type.IndexOf('[');
            if (bracket > 0)
            {
                // For "double[4]": bracket is 6 and the length is 9, so Substring(7, 1) gives "4"
                // and the element type is "double".
                int size = int.Parse(type.Substring(bracket + 1, type.Length - bracket - 2), CultureInfo.InvariantCulture);
                return CreateArray(type.Substring(0, bracket), size, row, enumType);
            }
            IParameter parameter = CreateParameter(type, enumType);
            parameter.Key = row[1];
            SetLimits(parameter, row);
            parameter.DefaultValue = ParseValue(type, row[3], enumType);
            // Limits are set before the default, so the default is assigned with the range already
            // in place.
            parameter.Value = parameter.DefaultValue;
            if (row.Length > 7 && row[7].Length > 0)
            {
                // Enum.Parse reads comma-separated names as a flag combination, so "State|Preset"
                // becomes "State,Preset". Without this column the parameter keeps the
                // SaveRecallType its class gives it.
                parameter.SaveRecallType = (int)Enum.Parse(typeof(Agilent.SA.Serialize.SaveRecallType), row[7].Replace('|', ','));
            }
            return parameter;
        }

        private static IParameterArray CreateArray(string type, int size, string[] row, Type enumType)
        {
            // Enum, bool, string and list have their own array classes; every other type uses
            // ParameterArray with a factory that builds each element through CreateParameter.
            IParameterArray array = type == "enum" ? (IParameterArray)Activator.CreateInstance(typeof(EnumParameterArray<>).MakeGenericType(enumType), size)
                : type == "bool" ? new BooleanParameterArray(size)
                : type == "string" ? new StringParameterArray(size)
                : type == "list" ? new ListParameterArray(size)
                : new ParameterArray(size, () => CreateParameter(type, enumType));
            array.Key = row[1];
            if (row.Length > 7 && row[7].Length > 0)
            {
                array.SaveRecallType = (int)Enum.Parse(typeof(Agilent.SA.Serialize.SaveRecallType), row[7].Replace('|', ','));
            }
            // Each element gets the same limits and default from the row.
            foreach (IParameter element in array)
            {
                SetLimits(element, row);
                // ParseValue runs once per element, so every element gets its own value object,
                // for example a separate ListValue for list arrays.
                element.DefaultValue = ParseValue(type, row[3], enumType);
                element.Value = element.DefaultValue;
            }
            return array;
        }

        private static IParameter CreateParameter(string type, Type enumType)
        {
            switch (type)
            {
                case "bool": return new BooleanParameter();
                case "int": return new IntParameter();
                case "double": return new DoubleParameter();
                case "frequency": return new FrequencyParameter();
                case "amplitude": return new AmplitudeParameter();
                case "relamplitude": return new RelativeAmplitudeParameter();
                case "time": return new TimeParameter();
                case "impedance": return new ImpedanceParameter();
                case "string": return new StringParameter();
                case "onoff": return new OnOffParameter();
                case "enum": return (IParameter)Activator.CreateInstance(typeof(EnumParameter<>).MakeGenericType(enumType));
                case "list": return new SAListParameter<double>();
                default: throw new InvalidDataException(FileName + ": unknown type " + type);
            }
        }

        private static void SetLimits(IParameter parameter, string[] row)
        {
            INumericParameter numeric = parameter as INumericParameter;
            // A parameter that is not numeric, or a row with fewer than seven cells, is left
            // untouched; an empty min or max cell leaves that bound as it was.
            if (numeric == null || row.Length < 7)
            {
                return;
            }
            if (row[6].Length > 0)
            {
                numeric.MaxValue = ParseNumber(row[6]);
            }
            if (row[5].Length > 0)
            {
                numeric.MinValue = ParseNumber(row[5]);
            }
        }

        private static object ParseValue(string type, string text, Type enumType)
        {
            switch (type)
            {
                case "bool": return bool.Parse(text);
                case "int": return int.Parse(text, CultureInfo.InvariantCulture);
                case "string": return text;
                case "onoff": return Enum.Parse(typeof(OnOffValue), text, true);
                case "enum": return Enum.Parse(enumType, text, true);
                // "1,2.5,,3" gives the list 1, 2.5, 3; empty pieces are dropped, so an empty
                // default gives an empty list.
                case "list": return new Keysight.Ccl.Api.UI.ListValue(text.Split(',').Where(t => t.Length > 0).Select(ParseNumber).ToArray());
                // Double, frequency, amplitude, relamplitude, time and impedance defaults all
                // parse as plain numbers.
                default: return ParseNumber(text);
            }
        }

        private static double ParseNumber(string text)
        {
            // Only the exact lowercase words "inf" and "-inf" become infinities; other text is
            // parsed in the invariant culture, so '.' is the decimal separator in every locale.
            switch (text)
            {
                case "inf": return double.PositiveInfinity;
                case "-inf": return double.NegativeInfinity;
                default: return double.Parse(text, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>The program's enum types, read once.</summary>
        private static readonly Lazy<Type[]> Enums =
            new Lazy<Type[]>(() => typeof(ParameterSchema).Assembly.GetTypes().Where(t => t.IsEnum).ToArray());

        private static Type FindEnum(string name)
        {
            // A name may be a full or a simple name; if two enums in different namespaces share a
            // simple name, only the full name resolves.
            Type[] found = Enums.Value.Where(t => t.FullName == name || t.Name == name).ToArray();
            if (found.Length != 1)
            {
                throw new InvalidDataException(FileName + ": enum type " + name + (found.Length == 0 ? " not found" : " is ambiguous"));
            }
            return found[0];
        }
    }
}
