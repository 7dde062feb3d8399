using System.Collections.Generic;

namespace AgentMOO.Core
{
    /// <summary>
    /// Static fields start null; reading one before assignment gives null, and using it throws NullReferenceException.
    /// </summary>
    class LookupTables
    {
        internal static Dictionary<string, int> PrimaryTable;
        internal static Dictionary<string, int> SecondaryTable;
        internal static Dictionary<string, int> TertiaryTable;
    }
}
