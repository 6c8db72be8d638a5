using ErenLib.Extensions;

namespace EaseTalk.Common
{
    /// <summary>Fixed values the program names in several places.</summary>
    static class KeyValues
    {
        /// <summary>The local database file (the one DbHelper opens).</summary>
        public static string DbConfigPath => PathEx.DataDir + "EaseTalk.db";
    }
}
