// Stand-in for the maker's ErenLib (not to be had): double parsing that falls back to a default.
namespace ErenLib.Misc
{
    public static partial class ConvertEx
    {
        /// <summary>The text as a double, or defaultValue when it is not one.</summary>
        public static double ToDoubleSafe(this string text, double defaultValue = 0)
        {
            return double.TryParse(text, out var value) ? value : defaultValue;
        }
    }
}
