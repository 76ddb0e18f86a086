using System;

namespace quadaRa.Core.Services.Call
{
    /// <summary>
    /// Dispose the returned handle to end the subscriptions.
    /// </summary>
    public interface IAlarmService
    {
        /// <summary>
        /// Subscribes to door call accounts and shows a alarm if new door call notifications are received via push.
        /// The alarm can be acknowledged via API request or by pressing the stop button in the noteification.
        /// </summary>
        IDisposable Initialize();
    }
}
