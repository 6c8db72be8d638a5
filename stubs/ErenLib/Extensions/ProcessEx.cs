// Stand-in for the maker's ErenLib (not to be had): process helpers.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ErenLib.Extensions
{
    public static partial class ProcessEx
    {
        /// <summary>The process that started p (Windows: read from the process's basic information).</summary>
        public static Process Parent(this Process p)
        {
            var info = new ProcessBasicInformation();
            int status = NtQueryInformationProcess(p.Handle, 0, ref info, Marshal.SizeOf(info), out _);
            if (status != 0) throw new InvalidOperationException("NtQueryInformationProcess: " + status);
            return Process.GetProcessById(info.InheritedFromUniqueProcessId.ToInt32());
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessBasicInformation
        {
            public IntPtr ExitStatus;
            public IntPtr PebBaseAddress;
            public IntPtr AffinityMask;
            public IntPtr BasePriority;
            public IntPtr UniqueProcessId;
            public IntPtr InheritedFromUniqueProcessId;
        }

        [DllImport("ntdll.dll")]
        private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref ProcessBasicInformation processInformation, int processInformationLength, out int returnLength);
    }
}
