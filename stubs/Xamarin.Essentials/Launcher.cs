// Stand-in for Xamarin.Essentials' Launcher: hands the link to the phone (EssentialsHost).
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Launcher
    {
        public static async Task OpenAsync(Uri uri)
        {
            if (uri == null)
                throw new ArgumentNullException(nameof(uri));
            await (await EssentialsHost.Get()).OpenAsync(uri);
        }
    }
}
