using CMSPrinterTypes;

namespace PrinterInterface
{
    /// <summary>
    /// The SP35 printer, driven through the native library whose paths the caller reads from its
    /// configuration.
    /// </summary>
    public class SP35PrinterDLL : CMSPrinterDLL
    {
        public SP35PrinterDLL(string dllName64Bit, string dllName32Bit) : base()
        {
            _DLLName64Bit = dllName64Bit;
            _DLLName32Bit = dllName32Bit;
        }

        public override string GetPrinterTypeString
        {
            get { return "SP35"; }
        }

        public override uint GetPrinterType
        {
            get { return (uint)CMSPrintTypes.SP35; }
        }
    }
}
