/*
 * Declares the Rx schedulers for the UI thread, new threads and the task pool, plus enums that
 * name the thread on which work is created or continued.
 */
using System.Reactive.Concurrency;

namespace quadaRa.Core.Utils
{
    public enum CreateOn
    {
        TaskPool,
        NewThread,
        UiThread
    }

    public enum NextOn
    {
        UI,
        TaskPool,
        NewThread,
        CurrentThread,
        BackgroundThread,
        Background
    }
    public interface IKnowAllSchedulers
    {
        IScheduler UiScheduler { get; }
        IScheduler NewThreadScheduler { get; }
        IScheduler TaskPoolScheduler { get; }
    }
}
