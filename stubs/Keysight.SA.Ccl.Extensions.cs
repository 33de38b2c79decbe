// Stand-in for the Keysight SA CCL extension methods (Keysight.SA.Ccl.Extensions): typed reads of hashtables.
using System.Collections;

using Agilent.SA.Utils;

namespace Keysight.SA.Ccl.Extensions
{
    public static class HashtableExtensions
    {
        /// <summary>The entry under key as T, else defaultValue; a missing entry is reported when assertIfMissing.</summary>
        public static T SafeGet<T>(this Hashtable table, string key, T defaultValue, bool assertIfMissing)
        {
            object value = table == null ? null : table[key];
            if (value is T)
            {
                return (T)value;
            }
            AssertUtil.DebugAssert("HashtableExtensions.SafeGet", !assertIfMissing, "no entry " + key);
            return defaultValue;
        }
    }
}

namespace Keysight.SA.Ccl.Extensions
{
    /// <summary>A list parameter whose element type is set after creation (double by default).</summary>
    public class ListParameter : Keysight.SA.Data.SAListParameter<double>
    {
    }
}
