/*
 * Extension that flattens an exception into type, message and stack trace, recursing through inner
 * exceptions.
 */
using System;
using System.Linq;

namespace quadaRa.Core.Common
{
	public static class ExceptionUtils
	{
		public static string ToLongMessage(this Exception e)
		{
			if (e == null)
				return "";
			// An AggregateException prints only its inner exceptions, each preceded by a newline.
			if (e is AggregateException ae)
				return ae.InnerExceptions.Aggregate("", (x, y) => x + "\n" + y.ToLongMessage());

			return e.GetType().FullName + ": " + e.Message + "\n" + e.StackTrace + (e.InnerException != null ? "\n------ INNER -----\n" + e.InnerException.ToLongMessage() : "");
		}
	}
}
