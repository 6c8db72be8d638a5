// Stand-in for the maker's ErenLib (not to be had): an exception logged with the number of the
// place in the code that caught it.
using System;

namespace ErenLib
{
    public static partial class Log
    {
        public static void Exception(Exception ex, string message, int itemno) => Exception(ex, message, (object)itemno);
    }
}
