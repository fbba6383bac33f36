using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace HSUtils
{
    public static class UnmanagedMemoryUtils
    {
        /// <summary>
        /// Reads an unmanaged array of count C strings; strings is null unless the result is OK.
        /// </summary>
        public static CommonReturnCode IntPtrOfCPtrPtrToStringArray(IntPtr array, int count, out List<string> strings)
        {
            strings = null;
            if ((array == IntPtr.Zero) || (count < 0))
            {
                return CommonReturnCode.INVALIDARG;
            }

            List<string> localStrings = new List<string>(count);
            for (int index = 0; index < count; index++)
            {
                localStrings.Add(Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(array, index * IntPtr.Size)));
            }
            strings = localStrings;
            return CommonReturnCode.OK;
        }
    }
}
