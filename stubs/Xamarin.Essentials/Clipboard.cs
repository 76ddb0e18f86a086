// Stand-in for Xamarin.Essentials' Clipboard: the text the app copies, kept for this process (this
// machine offers no system clipboard to a console program).
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Clipboard
    {
        private static volatile string _text;

        public static Task SetTextAsync(string text)
        {
            _text = text;
            return Task.CompletedTask;
        }

        public static Task<string> GetTextAsync() => Task.FromResult(_text);
    }
}
