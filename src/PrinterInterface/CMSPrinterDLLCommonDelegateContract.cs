/*
 * Declares the cdecl function-pointer types that a core class binds to the native library's
 * exports, and the protected calls it must implement through them. Each printer export returns an
 * int and takes a log file path last; the two free exports return nothing. The abstract calls turn
 * that int into a CommonReturnCode and hand back managed values, so a caller never sees a raw
 * pointer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using HSUtils;

namespace PrinterInterface
{
    /// <summary>
    /// The signatures of the native printer library's exports, and the calls that a core class
    /// makes through them. Strings cross as C strings, bool and PrinterFeedType as int, and the
    /// containers as C structs with their fields in declaration order.
    /// </summary>
    public abstract class CMSPrinterDLLCommonDelegateContract
    {
        #region Delegates
        /// <summary>
        /// The library hands back the version text through versionNo and its size through
        /// versionSize, both passed by ref.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int GetFileVersionFuncPtr(string filePath, ref IntPtr versionNo, ref uint versionSize, string logFilePath);

        /// <summary>
        /// printers receives a pointer to printerCount C string pointers, the layout that
        /// IntPtrOfCPtrPtrToStringArray reads.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int ReadLocalPrintersFuncPtr(ref IntPtr printers, ref uint printerCount, string logFilePath);

        /// <summary>
        /// There is no out parameter, so a printer's status can only be carried by the int return
        /// value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int CheckPrinterStatusFuncPtr(string printerName, string logFilePath);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int FeedSmartCardToPrinterFuncPtr(string printerName, PrinterFeedType feedType, string logFilePath);

        /// <summary>
        /// The containers go by ref, so the library receives a pointer to each struct. All three
        /// text slots must always be supplied, with an unused line passed as a cleared container.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int PrintAndEjectCardFuncPtr(string printerName, bool isSmartCardGood,
            ref ImageDetailsContainer imgDetailCont, ref PrintStringContainer prntStrCont1,
            ref PrintStringContainer prntStrCont2, ref PrintStringContainer prntStrCont3,
            string logFilePath);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int EjectCardFromPrinterFuncPtr(string printerName, string logFilePath);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate int RestartTargetPrinterFuncPtr(string printerName, bool waitForRestart, string logFilePath);

        /// <summary>
        /// Both free exports take the pointer by ref, the same shape in which the matching call
        /// handed it out.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FreeStringDataFuncPtr(ref IntPtr stringData);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void FreeLocalPrintersFuncPtr(ref IntPtr printers, ref uint printerCount);
        #endregion

        #region Native calls
        protected abstract CommonReturnCode onCPPGetFileVersion(string filePath, out string versionNo, string logFilePath);
        /// <summary>
        /// The list is already managed here, so callers never handle the native array or its count.
        /// </summary>
        protected abstract CommonReturnCode onCPPReadLocalPrinters(out List<string> printers, string logFilePath);
        protected abstract CommonReturnCode onCPPCheckPrinterStatus(string printerName, out PrinterStatus printerState, string logFilePath);
        protected abstract CommonReturnCode onCPPFeedSmartCardToPrinter(string printerName, PrinterFeedType feedType, string logFilePath);
        /// <summary>
        /// The containers are taken by value here and can be passed on by ref to
        /// PrintAndEjectCardFuncPtr.
        /// </summary>
        protected abstract CommonReturnCode onCPPPrintAndEjectCard(string printerName, bool isSmartCardGood,
            ImageDetailsContainer imgDetailCont, PrintStringContainer prntStrCont1,
            PrintStringContainer prntStrCont2, PrintStringContainer prntStrCont3,
            string logFilePath);
        protected abstract CommonReturnCode onCPPEjectCardFromPrinter(string printerName, string logFilePath);
        protected abstract CommonReturnCode onCPPRestartTargetPrinter(string printerName, bool waitForRestart, string logFilePath);
        #endregion
    }
}
