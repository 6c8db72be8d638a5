using EaseTalk.Common;
using EaseTalk.FenraTro.ChatDeskNs.Automators.QnAccountFinderNs;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators
{
    /// <summary>
    /// Gives the account finder for the running chat client's version; while no client runs, the
    /// finder of the newest layout.
    /// </summary>
    internal static class QnAccountFinderFactory
    {
        private static System.Version _version;
        private static QnAccountFinder _finder;

        public static QnAccountFinder Finder
        {
            get
            {
                var version = QnHelper.GetQnVersion();
                if (_finder == null || version != _version)
                {
                    _finder = Create(version);
                    _version = version;
                }
                return _finder;
            }
        }

        /// <summary>The finder of the newest layout that the version has reached (a null version counts as the newest).</summary>
        internal static QnAccountFinder Create(System.Version version)
        {
            if (version == null || version >= new System.Version(9, 0, 0)) return new QnAccountFinderV9_00_00N();
            if (version >= new System.Version(7, 70, 6)) return new QnAccountFinderV7_70_06N();
            if (version >= new System.Version(7, 70, 2)) return new QnAccountFinderV7_70_02N();
            if (version >= new System.Version(7, 35, 80)) return new QnAccountFinderV7_35_80N();
            return new QnAccountFinderV7_21_00N();
        }
    }
}
