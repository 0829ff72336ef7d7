using System;

namespace HyperVAgent.Exceptions
{
    /// <summary>
    /// An application error whose message is sent back to the caller by GlobalExceptionAttribute.
    /// </summary>
    public class AppException : Exception
    {
        public AppException(string message) : base(message)
        {
        }
    }
}
