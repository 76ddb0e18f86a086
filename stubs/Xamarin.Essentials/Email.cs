// Stand-in for Xamarin.Essentials' Email: hands the message to the phone's mail composer
// (EssentialsHost).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; } = new List<string>();
        public List<EmailAttachment> Attachments { get; set; } = new List<EmailAttachment>();
    }

    public class EmailAttachment
    {
        public EmailAttachment(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; }
    }

    public static class Email
    {
        public static async Task ComposeAsync(EmailMessage message)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            // Unlike the library, this stub first waits for a host to be plugged in, so the call
            // stays pending until EssentialsHost.Current is set.
            await (await EssentialsHost.Get()).ComposeEmailAsync(message);
        }
    }
}
