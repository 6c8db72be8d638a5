using System;

namespace EaseTalk.FenraTro.ChatDeskNs.Automators
{
    /// <summary>
    /// A window of the chat client found by a search (a window path below the desk): Fresh searches
    /// now; CachedMaybe keeps the last window found while it still exists.
    /// </summary>
    public class CachedHwnd
    {
        private readonly Func<int> _find;
        private int _cached;

        public CachedHwnd(Func<int> find)
        {
            _find = find;
        }

        public int Fresh
        {
            get
            {
                _cached = _find();
                return _cached;
            }
        }

        public int CachedMaybe => WinApi.IsWindow(_cached) ? _cached : Fresh;
    }
}
