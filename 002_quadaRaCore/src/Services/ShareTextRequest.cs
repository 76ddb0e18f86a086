/*
 * Title and text that ShareService copies into the Xamarin.Essentials share request; either may be
 * null.
 */
namespace quadaRa.Core.Services
{
    public class ShareTextRequest
    {
        public string? Title { get; set; }
        public string? Text { get; set; }
    }
}
