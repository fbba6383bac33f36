/*
 * Declares the steps for loading, unloading, mapping and unmapping a native library, each
 * returning CommonReturnCode.
 */
namespace PrinterInterface
{
    interface ICMSPrinterCommonCPPCore
    {
        HSUtils.CommonReturnCode LoadLibrary();
        HSUtils.CommonReturnCode UnloadLibrary();
        HSUtils.CommonReturnCode OnMapDLLMethods();
        HSUtils.CommonReturnCode OnUnMapDLLMethods();
    };
}
