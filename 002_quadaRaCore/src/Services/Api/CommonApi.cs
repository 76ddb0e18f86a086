/*
 * Exposes single backend endpoints as observables, each forwarding to one generated-client method
 * through IApi and reshaping the result. Account-based calls use that account's credentials, while
 * the feature and demo-account calls use only a base URL. Both news sources go through
 * ReactiveUtils.Cache with the caching service, under a key that describes their origin.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using IPClient.Interfaces;
using IPClient.Model;
using quadaRa.Http;
using Newtonsoft.Json;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;

namespace quadaRa.Core.Services.Api
{
    public class CommonApi : ICommonApi
    {
        private readonly ILogger _logger;
        private readonly IApi _api;
        private readonly ICachingService _cachingService;
        
        public CommonApi(ILogger logger, IApi api, ICachingService cachingService)
        {
            _logger = logger;
            _api = api;
            _cachingService = cachingService;
        }

        public IObservable<List<Feature>> GetFeatures(string baseUrl)
        {
            // EvaluateFeatures turns the raw flags into a list, including its AudioAndVideo
            // fallback when no flag is set.
            return _api.CallApi(x => x.IpclientFeatureGetAsync(), baseUrl).EvaluateFeatures();
        }

        public IObservable<Stream> GetLog(IAccount account)
        {
            return _api.CallApi(x => x.IpclientLogGetAsync(), account);
        }

		public IObservable<List<INews>> GetNewsFromUrl(string url)
		{
			// Unlike the other calls, this fetch does not go through IApi or the handling IApi
			// applies.
			return ReactiveUtils.Cache(Observable.FromAsync(async() => {
					return await new System.Net.Http.HttpClient().GetStringAsync(url);
				}).Select(x => x ?? "[]").
				Select(x => JsonConvert.DeserializeObject<List<MELTENEXNews>>(x).
					Select<MELTENEXNews, INews>(m => {	m.DeletableByUser = false; return m; }).ToList()), "news from " + url, null, _cachingService);									   
        }

        public IObservable<Unit> NotificationReceived(IAccount account, string callGuid)
        {
	        return _api.CallApi(x => x.IpclientNotificationReceivedPostAsync(new NotificationReceivedRequest(callGuid)),
		        account);
        }

        public IObservable<List<INews>> GetNewsFromApi(IAccount account)
		{
			// The cache key combines user name and domain, so each account has its own news entry.
			return ReactiveUtils.Cache(_api.CallApi(x => x.IpclientMessageGetAsync(), account).Select(MELTENEXNews.FromApiMessageResponse), $"news from {account.Username}@{account.Domain}", null, _cachingService);
	    }

        public IObservable<Unit> UpdateNotificationInfo(IAccount account, NotificationInfoRequest info)
        {
	        return _api.CallApi(x => x.IpclientNotificationInfoPostAsync(info), account);
        }
		
        public IObservable<bool?> ResetPassword(string email, IAccount account)
        {
	        return _api.CallApi(x => x.IpclientAccountResetPasswordPostAsync(email), account)
		        .Select(response => response.Success);
        }

		public IObservable<(string domain, string user, string pass)> RequestDemoModeLogin(string guid)
		{
			return _api.CallApi(client => client.IpclientDemoCreateAccountPostAsync(new CreateAccountRequest(guid)), DomainExtensions.CreateApiBaseUrl("1.devices.vendor.example", "/v1"))
				//We can't trust the backends domain setting, as the user may have entered something different, for example a local IP for local routing or something different
				.Select(response => ("1.devices.vendor.example", response.UserName, response.Password));
		}
	}
}
