/*
 * Wraps the generated door-call API client in observables. Most methods go through
 * CallApiWithDoorCallAccount. It takes each account that _galreRo's door-call account observable
 * emits and runs the API method for it through _api.CallApi. Responses are then mapped to the
 * app's own call, trigger and camera types. GetEarlyMediaSdp and RequestDemoModeCall choose their
 * account themselves. GetBinaryFromHttp builds a full URL from the account domain and caches the
 * returned bytes for an hour.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using FFImageLoading;
using IPClient.Api;
using IPClient.Client;
using IPClient.Interfaces;
using IPClient.Model;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Utils;
using quadaRa.Http;

namespace quadaRa.Core.Services.DoorCall
{
    public class DoorCallApiService : IDoorCallApiService
    {
        private readonly IApi _api;
        private readonly IBadgeService _badgeService;
        private readonly IGalreRo _galreRo;
        private readonly ICachingService _cachingService;

        public DoorCallApiService(IApi api, IBadgeService badgeService, IGalreRo galreRo, ICachingService cachingService)
        {
            _api = api;
            _badgeService = badgeService;
            _galreRo = galreRo;
            _cachingService = cachingService;
        }

        public IObservable<List<IEscapedCall>> GetDoorCalls(int count, int page = 0)
        {
            return CallApiWithDoorCallAccount(x => x.IpclientCallLogGetAsync(count, page))
                .Select(response => response.Select(x => EscapedCall.FromCallLogResponseInner(x)).ToList<IEscapedCall>())
                .Do(calls =>
                {
                    // Overwrites the badge with the number of Unseen calls in this fetched page
                    // only.
                    _badgeService.UnseenCallsBadgeCount.Value =
                        calls.Count(c => c.State == EscapedCallState.Unseen);
                });
        }

        public IObservable<Unit> DeleteDoorCall(int id)
        {
            return CallApiWithDoorCallAccount(x => x.IpclientCallLogDeleteAsync(new CallLogDeleteRequest(id)));
        }

        public IObservable<Unit> SetCallViewed(int id)
        {
            return CallApiWithDoorCallAccount(x =>
                x.IpclientCallLogPostAsync(new CallLogUpdateRequest(id, CallLogUpdateRequest.StatusEnum.Viewed)));
        }

        [Obsolete("using SendProgress(183) on newer Gateways/MediaCouplers")]
        public IObservable<string> GetEarlyMediaSdp(IAccount account, string ip, int port)
        {
            // Reads the whole response stream as text and disposes both the stream and its reader.
            return _api.CallApi(x => x.IpclientEarlyMediaPostAsync(new EarlyMediaRequest(ip, port)), account)
                .Select(stream =>
                {
                    using (stream)
                    using (var reader = new StreamReader(stream))
                    {
                        return reader.ReadToEnd();
                    }
                });
        }

        public IObservable<IEnumerable<ITrigger>> GetTriggers()
        {
            return CallApiWithDoorCallAccount(x => x.IpclientTriggerGetAsync())
                .Select(x => x.ConvertAll(Trigger.FromTriggerResponseInner));
        }

        public IObservable<Unit> CallTrigger(string id, bool? value = null)
        {
            return CallApiWithDoorCallAccount(x => x.IpclientTriggerPostAsync(new TriggerRequest(id, value)));
        }

        public IObservable<Stream> GetPreviewPicture()
        {
            return CallApiWithDoorCallAccount(x => x.IpclientPictureGetAsync(null));
        }

        public IObservable<List<ICameraData>> GetCameras()
        {
            return CallApiWithDoorCallAccount(x => x.IpclientCameraGetAsync())
                .Select(response =>
                    response.Select(CameraData.FromCameraResponseInner).ToList<ICameraData>());
        }

        public IObservable<Unit> SelectCamera(string id)
        {
            return CallApiWithDoorCallAccount(x => x.IpclientCameraActivatePostAsync(new ActivateCameraRequest(id)));
        }

        public IObservable<Unit> RequestDemoModeCall(int delay, string domain)
        {
            // First needs an active demo account and throws before any observable is built when
            // none is active.
            var doorcallAccount = _galreRo.ActiveAccounts.Value.First(acc => acc.IsDemoAccount);
            var request =
                _api.CallApi(api => api.IpclientDemoRequestCallPostAsync(new RequestCallRequest(delay)),
                    doorcallAccount);

            // The response must carry Success set to true; a null or false Success becomes an
            // ApiException with code 0 and the returned error message.
            return request.SelectMany(response =>
                response.Success.HasValue && response.Success.Value
                    ? Observable.Return(Unit.Default)
                    : Observable.Throw<Unit>(new ApiException(0, response.ErrorMessage)));
        }

        public IObservable<byte[]> GetBinaryFromHttp(string relativePath)
        {
            return UseDoorCallAccount(account =>
            {
                const string format = "{0}://{1}:{2}";
                // The protocol falls back to http only for an explicit port 80; a missing port
                // gives https. For example, domain "gw:80" yields http on port 80, while "gw"
                // yields https.
                var protocol = account.Domain.GetProtocol() ??
                               (account.Domain.GetPort() == 80 ? "http" : "https");
                var cleanDomain = account.Domain.RemoveProtocol().RemovePort();
                var port = account.Domain.GetPort() ?? (account.Domain.GetProtocol() == "http" ? Constants.DefaultApiPort : Constants.SslApiPort);
                // relativePath is appended as is, directly after the port.
                var uri = string.Format(format, protocol, cleanDomain, port) + relativePath;
                return HttpRequestBytes(account, uri);
            });
        }

        /// <summary>
        /// Overload for API methods that return a result; T must be a reference type.
        /// </summary>
        private IObservable<T> CallApiWithDoorCallAccount<T>(Func<IDefaultApi, Task<T>> method)
            where T : class
        {
            return UseDoorCallAccount(account => _api.CallApi(method, account));
        }

        /// <summary>
        /// Overload for API methods without a result; the observable emits Unit when the call
        /// completes.
        /// </summary>
        private IObservable<Unit> CallApiWithDoorCallAccount(Func<IDefaultApi, Task> method)
        {
            return UseDoorCallAccount(account => _api.CallApi(method, account));
        }

        private IObservable<T> UseDoorCallAccount<T>(Func<IAccount, IObservable<T>> usage)
        {
            // SelectMany runs usage once for each account GetDoorCallAccount emits and merges the
            // resulting streams.
            return _galreRo.GetDoorCallAccount().SelectMany(usage);
        }

        private IObservable<byte[]> HttpRequestBytes(IAccount account, string path)
        {
            // The cache key joins username, domain and path, so the same path on different
            // accounts is cached separately; the expiry is one hour after this method is called.
            return _api.CallApi(x => x.GetDataFromPathGetAsync(path), account)
                .Select(stream => stream.ToByteArray())
                .Cache(
                    account.Username + "@" + account.Domain + path,
                    DateTimeOffset.Now + TimeSpan.FromHours(1), _cachingService);
        }
    }
}
