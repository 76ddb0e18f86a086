/*
 * Declares running work on the main thread, synchronous or asynchronous and with or without a
 * result; each form returns a task that the caller awaits.
 */
using System;
using System.Threading.Tasks;

namespace quadaRa.Core.Services
{
    public interface IMainThreadRunner
    {
        Task InvokeOnMainThreadAsync(Func<Task> funcTask);
        Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask);
        Task InvokeOnMainThreadAsync(Action action);
        Task<T> InvokeOnMainThreadAsync<T>(Func<T> func);
    }
}
