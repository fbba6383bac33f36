/*
 * Turns a native array of C string pointers into a managed list of strings, with a count of zero
 * giving an empty list.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace HSUtils
{
    public static class UnmanagedMemoryUtils
    {
        /// <summary>
        /// Reads an unmanaged array of count C strings.
        /// </summary>
        public static CommonReturnCode IntPtrOfCPtrPtrToStringArray(IntPtr array, int count, out List<string> strings)
        {
            strings = new List<string>(count);
            for (int index = 0; index < count; index++)
            {
                // Each slot is one pointer wide, so on a 64-bit process entry 2 sits at byte 16.
                strings.Add(Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(array, index * IntPtr.Size)));
            }
            return CommonReturnCode.OK;
        }
    }
}
