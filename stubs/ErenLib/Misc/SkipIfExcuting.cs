// Stand-in for the maker's ErenLib (not to be had): a guard that drops a call made while the
// same guarded work is still running (re-entry from events the work itself raises).
using System;

namespace ErenLib.Misc
{
    public static class SkipIfExcuting
    {
        [ThreadStatic]
        private static bool _excuting;

        public static void Excute(Action act)
        {
            if (_excuting) return;
            _excuting = true;
            try
            {
                act();
            }
            finally
            {
                _excuting = false;
            }
        }
    }
}
