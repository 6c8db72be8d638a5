using ErenLib.Db.Sqlite;

namespace EaseTalk.Common
{
    public static partial class Params
    {
        /// <summary>The shortcut commands typed in the reply editor (EditorCommand).</summary>
        public static class InputSuggestion
        {
            /// <summary>A single quote ('code) starts a command too, besides ",code" and ".code"; off by default.</summary>
            public static bool UseSingleQuote
            {
                get { return PersistentParams.GetParam("Params.InputSuggestion.UseSingleQuote", false); }
                set { PersistentParams.TrySaveParam("Params.InputSuggestion.UseSingleQuote", value); }
            }
        }
    }
}
