using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace HSUtils
{
    public static class Utilities
    {
        /// <summary>
        /// Name of the method that reads this property.
        /// </summary>
        public static string __FUNCTION__
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return new StackFrame(1).GetMethod()?.Name ?? string.Empty;
            }
        }

        /// <summary>
        /// Writes a line to the attached debugger's output, marked as an error or as information.
        /// </summary>
        public static void DebugConsoleEntry(string message, bool isError)
        {
            Debug.WriteLine(message, isError ? "ERROR" : "INFO");
        }

        /// <summary>
        /// Loads a native library; returns its module handle, or IntPtr.Zero when it can't be
        /// loaded.
        /// </summary>
        public static IntPtr loadLibrary(string libraryPath)
        {
            IntPtr hModule = IntPtr.Zero;
            if (!NativeLibrary.TryLoad(libraryPath, out hModule))
            {
                return IntPtr.Zero;
            }
            return hModule;
        }

        /// <summary>
        /// Frees a module handle that loadLibrary returned.
        /// </summary>
        public static CommonReturnCode freeLibrary(IntPtr hModule)
        {
            NativeLibrary.Free(hModule);
            return CommonReturnCode.OK;
        }

        /// <summary>
        /// Binds the export named exportName of a loaded module to a delegate of type T.
        /// </summary>
        public static CommonReturnCode mapDLLFuncPtrToDelegate<T>(IntPtr hModule, string exportName, ref T funcDelegate) where T : Delegate
        {
            IntPtr funcPtr = IntPtr.Zero;
            if (!NativeLibrary.TryGetExport(hModule, exportName, out funcPtr))
            {
                return CommonReturnCode.INVALIDFUNCTIONPTR;
            }
            funcDelegate = Marshal.GetDelegateForFunctionPointer<T>(funcPtr);
            return CommonReturnCode.OK;
        }

        /// <summary>
        /// The system's text for an error number.
        /// </summary>
        public static string GetLastErrorMessage(int errorCode)
        {
            return Marshal.GetPInvokeErrorMessage(errorCode);
        }
    }
}
