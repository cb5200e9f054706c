using System;
using System.Runtime.InteropServices;

namespace Tests.Shared
{
    public static class Structs
    {
        /// <summary>The bytes of a struct, as the practice software writes its flat files (CONST_W.DAT, CONST_W2.DAT).</summary>
        public static unsafe byte[] Bytes(void* p, int len)
        {
            var b = new byte[len];
            Marshal.Copy((IntPtr)p, b, 0, len);
            return b;
        }
    }
}
