/*
 * Creates generated API clients and runs backend requests as observables that share one retry,
 * cancellation-filtering and logging pipeline. Each public call wraps an async delegate with
 * Observable.FromAsync, which runs the delegate on subscription. GetApi therefore creates and
 * configures a new IDefaultApi for each subscription. Calls authenticate either with an account's
 * NTLM credentials or with only a base URL.
 */
using System;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using IPClient;
using IPClient.Api;
using IPClient.Client;
using IPClient.Interfaces;
using IPClient.Model;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;
using JetBrains.Annotations;
using Newtonsoft.Json;
using RestSharp.Authenticators;

namespace quadaRa.Core.Services.Api
{
    public class Api : IApi
    {
        private readonly ILogger _logger;
        /// <summary>
        /// Delegate that creates an IDefaultApi for a base URL; the new Configuration assigned
        /// afterwards replaces the one the created client holds.
        /// </summary>
        private readonly ApiFactory _apiFactory;
        private readonly IVariables _variables;

        public Api(ILogger logger, ApiFactory apiFactory, IVariables variables)
        {
            _logger = logger;
            _apiFactory = apiFactory;
            _variables = variables;
        }

        private IDefaultApi GetApi(IAccount account)
        {
            var defaultApi = _apiFactory(account.ApiBaseUrl);
            var netCredential = new System.Net.NetworkCredential(account.Username, account.Password);
            defaultApi.Configuration = new Configuration
            {
                BasePath = account.ApiBaseUrl,
                Timeout = 4000
            };
            // The authenticator is set on the ApiClient of the Configuration assigned just above,
            // so this step must come after that assignment.
            defaultApi.Configuration.ApiClient.RestClient.Authenticator = new NtlmAuthenticator(netCredential);

            return defaultApi;
        }

        private IDefaultApi GetApi(string baseUrl)
        {
            var defaultApi = _apiFactory(baseUrl);
            defaultApi.Configuration = new Configuration
            {
                BasePath = baseUrl,
                Timeout = 4000
            };
            // Calls without an account still get an NTLM authenticator, here with an empty user
            // name and password.
            defaultApi.Configuration.ApiClient.RestClient.Authenticator = new NtlmAuthenticator("","");

            return defaultApi;
        }

		private IObservable<T> WrapApiCall<T>(IObservable<T> apiObs)
		{		
			// Retry wraps the raw call, and cancellation or time-out errors caught afterwards end
			// the sequence quietly. Only the remaining errors reach LogError, where FormatApiError
			// turns them into text.
			return apiObs.Retry(_variables.DefaultAPICallTimeout, _variables.DefaultAPIRetryDelay).CatchCancellationErrors(_logger)
				.LogError(_logger, (Exception e) => e.FormatApiError(), LogLevel.Warning); //errors in this pipeline should be logged but not shown to the user
		}
		
        public IObservable<T> CallApi<T>([NotNull] Func<IDefaultApi, System.Threading.Tasks.Task<T>> method, IAccount credentials)
        {
            // The account is read when the observable is subscribed, not when CallApi is invoked.
            return WrapApiCall(Observable.FromAsync(() => method(GetApi(credentials)), Schedulers.TaskPool));
        }

        public IObservable<Unit> CallApi([NotNull] Func<IDefaultApi, System.Threading.Tasks.Task> method, IAccount credentials)
        {
            return WrapApiCall(Observable.FromAsync(() => method(GetApi(credentials)), Schedulers.TaskPool));
        }

        public IObservable<T> CallApi<T>([NotNull] Func<IDefaultApi, System.Threading.Tasks.Task<T>> method, string baseUrl)
        {
            return WrapApiCall(Observable.FromAsync(() => method(GetApi(baseUrl)), Schedulers.TaskPool));
        }

        /// <summary>
        /// Plain HTTP GET outside the generated client, so no authenticator is set, but the call
        /// still goes through WrapApiCall. The HttpClient is disposed after the string has been
        /// read.
        /// </summary>
        public IObservable<string> GetString(string url)
        {
            return WrapApiCall(Observable.FromAsync(async () =>
            {
                using (var httpClient = new HttpClient())
                {
                    return await httpClient.GetStringAsync(url);
                }
            }, Schedulers.TaskPool));            
        }
    }
}
