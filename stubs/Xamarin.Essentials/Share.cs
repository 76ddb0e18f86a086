// Stand-in for Xamarin.Essentials' Share: hands the text to the phone's share sheet (EssentialsHost).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public class ShareTextRequest
    {
        public ShareTextRequest()
        {
        }

        public ShareTextRequest(string text, string title)
        {
            Text = text;
            Title = title;
        }

        public string Text { get; set; }
        public string Title { get; set; }
    }

    public static class Share
    {
        public static async Task RequestAsync(ShareTextRequest request)
        {
            if (request == null)
                throw new ArgumentNullException(nameof(request));
            // Unlike the library, this stub waits until a host is plugged in before sharing.
            await (await EssentialsHost.Get()).ShareAsync(request);
        }
    }
}
