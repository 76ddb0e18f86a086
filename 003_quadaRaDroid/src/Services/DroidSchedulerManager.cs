using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using Android.OS;
using quadaRa.Core.Utils;

namespace quadaRa.Droid.Services
{
    /// <summary>
    /// UI work runs on the main looper; new-thread and task-pool work use the Rx defaults.
    /// </summary>
    public class DroidSchedulerManager : IKnowAllSchedulers
    {
        public IScheduler UiScheduler { get; } = new LooperScheduler(Looper.MainLooper);
        public IScheduler NewThreadScheduler => System.Reactive.Concurrency.NewThreadScheduler.Default;
        public IScheduler TaskPoolScheduler => System.Reactive.Concurrency.TaskPoolScheduler.Default;

        /// <summary>
        /// Posts every action to the looper's message queue, delayed actions with PostDelayed, so
        /// they run one after another on the looper's thread.
        /// </summary>
        private class LooperScheduler : LocalScheduler
        {
            private readonly Handler _handler;

            public LooperScheduler(Looper looper)
            {
                _handler = new Handler(looper);
            }

            public override IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
            {
                var scheduled = new SingleAssignmentDisposable();
                _handler.PostDelayed(() =>
                {
                    if (!scheduled.IsDisposed)
                    {
                        scheduled.Disposable = action(this, state);
                    }
                }, (long)Math.Max(0, dueTime.TotalMilliseconds));
                return scheduled;
            }
        }
    }
}
