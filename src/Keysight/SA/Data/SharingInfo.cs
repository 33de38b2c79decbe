/*
 * Holds one SCPI string with optional exclusion and alias lists, and flags saying whether it may
 * be sent as a query, a command or both; values are set only through the constructors.
 */
using System.Collections.Generic;

namespace Keysight.SA.Data
{
    /// <summary>
    /// Use this class to mark the ones that are exposed in the SA simulated environment.
    /// </summary>
    public class SharingInfo
    {
        public SharingInfo(string scpi, List<string> exclusions = null, bool isQuery = true, bool isCommand = true, List<string> aliasCommands = null)
        {
            this.ScpiString = scpi;
            this.ExclusionList = exclusions;
            this.IsQuery = isQuery;
            this.IsCommand = isCommand;
            this.AliasCommands = aliasCommands;
        }

        /// <summary>
        /// For items with no exclusions or aliases; both lists are left null rather than empty.
        /// </summary>
        public SharingInfo(string scpi, bool isQuery, bool isCommand) : this(scpi, null, isQuery, isCommand, null) { }

        #region Properties
        public string ScpiString { get; private set; }
        public List<string> ExclusionList { get; private set; }
        public bool IsQuery { get; private set; }
        public bool IsCommand { get; private set; }
        public List<string> AliasCommands { get; private set; }
        #endregion Properties
    }
}
