using System;
using System.Diagnostics;
using System.Linq;

namespace EaseTalk.Common
{
    public static partial class QnHelper
    {
        /// <summary>The running chat client (Qianniu) is version 5.09.00N or later.</summary>
        public static bool IsV5_09_00N()
        {
            return GetQnVersion() >= new System.Version(5, 9);
        }

        /// <summary>The running chat client (Qianniu) is version 5.08.00N or later.</summary>
        public static bool IsV5_08_00N()
        {
            return GetQnVersion() >= new System.Version(5, 8);
        }

        /// <summary>
        /// File version of the running chat client's exe (process AliWorkbench); null when none
        /// runs or its file cannot be read.
        /// </summary>
        internal static System.Version GetQnVersion()
        {
            try
            {
                var exe = Process.GetProcessesByName("AliWorkbench").FirstOrDefault()?.MainModule?.FileName;
                if (exe == null) return null;
                var info = FileVersionInfo.GetVersionInfo(exe);
                return new System.Version(info.FileMajorPart, info.FileMinorPart, info.FileBuildPart);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
