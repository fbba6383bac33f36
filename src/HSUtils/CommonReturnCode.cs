namespace HSUtils
{
    /// <summary>
    /// Result of every call. The native printer library's results, and the magnitude of its
    /// negative results, are cast straight into this enum, so the values stay small and fixed.
    /// </summary>
    public enum CommonReturnCode
    {
        OK = 0,
        ErrGeneric = 1,
        ErrUnhandledException = 2,
        INVALIDARG = 3,
        LOADLIBFAILED = 4,
        ALREADYLOADED = 5,
        ALREADYUNLOADED = 6,
        CATCHEXCEPTION = 7,
        NOTINITIALIZED = 8,
        INVALIDFUNCTIONPTR = 9,
        INVALIDCPPLIBFUNCRETVALUE = 10,
        NOTRESPONDING = 11
    };
}
