/*
 * Exposes a printer driver's operations as methods that return a CommonReturnCode by wrapping each
 * inherited onCPP call from CMSPrinterDLLCommonCPPCore in one repeated pattern. Each wrapped
 * method checks its string argument, calls the base, and turns a non-OK base result into a
 * CommonException carrying that code. It then catches every exception, so nothing escapes to the
 * caller. Both catch paths write the same message to the NLog logger and to
 * Utilities.DebugConsoleEntry, and reset out values to failure defaults. Initialize and Unitialize
 * forward the LoadLibrary and UnloadLibrary results unchanged, and subclasses supply the printer
 * type through the two abstract properties.
 */
using System;
using System.Collections.Generic;

using NLog;
using HSUtils;


namespace PrinterInterface
{
    /// <summary>
    /// Every operation is virtual, so a concrete printer class can replace one while inheriting the
    /// others; the wrapped operations report failure through their return code instead of throwing.
    /// </summary>
    public abstract class CMSPrinterDLL : CMSPrinterDLLCommonCPPCore, IPrinterDLL
    {
        /// <summary>
        /// Subclasses report which printer they drive, as text and as a number; nothing in this
        /// class reads either value.
        /// </summary>
        public abstract string GetPrinterTypeString { get; }
        public abstract uint GetPrinterType { get; }


        public CMSPrinterDLL() : base()
        { }

        /// <summary>
        /// Returns the LoadLibrary code as it is, with none of the catching or logging that the
        /// wrapped operations below add.
        /// </summary>
        public virtual CommonReturnCode Initialize()
        {
            return LoadLibrary();
        }

        /// <summary>
        /// Returns the UnloadLibrary code as it is, again without catching or logging.
        /// </summary>
        public virtual CommonReturnCode Unitialize()
        {
            return UnloadLibrary();
        }

        /// <summary>
        /// Reads a file's version as text through the base. On success versionNo holds what the
        /// base produced; on any failure it is string.Empty and the returned code says why.
        /// </summary>
        public virtual CommonReturnCode GetFileVersion(string filePath, out string versionNo, string logFilePath = null)
        {
            CommonReturnCode result = CommonReturnCode.OK;
            // The out parameter gets a value before the try, so it is assigned on every return
            // path, as C# requires.
            versionNo = string.Empty;
            try
            {
                // A null, empty or whitespace path such as "  " never reaches the base and yields
                // ErrGeneric.
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    throw new CommonException(PrinterIntfRes.FILEPATHINVALID, CommonReturnCode.ErrGeneric);
                }

                result = base.onCPPGetFileVersion(filePath, out versionNo, logFilePath);
                if (result != CommonReturnCode.OK)
                {
                    // Throwing the base code inside a CommonException sends it through the same
                    // catch as the validation errors, so the caller gets the base's own code back.
                    throw new CommonException(PrinterIntfRes.ONCPPGETVERSIONFAILED, result);
                }
            }
            catch (CommonException ce)
            {
                result = ce.returnCode;
                // Cleared because the base call, being an out call, has already assigned versionNo
                // by the time a failure code comes back.
                versionNo = string.Empty;

                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {ce.Message}.";

                // The same text goes to NLog at Error level and to the debug console; the ?. skips
                // the NLog call if no logger comes back.
                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }
            catch (Exception e)
            {
                versionNo = string.Empty;

                // Keeps a non-OK code already in result; otherwise an unexpected exception, such
                // as one thrown inside the base call, is reported as ErrUnhandledException.
                if (result == CommonReturnCode.OK)
                {
                    result = CommonReturnCode.ErrUnhandledException;
                }

                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {e.Message}.";

                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }

            return result;
        }

        /// <summary>
        /// Does the same lookup as the string overload, then parses the text as a whole number; -1
        /// is the value left on every failure path.
        /// </summary>
        public virtual CommonReturnCode GetFileVersion(string filePath, out int versionNo, string logFilePath = null)
        {
            CommonReturnCode result = CommonReturnCode.OK;
            versionNo = -1;
            try
            {
                string tempVersion = string.Empty;
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    throw new CommonException(PrinterIntfRes.FILEPATHINVALID, CommonReturnCode.ErrGeneric);
                }

                result = base.onCPPGetFileVersion(filePath, out tempVersion, logFilePath);
                if (result != CommonReturnCode.OK)
                {
                    throw new CommonException(PrinterIntfRes.ONCPPGETVERSIONFAILED, result);
                }

                // Convert.ToInt32 accepts only integer text. For example, "42" gives 42, but
                // "1.2.3" throws FormatException and "9999999999" throws OverflowException. Either
                // exception lands in the general catch while result is still OK, so the method
                // returns ErrUnhandledException with versionNo -1.
                versionNo = Convert.ToInt32(tempVersion);
            }
            catch (CommonException ce)
            {
                result = ce.returnCode;
                versionNo = -1;

                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {ce.Message}.";

                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }
            catch (Exception e)
            {
                if (result == CommonReturnCode.OK)
                {
                    result = CommonReturnCode.ErrUnhandledException;
                }
                versionNo = -1;

                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {e.Message}.";

                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }

            return result;
        }


        /// <summary>
        /// Lists the printers the base finds attached locally. On failure the list is null, not
        /// empty, so callers must check for null before iterating.
        /// </summary>
        public virtual CommonReturnCode ReadLocalPrinters(out List<string> attachedPrinters, string logFilePath = null)
        {
            CommonReturnCode result = CommonReturnCode.OK;
            attachedPrinters = null;
            try
            {
                result = base.onCPPReadLocalPrinters(out attachedPrinters, logFilePath);
                if (result != CommonReturnCode.OK)
                {
                    throw new CommonException(PrinterIntfRes.ONCPPREADLOCALPRINTERSFAILED, result);
                }
            }
            catch (CommonException ce)
            {
                result = ce.returnCode;
                // The base call assigns its out list before it returns, even with a failure code,
                // so the list is set back to null here.
                attachedPrinters = null;

                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {ce.Message}.";

                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }
            catch (Exception e)
            {
                if (result == CommonReturnCode.OK)
                {
                    result = CommonReturnCode.ErrUnhandledException;
                }
                attachedPrinters = null;

                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {e.Message}.";

                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }

            return result;
        }

        /// <summary>
        /// Queries one printer's status. The status starts at ST_UNKNOWN, but any caught failure,
        /// including a blank name, changes it to ST_DETECTION_ERR, so callers can test the status
        /// as well as the code.
        /// </summary>
        public virtual CommonReturnCode CheckPrinterStatus(string printerName, out PrinterStatus status, string logFilePath = null)
        {
            CommonReturnCode result = CommonReturnCode.OK;
            status = PrinterStatus.ST_UNKNOWN;
            try
            {
                if (string.IsNullOrWhiteSpace(printerName))
                {
                    throw new CommonException(PrinterIntfRes.PRINTERNAME_ARG, CommonReturnCode.ErrGeneric);
                }

                // On an OK result the status is whatever the base wrote into its out parameter.
                result = base.onCPPCheckPrinterStatus(printerName, out status, logFilePath);
                if (result != CommonReturnCode.OK)
                {
                    throw new CommonException(PrinterIntfRes.ONCPPCHECKPRINTERSTATUS, result);
                }
            }
            catch (CommonException ce)
            {
                result = ce.returnCode;
                status = PrinterStatus.ST_DETECTION_ERR;
                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {ce.Message}.";

                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }
            catch (Exception e)
            {
                if (result == CommonReturnCode.OK)
                {
                    result = CommonReturnCode.ErrUnhandledException;
                }
                status = PrinterStatus.ST_DETECTION_ERR;

                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {e.Message}.";

                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }

            return result;
        }

        /// <summary>
        /// Feeds a card with the feed type fixed to PrinterFeedType.CONTACTED; the overload below
        /// lets the caller choose the type. Its checks and error handling are the same.
        /// </summary>
        public virtual CommonReturnCode FeedSmartCardToPrinter(string printerName, string logFilePath = null)
        {
            CommonReturnCode result = CommonReturnCode.OK;
            try
            {
                if (string.IsNullOrWhiteSpace(printerName))
                {
                    throw new CommonException(PrinterIntfRes.PRINTERNAME_ARG, CommonReturnCode.ErrGeneric);
                }

                result = base.onCPPFeedSmartCardToPrinter(printerName, PrinterFeedType.CONTACTED, logFilePath);
                if (result != CommonReturnCode.OK)
                {
                    throw new CommonException(PrinterIntfRes.ONCPPFEEDSMARTCARDTOPRINTER, result);
                }

            }
            catch (CommonException ce)
            {
                result = ce.returnCode;

                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {ce.Message}.";

                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }
            catch (Exception e)
            {
                if (result == CommonReturnCode.OK)
                {
                    result = CommonReturnCode.ErrUnhandledException;
                }

                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {e.Message}.";

                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }

            return result;
        }

        /// <summary>
        /// The caller's feed type goes straight to the base without being checked; only the printer
        /// name is validated.
        /// </summary>
        public virtual CommonReturnCode FeedSmartCardToPrinter(string printerName, PrinterFeedType feedType, string logFilePath = null)
        {
            CommonReturnCode result = CommonReturnCode.OK;
            try
            {
                if (string.IsNullOrWhiteSpace(printerName))
                {
                    throw new CommonException(PrinterIntfRes.PRINTERNAME_ARG, CommonReturnCode.ErrGeneric);
                }

                result = base.onCPPFeedSmartCardToPrinter(printerName, feedType, logFilePath);
                if (result != CommonReturnCode.OK)
                {
                    throw new CommonException(PrinterIntfRes.ONCPPFEEDSMARTCARDTOPRINTER, result);
                }

            }
            catch (CommonException ce)
            {
                result = ce.returnCode;

                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {ce.Message}.";

                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }
            catch (Exception e)
            {
                if (result == CommonReturnCode.OK)
                {
                    result = CommonReturnCode.ErrUnhandledException;
                }

                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {e.Message}.";

                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }

            return result;
        }

        /// <summary>
        /// Hands the print content and the isSmartCardGood flag to the base in one call. Only
        /// printerName is checked here; the image container and the three string containers are
        /// passed to the base as given.
        /// </summary>
        public virtual CommonReturnCode PrintAndEjectCard(string printerName, bool isSmartCardGood, ImageDetailsContainer imgDetailCont, PrintStringContainer prntStrCont1, PrintStringContainer prntStrCont2, PrintStringContainer prntStrCont3, string logFilePath = null)
        {
            CommonReturnCode result = CommonReturnCode.OK;
            try
            {
                if (string.IsNullOrWhiteSpace(printerName))
                {
                    throw new CommonException(PrinterIntfRes.PRINTERNAME_ARG, CommonReturnCode.ErrGeneric);
                }

                // A non-OK code from the base is thrown below and returned unchanged from the
                // catch, so callers see the base's own code.
                result = base.onCPPPrintAndEjectCard(printerName, isSmartCardGood, imgDetailCont, prntStrCont1, prntStrCont2, prntStrCont3, logFilePath);
                if (result != CommonReturnCode.OK)
                {
                    throw new CommonException(PrinterIntfRes.ONCPPFEEDSMARTCARDTOPRINTER, result);
                }

            }
            catch (CommonException ce)
            {
                result = ce.returnCode;

                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {ce.Message}.";

                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }
            catch (Exception e)
            {
                if (result == CommonReturnCode.OK)
                {
                    result = CommonReturnCode.ErrUnhandledException;
                }

                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {e.Message}.";

                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }

            return result;
        }

        /// <summary>
        /// Ejects the card from the named printer; a blank name returns ErrGeneric without calling
        /// the base.
        /// </summary>
        public virtual CommonReturnCode EjectCardFromPrinter(string printerName, string logFilePath = null)
        {
            CommonReturnCode result = CommonReturnCode.OK;
            try
            {
                if (string.IsNullOrWhiteSpace(printerName))
                {
                    throw new CommonException(PrinterIntfRes.PRINTERNAME_ARG, CommonReturnCode.ErrGeneric);
                }

                result = base.onCPPEjectCardFromPrinter(printerName, logFilePath);
                if (result != CommonReturnCode.OK)
                {
                    throw new CommonException(PrinterIntfRes.ONCPPFEEDSMARTCARDTOPRINTER, result);
                }

            }
            catch (CommonException ce)
            {
                result = ce.returnCode;

                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {ce.Message}.";

                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }
            catch (Exception e)
            {
                if (result == CommonReturnCode.OK)
                {
                    result = CommonReturnCode.ErrUnhandledException;
                }

                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {e.Message}.";

                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }

            return result;
        }

        /// <summary>
        /// waitForRestart is passed to the base unchanged, so whether this call blocks until the
        /// printer is back depends on the base. A blank name returns ErrGeneric without calling the
        /// base.
        /// </summary>
        public virtual CommonReturnCode RestartTargetPrinter(string printerName, bool waitForRestart, string logFilePath = null)
        {
            CommonReturnCode result = CommonReturnCode.OK;
            try
            {
                if (string.IsNullOrWhiteSpace(printerName))
                {
                    throw new CommonException(PrinterIntfRes.PRINTERNAME_ARG, CommonReturnCode.ErrGeneric);
                }

                result = base.onCPPRestartTargetPrinter(printerName, waitForRestart, logFilePath);
                if (result != CommonReturnCode.OK)
                {
                    throw new CommonException(PrinterIntfRes.ONRESTARTTARGETPRINTER, result);
                }

            }
            catch (CommonException ce)
            {
                result = ce.returnCode;

                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {ce.Message}.";

                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }
            catch (Exception e)
            {
                // Any exception other than CommonException, including one from the base itself,
                // comes back as ErrUnhandledException, because result is still OK when the base
                // throws.
                if (result == CommonReturnCode.OK)
                {
                    result = CommonReturnCode.ErrUnhandledException;
                }

                string errString = $"{ Utilities.__FUNCTION__ } : Exception occurred - {e.Message}.";

                LogManager.GetCurrentClassLogger()?.Error(errString);
                Utilities.DebugConsoleEntry(errString, true);
            }

            return result;
        }
    }
}
