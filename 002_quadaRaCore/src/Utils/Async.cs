/*
 * Extension helpers that map NextOn and CreateOn values to Rx schedulers. The scheduler set is
 * resolved from the MvvmCross IoC container on first use and cached in a static field. NextOn
 * drives ObserveOn, which sets where notifications are delivered. CreateOn drives SubscribeOn,
 * which sets where subscription and source work run. Run executes a function on a chosen scheduler
 * and exposes its result or exception through a Task.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using MvvmCross;

namespace quadaRa.Core.Utils
{
    public static class Async
    {
        private static IKnowAllSchedulers _schedulers;

        /// <summary>
        /// Resolved on first access, so IKnowAllSchedulers must be registered before any helper
        /// here is called.
        /// </summary>
        private static IKnowAllSchedulers Schedulers => _schedulers ?? (_schedulers = Mvx.IoCProvider.Resolve<IKnowAllSchedulers>());

        public static IObservable<T> Schedule<T>(this IObservable<T> observable, NextOn on)
        {
            switch (on)
            {
                case NextOn.UI: return observable.ObserveOn(Schedulers.UiScheduler);
                case NextOn.TaskPool: return observable.ObserveOn(Schedulers.TaskPoolScheduler);
                case NextOn.NewThread: return observable.ObserveOn(Schedulers.NewThreadScheduler);
                // Uses Rx's static trampoline scheduler rather than one from the resolved set.
                case NextOn.CurrentThread: return observable.ObserveOn(Scheduler.CurrentThread);
                case NextOn.BackgroundThread:
                // Both background values share the task pool scheduler.
                case NextOn.Background: return observable.ObserveOn(Schedulers.TaskPoolScheduler);
                default: throw new ArgumentException($"unknown {nameof(NextOn)} value: {on}");
            }
        }

        public static IObservable<T> Schedule<T>(this IObservable<T> observable, CreateOn on)
        {
            switch (on)
            {
                case CreateOn.TaskPool: return observable.SubscribeOn(Schedulers.TaskPoolScheduler);
                case CreateOn.NewThread: return observable.SubscribeOn(Schedulers.NewThreadScheduler);
                case CreateOn.UiThread: return observable.SubscribeOn(Schedulers.UiScheduler);
                default: throw new ArgumentException($"unknown {nameof(CreateOn)} value: {on}");
            }
        }

        public static IObservable<T> Schedule<T>(this IObservable<T> observable, CreateOn on = CreateOn.TaskPool, NextOn non = NextOn.TaskPool)
        {
            // The subscription happens on the CreateOn scheduler and notifications arrive on the
            // NextOn scheduler.
            return observable.Schedule(on).Schedule(non);
        }

        public static Task Run<T>(Func<T> action, NextOn runOn = NextOn.TaskPool)
        {
            IScheduler scheduler = null;
            switch (runOn)
            {
                case NextOn.UI: scheduler = Schedulers.UiScheduler; break;
                case NextOn.TaskPool: scheduler = Schedulers.TaskPoolScheduler; break;
                case NextOn.NewThread: scheduler = Schedulers.NewThreadScheduler; break;
                case NextOn.CurrentThread: scheduler = Scheduler.CurrentThread; break;
                case NextOn.BackgroundThread:
                case NextOn.Background: scheduler = Schedulers.TaskPoolScheduler; break;
            }

            // Bridges the scheduled callback to the returned Task, so the caller sees completion
            // only when the action has run.
            var tcs = new TaskCompletionSource<T>();

            scheduler.Schedule(Unit.Default, (_, __) =>
            {
                try
                {
                    tcs.SetResult(action());
                }
                catch (Exception err)
                {
                    // An exception from the action faults the Task instead of escaping into the
                    // scheduler.
                    tcs.SetException(err);
                }
                // There is nothing to cancel, so an empty disposable is returned.
                return Disposable.Empty;
            });

            return tcs.Task;
        }
    }
}
