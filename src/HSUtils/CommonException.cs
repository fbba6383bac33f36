using System;

namespace HSUtils
{
    /// <summary>
    /// Thrown inside a try block and turned back into its CommonReturnCode in the catch block.
    /// </summary>
    public class CommonException : Exception
    {
        public CommonException(string message, CommonReturnCode returnCode) : base(message)
        {
            this.returnCode = returnCode;
        }

        public CommonReturnCode returnCode { get; }
    }
}
