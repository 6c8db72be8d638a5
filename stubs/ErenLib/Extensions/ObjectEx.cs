// Stand-in for the maker's ErenLib (not to be had): the null test as an extension.
namespace ErenLib.Extensions
{
    public static partial class ObjectEx
    {
        public static bool IsNull(this object obj)
        {
            return obj == null;
        }
    }
}
