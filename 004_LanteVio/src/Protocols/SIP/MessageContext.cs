/*
 * Tags a sent request with its purpose; MessageHistory stores the tag with the request and returns
 * it when the matching response comes back.
 */
namespace LanteVio.Protocols.SIP
{
    internal class MessageContext
    {
        public enum Types
        {
            Register = 0,
            Unregister = 1,
            UnregisterOther = 2,
            FetchBindings = 3,
            GetRegisterState = 4,
            /// <summary>
            /// RegisterState has the same value as Register, so the two compare equal.
            /// </summary>
            RegisterState = Register
        }
        public enum Callees
        {
            UnregisterOthers = 0,
            UnregisterOlderSelfs = 1
        }

        public Types Type { get; set; }
        public Callees Callee { get; set; }
    }
}
