/*
 * Runs one printer command from the command line. It picks the SP35 or MAGICARD class, loads the
 * named native library, and hands the command to Run. It then unloads the library and turns the
 * result into the exit code: 2 for unusable arguments, 1 for a failed load or a result other than
 * OK, and 0 for OK.
 */
using System;
using System.Collections.Generic;
using HSUtils;
using PrinterInterface;

namespace Example
{
    /// <summary>
    /// Runs one printer call from the command line:
    /// SP35|MAGICARD LIBRARY COMMAND [ARGUMENTS].
    /// </summary>
    public static class Program
    {
        private const string Usage = "usage: SP35|MAGICARD LIBRARY COMMAND [ARGUMENTS]\n"
            + "  version FILE | list | status PRINTER | feed PRINTER [contactless]\n"
            + "  print PRINTER good|bad IMAGE TEXT [TEXT [TEXT]] | eject PRINTER | restart PRINTER [wait]";

        public static int Main(string[] args)
        {
            // The printer type, library path and command are all required. Fewer than three
            // arguments, or an unknown type, stops here before any library is loaded.
            if (args.Length < 3 || (args[0] != "SP35" && args[0] != "MAGICARD"))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }

            // The one library path given serves as both the 64-bit and the 32-bit name.
            CMSPrinterDLL printer = args[0] == "SP35"
                ? new SP35PrinterDLL(args[1], args[1])
                : new MagicardPrinterDLL(args[1], args[1]);
            CommonReturnCode result = printer.Initialize();
            Console.WriteLine($"Initialize {printer.GetPrinterTypeString}: {result}");
            if (result != CommonReturnCode.OK)
            {
                return 1;
            }

            // args[3] is the target printer or file, or null when absent. The whole array goes
            // along because feed, print and restart read further positions.
            result = Run(printer, args[2], args.Length > 3 ? args[3] : null, args);
            // Unloading runs after every command that was reached, and its result is only printed,
            // never folded into the exit code.
            Console.WriteLine($"Unitialize: {printer.Unitialize()}");
            return result == CommonReturnCode.OK ? 0 : 1;
        }

        private static CommonReturnCode Run(CMSPrinterDLL printer, string command, string target, string[] args)
        {
            CommonReturnCode result;
            switch (command)
            {
                case "version":
                    result = printer.GetFileVersion(target, out string versionText);
                    Console.WriteLine($"GetFileVersion: {result} '{versionText}'");
                    // The second call reads the same file as a number, and only its result is
                    // returned; a file whose first line is 42 gives '42' and then 42.
                    result = printer.GetFileVersion(target, out int versionNumber);
                    Console.WriteLine($"GetFileVersion as a number: {result} {versionNumber}");
                    return result;
                case "list":
                    result = printer.ReadLocalPrinters(out List<string> printers);
                    Console.WriteLine($"ReadLocalPrinters: {result}");
                    // The list can come back null when the call fails, hence the null-conditional
                    // call.
                    printers?.ForEach(Console.WriteLine);
                    return result;
                case "status":
                    result = printer.CheckPrinterStatus(target, out PrinterStatus status);
                    Console.WriteLine($"CheckPrinterStatus: {result} {status}");
                    return result;
                case "feed":
                    // Only the exact word contactless in args[4] picks CONTACTLESS; a missing or
                    // other word gives CONTACTED.
                    PrinterFeedType feedType = args.Length > 4 && args[4] == "contactless" ? PrinterFeedType.CONTACTLESS : PrinterFeedType.CONTACTED;
                    result = printer.FeedSmartCardToPrinter(target, feedType);
                    Console.WriteLine($"FeedSmartCardToPrinter {feedType}: {result}");
                    return result;
                // This case needs args[4] good or bad, args[5] the image path and args[6] a first
                // text; with fewer, the default case prints the usage instead.
                case "print" when args.Length > 6:
                    ImageDetailsContainer image = new ImageDetailsContainer { imageFilePath = args[5], XImage = 20, YImage = 20, imageWidth = 200, imageHeight = 250 };
                    PrintStringContainer[] texts = new PrintStringContainer[3];
                    for (int index = 0; index < texts.Length; index++)
                    {
                        // Each slot is cleared first, so a text line not given on the command line
                        // is passed as a cleared container.
                        texts[index].clear();
                        if (args.Length > 6 + index)
                        {
                            // Lines stack 40 units apart: slot 0 spans y 30 to 60, slot 1 spans 70
                            // to 100, and slot 2 spans 110 to 140, all from x 250 to 1000.
                            texts[index] = new PrintStringContainer
                            {
                                stringText = args[6 + index], stringStartX = 250, stringStartY = 30 + 40 * index,
                                stringEndX = 1000, stringEndY = 60 + 40 * index, stringFontSize = 10,
                                stringFontWeight = "Bold", stringFontFamily = "Arial", stringAlignment = "Left"
                            };
                        }
                    }
                    // Any word other than exactly good in args[4] is sent as a bad card.
                    result = printer.PrintAndEjectCard(target, args[4] == "good", image, texts[0], texts[1], texts[2]);
                    Console.WriteLine($"PrintAndEjectCard: {result}");
                    return result;
                case "eject":
                    result = printer.EjectCardFromPrinter(target);
                    Console.WriteLine($"EjectCardFromPrinter: {result}");
                    return result;
                case "restart":
                    result = printer.RestartTargetPrinter(target, args.Length > 4 && args[4] == "wait");
                    Console.WriteLine($"RestartTargetPrinter: {result}");
                    return result;
                default:
                    Console.Error.WriteLine(Usage);
                    return CommonReturnCode.INVALIDARG;
            }
        }
    }
}
