// Stand-in for the maker's ErenLib (not to be had): deleting a file, ignoring failure.
using System.IO;

namespace ErenLib.Extensions
{
    public static partial class FileEx
    {
        public static void DeleteWithoutException(this string path)
        {
            try
            {
                if (File.Exists(path)) File.Delete(path);
            }
            catch
            {
            }
        }
    }
}
