/*
 * Forwards four delegate shapes (with or without a result, sync or async) to Xamarin.Essentials
 * MainThread.InvokeOnMainThreadAsync. Callers can then run work on the UI thread through
 * IMainThreadRunner and await its result or exception.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace quadaRa.Core.Services
{
    public class MainThreadRunner : IMainThreadRunner
    {
        public Task InvokeOnMainThreadAsync(Func<Task> funcTask)
        {
            return MainThread.InvokeOnMainThreadAsync(funcTask);
        }

        public Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask)
        {
            return MainThread.InvokeOnMainThreadAsync(funcTask);
        }

        public Task InvokeOnMainThreadAsync(Action action)
        {
            return MainThread.InvokeOnMainThreadAsync(action);
        }

        public Task<T> InvokeOnMainThreadAsync<T>(Func<T> func)
        {
            return MainThread.InvokeOnMainThreadAsync(func);
        }
    }
}
