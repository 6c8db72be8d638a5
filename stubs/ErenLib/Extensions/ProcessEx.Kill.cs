// Stand-in for the maker's ErenLib (not to be had): ending the copies of a program started from a
// given file.
using System;
using System.Diagnostics;
using System.IO;

namespace ErenLib.Extensions
{
    public static partial class ProcessEx
    {
        /// <summary>Kills every process with the image name (with or without ".exe") whose file is exePath.</summary>
        public static void KillProcess(string imageName, string exePath)
        {
            var name = Path.GetFileNameWithoutExtension(imageName);
            foreach (var p in Process.GetProcessesByName(name))
            {
                try
                {
                    if (string.Equals(Path.GetFullPath(p.MainModule.FileName), Path.GetFullPath(exePath), StringComparison.OrdinalIgnoreCase))
                    {
                        p.Kill();
                        p.WaitForExit(5000);
                    }
                }
                catch (Exception ex)
                {
                    Log.Exception(ex, nameof(ProcessEx), nameof(KillProcess));
                }
                finally
                {
                    p.Dispose();
                }
            }
        }
    }
}
