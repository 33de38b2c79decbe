using Keysight.Ccl.ApplicationFramework;
using Keysight.Ccl.Logging;
using Keysight.Ccl.Utils;
using System;
using System.Linq;
using Keysight.Ccl.Api.UI.Scpi;
using Keysight.Ccl.Api.UI.UIAdapters;

namespace Keysight.Ccl.Api.ApplicationFramework
{
    /// <summary>
    /// Abstract base class to perform common actions when extending application functionality via Features.
    /// </summary>
    public abstract class FeatureScpiBuilder
    {

# region Member Variables and Public Methods
        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureScpiBuilder"/> class.
        /// </summary>
        /// <param name="tree">The tree.</param>
        /// <param name="statusSystem">The status system.</param>
        protected FeatureScpiBuilder(ScpiTree tree, ScpiStatusSystem statusSystem)
        {
            m_tree = tree;
            m_statusSystem = statusSystem;
        }

#endregion

#region private methods
        /// <summary>
        /// Looks up a node whose text may list alternate mnemonics with '|' at any level. Only the
        /// first alternative of each level is kept, so "A|B:C|D" is looked up as "A:C". Brackets
        /// are then dropped, so "[X]" is looked up as "X". Whatever FindNode returns comes back,
        /// null included.
        /// </summary>
        ScpiNode SafeFindNode(string s)
        {
            // Check for SCPI anchor with multiple alias
            if (s.Split(new[] { '|' }).Length == 1)
            {
                // With no '|', the split gives back the whole string, so s is unchanged.
                s = s.Split(new[] { '|' })[0]; // this is a separate check for microscopic performance as most of the strings don't have the alias
            }
            else
            {
                int idx = s.LastIndexOf(":", StringComparison.Ordinal);
                if (idx > 0)
                {
                    // A '[' before the last colon marks an optional last level, as in "X[:Y]". Its
                    // closing ']' is left out of the alias check below.
                    if (s[idx - 1] == '[')
                    {
                        if (s.Substring(idx, s.Length - idx - 1).Contains("|"))
                        {
                            // Cutting at the first '|' after the last colon drops the last level's
                            // alternates before GetAnchorStr rebuilds the path.
                            s = GetAnchorStr(s.Substring(0, s.IndexOf('|', idx)));
                        }
                        else
                        {
                            s = GetAnchorStr(s);
                        }
                    }
                    else
                    {
                        if (s.Substring(idx + 1, s.Length - idx - 1).Contains("|"))
                        {
                            s = GetAnchorStr(s.Substring(0, s.IndexOf('|', idx)));
                        }
                        else
                        {
                            s = GetAnchorStr(s);
                        }
                    }
                }
                else
                {
                    // There is no colon past the first character, so the string is a single level
                    // and its first alternative is the name.
                    s = s.Split(new[] { '|' })[0];
                }
            }

            // Make sure to avoid the optional notation(which is not supported by the CCL scpi tree engine.)
            return m_tree.FindNode(s.Replace("[", "").Replace("]", ""));
        }

        /// <summary>
        /// Joins the first part with everything from the first '[' or ':' of each later part, which
        /// drops the alternate mnemonic in front of it. For example, "SENSe|SENS2:FREQuency" gives
        /// "SENSe:FREQuency". A later part holding neither character adds nothing.
        /// </summary>
        private static string GetAnchorStr(string s)
        {
            string[] stringSeparators = new string[] { "|" };
            string[] result = s.Split(stringSeparators, StringSplitOptions.None);
            s = result[0];
            for (int k = 1; k < result.Length; k++)
            {
                int index = result[k].IndexOfAny(new[] { '[', ':' });
                if (index >= 0)
                {
                    s += result[k].Substring(index);
                }
            }
            return s;
        }

        /// <summary>extracts the anchor node from a fullCommand.</summary>
        /// <param name="s">the full command.</param>
        /// <returns>the anchor node string.</returns>
        private static string ExtractAnchorStr(string s)
        {
            // Null, no colon, or a colon only at index 0 all yield "", which FindOrCreateAnchor
            // treats as the root.
            if (s != null)
            {
                int chIndex = s.LastIndexOf(":", StringComparison.Ordinal);
                if (chIndex != -1)
                {
                    if (chIndex > 0)
                    {
                        // In "SENSe[:FREQuency]" the '[' belongs to the last level, so the anchor
                        // is "SENSe", not "SENSe[".
                        if (s[chIndex - 1] == '[')
                        {
                            return s.Substring(0, chIndex - 1);
                        }
                        return s.Substring(0, chIndex);
                    }
                    return "";
                }
                return "";
            }
            return "";
        }

        /// <summary>
        /// Returns the last level of fullCommand, so "SENSe[:FREQuency]" gives "[FREQuency]". With
        /// no colon, or only a leading one, the string comes back as is.
        /// </summary>
        protected static string ExtractCommandString(string fullCommand)
        {
            if (fullCommand == null)
            {
                throw new ArgumentNullException("fullCommand");
            }
            int chIndex = fullCommand.LastIndexOf(":", StringComparison.Ordinal);
            if (chIndex > 0)
            {
                // Starting at the '[' lets FindNextNodeString see the optional bracket and keep it
                // on the result.
                if (fullCommand[chIndex - 1] == '[')
                {
                    chIndex--;
                }
                int dummy;
                string s = FindNextNodeString(fullCommand, ref chIndex, out dummy);
                // dummy is one past the parsed level. Anything left after it, such as the extra
                // ']' in "A[:B]]", makes the text malformed.
                if (dummy != fullCommand.Length)
                {
                    throw new ArgumentException(BuildErrorString(fullCommand, dummy), "fullCommand");
                }
                return s;
            }
            return fullCommand;
        }

        /// <summary>
        /// Reads one level starting at start. Leading '[' and ':' are skipped, and trailing ':',
        /// ']' and '[' are trimmed back from the next colon or the end. On return, start is where
        /// the level begins and stop is one past its end, which is where the next call should
        /// begin. An optional level comes back as "[NAME]", with start and stop widened by one to
        /// cover the brackets. A start at or past the end gives null, with both set to -1.
        /// </summary>
        private static string FindNextNodeString(string str, ref int start, out int stop)
        {
            int oldStart = start;
            if (start >= str.Length)
            {
                start = -1;
                stop = -1;
                return null;
            }
            bool startOptional = false, stopOptional = false;
            int startColons = 0;
            while (str[start] == ':' || str[start] == '[')
            {
                if (str[start] == '[')
                {
                    startOptional = true;
                }
                else if (str[start] == ':')
                {
                    startColons++;
                }
                // A string ending in ':' or '[' has no level left to read, so it is rejected
                // rather than indexed past the end.
                if (start < str.Length - 1)
                {
                    start++;
                }
                else
                {
                    throw new ArgumentException(BuildErrorString(str, oldStart), "str");
                }
            }
            // A doubled colon, as in "A::B", is rejected here when the second level is read.
            if (startColons > 1)
            {
                throw new ArgumentException(BuildErrorString(str, oldStart), "str");
            }
            startColons = 0;
            stop = str.IndexOf(':', start);
            if (stop < 0)
            {
                stop = str.Length - 1;
            }
            // The '[' of a following "[:" belongs to the next level, so it is stepped over without
            // marking this level optional.
            while (str[stop] == ':' || str[stop] == ']' || str[stop] == '[')
            {
                if (str[stop] == ']')
                {
                    stopOptional = true;
                }
                else if (str[stop] == ':')
                {
                    startColons++;
                }
                stop--;
            }
            stop++; // so substring call is correct
            if (startColons > 1)
            {
                throw new ArgumentException(BuildErrorString(str, oldStart), "str");
            }
            startColons = 0;
            // A '[' without a matching ']', or the reverse, makes the string malformed.
            if (startOptional != stopOptional)
            {
                throw new ArgumentException(BuildErrorString(str, oldStart), "str");
            }
            string retstr = str.Substring(start, stop - start);
            if (startOptional && stopOptional)
            {
                retstr = "[" + retstr + "]";
                start = start - 1;
                stop = stop + 1;
            }
            return retstr;
        }

        private static string BuildErrorString(string s, int start)
        {
            return "The SCPI string \"" + s + "\" appears to be badly formed from character " + start + " onwards, i.e. \"" + s.Substring(start) + "\"";
        }

        /// <summary>
        /// Creates every level of s that the tree lacks, walking from the root. Each prefix up to
        /// the current level is looked up first, so existing levels are reused. Missing ones are
        /// added under the last level found or made, and a level's '|' alternates become extra
        /// mnemonics on the new node. Returns false only for null.
        /// </summary>
        bool AddAnchorNodesToTree(string s)
        {
            int chStart = 0;
            int chStop;
            if (s != null)
            {
                string res = FindNextNodeString(s, ref chStart, out chStop);
                ScpiNode cnode = m_tree.Root;
                ScpiNode newParent = m_tree.Root;
                // A single-level string goes straight under the root.
                if (chStop == s.Length)
                {
                    m_tree.AddNodeToRoot(res, null);
                    return true;
                }
                while (res != null)
                {
                    // add anchor nodes that were missing
                    string[] stringSeparators1 = new string[] { "|" };
                    string[] result1 = res.Split(stringSeparators1, StringSplitOptions.None);
                    res = result1[0];

                    // The lookup uses the prefix up to and including this level, alternates and
                    // all; SafeFindNode reduces them.
                    string subStr = s.Substring(0, chStop);
                    ScpiNode node = SafeFindNode(subStr);
                    if (node != null)
                    {
                        cnode = node;
                    }
                    else
                    {
                        ScpiNode newNode = new ScpiNode(res, null);
                        for (int k = 1; k < result1.Length; k++)
                        {
                            newNode.AddMnemonic(result1[k]);
                        }
                        newParent = cnode.AddChild(newNode);
                        cnode = newParent;
                    }
                    // The next read starts at the end of this level, on its separating colon.
                    chStart = chStop;
                    res = FindNextNodeString(s, ref chStart, out chStop);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Locates the node specified by an anchor, or if the node is not found, creates the node. 
        /// </summary>
        /// <param name="scpiCommand">The anchor node string</param>
        /// <returns>The Anchor node to which children can be added.</returns>
        protected ScpiNode FindOrCreateAnchor(string scpiCommand)
        {
            // The anchor is everything before the command's last level; with none, the command
            // goes under the root. Missing levels are created and then looked up again, so the
            // node returned is the one the tree itself finds.
            string anchorName = ExtractAnchorStr(scpiCommand);
            if (string.IsNullOrEmpty(anchorName))
            {
                return m_tree.Root;
            }
            ScpiNode anchorNode = SafeFindNode(anchorName);
            if (anchorNode == null)
            {
                AddAnchorNodesToTree(anchorName);
                anchorNode = SafeFindNode(anchorName);
            }
            return anchorNode;
        }

#endregion

# region Protected Functions: Features should use these as base to create respective UI components for SCPI functionality
        /// <summary>
        /// Adds a command/query pair to the SCPI tree under an anchor optimized for speed.
        /// </summary>
        /// <param name="scpiCommand">The SCPI command to actually execute with parameters.</param>
        /// <param name="commandAction">The command action.</param>
        /// <param name="queryAction">The query action.</param>
        /// <param name="scpiParameters">The scpi parameters.</param>
        /// <returns>A ScpiNode constructed from the components </returns>
        protected ScpiNode AddSimpleCommandQueryNode(string scpiCommand,
            CommandUIAction commandAction, QueryUIAction queryAction, params ScpiParameter[] scpiParameters)
        {
            //Step 1: Find or create the anchor to which to add the node                    
            ScpiNode anchor = FindOrCreateAnchor(scpiCommand);

            //Step 2: Create the ccl entities                        
            ScpiCommand command = null;
            ScpiQuery query = null;

            //Provide a default MinMaxResultFormat for queries with 1 argument and no explicit query action
            if (scpiParameters != null)
            {
                // When scpiParameters is passed explicitly as null, this block is skipped and no
                // query is built, even if queryAction is given.
                for (int i = 0; i < scpiParameters.Length; i++)
                {
                    if (scpiParameters[i] == null)
                    {
                        throw new System.ArgumentNullException("scpiParameters", "one of the scpiParameters passed to the method is null, make sure they are all non-null. (Parameter number " + i + " was null)");
                    }
                    // This matches ScpiNumericParameter and its subclasses, and types whose
                    // generic definition is exactly ScpiNumericParameter<>.
                    if (scpiParameters[i] is Keysight.Ccl.Api.UI.Scpi.ScpiNumericParameter || (scpiParameters[i].GetType().IsGenericType && scpiParameters[i].GetType().GetGenericTypeDefinition() == typeof(Keysight.Ccl.Api.UI.Scpi.ScpiNumericParameter<>)))
                    {
                        // Only a single numeric parameter with an empty query action gets the
                        // MIN/MAX query. Once set, it keeps queryAction from building another one
                        // below.
                        if (scpiParameters.Length == 1 && queryAction.IsEmpty())
                        {
                            // Found by name on the runtime type, so one call serves both the
                            // generic and the non-generic parameter types. It is invoked with no
                            // arguments.
                            System.Reflection.MethodInfo method = scpiParameters[i].GetType().GetMethod("CreateMinMaxQuery");
                            query = (ScpiQuery)method.Invoke(scpiParameters[i], null);
                        }
                    }
                }

                if (query == null && queryAction != null)
                {
                    query = new ScpiQuery(null, queryAction, scpiParameters);
                }
            }

            if (commandAction != null)
            {
                command = new ScpiCommand(scpiParameters, commandAction);
            }
            // ExtractCommandString can throw for malformed text, and by then the anchor levels are
            // already in the tree.
            ScpiNode newNode = new ScpiNode(ExtractCommandString(scpiCommand), command, query);
            anchor.AddChild(newNode);
            return newNode;
        }

        /// <summary>
        /// Adds a command to the SCPI tree which takes no parameters.
        /// </summary>
        /// <param name="scpiCommand">The scpi command itself.</param>
        /// <param name="commandAction">The command action.</param>
        /// <returns>A ScpiNode constructed from the components</returns>
        protected ScpiNode AddSimpleParameterlessCommand(string scpiCommand, CommandUIAction commandAction)
        {
            // Create the ccl entities
            ScpiCommand command = new ScpiCommand(null, commandAction);
            // The node is built before the anchor is looked up, so malformed command text throws
            // before the tree is changed.
            ScpiNode newNode = new ScpiNode(ExtractCommandString(scpiCommand), command, null);
            //Find or create the anchor to which to add the node                    
            FindOrCreateAnchor(scpiCommand).AddChild(newNode);
            return newNode;
        }

        /// <summary>
        /// Adds a command/query pair to the SCPI tree under an anchor, which bind to 
        /// a generic boolean, taking the state provided
        /// in the action instead of providing its own state.
        /// </summary>
        /// <param name="scpiCommand">The SCPI command.</param>
        /// <param name="commandAction">The command action.</param>
        /// <param name="queryAction">The query action.</param>
        /// <param name="instrumentSetting">The instrument setting.</param>
        /// <returns>A ScpiNode constructed from the components </returns>
        protected ScpiNode AddSimpleAutoCommand(string scpiCommand, CommandUIAction commandAction, QueryUIAction queryAction, Keysight.Ccl.Api.UI.IScpiBoolean instrumentSetting)
        {
            ScpiNode commandNode = null;

            // Null actions become Empty ones, so the node always gets both a command and a query.
            if (queryAction == null)
            {
                queryAction = QueryUIAction.Empty;
            }

            if (commandAction == null)
            {
                commandAction = CommandUIAction.Empty;
            }

            //Step 1: Find or create the anchor to which to add the node (return the root node if no anchor in command string)
            ScpiNode anchor = FindOrCreateAnchor(scpiCommand);

            //Step 2: Create the ccl entities
            var defParam = new AutoParameter(instrumentSetting, true);
            // Command and query share one AutoParameter bound to instrumentSetting.
            ScpiCommand command = new ScpiCommand(new ScpiParameter[] { defParam }, commandAction);
            ScpiQuery query = new ScpiQuery(null, queryAction, new ScpiParameter[] { defParam });

            commandNode = new ScpiNode(ExtractCommandString(scpiCommand), command, query);
            anchor.AddChild(commandNode);
            return commandNode;
        }

        private ScpiTree m_tree;
        private ScpiStatusSystem m_statusSystem;

#endregion
    }
}
