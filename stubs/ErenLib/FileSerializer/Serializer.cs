// Stand-in for the maker's ErenLib (not to be had): an object written to and read from a JSON file.
using System.IO;
using ErenLib.Extensions;
using Newtonsoft.Json;

namespace ErenLib.FileSerializer
{
    public static class Serializer
    {
        /// <param name="inDataDir">A name (not a full path) is taken under the program's data folder.</param>
        public static void SerializeToFile(object data, string filename, bool inDataDir)
        {
            File.WriteAllText(FullName(filename, inDataDir), JsonConvert.SerializeObject(data));
        }

        /// <summary>The object kept in the file, or default when there is no such file.</summary>
        public static T DeserializeFromFile<T>(string filename, bool inDataDir)
        {
            var fn = FullName(filename, inDataDir);
            return File.Exists(fn) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(fn)) : default(T);
        }

        private static string FullName(string filename, bool inDataDir)
        {
            return inDataDir && !Path.IsPathRooted(filename) ? PathEx.GetFilenameUnderAppDataDir(filename) : filename;
        }
    }
}
