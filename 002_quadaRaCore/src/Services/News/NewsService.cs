/*
 * Builds the news list from two sources, a localized URL with the device id appended and the API
 * for the first active account, and joins them into one list without deleted items. Each item's
 * state (New, Seen, Deleted) lives in an in-memory dictionary keyed "news_state_" plus its ID,
 * backed by the settings service. Reads check the dictionary first and otherwise load
 * synchronously from settings and cache the result. Marking writes both the dictionary and
 * settings, so later filtering sees the change at once. Without active accounts GetNews returns an
 * empty list and makes no request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using IPClient.Interfaces;
using MvvmCross.Localization;
using Newtonsoft.Json;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Settings;

namespace quadaRa.Core.Services.News
{
    public class NewsService : INewsService
    {
        public const string NewsSeenPrefix = "news_state_";

        private readonly ICommonApi _commonApi;
        private readonly IMvxTextProvider _textProvider;
        private readonly ISettingsService _settingsService;
        private readonly IGalreRo _galreRo;
        
        private readonly Dictionary<string, NewsStatus> _newsStates = new Dictionary<string, NewsStatus>();

        public NewsService(ICommonApi commonApi, IMvxTextProvider textProvider, ISettingsService settingsService, IGalreRo galreRo)
        {
            _commonApi = commonApi;
            _textProvider = textProvider;
            _settingsService = settingsService;
            _galreRo = galreRo;
        }

        public IObservable<List<INews>> GetNews()
        {
            if (!_galreRo.ActiveAccounts.Value.Any())
            {
                return Observable.Return(new List<INews>());
            }

            // Zip pairs the emissions of both requests, and each combined list has the URL items
            // first, then the API items, before deleted ones are filtered out.
            return _commonApi.GetNewsFromUrl(GetNewsUrl()).Zip(_commonApi.GetNewsFromApi(_galreRo.ActiveAccounts.Value.FirstOrDefault()), (fromUrl, fromApi) => fromUrl.Concat(fromApi).ToList()).Select(FilterDeletedNews);
        }

        private string GetNewsUrl()
        {
            var newsUrl = _textProvider.GetText(null, null, "NewsURL");
            var deviceId = _galreRo.ActiveAccounts.Value.FirstOrDefault()?.GatewayDeviceId;
            return newsUrl + "?deviceId=" + deviceId;
        }

        private List<INews> FilterDeletedNews(List<INews> news)
        {
            return news.Where(n =>
                {
                    // Filtering also stamps each item's State, so the returned items carry their
                    // stored New or Seen state.
                    n.State = GetMessageState(n);
                    return n.State != NewsStatus.Deleted;
                })
                .ToList();
        }

        public void MarkAsSeen(INews msg)
        {
            Mark(msg, NewsStatus.Seen);
        }

        public bool MarkAsDeleted(INews msg)
        {
            // A null or false DeletableByUser refuses the deletion and stores nothing.
            if (!msg.DeletableByUser.HasValue) return false;
            if (!msg.DeletableByUser.Value) return false;

            Mark(msg, NewsStatus.Deleted);

            return true;
        }

        private void Mark(INews msg, NewsStatus state)
        {
            var key = NewsSeenPrefix + msg.ID;
            if (_newsStates.ContainsKey(key))
            {
                _newsStates[key] = state;
            }
            else
            {
                _newsStates.Add(key, state);
            }

            // The state is stored as its int value in text, which GetMessageState parses back.
            _settingsService.Put($"{NewsSeenPrefix}{msg.ID}", state, x => ((int) x).ToString());
        }

        private NewsStatus GetMessageState(INews msg)
        {
            var key = NewsSeenPrefix + msg.ID;

            if (_newsStates.TryGetValue(key, out var status))
            {
                return status;
            }

            // Blocks on the settings read; stored text that doesn't parse as an int maps to New.
            status = _settingsService.Get($"{NewsSeenPrefix}{msg.ID}", x => int.TryParse(x, out var val) ? (NewsStatus)val : NewsStatus.New).GetAwaiter().GetResult();

            // Caching the first read means later calls for the same ID skip the settings service.
            _newsStates.Add(key, status);

            return status;
        }
    }
}
