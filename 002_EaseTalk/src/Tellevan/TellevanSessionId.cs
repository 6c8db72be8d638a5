using System;
using System.Text;
using ErenLib;
using EaseTalk.Common;

namespace EaseTalk.Tellevan
{
    class TellevanSessionId
    {

        [System.Runtime.InteropServices.DllImport("HchSafe.dll"
           , CharSet = System.Runtime.InteropServices.CharSet.Ansi
           , CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
        private static extern int GetSessionId(byte[] bLoginIdAnsi, ref int nBufSize);
        private static string _id;
        /// <summary>
        /// The value is cached after the first call, including the fallback, so the native call
        /// runs once per process when GetId succeeds.
        /// </summary>
        public static string Id => _id ??= GetId();

        private static string GetId()
        {
            string id = null;
            try
            {
                int size = 256;
                byte[] buffer = new byte[size];
                // size goes in as the buffer capacity and comes back as the length the native side
                // wrote.
                int ret = GetSessionId(buffer, ref size);
                // size-1 drops the terminator. A returned size of 0 makes GetString throw, which
                // is caught and leads to the fallback.
                if (ret == 0)
                {
                    // 注意：如果文档没有声明最后一位为“\0”，则需要size-1，然后进行转换;
                    // 若返回的不是ansi字符串，需进行相应的编码转换
                    id = System.Text.Encoding.ASCII.GetString(buffer, 0, size - 1);
                }
            }
            catch (Exception ex) { Log.Exception(ex); }

            // The fallback needs PcId plus InstanceGuid to be at least 32 characters, or Substring
            // throws outside the try.
            return id ?? (Params.PcId + Params.InstanceGuid).Substring(0, 32);
        }
    }
}
