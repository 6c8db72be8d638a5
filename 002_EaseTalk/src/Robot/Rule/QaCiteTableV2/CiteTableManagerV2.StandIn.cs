namespace EaseTalk.Robot.Rule.QaCiteTableV2
{
    /// <summary>
    /// Stand-in only while CiteTableManagerV2.cs stays out of the build (it needs the bottom
    /// answer panel): the one member the chat record store calls. Delete this file when
    /// CiteTableManagerV2.cs comes in.
    /// </summary>
    class CiteTableManagerV2
    {
        /// <summary>No rule cite tables are loaded without it.</summary>
        public static int GetCountInDictSum()
        {
            return 0;
        }
    }
}
