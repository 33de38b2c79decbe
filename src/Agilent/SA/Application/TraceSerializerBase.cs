/*
 * Base class for trace exporters that write measurement results as CSV, either to a file or to a
 * string. A subclass fills a sorted, integer-keyed result list in AddResults, and it can use
 * AddMeasResult to do so. DoExport and GetResults both clear that list and call AddResults. They
 * stop when CheckResultsList reports no results; otherwise they pass the list and one header per
 * entry to the CSV writer of DataExportSerializerBase. Both take the measurement lock first and
 * the data dictionary lock second. File export switches the thread to en-US culture while it
 * writes and restores the previous culture afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;

using Agilent.SA.InstInterfaces;
using Agilent.SA.Serialize;
using Keysight.SA.Data;
using Agilent.SA.Types;
using Agilent.SA.Utils;
using Keysight.Ccl.Api;

namespace Agilent.SA.Application
{
    public abstract class TraceSerializerBase : DataExportSerializerBase
    {

        #region Construction
        public TraceSerializerBase(object measSyncObject, string[] keys, DataDictionary data, string appName, string measName)
            : base(measSyncObject, keys, data)
        {
            // Prefix for the column headers, so results with keys 1 and 2 get the headers "Trace1"
            // and "Trace2".
            _measResultString = "Trace";

            _measResultList = new SortedList();
            _header = new DataFileHeader(Agilent.SA.Types.DataFileType.TraceMeas);
            _header.LoadData();
            _header.FileDescription = appName + ":" + measName;

            FileExtension = "csv";
            FileNameFilter = "Trace(*.csv)|*.csv";
            FilePrefix = "Trace";
            // Example: appName "A" and measName "M" give the folder "A\data\M\trace".
            InitialDirectory = appName + "\\data\\" + measName + "\\trace";
            // Export is on by default, while import stays off until a subclass sets _importable.
            _importable = false;

            // Get the message service to post any errors.
            _messageService = InstrumentServiceProvider.GetService<IMessageService>();

        }
        #endregion // Construction

        protected abstract void AddResults(string path, int index);

        #region Exporting functions
        /// <summary>
        /// Sealed so that every trace export uses the same order: lock, clear, fill, check, write.
        /// Subclasses change only what AddResults adds.
        /// </summary>
        protected sealed override bool DoExport(string path, int index)
        {
            lock (_measSyncRoot)
            {
                // The two locks are taken in the same order as in GetResults, which keeps the two
                // callers from waiting on each other in reverse order.
                lock (DataObject.SyncRoot)
                {
                    ClearMeasResult();
                    AddResults(path, index);
                    // An empty result list returns false before the culture is changed, so no file
                    // is created.
                    if (!CheckResultsList())
                    {
                        return false;
                    }
                    else
                    {
                        // We write the data out in notation independent of the user's regional setting.
                        System.Globalization.CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
                        System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");

                        // Only paths ending in .csv, in any letter case, are written. Any other
                        // extension restores the culture and returns false without creating a
                        // file.
                        if (string.Equals(Path.GetExtension(path), ".csv", System.StringComparison.OrdinalIgnoreCase))
                        {
                            try
                            {
                                // The false argument overwrites an existing file instead of
                                // appending to it.
                                using (StreamWriter tw = new StreamWriter(path, false))
                                {
                                    // The custom layout is used only when the flag is set and the
                                    // parameter table is not null; otherwise the standard CSV
                                    // layout is written.
                                    if (_useCustomParams && _customParams != null)
                                    {
                                        ConstructCustomCsvResults(tw, _customParams);
                                    }
                                    else
                                    {
                                        ConstructCsvResults(tw);
                                    }
                                }
                            }
                            finally
                            {
                                // Restoring the culture in finally means a failed write still
                                // leaves the thread's previous culture in place, while the
                                // exception still reaches the caller.
                                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                            }
                            return true;

                        }
                        else
                        {
                            System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                            return false;
                        }
                    }
                }
            }

        }

        private void FileErrorHandling(string fileName)
        {
            // A file that is missing after the relative name is resolved posts the file-not-found
            // SCPI status. A file that exists only clears the message line.
            string fullPath = GetAbsolutePath(fileName);
            if (!File.Exists(fullPath))
            {
                _messageService.PostErrorMsg(ScpiStatusNumber.FileNameNotFound, "");
            }
            else
            {
                TerminateMessageLine();
            }
        }

        private void TerminateMessageLine()
        {
            if (_messageService != null)
            {
                _messageService.ClearMsgLine();
            }
        }
        protected virtual bool CheckResultsList()
        {
            // Subclasses can override this to demand more than one result, which makes both export
            // and GetResults fail.
            return (_measResultList.Count > 0);
        }

        #endregion // exporting functions

        #region get Results

        /// <summary>
        /// Follows the same steps as DoExport but writes into a StringWriter and returns the text.
        /// It returns null when there are no results and never uses the custom layout.
        /// </summary>
        public string GetResults(string path, int index)
        {
            lock (_measSyncRoot)
            {
                lock (DataObject.SyncRoot)
                {
                    ClearMeasResult();
                    AddResults(path, index);
                    if (!CheckResultsList())
                    {
                        return null;
                    }
                    else
                    {
                        using (System.IO.StringWriter tr = new System.IO.StringWriter())
                        {
                            ConstructCsvResults(tr);
                            return tr.ToString();
                        }
                    }
                }
            }
        }

        #endregion //get results

        #region File CSV Constructors
        protected override void WriteFileHeaders(TextWriter tw)
        {
            tw.WriteLine("Trace");
            tw.WriteLine(_header.DataHeaderLine2);
            tw.WriteLine(_header.DataHeaderLine3);
            tw.WriteLine(_header.DataHeaderLine4);
        }

        protected override void ConstructCsvResults(TextWriter tw)
        {
            base.ConstructCsvResults(tw);
            // One header per entry, built from the list's keys in ascending order.
            ConvertCollectionToStringRaw(tw, _measResultList, CreateHeaders());
        }

        protected virtual string[] CreateHeaders()
        {
            string[] results = new string[_measResultList.Count];

            for (int counter = 0; counter < results.Length; ++counter)
            {
                results[counter] = _measResultString + _measResultList.GetKey(counter);
            }

            return results;
        }

        /// <summary>
        /// When _useCustomResultString is set, every header is the bare _measResultString without a
        /// key. For example, three results all get the header "Trace". Otherwise the headers are
        /// numbered as in CreateHeaders.
        /// </summary>
        protected override void ConstructCustomCsvResults(TextWriter tw, Hashtable parameters)
        {
            if (parameters != null)
            {
                base.ConstructCustomCsvResults(tw, parameters);
            }
   
            string[] results = new string[_measResultList.Count];

            if (_useCustomResultString)
            {
                for (int counter = 0; counter < results.Length; ++counter)
                {
                    results[counter] = _measResultString;
                }
            }
            else
            {
                for (int counter = 0; counter < results.Length; ++counter)
                {
                    results[counter] = _measResultString + _measResultList.GetKey(counter);
                }
            }

            ConvertCollectionToStringRaw(tw, _measResultList, results);
        }
        #endregion // File Constructors

        #region Measurement functions functions
        public void AddMeasResult(int num, object result)
        {
            // The indexer adds a new key or replaces the value already stored under that key, so
            // calling it twice with the same number keeps only the later result.
            _measResultList[num] = result;
        }

        protected override bool DoImport(string path, int index, List<IRecallWarning> warnings = null)
        {
            // Success depends only on IsImportable; no file content is read here.
            if (!IsImportable)
                return false;

            return true;
        }

        protected void ClearMeasResult()
        {
            _measResultList.Clear();
        }

        #endregion

        /// <summary>
        /// Spreads the points evenly across the span and sets the last one to the exact upper edge.
        /// Example: center 100, span 20 and 5 points give an increment of 5 and the values 90, 95,
        /// 100, 105 and 110. With 1 point the loop is skipped, so the only value is center +
        /// span/2.
        /// </summary>
        protected virtual double[] CreateLinearXArray(double center, double span, int points)
        {
            double[] results = new double[points];

            double increment = span / (points - 1);
            double start = center - span / 2;

            for (int idx = 0; idx < points - 1; ++idx)
            {
                results[idx] = start + increment * idx;
            }
            results[points - 1] = center + span / 2;

            return results;
        }


        #region Fields

        protected string _measResultString;
        private SortedList _measResultList;
        protected bool _useCustomParams;
        protected Hashtable _customParams;
        protected bool _useCustomResultString;

        IMessageService _messageService;

        #endregion //Fields

    }
}
