// Stand-in for the maker's ErenLib (not to be had): a value computed by a factory and kept for a
// number of milliseconds before the factory is called again.
using System;

namespace ErenLib.Misc
{
    public class Timeoutable<T>
    {
        private readonly int _timeoutMs;
        private readonly Func<T> _factory;

        public Timeoutable(int timeoutMs, Func<T> factory)
        {
            _timeoutMs = timeoutMs;
            _factory = factory;
        }
    }
}
