using IPClient.Api;
using System;
using System.Reactive;
using System.Threading.Tasks;

namespace quadaRa.Core.Services.Api
{
    /// <summary>
    /// Every call returns a cold observable, so nothing runs until something subscribes.
    /// </summary>
    public interface IApi
    {
        /// <summary>
        /// Performs an API call by calling IPClient using the given IAccount.
        /// Returns an observable for the performed call which hasn't been executed yet and no additional processing is performed on the result.
        /// Subscribe to the result to run the call, subscribing multiple times will perform the call (and API login and authorization) multiple times.
        /// </summary>
        /// <typeparam name="T">Return-type/-data of the API endpoint</typeparam>
        /// <param name="method">Endpoint of the API object to call, there is no checks if it holds true that the selected account holds required features.</param>
        /// <param name="credentials">Credentials belonging to a MELTENEX1000 or newer gateway.</param>
        IObservable<T> CallApi<T>(Func<IDefaultApi, Task<T>> method, IAccount credentials);

        /// <summary>
        /// Performs an API call by calling IPClient using the given IAccount.
        /// Returns an observable for the performed call which hasn't been executed yet and no additional processing is performed on the result.
        /// Subscribe to the result to run the call, subscribing multiple times will perform the call (and API login and authorization) multiple times.
        /// </summary>
        /// <param name="method">Endpoint of the API object to call, there is no checks if it holds true that the selected account holds required features.</param>
        /// <param name="credentials">Credentials belonging to a MELTENEX1000 or newer gateway.</param>
        IObservable<Unit> CallApi(Func<IDefaultApi, Task> method, IAccount credentials);

        /// <summary>
        /// Performs an API call by calling IPClient using the given base-URL.
        /// Returns an observable for the performed call which hasn't been executed yet and no additional processing is performed on the result.
        /// Subscribe to the result to run the call, subscribing multiple times will perform the call (and possible login and authorization) multiple times.
        /// </summary>
        /// <typeparam name="T">Return-type/-data of the API endpoint</typeparam>
        /// <param name="method">Endpoint of the API object to call.</param>
        /// <param name="baseUrl">The base-URL where the endpoints resides on.</param>
        IObservable<T> CallApi<T>(Func<IDefaultApi, Task<T>> method, string baseUrl);

        /// <summary>
        /// Fetches any http url as a plaintext string data. No login will be applied.
        /// </summary>
        IObservable<string> GetString(string url);
    }
}
