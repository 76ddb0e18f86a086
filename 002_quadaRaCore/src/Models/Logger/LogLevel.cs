/*
 * Log severities numbered 0 to 4, from Debug up to Fatal.
 */
namespace quadaRa.Core.Models.Logger
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error,
        Fatal
    }
}
