/*
 * xUnit tests that load the native library built beside the test assembly and drive the SP35 and
 * MAGICARD classes through it. Each test gets a fresh temporary folder holding two printer files,
 * SP35-A and SP35-B. CMS_PRINTER_DIR is pointed at that folder before the shared SP35 printer is
 * built. The tests check return codes, out values and the lines the library appends to a log file,
 * and Dispose unloads the printer and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using CMSPrinterTypes;
using HSUtils;
using PrinterInterface;
using Xunit;

namespace PrinterInterface.Tests
{
    /// <summary>
    /// Drives the printer classes through the native library's stand-in, whose attached printers
    /// are the files of the folder named by CMS_PRINTER_DIR.
    /// </summary>
    public class PrinterDLLTests : IDisposable
    {
        /// <summary>
        /// The same path is given as both the 64-bit and the 32-bit name wherever a printer is
        /// built.
        /// </summary>
        private static readonly string LibraryPath = Path.Combine(AppContext.BaseDirectory, "libcmsprinter.so");

        private readonly string _workDir;
        private readonly string _logFile;
        /// <summary>
        /// Each test calls Initialize itself; Dispose calls Unitialize regardless and ignores the
        /// code it returns.
        /// </summary>
        private readonly SP35PrinterDLL _printer;

        // The native library reads the process environment, which Environment.SetEnvironmentVariable
        // does not change on Linux.
        [DllImport("libc")]
        private static extern int setenv(string name, string value, int overwrite);

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder, files and
        /// printer.
        /// </summary>
        public PrinterDLLTests()
        {
            _workDir = Directory.CreateTempSubdirectory("cmsprinter").FullName;
            _logFile = Path.Combine(_workDir, "printer.log");
            string printerDir = Directory.CreateDirectory(Path.Combine(_workDir, "printers")).FullName;
            File.WriteAllText(Path.Combine(printerDir, "SP35-A"), "0");
            // The file contents drive status: SP35-B, holding 1, reads back as ST_BUSY.
            File.WriteAllText(Path.Combine(printerDir, "SP35-B"), "1");
            // The overwrite flag 1 lets a later setenv, as in the unreadable-folder test, replace
            // this value.
            setenv("CMS_PRINTER_DIR", printerDir, 1);
            _printer = new SP35PrinterDLL(LibraryPath, LibraryPath);
        }

        public void Dispose()
        {
            _printer.Unitialize();
            Directory.Delete(_workDir, true);
        }

        private string WriteFile(string name, string content)
        {
            string path = Path.Combine(_workDir, name);
            File.WriteAllText(path, content);
            return path;
        }

        private static PrintStringContainer Text(string text, int line)
        {
            return new PrintStringContainer
            {
                stringText = text, stringStartX = 10, stringStartY = 20 * line, stringEndX = 300,
                stringEndY = 20 * line + 15, stringFontSize = 12, stringFontWeight = "Bold",
                stringFontFamily = "Arial", stringAlignment = "Left"
            };
        }

        [Fact]
        public void LoadsAndUnloadsTheLibraryForEachPrinterType()
        {
            // Both types load the same library and differ only in their type code and name.
            CMSPrinterDLL[] printers = { new SP35PrinterDLL(LibraryPath, LibraryPath), new MagicardPrinterDLL(LibraryPath, LibraryPath) };
            Assert.Equal(((uint)CMSPrintTypes.SP35, "SP35"), (printers[0].GetPrinterType, printers[0].GetPrinterTypeString));
            Assert.Equal(((uint)CMSPrintTypes.MAGICARD, "MAGICARD"), (printers[1].GetPrinterType, printers[1].GetPrinterTypeString));
            foreach (CMSPrinterDLL printer in printers)
            {
                Assert.Equal(CommonReturnCode.OK, printer.Initialize());
                // A second Initialize reports ALREADYLOADED. ActiveLibrary holds the path while
                // the library is loaded and is empty again after Unitialize.
                Assert.Equal(CommonReturnCode.ALREADYLOADED, printer.Initialize());
                Assert.Equal(LibraryPath, printer.ActiveLibrary);
                Assert.Equal(CommonReturnCode.OK, printer.Unitialize());
                Assert.Equal(string.Empty, printer.ActiveLibrary);
            }
        }

        [Fact]
        public void ReadsAFileVersionAsTextAndAsANumber()
        {
            // Only the first line, 42, counts as the version; the build notes are ignored by both
            // overloads.
            string file = WriteFile("version.txt", "42\nbuild notes\n");
            _printer.Initialize();

            Assert.Equal(CommonReturnCode.OK, _printer.GetFileVersion(file, out string text));
            Assert.Equal("42", text);
            Assert.Equal(CommonReturnCode.OK, _printer.GetFileVersion(file, out int number));
            Assert.Equal(42, number);
        }

        [Fact]
        public void ListsTheAttachedPrinters()
        {
            _printer.Initialize();

            Assert.Equal(CommonReturnCode.OK, _printer.ReadLocalPrinters(out List<string> printers));
            // The names come back in the order SP35-A, then SP35-B.
            Assert.Equal(new[] { "SP35-A", "SP35-B" }, printers);
        }

        [Fact]
        public void ReadsAPrinterStatus()
        {
            _printer.Initialize();

            Assert.Equal(CommonReturnCode.OK, _printer.CheckPrinterStatus("SP35-B", out PrinterStatus status));
            Assert.Equal(PrinterStatus.ST_BUSY, status);
        }

        [Fact]
        public void FeedsAContactedCardByDefaultOrTheChosenFeedType()
        {
            _printer.Initialize();

            // The overload without a feed type feeds a contacted card, and each call appends one
            // line to the same log.
            Assert.Equal(CommonReturnCode.OK, _printer.FeedSmartCardToPrinter("SP35-A", _logFile));
            Assert.Equal(CommonReturnCode.OK, _printer.FeedSmartCardToPrinter("SP35-A", PrinterFeedType.CONTACTLESS, _logFile));
            Assert.Equal(new[] { "FeedSmartCardToPrinter: printer SP35-A fed a contacted card",
                                 "FeedSmartCardToPrinter: printer SP35-A fed a contactless card" },
                         File.ReadAllLines(_logFile));
        }

        [Fact]
        public void PrintsOnAGoodOrABadCardAndEjectsIt()
        {
            ImageDetailsContainer image = new ImageDetailsContainer { imageFilePath = "/cards/photo.png", XImage = 5, YImage = 6, imageWidth = 100, imageHeight = 120 };
            PrintStringContainer unused = Text("ignored", 3);
            // A cleared container is not valid and is logged as empty text at 0,0, which gives the
            // trailing blanks in the expected line.
            unused.clear();
            Assert.True(image.isValid());
            Assert.False(unused.isValid());
            _printer.Initialize();

            Assert.Equal(CommonReturnCode.OK, _printer.PrintAndEjectCard("SP35-A", true, image, Text("JANE DOE", 1), Text("1234", 2), unused, _logFile));
            // Good and bad change only the word in the log line.
            Assert.Equal(CommonReturnCode.OK, _printer.PrintAndEjectCard("SP35-A", false, image, Text("JANE DOE", 1), Text("1234", 2), unused, _logFile));
            string[] lines = File.ReadAllLines(_logFile);
            Assert.Equal("PrintAndEjectCard: printer SP35-A ejected a good card; image '/cards/photo.png' at 5,6 size 100x120"
                         + "; text 'JANE DOE' from 10,20 to 300,35 in 12 Bold Arial Left"
                         + "; text '1234' from 10,40 to 300,55 in 12 Bold Arial Left"
                         + "; text '' from 0,0 to 0,0 in 0   ", lines[0]);
            Assert.StartsWith("PrintAndEjectCard: printer SP35-A ejected a bad card;", lines[1]);
        }

        [Fact]
        public void EjectsTheCard()
        {
            _printer.Initialize();

            Assert.Equal(CommonReturnCode.OK, _printer.EjectCardFromPrinter("SP35-A", _logFile));
            Assert.Equal("EjectCardFromPrinter: printer SP35-A ejected the card", File.ReadAllText(_logFile).Trim());
        }

        [Fact]
        public void RestartsAPrinterAndWaitsForIt()
        {
            _printer.Initialize();

            Assert.Equal(CommonReturnCode.OK, _printer.RestartTargetPrinter("SP35-A", true));
        }

        [Fact]
        public void RestartNotWaitedForIsStillRespondingLater()
        {
            _printer.Initialize();

            // Without waiting, the restart returns NOTRESPONDING, while the waited call returns
            // OK.
            Assert.Equal(CommonReturnCode.NOTRESPONDING, _printer.RestartTargetPrinter("SP35-A", false));
        }

        [Fact]
        public void LoadingAndUnloadingOutOfTurnIsRejected()
        {
            // Before Initialize, calls return NOTINITIALIZED and still set status to
            // ST_DETECTION_ERR. Unitialize on a printer that was never loaded returns
            // ALREADYUNLOADED.
            Assert.Equal(CommonReturnCode.NOTINITIALIZED, _printer.CheckPrinterStatus("SP35-A", out PrinterStatus status));
            Assert.Equal(PrinterStatus.ST_DETECTION_ERR, status);
            Assert.Equal(CommonReturnCode.ALREADYUNLOADED, _printer.Unitialize());

            Assert.Equal(CommonReturnCode.OK, _printer.Initialize());
            Assert.Equal(CommonReturnCode.OK, _printer.Unitialize());
            Assert.Equal(CommonReturnCode.ALREADYUNLOADED, _printer.Unitialize());

            string missing = Path.Combine(_workDir, "missing.so");
            MagicardPrinterDLL unloadable = new MagicardPrinterDLL(missing, missing);
            // A path with no file gives LOADLIBFAILED and leaves ActiveLibrary empty.
            Assert.Equal(CommonReturnCode.LOADLIBFAILED, unloadable.Initialize());
            Assert.Equal(string.Empty, unloadable.ActiveLibrary);
        }

        [Fact]
        public void BlankOrUnknownPrintersAndFilesAreRejected()
        {
            _printer.Initialize();

            // A blank printer name or file path gives ErrGeneric. An unknown printer or file gives
            // INVALIDARG, and the numeric version is then -1.
            Assert.Equal(CommonReturnCode.ErrGeneric, _printer.CheckPrinterStatus(" ", out PrinterStatus status));
            Assert.Equal(PrinterStatus.ST_DETECTION_ERR, status);
            Assert.Equal(CommonReturnCode.ErrGeneric, _printer.GetFileVersion("", out string version));
            Assert.Equal(string.Empty, version);

            Assert.Equal(CommonReturnCode.INVALIDARG, _printer.CheckPrinterStatus("SP35-Z", out status));
            Assert.Equal(PrinterStatus.ST_DETECTION_ERR, status);
            Assert.Equal(CommonReturnCode.INVALIDARG, _printer.FeedSmartCardToPrinter("SP35-Z"));
            Assert.Equal(CommonReturnCode.INVALIDARG, _printer.RestartTargetPrinter("SP35-Z", true));
            Assert.Equal(CommonReturnCode.INVALIDARG, _printer.GetFileVersion(Path.Combine(_workDir, "none.txt"), out int number));
            Assert.Equal(-1, number);
        }

        [Fact]
        public void AVersionThatIsNoWholeNumberGivesMinusOne()
        {
            string file = WriteFile("version.txt", "1.2.3");
            _printer.Initialize();

            // 1.2.3 is not a whole number, so the numeric read returns ErrUnhandledException and
            // sets -1.
            Assert.Equal(CommonReturnCode.ErrUnhandledException, _printer.GetFileVersion(file, out int number));
            Assert.Equal(-1, number);
        }

        [Fact]
        public void APrinterFolderThatCannotBeReadGivesNoList()
        {
            // The folder is replaced with one that does not exist before Initialize. Listing then
            // fails with INVALIDCPPLIBFUNCRETVALUE and leaves the list null.
            setenv("CMS_PRINTER_DIR", Path.Combine(_workDir, "absent"), 1);
            _printer.Initialize();

            Assert.Equal(CommonReturnCode.INVALIDCPPLIBFUNCRETVALUE, _printer.ReadLocalPrinters(out List<string> printers));
            Assert.Null(printers);
        }
    }
}
