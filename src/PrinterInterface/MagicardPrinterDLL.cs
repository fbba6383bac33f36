using CMSPrinterTypes;

namespace PrinterInterface
{
    /// <summary>
    /// The MAGICARD printer, driven through the native library whose paths the caller reads from
    /// its configuration.
    /// </summary>
    public class MagicardPrinterDLL : CMSPrinterDLL
    {
        public MagicardPrinterDLL(string dllName64Bit, string dllName32Bit) : base()
        {
            _DLLName64Bit = dllName64Bit;
            _DLLName32Bit = dllName32Bit;
        }

        public override string GetPrinterTypeString
        {
            get { return "MAGICARD"; }
        }

        public override uint GetPrinterType
        {
            get { return (uint)CMSPrintTypes.MAGICARD; }
        }
    }
}
