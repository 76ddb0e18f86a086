/*
 * Parses a contact written as a quoted display name followed by an address into a name and a
 * SIPAddress, returning null for any other shape.
 */
namespace LanteVio.Protocols.SIP
{
    public class SIPContact
    {
        public string Name
        {
            get;
            set;
        }
        public SIPAddress Address
        {
            get;
            set;
        }

        public static SIPContact Parse(string contact)
        {
            string start = "\"";
            string name2 = "\" ";
            if (string.IsNullOrEmpty(contact))
                return null;
            if (!contact.StartsWith(start, System.StringComparison.Ordinal))
                return null;

            // The name ends at the first quote followed by a space. For "Desk" followed by an
            // address, Name is Desk and the text after the quote and space goes to
            // SIPAddress.ParseSingle. A missing leading quote or a missing quote-space pair gives
            // null.
            var index = contact.IndexOf(name2, System.StringComparison.Ordinal);
            if (index == -1)
                return null;
            var name = contact.Substring(start.Length, index - start.Length);

            var address = SIPAddress.ParseSingle(contact.Substring(index + name2.Length));
            if (address == null)
                return null;

            return new SIPContact { Name = name, Address = address };
        }
    }
}
