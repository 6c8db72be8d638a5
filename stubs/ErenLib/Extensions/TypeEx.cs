// Stand-in for the maker's ErenLib (not to be had): reflection helpers.
using System;

namespace ErenLib.Extensions
{
    public static class TypeEx
    {
        /// <summary>default(T) for a runtime type: null for reference types.</summary>
        public static object xGetDefaultValue(this Type t)
        {
            return t.IsValueType ? Activator.CreateInstance(t) : null;
        }
    }
}
