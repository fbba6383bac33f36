/*
 * Loads a native printer library at run time and exposes its functions through delegates.
 * LoadLibrary picks the 32- or 64-bit file name by process bitness, loads it and binds nine
 * exports to delegate fields via OnMapDLLMethods; UnloadLibrary frees the handle and resets the
 * load state. Each onCPP override validates arguments and state, calls one delegate, turns its
 * integer result into a CommonReturnCode or output value, and frees any native buffer it got back.
 * The methods share the _guard lock, so no native call overlaps a load or unload, and they log
 * failures and return them as codes rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using HSUtils;
using NLog;

namespace PrinterInterface
{
    /// <summary>
    /// Binding over one native library: LoadLibrary must succeed before any onCPP method can reach
    /// native code, and until then each of them, given valid arguments, returns NOTINITIALIZED. The
    /// DLL name fields are protected, so only a derived class can set them.
    /// </summary>
    public class CMSPrinterDLLCommonCPPCore : CMSPrinterDLLCommonDelegateContract, ICMSPrinterCommonCPPCore
    {
        /// <summary>
        /// Native module handle returned by Utilities.loadLibrary; IntPtr.Zero means nothing is
        /// loaded. Every state check requires this handle to be non-zero and _libraryLoaded to be
        /// true, and UnloadLibrary resets both together in its finally block.
        /// </summary>
        protected IntPtr _hModule;
        /// <summary>
        /// Set true right after a non-zero handle is obtained and before the exports are mapped;
        /// LoadLibrary uses it to reject a second load with ALREADYLOADED and to decide whether a
        /// failed load must be rolled back.
        /// </summary>
        protected bool _libraryLoaded;
        /// <summary>
        /// Name of the file actually loaded, reported by ActiveLibrary and used in load, map and
        /// unload messages; it is empty whenever no library is loaded.
        /// </summary>
        protected string _activeDLLName;
        /// <summary>
        /// Candidate file names per bitness. The constructor leaves both empty, so the one matching
        /// the process must get a non-blank value before LoadLibrary, which otherwise returns
        /// INVALIDARG.
        /// </summary>
        protected string _DLLName64Bit;
        protected string _DLLName32Bit;

        #region Delegates
        /// <summary>
        /// Delegates bound to the library exports by OnMapDLLMethods and set to null by
        /// OnUnMapDLLMethods. Each onCPP method checks its own delegate for null and returns
        /// INVALIDFUNCTIONPTR before calling it.
        /// </summary>
        protected GetFileVersionFuncPtr _GetFileVersionDelegate;
        protected ReadLocalPrintersFuncPtr _ReadLocalPrintersDelegate;
        protected CheckPrinterStatusFuncPtr _CheckPrinterStatusDelegate;
        protected FeedSmartCardToPrinterFuncPtr _FeedSmartCardToPrinterDelegate;
        protected PrintAndEjectCardFuncPtr _PrintAndEjectCardDelegate;
        protected EjectCardFromPrinterFuncPtr _EjectCardFromPrinterDelegate;
        protected RestartTargetPrinterFuncPtr _RestartTargetPrinterDelegate;

        /// <summary>
        /// Release functions for buffers the library allocates: onCPPGetFileVersion frees its
        /// version string with _FreeStringDataDelegate and onCPPReadLocalPrinters frees the printer
        /// list with _FreeLocalPrintersDelegate. Those two methods refuse to call native code
        /// unless the matching release delegate is present, so a returned buffer always has a way
        /// to be released.
        /// </summary>
        protected FreeStringDataFuncPtr _FreeStringDataDelegate;
        protected FreeLocalPrintersFuncPtr _FreeLocalPrintersDelegate;
        #endregion

        /// <summary>
        /// To Support thread safety. (Thread guard for exposed methods)
        /// </summary>
        protected Object _guard = new Object();

        /// <summary>
        /// Starts in the unloaded state with both names empty and all delegates cleared.
        /// OnUnMapDLLMethods is virtual, so a derived override runs here before the derived
        /// constructor body, while the derived fields still hold their defaults.
        /// </summary>
        public CMSPrinterDLLCommonCPPCore()
        {
            CommonReturnCode returnValue = CommonReturnCode.OK;

            //initialize variable
            _hModule = IntPtr.Zero;
            _libraryLoaded = false;
            _activeDLLName = String.Empty;
            _DLLName32Bit = string.Empty;
            _DLLName64Bit = string.Empty;

            //Map All delegates set to null.
            returnValue = OnUnMapDLLMethods();
            if (returnValue != CommonReturnCode.OK)
            {
                //though this method never return error. But for future use we are using this
                //fail in initialization. This will identify that Lower layer is not applicable.
                throw (new CommonException(PrinterIntfRes.ONUNMAPDLLMETHODSFAIL, returnValue));
            }

        }

        #region DLL Implementation

        /// <summary>
        /// Loads the library matching the process bitness and maps its exports, returning OK only
        /// if both steps report OK. The name check comes first, so a blank name gives INVALIDARG
        /// even when a library is already loaded; otherwise a second call returns ALREADYLOADED and
        /// leaves the first library untouched. A mapping failure reported as a code unloads the
        /// library again.
        /// </summary>
        public virtual CommonReturnCode LoadLibrary()
        {
            CommonReturnCode returnValue = CommonReturnCode.OK;

            // A C# lock is re-entrant for the same thread, so the UnloadLibrary and
            // OnMapDLLMethods calls made below can take _guard again without blocking.
            lock (_guard)
            {

                // Every failure inside this try, including the deliberate checks, is thrown as
                // CommonException so the catches below can log it and turn it into the return
                // code.
                try
                {
                    //validate environment.
                    if (Environment.Is64BitProcess)
                    {
                        //64 bit
                        if (String.IsNullOrWhiteSpace(_DLLName64Bit))
                        {
                            throw (new CommonException(PrinterIntfRes.CMS64BITPRINTERDLLPATHINVALID,
                                                         CommonReturnCode.INVALIDARG));
                        }

                    }
                    else
                    {
                        //32 bit
                        if (String.IsNullOrWhiteSpace(_DLLName32Bit))
                        {
                            throw (new CommonException(PrinterIntfRes.CMS32BITPRINTERDLLPATHINVALID,
                                                        CommonReturnCode.INVALIDARG));
                        }
                    }

                    if (!_libraryLoaded)
                    {
                        //load library
                        string DLLName = String.Empty;
                        // Bitness decides the file: a 64-bit process loads _DLLName64Bit and a
                        // 32-bit process _DLLName32Bit, because a process can only load a module
                        // built for its own bitness.
                        if (Environment.Is64BitProcess)
                        {
                            //64 bit
                            DLLName = _DLLName64Bit;
                        }
                        else
                        {
                            //32 bit
                            DLLName = _DLLName32Bit;
                        }

                        // Utilities.loadLibrary reports failure as IntPtr.Zero rather than by
                        // throwing, so the zero check below turns it into LOADLIBFAILED; at that
                        // point _libraryLoaded is still false and the catch performs no unload.
                        _hModule = Utilities.loadLibrary(DLLName);
                        if (_hModule == IntPtr.Zero)
                        {
                            throw (new CommonException(string.Format(PrinterIntfRes.LOADCMSPRINTERDLLFAIL, DLLName),
                                            CommonReturnCode.LOADLIBFAILED));
                        }

                        //update status
                        _libraryLoaded = true;
                        // The flag and handle are set before mapping because OnMapDLLMethods
                        // returns NOTINITIALIZED unless both are set; setting the flag here also
                        // makes the catch block roll back the load if mapping fails.
                        _activeDLLName = DLLName;

                        //map all delegates.
                        returnValue = OnMapDLLMethods();
                        // For example, if one export cannot be mapped, OnMapDLLMethods returns
                        // that mapping code, this throws it as a CommonException, the catch calls
                        // UnloadLibrary, and the caller receives the mapping code with
                        // ActiveLibrary empty.
                        if (returnValue != CommonReturnCode.OK)
                        {
                            throw (new CommonException(string.Format(PrinterIntfRes.FAILTOMAPCMSDLL, _activeDLLName), returnValue));
                        }
                    }
                    else
                    {
                        //dll already loaded.
                        throw (new CommonException(string.Format(PrinterIntfRes.DLLALREADYLOADED, _activeDLLName),
                                                    CommonReturnCode.ALREADYLOADED));
                    }

                }
                catch (CommonException cex)
                {

                    //if fail during load library then unload and set variable.
                    //a second load leaves the first one in place.
                    if (_libraryLoaded && (cex.returnCode != CommonReturnCode.ALREADYLOADED))
                    {
                        // UnloadLibrary resets handle, flag and name even if freeing fails, and
                        // its result is ignored here so the caller sees the original failure code.
                        UnloadLibrary();
                    }

                    //as per convention we need to log in failier as APP Layer is not aware whats happening in lower layers.
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + cex.Message + ".";
                    returnValue = cex.returnCode;
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);

                }
                catch (Exception ex)
                {

                    //if fail during load library then unload and set variable.
                    if (_libraryLoaded)
                    {
                        // Same rollback for unexpected exceptions; the caller then gets
                        // CATCHEXCEPTION instead of a specific code.
                        UnloadLibrary();
                    }

                    //as per convention we need to log in failier as APP Layer is not aware whats happening in lower layers.
                    returnValue = CommonReturnCode.CATCHEXCEPTION;
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + ex.Message + ".";
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);

                }

            }

            return returnValue;
        }

        /// <summary>
        /// Frees the loaded module and returns OK, ALREADYUNLOADED when nothing is loaded, or the
        /// code from Utilities.freeLibrary when freeing fails. It does not clear the delegates; the
        /// onCPP methods stay blocked afterwards because their state check fails on the zeroed
        /// handle.
        /// </summary>
        public virtual CommonReturnCode UnloadLibrary()
        {
            CommonReturnCode returnValue = CommonReturnCode.OK;

            lock (_guard)
            {

                try
                {
                    // Both conditions must hold; a handle without the flag, or the reverse, counts
                    // as not loaded and returns ALREADYUNLOADED, yet the finally below still
                    // resets everything.
                    if ((_hModule != IntPtr.Zero) && _libraryLoaded)
                    {
                        returnValue = Utilities.freeLibrary(_hModule);
                        if (returnValue != CommonReturnCode.OK)
                        {
                            //set appropriat error and exit function to print debug information.
                            throw (new CommonException(string.Format(PrinterIntfRes.UNLOADCMSPRINTERDLLFAIL, _activeDLLName),
                                                            returnValue));
                        }
                    }
                    else
                    {
                        //dll already unloaded or not loaded at all.
                        throw (new CommonException(PrinterIntfRes.DLLALREADYUNLOADED,
                                                        CommonReturnCode.ALREADYUNLOADED));
                    }
                }
                catch (CommonException cex)
                {
                    //as per convention we need to log in failier as APP Layer is not aware whats happening in lower layers.
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + cex.Message + ".";
                    returnValue = cex.returnCode;
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);

                }
                catch (Exception ex)
                {
                    //as per convention we need to log in failier as APP Layer is not aware whats happening in lower layers.
                    returnValue = CommonReturnCode.CATCHEXCEPTION;
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + ex.Message + ".";
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);
                }
                finally
                {
                    //update library status 
                    _hModule = IntPtr.Zero;
                    // The reset runs on every path, including a failed free, so after any
                    // UnloadLibrary call the object reports itself unloaded and a new LoadLibrary
                    // is allowed.
                    _libraryLoaded = false;
                    _activeDLLName = String.Empty;
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Returns the loaded file name, or an empty string unless both the handle and the loaded
        /// flag are set. It takes _guard so it never reads the name partway through a load or
        /// unload.
        /// </summary>
        public string ActiveLibrary
        {
            get
            {
                lock (_guard)
                {
                    if ((_hModule == IntPtr.Zero) || !_libraryLoaded)
                    {
                        return string.Empty;
                    }
                    return _activeDLLName;

                }
            }
        }

        /// <summary>
        /// Binds the nine exports in a fixed order, each by the export name held in PrinterIntfRes,
        /// and stops at the first failure, returning that code. Delegates bound before the failure
        /// keep their values. It refuses to run unless a library is loaded, which is why
        /// LoadLibrary sets the state before calling it.
        /// </summary>
        public virtual CommonReturnCode OnMapDLLMethods()
        {
            CommonReturnCode returnValue = CommonReturnCode.OK;

            lock (_guard)
            {

                try
                {
                    // Called with nothing loaded, mapping returns NOTINITIALIZED and leaves every
                    // delegate as it was.
                    if ((_hModule == IntPtr.Zero) || !_libraryLoaded)
                    {
                        throw (new CommonException(PrinterIntfRes.CMSDLLNOTINITIALIZED,
                                                    CommonReturnCode.NOTINITIALIZED));
                    }

                    #region CMS  Dll Delegate Mapping

                    // Utilities.mapDLLFuncPtrToDelegate is given the module handle and an export
                    // name and fills the delegate field through ref; each later block repeats the
                    // same pattern for one export.
                    returnValue = Utilities.mapDLLFuncPtrToDelegate(_hModule,
                                                                    PrinterIntfRes.DLLEXPORT_GETFILEVERSION,
                                                                    ref _GetFileVersionDelegate);
                    if (returnValue != CommonReturnCode.OK)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.FAILEDTOMAPDELEGATE,
                                                                PrinterIntfRes.DLLEXPORT_GETFILEVERSION),
                                                            returnValue));
                    }

                    returnValue = Utilities.mapDLLFuncPtrToDelegate(_hModule,
                                                                    PrinterIntfRes.DLLEXPORT_READLOCALPRINTERS,
                                                                    ref _ReadLocalPrintersDelegate);
                    if (returnValue != CommonReturnCode.OK)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.FAILEDTOMAPDELEGATE,
                                                                    PrinterIntfRes.DLLEXPORT_READLOCALPRINTERS),
                                                            returnValue));
                    }

                    returnValue = Utilities.mapDLLFuncPtrToDelegate(_hModule,
                                                                    PrinterIntfRes.DLLEXPORT_CHECKPRINTERSTATUS,
                                                                    ref _CheckPrinterStatusDelegate);
                    if (returnValue != CommonReturnCode.OK)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.FAILEDTOMAPDELEGATE,
                                                                   PrinterIntfRes.DLLEXPORT_CHECKPRINTERSTATUS),
                                                            returnValue));
                    }

                    returnValue = Utilities.mapDLLFuncPtrToDelegate(_hModule,
                                                                    PrinterIntfRes.DLLEXPORT_FEEDSMARTCARDTOPRINTER,
                                                                    ref _FeedSmartCardToPrinterDelegate);
                    if (returnValue != CommonReturnCode.OK)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.FAILEDTOMAPDELEGATE,
                                                                    PrinterIntfRes.DLLEXPORT_FEEDSMARTCARDTOPRINTER),
                                                            returnValue));
                    }

                    returnValue = Utilities.mapDLLFuncPtrToDelegate(_hModule,
                                                                    PrinterIntfRes.DLLEXPORT_PRINTANDEJECTCARD,
                                                                    ref _PrintAndEjectCardDelegate);
                    if (returnValue != CommonReturnCode.OK)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.FAILEDTOMAPDELEGATE,
                                                                    PrinterIntfRes.DLLEXPORT_PRINTANDEJECTCARD),
                                                            returnValue));
                    }

                    returnValue = Utilities.mapDLLFuncPtrToDelegate(_hModule,
                                                                    PrinterIntfRes.DLLEXPORT_EJECTCARDFROMPRINTER,
                                                                    ref _EjectCardFromPrinterDelegate);
                    if (returnValue != CommonReturnCode.OK)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.FAILEDTOMAPDELEGATE,
                                                                    PrinterIntfRes.DLLEXPORT_EJECTCARDFROMPRINTER),
                                                            returnValue));
                    }

                    returnValue = Utilities.mapDLLFuncPtrToDelegate(_hModule,
                                                                    PrinterIntfRes.DLLEXPORT_RESTARTRARGETPRINTER,
                                                                    ref _RestartTargetPrinterDelegate);
                    if (returnValue != CommonReturnCode.OK)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.FAILEDTOMAPDELEGATE,
                                                                    PrinterIntfRes.DLLEXPORT_RESTARTRARGETPRINTER),
                                                            returnValue));
                    }

                    // The two release functions are required exports as well: a library lacking
                    // either fails mapping, and so fails LoadLibrary, even though only two onCPP
                    // methods use them.
                    returnValue = Utilities.mapDLLFuncPtrToDelegate(_hModule,
                                                                    PrinterIntfRes.DLLEXPORT_FREESTRINGDATA,
                                                                    ref _FreeStringDataDelegate);
                    if (returnValue != CommonReturnCode.OK)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.FAILEDTOMAPDELEGATE,
                                                                    PrinterIntfRes.DLLEXPORT_FREESTRINGDATA),
                                                            returnValue));
                    }

                    returnValue = Utilities.mapDLLFuncPtrToDelegate(_hModule,
                                                                    PrinterIntfRes.DLLEXPORT_FREELOCALPRINTERS,
                                                                    ref _FreeLocalPrintersDelegate);
                    if (returnValue != CommonReturnCode.OK)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.FAILEDTOMAPDELEGATE,
                                                                    PrinterIntfRes.DLLEXPORT_FREELOCALPRINTERS),
                                                            returnValue));
                    }


                    #endregion

                }
                catch (CommonException cex)
                {
                    //as per convention we need to log in failier as APP Layer is not aware whats happening in lower layers.
                    returnValue = cex.returnCode;
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + cex.Message + ".";
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);
                }
                catch (Exception ex)
                {
                    //hare return value is OK as this is merely just mapping so not necessary.
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + ex.Message + ".";
                    // For an exception other than CommonException, returnValue keeps the last
                    // mapping result assigned before it, and that value is what LoadLibrary
                    // receives.
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);
                }

            }

            return returnValue;
        }

        /// <summary>
        /// Clears all nine delegate fields under the lock and always returns OK.
        /// </summary>
        public virtual CommonReturnCode OnUnMapDLLMethods()
        {
            //no error scenario.

            lock (_guard)
            {
                #region CMS Dll Delegates UnMapping.

                _GetFileVersionDelegate = null;
                _ReadLocalPrintersDelegate = null;
                _CheckPrinterStatusDelegate = null;
                _FeedSmartCardToPrinterDelegate = null;
                _PrintAndEjectCardDelegate = null;
                _EjectCardFromPrinterDelegate = null;
                _RestartTargetPrinterDelegate = null;
                _FreeStringDataDelegate = null;
                _FreeLocalPrintersDelegate = null;

                #endregion

                return CommonReturnCode.OK;
            }

        }

        #region ICMSPrinterDLLCommonCore Overriden implementation.

        /// <summary>
        /// Asks the library for the version string of filePath. The native call hands back a
        /// pointer to a library-allocated ANSI string, plus a value in unmanagedCallSize that this
        /// method does not use; the pointer is converted with Marshal.PtrToStringAnsi and freed
        /// with _FreeStringDataDelegate in the finally block on success and failure alike.
        /// versionNo is empty on every failure, and logFilePath is passed through unchecked.
        /// </summary>
        protected override CommonReturnCode onCPPGetFileVersion(string filePath, out string versionNo, string logFilePath)
        {
            CommonReturnCode returnValue = CommonReturnCode.OK;
            //postpone output.
            versionNo = String.Empty;
            //local variables 
            IntPtr localIntPtr = IntPtr.Zero;
            uint unmanagedCallSize = 0;
            string localVersionNo = string.Empty;

            lock (_guard)
            {

                #region Parameter validation

                try
                {
                    //******************* Validate function input parameters ***************
                    //No Guard clauses.
                    //validate input parameters.
                    if (String.IsNullOrWhiteSpace(filePath))
                    {
                        throw (new CommonException(PrinterIntfRes.FILEPATHINVALID,
                                                        CommonReturnCode.INVALIDARG));
                    }

                    //validate state of the object
                    if ((_hModule == IntPtr.Zero) || !_libraryLoaded)
                    {
                        throw (new CommonException(PrinterIntfRes.CMSDLLNOTINITIALIZED,
                                                        CommonReturnCode.NOTINITIALIZED));
                    }

                    // Both delegates are checked after the state check, so a loaded library with a
                    // missing mapping returns INVALIDFUNCTIONPTR instead of failing on a null
                    // delegate call.
                    if (_GetFileVersionDelegate == null)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.DELEGATETOCPPFUNCINVALID,
                                                                    PrinterIntfRes.DLLEXPORT_GETFILEVERSION),
                                                                    CommonReturnCode.INVALIDFUNCTIONPTR));
                    }

                    // The release delegate is checked before the call so that any returned buffer
                    // can be freed in the finally block.
                    if (_FreeStringDataDelegate == null)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.DELEGATETOCPPFUNCINVALID,
                                                                    PrinterIntfRes.DLLEXPORT_FREESTRINGDATA),
                                                                    CommonReturnCode.INVALIDFUNCTIONPTR));
                    }
                    #endregion

                    //fille up return from underlying arrate of string
                    returnValue = (CommonReturnCode)_GetFileVersionDelegate(filePath,
                                                                            ref localIntPtr,
                                                                            ref unmanagedCallSize,
                                                                            logFilePath);
                    // The native int is cast straight to CommonReturnCode and compared with OK;
                    // any other value goes back to the caller unchanged, so a native 7 becomes the
                    // code with value 7.
                    if (returnValue != CommonReturnCode.OK)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.DLLMETHODFAILED,
                                                    PrinterIntfRes.DLLEXPORT_GETFILEVERSION),
                                                    returnValue));
                    }

                    //convert the byte pointer data into string
                    localVersionNo = Marshal.PtrToStringAnsi(localIntPtr);
                    // PtrToStringAnsi reads up to the first null byte, ignoring unmanagedCallSize,
                    // and returns null for a zero pointer; the null case becomes an empty string
                    // so an OK result never yields a null version.
                    if (localVersionNo == null) localVersionNo = string.Empty;
                    //fill up the output from local values
                    versionNo = localVersionNo;

                }
                catch (CommonException cex)
                {
                    //Log
                    versionNo = string.Empty;
                    returnValue = cex.returnCode;
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + cex.Message + ".";
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);

                }
                catch (Exception ex)
                {
                    //Log
                    if (returnValue == CommonReturnCode.OK) returnValue = CommonReturnCode.CATCHEXCEPTION;
                    // The generic catch keeps a non-OK code only if one was already set; native
                    // failures arrive as CommonException, so this path normally returns
                    // CATCHEXCEPTION.
                    versionNo = String.Empty;
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + ex.Message + ".";
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);
                }
                finally
                {
                    //clean up resource
                    if (_FreeStringDataDelegate != null)
                    {
                        if (localIntPtr != IntPtr.Zero)
                        {
                            // Freeing in finally also covers failures after the allocation, such
                            // as a non-OK result that still returned a buffer, or a conversion
                            // error.
                            _FreeStringDataDelegate(ref localIntPtr);
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Reads printer names from the library. On a zero native result the returned array of C
        /// string pointers is converted into a List&lt;string&gt;. printers stays null both on
        /// failure and when the library reports no buffer or a count of zero, so an OK result can
        /// still come with printers set to null.
        /// </summary>
        protected override CommonReturnCode onCPPReadLocalPrinters(out List<string> printers, string logFilePath)
        {
            CommonReturnCode returnValue = CommonReturnCode.OK;
            int returnDLLValue = 0;

            //local variables 
            IntPtr retBuffer = IntPtr.Zero;
            List<string> localPrintersList = null;
            uint localPrinterCount = 0;

            printers = null; //post pone output

            lock (_guard)
            {

                #region Parameter and Security Validation

                try
                {

                    //Guard clauses.
                    //Validate state of the object
                    if ((_hModule == IntPtr.Zero) || !_libraryLoaded)
                    {
                        throw (new CommonException(PrinterIntfRes.CMSDLLNOTINITIALIZED,
                                                    CommonReturnCode.NOTINITIALIZED));
                    }

                    if (_ReadLocalPrintersDelegate == null)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.DELEGATETOCPPFUNCINVALID,
                                                                PrinterIntfRes.DLLEXPORT_READLOCALPRINTERS),
                                                                CommonReturnCode.INVALIDFUNCTIONPTR));
                    }

                    // As with the version string, the release delegate must exist before the call
                    // so the native list can be freed in finally.
                    if (_FreeLocalPrintersDelegate == null)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.DELEGATETOCPPFUNCINVALID,
                                                                PrinterIntfRes.DLLEXPORT_FREELOCALPRINTERS),
                                                                CommonReturnCode.INVALIDFUNCTIONPTR));
                    }

                    #endregion

                    // This export reports success as 0 in a raw int rather than as a
                    // CommonReturnCode; the buffer pointer and printer count come back through
                    // ref.
                    returnDLLValue = _ReadLocalPrintersDelegate(ref retBuffer, ref localPrinterCount, logFilePath);

                    //check return status of function
                    //indicating failure to obtain list of printers. 
                    if (returnDLLValue != 0)
                    {
                        // The native error value only appears in the message through
                        // Utilities.GetLastErrorMessage; the returned code in this branch is
                        // always INVALIDCPPLIBFUNCRETVALUE, so callers do not receive the native
                        // value itself.
                        throw (new CommonException(string.Format(PrinterIntfRes.DLLMETHODFAILEDEX,
                                                        PrinterIntfRes.DLLEXPORT_READLOCALPRINTERS,
                                                        Utilities.GetLastErrorMessage(returnDLLValue)),
                                                        CommonReturnCode.INVALIDCPPLIBFUNCRETVALUE));

                    }

                    //convert Byte Pointer array into sting array.
                    if ((retBuffer != IntPtr.Zero) && (localPrinterCount > 0))
                    {
                        // Converts localPrinterCount pointers starting at retBuffer, with the uint
                        // count cast to int. A conversion failure is reported as
                        // INVALIDCPPLIBFUNCRETVALUE, discarding the converter's own code.
                        returnValue = UnmanagedMemoryUtils.IntPtrOfCPtrPtrToStringArray(retBuffer,
                                                                                            (int)localPrinterCount,
                                                                                            out localPrintersList);
                        if (returnValue != CommonReturnCode.OK)
                        {
                            throw (new CommonException(PrinterIntfRes.INTPTRCPPARRAYTOSTRCONVERTFAIL,
                                                        CommonReturnCode.INVALIDCPPLIBFUNCRETVALUE));
                        }
                    }

                    //fill up out values.
                    printers = localPrintersList;
                }
                catch (CommonException cex)
                {
                    //log in APP as there is no visibilty.
                    printers = null;
                    returnValue = cex.returnCode;
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + cex.Message + ".";
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);

                }
                catch (Exception ex)
                {
                    //not much return value can be done so keep it default.
                    if (returnValue == CommonReturnCode.OK) returnValue = CommonReturnCode.CATCHEXCEPTION;
                    printers = null;
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + ex.Message + ".";
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);

                }
                finally
                {
                    //clean up resource
                    if (_FreeLocalPrintersDelegate != null)
                    {
                        if (retBuffer != IntPtr.Zero)
                        {
                            // Pointer and count both go back to the library by ref so it can
                            // release the list; this runs on failure paths too, including a
                            // non-zero native result that still set retBuffer.
                            _FreeLocalPrintersDelegate(ref retBuffer, ref localPrinterCount);
                        }
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Queries a printer's state. The native function returns one int that carries both status
        /// and error: a non-negative value is cast to PrinterStatus with no check against its
        /// defined members, a negative one is negated into a CommonReturnCode, and printerState
        /// becomes ST_DETECTION_ERR on every failure.
        /// </summary>
        protected override CommonReturnCode onCPPCheckPrinterStatus(string printerName, out PrinterStatus printerState, string logFilePath)
        {
            int returnDLLValue = 0;
            CommonReturnCode returnValue = CommonReturnCode.OK;

            // ST_UNKNOWN is only the starting value for the out parameter; every path through the
            // try and the catch blocks overwrites it.
            printerState = PrinterStatus.ST_UNKNOWN;

            lock (_guard)
            {

                #region Parameter and Security Validation

                try
                {
                    //Guard clauses.
                    //validate input parameters.
                    if (String.IsNullOrWhiteSpace(printerName))
                    {
                        // A blank printerName is rejected before the load state is examined, so an
                        // unloaded object given a blank name returns INVALIDARG rather than
                        // NOTINITIALIZED; the other printer methods keep the same order.
                        throw (new CommonException(PrinterIntfRes.PRINTERNAME_ARG,
                                                        CommonReturnCode.INVALIDARG));
                    }

                    //validate state of the object
                    if ((_hModule == IntPtr.Zero) || !_libraryLoaded)
                    {
                        throw (new CommonException(PrinterIntfRes.CMSDLLNOTINITIALIZED,
                                                        CommonReturnCode.NOTINITIALIZED));
                    }

                    if (_CheckPrinterStatusDelegate == null)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.DELEGATETOCPPFUNCINVALID,
                                                                PrinterIntfRes.DLLEXPORT_CHECKPRINTERSTATUS),
                                                                CommonReturnCode.INVALIDFUNCTIONPTR));
                    }

                    #endregion

                    //fille up return from underlying arrate of string
                    returnDLLValue = _CheckPrinterStatusDelegate(printerName, logFilePath);
                    //check that the printerState is a valid state or not. As per HSLib design negative no retured means invalid.
                    if (returnDLLValue < 0)
                    {
                        // Example: a native -5 becomes the code with value 5. For int.MinValue,
                        // Math.Abs throws OverflowException before returnValue changes, so the
                        // generic catch yields CATCHEXCEPTION.
                        returnValue = (CommonReturnCode)System.Math.Abs(returnDLLValue);
                        throw (new CommonException(string.Format(PrinterIntfRes.DLLMETHODFAILED,
                                                    PrinterIntfRes.DLLEXPORT_CHECKPRINTERSTATUS),
                                                    returnValue));

                    }

                    //no problem typecast and set it as out value
                    printerState = (PrinterStatus)returnDLLValue;

                }
                catch (CommonException cex)
                {
                    // Any CommonException, including argument and state failures that never
                    // reached the library, reports ST_DETECTION_ERR rather than ST_UNKNOWN.
                    printerState = PrinterStatus.ST_DETECTION_ERR;
                    returnValue = cex.returnCode;
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + cex.Message + ".";
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);

                }
                catch (Exception ex)
                {
                    //log
                    if (returnValue == CommonReturnCode.OK) returnValue = CommonReturnCode.CATCHEXCEPTION;
                    printerState = PrinterStatus.ST_DETECTION_ERR;
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + ex.Message + ".";
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Asks the library to feed a card into the named printer with feedType, which is passed
        /// through unchecked. The native int is cast to CommonReturnCode, and any non-OK value is
        /// logged and returned unchanged.
        /// </summary>
        protected override CommonReturnCode onCPPFeedSmartCardToPrinter(string printerName, PrinterFeedType feedType, string logFilePath)
        {
            CommonReturnCode returnValue = CommonReturnCode.OK;

            lock (_guard)
            {

                #region Parameter and Security Validation

                try
                {
                    //Guard clauses.
                    //validate input parameters.
                    if (String.IsNullOrWhiteSpace(printerName))
                    {
                        throw (new CommonException(PrinterIntfRes.PRINTERNAME_ARG,
                                                        CommonReturnCode.INVALIDARG));
                    }

                    //validate state of the object
                    if ((_hModule == IntPtr.Zero) || !_libraryLoaded)
                    {
                        throw (new CommonException(PrinterIntfRes.CMSDLLNOTINITIALIZED,
                                                        CommonReturnCode.NOTINITIALIZED));
                    }

                    if (_FeedSmartCardToPrinterDelegate == null)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.DELEGATETOCPPFUNCINVALID,
                                                                PrinterIntfRes.DLLEXPORT_FEEDSMARTCARDTOPRINTER),
                                                                CommonReturnCode.INVALIDFUNCTIONPTR));
                    }

                    #endregion

                    // The lock is held across this native call, so a slow feed blocks every other
                    // method of this instance, including UnloadLibrary, until it returns.
                    returnValue = (CommonReturnCode)(_FeedSmartCardToPrinterDelegate(printerName, feedType, logFilePath));
                    //parse return value from underlying c/c++ lib
                    if (returnValue != CommonReturnCode.OK)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.DLLMETHODFAILED,
                                                    PrinterIntfRes.DLLEXPORT_FEEDSMARTCARDTOPRINTER),
                                                    returnValue));

                    }

                }
                catch (CommonException cex)
                {
                    returnValue = cex.returnCode;
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + cex.Message + ".";
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);

                }
                catch (Exception ex)
                {
                    //log
                    if (returnValue == CommonReturnCode.OK) returnValue = CommonReturnCode.CATCHEXCEPTION;
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + ex.Message + ".";
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Sends print content and an eject request. The image container and three string
        /// containers go to the native call by ref, but this method receives them by value, so
        /// anything the library writes back through ref stays in the local parameters and never
        /// reaches the caller. Only printerName is validated; isSmartCardGood and the containers go
        /// through as given.
        /// </summary>
        protected override CommonReturnCode onCPPPrintAndEjectCard(string printerName,
                                                                     bool isSmartCardGood,
                                                                     ImageDetailsContainer imgDetailCont,
                                                                     PrintStringContainer prntStrCont1,
                                                                     PrintStringContainer prntStrCont2,
                                                                     PrintStringContainer prntStrCont3,
                                                                     string logFilePath)
        {
            CommonReturnCode returnValue = CommonReturnCode.OK;

            lock (_guard)
            {
                #region Parameter and Security Validation

                try
                {
                    //Guard clauses.
                    //validate input parameters.
                    if (String.IsNullOrWhiteSpace(printerName))
                    {
                        throw (new CommonException(PrinterIntfRes.PRINTERNAME_ARG,
                                                        CommonReturnCode.INVALIDARG));
                    }

                    //validate state of the object
                    if ((_hModule == IntPtr.Zero) || !_libraryLoaded)
                    {
                        throw (new CommonException(PrinterIntfRes.CMSDLLNOTINITIALIZED,
                                                        CommonReturnCode.NOTINITIALIZED));
                    }

                    if (_PrintAndEjectCardDelegate == null)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.DELEGATETOCPPFUNCINVALID,
                                                                PrinterIntfRes.DLLEXPORT_PRINTANDEJECTCARD),
                                                                CommonReturnCode.INVALIDFUNCTIONPTR));
                    }

                    #endregion

                    //call the DLL method.
                    returnValue = (CommonReturnCode)(_PrintAndEjectCardDelegate(printerName,
                                                                                isSmartCardGood,
                                                                                ref imgDetailCont,
                                                                                ref prntStrCont1,
                                                                                ref prntStrCont2,
                                                                                ref prntStrCont3,
                                                                                logFilePath));
                    //parse return value from underlying c/c++ lib
                    if (returnValue != CommonReturnCode.OK)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.DLLMETHODFAILED,
                                                    PrinterIntfRes.DLLEXPORT_PRINTANDEJECTCARD),
                                                    returnValue));

                    }

                }
                catch (CommonException cex)
                {
                    returnValue = cex.returnCode;
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + cex.Message + ".";
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);

                }
                catch (Exception ex)
                {

                    //log
                    if (returnValue == CommonReturnCode.OK) returnValue = CommonReturnCode.CATCHEXCEPTION;
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + ex.Message + ".";
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Ejects the card from the named printer, with the same validate, call, cast and log
        /// sequence as the feed method and no native buffer to release.
        /// </summary>
        protected override CommonReturnCode onCPPEjectCardFromPrinter(string printerName, string logFilePath)
        {
            CommonReturnCode returnValue = CommonReturnCode.OK;

            lock (_guard)
            {

                #region Parameter and Security Validation

                try
                {
                    //Guard clauses.
                    //validate input parameters.
                    if (String.IsNullOrWhiteSpace(printerName))
                    {
                        throw (new CommonException(PrinterIntfRes.PRINTERNAME_ARG,
                                                        CommonReturnCode.INVALIDARG));
                    }

                    //validate state of the object
                    if ((_hModule == IntPtr.Zero) || !_libraryLoaded)
                    {
                        throw (new CommonException(PrinterIntfRes.CMSDLLNOTINITIALIZED,
                                                        CommonReturnCode.NOTINITIALIZED));
                    }

                    if (_EjectCardFromPrinterDelegate == null)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.DELEGATETOCPPFUNCINVALID,
                                                                PrinterIntfRes.DLLEXPORT_EJECTCARDFROMPRINTER),
                                                                CommonReturnCode.INVALIDFUNCTIONPTR));
                    }

                    #endregion

                    returnValue = (CommonReturnCode)(_EjectCardFromPrinterDelegate(printerName, logFilePath));
                    //parse return value from underlying c/c++ lib
                    if (returnValue != CommonReturnCode.OK)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.DLLMETHODFAILED,
                                                    PrinterIntfRes.DLLEXPORT_EJECTCARDFROMPRINTER),
                                                    returnValue));

                    }

                }
                catch (CommonException cex)
                {
                    //log
                    returnValue = cex.returnCode;
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + cex.Message + ".";
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);

                }
                catch (Exception ex)
                {

                    //log
                    if (returnValue == CommonReturnCode.OK) returnValue = CommonReturnCode.CATCHEXCEPTION;
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + ex.Message + ".";
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Restarts the named printer. The native int has three meanings: a negative value is an
        /// error negated into a code, 1 is success, and any other non-negative value means the
        /// restart is still in progress.
        /// </summary>
        protected override CommonReturnCode onCPPRestartTargetPrinter(string printerName, bool waitForRestart, string logFilePath)
        {
            CommonReturnCode returnValue = CommonReturnCode.OK;
            int returnDLLValue = 0;

            lock (_guard)
            {

                #region Parameter and Security Validation
                try
                {
                    //Guard clauses.
                    //validate input parameters.
                    if (String.IsNullOrWhiteSpace(printerName))
                    {
                        throw (new CommonException(PrinterIntfRes.PRINTERNAME_ARG,
                                                        CommonReturnCode.INVALIDARG));
                    }

                    //validate state of the object
                    if ((_hModule == IntPtr.Zero) || !_libraryLoaded)
                    {
                        throw (new CommonException(PrinterIntfRes.CMSDLLNOTINITIALIZED,
                                                        CommonReturnCode.NOTINITIALIZED));
                    }

                    if (_RestartTargetPrinterDelegate == null)
                    {
                        throw (new CommonException(string.Format(PrinterIntfRes.DELEGATETOCPPFUNCINVALID,
                                                                PrinterIntfRes.DLLEXPORT_RESTARTRARGETPRINTER),
                                                                CommonReturnCode.INVALIDFUNCTIONPTR));
                    }
                    #endregion

                    // waitForRestart is passed straight to the library; because the lock is held
                    // for the whole call, a waiting restart holds off all other calls on this
                    // instance.
                    returnDLLValue = _RestartTargetPrinterDelegate(printerName, waitForRestart, logFilePath);
                    //parse return value from underlying c/c++ lib
                    if (returnDLLValue < 0)
                    {
                        // Example: -3 becomes the code with value 3; int.MinValue makes Math.Abs
                        // throw OverflowException, which ends as CATCHEXCEPTION.
                        returnValue = (CommonReturnCode)System.Math.Abs(returnDLLValue);
                        throw (new CommonException(string.Format(PrinterIntfRes.DLLMETHODFAILED,
                                                    PrinterIntfRes.DLLEXPORT_RESTARTRARGETPRINTER),
                                                    returnValue));

                    }
                    if (returnDLLValue == 1)//success
                    {
                        returnValue = CommonReturnCode.OK;
                    }
                    else//restart still in progress.
                    {
                        // Values such as 0 or 2 land here; this result goes back without an
                        // exception, so it is not logged.
                        returnValue = CommonReturnCode.NOTRESPONDING;
                    }

                }
                catch (CommonException cex)
                {
                    //log
                    returnValue = cex.returnCode;
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + cex.Message + ".";
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);

                }
                catch (Exception ex)
                {

                    //log
                    if (returnValue == CommonReturnCode.OK) returnValue = CommonReturnCode.CATCHEXCEPTION;
                    string message = Utilities.__FUNCTION__ + " : Exception occurred - " + ex.Message + ".";
                    LogManager.GetCurrentClassLogger()?.Error(message);
                    Utilities.DebugConsoleEntry(message, true);
                }
            }
            return returnValue;
        }

        #endregion

        #endregion
    }
}
