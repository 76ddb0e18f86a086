/*
 * Completes a badge-update task on the Android main thread for a given count, logging and faulting
 * the task if completing it throws. The logger passed to the constructor goes only to the base
 * class; this class looks its own logger up lazily from the MvvmCross container on first use.
 */
using Android.App;
using Android.OS;
using MvvmCross;
using MvvmCross.Exceptions;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Badge;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using System;
using System.Threading.Tasks;

namespace quadaRa.Droid.Services.Badge
{
    public class BadgeService : BaseBadgeService
    {
        private ILogger _logger;

        public BadgeService(ILogger logger) : base(logger)
        {
        }

        /// <summary>
        /// Resolves through Mvx.IoCProvider.TryResolve and caches the result; if resolution fails
        /// the field stays null, so the lookup is retried on the next access, and callers use ?. so
        /// logging is simply skipped.
        /// </summary>
        private ILogger Logger
        {
            get
            {
                if (_logger == null)
                {
                    Mvx.IoCProvider.TryResolve<ILogger>(out _logger);
                }

                return _logger;
            }
        }

        protected override Task UpdateAppIconBadgeCount(int count)
        {
            // The returned task completes only when the posted callback runs on the main looper,
            // not when this method returns.
            TaskCompletionSource<object> tcs = new TaskCompletionSource<object>();
            Handler mainHandler = new Handler(Application.Context.MainLooper);

            // A positive count takes the update path, and zero or a negative count takes the
            // removal path; the two paths differ only in their log message.
            if (count > 0)
            {
                mainHandler.Post(() =>
                {
                    try
                    {
                        tcs.SetResult(new object());
                    }
                    catch (Exception ex)
                    {
                        Logger?.Log("could not update Badge: " + ex.ToLongString(), LogLevel.Error);
                        tcs.SetException(ex);
                    }
                });
            }
            else
            {
                mainHandler.Post(() =>
                {
                    try
                    {
                        tcs.SetResult(new object());
                    }
                    catch (Exception ex)
                    {
                        Logger?.Log("could not remove Badge: " + ex.ToLongString(), LogLevel.Error);
                        tcs.SetException(ex);
                    }
                });
            }

            return tcs.Task;
        }
    }
}
