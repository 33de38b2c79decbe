/*
 * Exports a measurement's results. Derived classes implement AddResults and store each result with
 * AddMeasResult under an integer index. DoExport, GetResults and GetResultsList each take
 * _measSyncRoot and DataObject.SyncRoot with bounded retries, clear the list, call AddResults, and
 * produce output only if at least one result was added. CSV output is the base header and
 * parameter lines, followed by the results laid out as columns headed MeasResult plus the index.
 * Both locks are released in a finally block.
 */
namespace Agilent.SA.Application
{
    #region USING
    using System.IO;
    using Keysight.SA.Data;
    using System.Collections;
    using Agilent.SA.Serialize;
    using System.Threading;
    using Agilent.SA.Utils;
    using System.Collections.Generic;
    using Agilent.SA.Types;
    #endregion

    public abstract class MeasResultSerializerBase : DataExportSerializerBase
    {
        #region Constants
        const string _measResultString = "MeasResult";
        #endregion

        /// <summary>
        /// Results keyed by int index, so SortedList keeps them in numeric order; the list is
        /// cleared before each AddResults call.
        /// </summary>
        SortedList _measResultList;

        #region ABSTRACT METHOD
        /// <summary>
        /// Called with both locks held; it must fill the list through AddMeasResult.
        /// </summary>
        protected abstract void AddResults();
        #endregion

        public MeasResultSerializerBase(object measSyncObject, string[] keys, DataDictionary dic, string appName, string measName)
            : base(measSyncObject, keys, dic)
        {
            // These variables might be accessed from a worker thread
            _measResultList = new SortedList();

            // The DataFileHeader constructor already calls LoadData, so this second call re-reads
            // the same SerializeService values.
            _header = new DataFileHeader(DataFileType.MeasResult);
            _header.LoadData();

            if (measName != null)
            {
                _header.FileDescription = appName + ":" + measName;
            }
            else
            {
                _header.FileDescription = appName;
            }
            
            FileExtension = "csv";
            FileNameFilter = "Meas Result (*.csv)|*.csv";
            FilePrefix = "MeasR";
            if (measName != null)
            {
                // Example: appName SA and measName Swept give SA\data\Swept\results; with no
                // measurement name the result is SA\data\results.
                InitialDirectory = appName + "\\data\\" + measName + "\\results";
            }
            else
            {
                InitialDirectory = appName + "\\data\\results";
            }
            _importable = false;
        }

        protected override bool DoExport(string path, int index)
        {
            bool fileExported = false;
            bool _gotLock = false;
 
            // Get lock while we process
            const int numAttempts = 100;
            const int msTimeout = 20;
            const int msSleep = 10;
            // The test numTries++ < numAttempts allows 100 attempts. Each attempt waits up to 20
            // ms for the measurement lock, then up to 20 ms for DataObject.SyncRoot. If the second
            // wait fails, the first lock is released before a 10 ms sleep, so neither lock is held
            // while waiting. The worst case is about 100 × 50 ms = 5 s.
            for (int numTries = 0; numTries++ < numAttempts;)
            {
                if (Monitor.TryEnter(_measSyncRoot, msTimeout))
                {
                    if (!Monitor.TryEnter(DataObject.SyncRoot, msTimeout))
                    {
                        Monitor.Exit(_measSyncRoot);
                        Thread.Sleep(msSleep);
                        continue;
                    }

                    // Got lock
                    _gotLock = true;
                    break;
                }
            }

            if (_gotLock == false)
            {
                AssertUtil.DebugAssert("MeasResultSerializerBase.DoExport",
                    false,
                    "Failed to acquire lock");

                return false;
            }

            // The extension picks the format, ignoring case. .xml saves the DataDictionary values
            // for _keys, not the result list. .csv overwrites the file with ConstructCsvResults.
            // Any other extension exports nothing and returns false.
            try
            {
                ClearMeasResult();
                AddResults();
                if (CheckResultsList())
                {
                    if (string.Equals(System.IO.Path.GetExtension(path), ".xml", System.StringComparison.OrdinalIgnoreCase))
                    {
                        Hashtable data = DataDictionary.GetDataCollection(_dataDictionary, _keys);
                        SerializeService.Save(data, path, FileType.Xml);
                        fileExported = true;
                    }
                    else if (string.Equals(System.IO.Path.GetExtension(path), ".csv", System.StringComparison.OrdinalIgnoreCase))
                    {
                        using (StreamWriter sw = new StreamWriter(path, false))
                        {
                            ConstructCsvResults(sw);
                        }
                        fileExported = true;
                    }

                }
            }
            finally
            {
                // Releases the locks in reverse order of acquisition.
                Monitor.Exit(DataObject.SyncRoot);
                Monitor.Exit(_measSyncRoot);
            }
            return fileExported;
        }

        /// <summary>
        /// Never reads the file; the result only reflects IsImportable.
        /// </summary>
        protected override bool DoImport(string path, int index, List<IRecallWarning> warnings = null)
        {
            if (!IsImportable)
            {
                return false;
            }

            return true;
        }

        protected virtual bool CheckResultsList()
        {
            return (_measResultList.Count > 0);
        }

        /// <summary>
        /// Same retry scheme as DoExport, but it takes DataObject.SyncRoot first. Returns the CSV
        /// text, or null when the locks cannot be taken or no result was added.
        /// </summary>
        public string GetResults()
        {
            string strResults = null;
            bool _gotLock = false;

            // Get lock while we process
            const int numAttempts = 100;
            const int msTimeout = 20;
            const int msSleep = 10;
            for (int numTries = 0; numTries++ < numAttempts;)
            {
                if (Monitor.TryEnter(DataObject.SyncRoot, msTimeout))
                {
                    if (!Monitor.TryEnter(_measSyncRoot, msTimeout))
                    {
                        Monitor.Exit(DataObject.SyncRoot);
                        Thread.Sleep(msSleep);
                        continue;
                    }

                    // Got lock
                    _gotLock = true;
                    break;
                }
            }

            if (_gotLock == false)
            {
                AssertUtil.DebugAssert("MeasResultSerializerBase.GetResults",
                    false,
                    "Failed to acquire lock");

                return null;
            }

            try
            {
                ClearMeasResult();
                AddResults();
                if (CheckResultsList())
                {
                    using (StringWriter sw = new StringWriter())
                    {
                        ConstructCsvResults(sw);
                        strResults = sw.ToString();
                    }
                }
            }
            finally
            {
                Monitor.Exit(_measSyncRoot);
                Monitor.Exit(DataObject.SyncRoot);
            }
            return strResults;
        }

        /// <summary>
        /// Returns base parameters and results together in one SortedList with string keys, or null
        /// on lock failure or when there are no results. Result indexes become strings and sort as
        /// text, so 10 comes before 2.
        /// </summary>
        public SortedList GetResultsList()
        {
            SortedList results = null;
            bool _gotLock = false;

            // Get lock while we process
            const int numAttempts = 100;
            const int msTimeout = 20;
            const int msSleep = 10;
            for (int numTries = 0; numTries++ < numAttempts;)
            {
                if (Monitor.TryEnter(DataObject.SyncRoot, msTimeout))
                {
                    if (!Monitor.TryEnter(_measSyncRoot, msTimeout))
                    {
                        Monitor.Exit(DataObject.SyncRoot);
                        Thread.Sleep(msSleep);
                        continue;
                    }

                    // Got lock
                    _gotLock = true;
                    break;
                }
            }

            if (_gotLock == false)
            {
                AssertUtil.DebugAssert("MeasResultSerializerBase.GetResultsList",
                    false,
                    "Failed to acquire lock");

                return null;
            }

            try
            {
                ClearMeasResult();
                AddResults();
                if (CheckResultsList())
                {
                    results = new SortedList();
                    
                    Hashtable standardMeasResult = BuildResultTable();
                    ConvertCollectionToStdTypes(standardMeasResult, results);

                    ConvertCollectionToStdTypes(_measResultList, results);
                }
            }
            finally
            {
                Monitor.Exit(_measSyncRoot);
                Monitor.Exit(DataObject.SyncRoot);
            }
            return results;
        }

        /// <summary>
        /// Writes the base CSV block, then the results as columns; header i is built from the i-th
        /// smallest key.
        /// </summary>
        protected override void ConstructCsvResults(TextWriter tw)
        {
            base.ConstructCsvResults(tw);
            string[] headers = new string[_measResultList.Count];
            for (int i = 0; i < headers.Length; i++)
            {
                headers[i] = CreateHeaderName(i);
            }
            ConvertCollectionToStringRaw(tw, _measResultList, headers);
        }

        /// <summary>
        /// Example: key 3 gives MeasResult3.
        /// </summary>
        protected virtual string CreateHeaderName(int i)
        {
            return _measResultString + _measResultList.GetKey(i);
        }
        protected virtual void ConstructJustHeadersAndParams(TextWriter tw)
        {
            base.ConstructCsvResults(tw);
        }

        protected virtual void ConstructJustResults(TextWriter tw)
        {
            ConvertCollectionToStringRaw(tw, _measResultList, null);
        }

        /// <summary>
        /// Setting by index replaces any earlier result stored under the same num.
        /// </summary>
        protected void AddMeasResult(int num, object result)
        {
            _measResultList[num] = result;
        }

        protected void ClearMeasResult()
        {
            _measResultList.Clear();
        }
    }
}
