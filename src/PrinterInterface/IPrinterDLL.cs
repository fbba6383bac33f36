/*
 * Declares the printer operations: setup, finding local printers, status checks, card feeding,
 * printing with ejection, and restart. Every call returns a CommonReturnCode, results come back
 * through out parameters, and logFilePath is optional.
 */
using System.Collections.Generic;

namespace PrinterInterface
{
    public interface IPrinterDLL
    {
        HSUtils.CommonReturnCode Initialize();
        HSUtils.CommonReturnCode Unitialize();
        HSUtils.CommonReturnCode GetFileVersion(string filePath, out string versionNo, string logFilePath = null);
        /// <summary>
        /// Same as the overload above, but yields the version as an int.
        /// </summary>
        HSUtils.CommonReturnCode GetFileVersion(string filePath, out int versionNo, string logFilePath = null);
        HSUtils.CommonReturnCode ReadLocalPrinters(out List<string> attachedPrinters, string logFilePath = null);
        HSUtils.CommonReturnCode CheckPrinterStatus(string printerName, out PrinterStatus status, string logFilePath = null);
        HSUtils.CommonReturnCode FeedSmartCardToPrinter(string printerName, PrinterFeedType feedType, string logFilePath = null);
        /// <summary>
        /// Takes one image and three text containers by value, plus a flag for whether the smart
        /// card is good.
        /// </summary>
        HSUtils.CommonReturnCode PrintAndEjectCard(string printerName, bool isSmartCardGood, 
            ImageDetailsContainer imgDetailCont, PrintStringContainer prntStrCont1, 
            PrintStringContainer prntStrCont2, PrintStringContainer prntStrCont3, 
            string logFilePath = null);
        HSUtils.CommonReturnCode EjectCardFromPrinter(string printerName, string logFilePath = null);
        HSUtils.CommonReturnCode RestartTargetPrinter(string printerName,bool waitForRestart, string logFilePath = null);
    }
}
