/*
 * App lifecycle states, including an in-call state, with fixed numeric values.
 */
namespace quadaRa.Core.Common
{
    public enum ApplicationState
    {
        Background = 0,
        Active = 1,
        Inactive = 2,
        Unknown = 3,
        InCall = 4
    }
}
