/*
 * Wraps a BackgroundService in an Android Binder so a bound client can get that same instance back
 * through GetService.
 */
using Android.OS;

namespace quadaRa.Droid.Background
{
    public class BackgroundServiceBinder : Binder
    {
        BackgroundService _service;

        public BackgroundServiceBinder(BackgroundService service)
        {
            _service = service;
        }

        public BackgroundService GetService()
        {
            return _service;
        }
    }
}
