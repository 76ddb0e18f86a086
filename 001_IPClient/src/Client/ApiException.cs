using System;

namespace IPClient.Client
{
    /// <summary>
    /// A failed API call: ErrorCode is the HTTP status, or 0 when no answer came (the message then
    /// tells the transport error).
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException()
        {
        }

        public ApiException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public ApiException(int errorCode, string message, object errorContent) : base(message)
        {
            ErrorCode = errorCode;
            ErrorContent = errorContent;
        }

        public int ErrorCode { get; set; }

        /// <summary>
        /// The body of the error answer, if any.
        /// </summary>
        public object ErrorContent { get; private set; }
    }
}
