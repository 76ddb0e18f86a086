using Android.App;
using Android.Content;
using quadaRa.Core.Services;
using quadaRa.Droid.Background;

namespace quadaRa.Droid.Services
{
    /// <summary>
    /// Binds BackgroundService on Init and forwards activation to it through the connection; before
    /// Init and after Deinit the calls do nothing.
    /// </summary>
    public class DroidBackgroundService : IBackgroundService
    {
        private BackgroundServiceConnection _connection;

        public void Init()
        {
            // Init runs at start-up and after each login, but one binding serves them all.
            if (_connection != null)
            {
                return;
            }

            var context = Application.Context;
            _connection = new BackgroundServiceConnection();
            context.BindService(new Intent(context, typeof(BackgroundService)), _connection, Bind.AutoCreate);
        }

        public void Deinit()
        {
            if (_connection == null)
            {
                return;
            }

            var context = Application.Context;
            _connection.DeactivateBackgroundExecution();
            context.UnbindService(_connection);
            context.StopService(new Intent(context, typeof(BackgroundService)));
            _connection = null;
        }

        public void ActivateBackgroundExecution() => _connection?.ActivateBackgroundExecution();

        public void DeactivateBackgroundExecution() => _connection?.DeactivateBackgroundExecution();
    }
}
