using System;
using quadaRa.Core.Common;

namespace quadaRa.Core.Utils
{
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Type, message and stack of the exception and of its inner exceptions.
        /// </summary>
        public static string ToLongString(this Exception e)
        {
            return e.ToLongMessage();
        }
    }
}
