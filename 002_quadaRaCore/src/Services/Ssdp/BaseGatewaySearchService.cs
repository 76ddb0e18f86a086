/*
 * Provides the shared lifecycle for SSDP gateway discovery, while subclasses supply the socket
 * handling and the search itself. OnGatewayFound lazily creates a subject that replays results for
 * ten minutes and de-duplicates them. Start opens the socket and a polling timer only while the
 * subject has no observers. Stop tears everything down only once no observers remain, so the next
 * read of OnGatewayFound builds a fresh pipeline.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Xml;
using quadaRa.Core.Model.Ssdp;
using quadaRa.Core.Models.Logger;
using quadaRa.Core.Services.Logger;
using quadaRa.Core.Utils;

namespace quadaRa.Core.Services.Ssdp
{
    public abstract class BaseGatewaySearchService : IGatewaySearchService
    {
        protected const int ReplayGatewayResultsTimoutInMinutes = 10;
        protected const int UdpTimeoutInMilliseconds = 500;
        protected const int ReceiveBufferLength = 64000;
        protected const string ManufacturerString = "meltenex";
        protected const string SsdpSearchString =
            "M-SEARCH * HTTP/1.1\r\n" +
            "HOST:239.255.255.250:1900\r\n" +
            "MAN:\"ssdp:discover\"\r\n" +
            "ST:ssdp:all\r\n" +
            "MX:3\r\n" +
            "\r\n";

        protected readonly ILogger Logger;

        protected ReplaySubject<SsdpItem> GatewayFoundSubject;
        protected IObservable<SsdpItem> _onGatewayFound;
        private IDisposable _searchGateway;

        protected abstract void StartSocket();
        protected abstract void StopSocket();
        protected abstract void SearchGateway();

        /// <summary>
        /// Protected and mutable so that subclasses can change the poll rate; the value is read
        /// when Start creates the timer.
        /// </summary>
        protected int SearchRefreshIntervalInMilliseconds = 1000;

        protected BaseGatewaySearchService(ILogger logger)
            => Logger = logger;

        public IObservable<SsdpItem> OnGatewayFound
        {
            get
            {
                // After Stop disposes the subject, this check fails and a new subject with an
                // empty replay history is created.
                if(GatewayFoundSubject != null && !GatewayFoundSubject.IsDisposed)
                {
                    return _onGatewayFound;
                }

                GatewayFoundSubject = new ReplaySubject<SsdpItem>(TimeSpan.FromMinutes(ReplayGatewayResultsTimoutInMinutes));

                // Errors pushed into the subject are logged, and then Stop is attempted. Distinct
                // suppresses repeat reports of the same item within a subscription.
                _onGatewayFound =
                    GatewayFoundSubject
                        .Prepare(Start)
                        .DoError(e =>
                        {
                            Logger.LogException(e, category: LogCategory.Audio);
                            Stop();
                        })
                        .OnDispose(Stop)
                        .Distinct();

                return _onGatewayFound;
            }
        }

        private void Start()
        {
            if(GatewayFoundSubject.HasObservers)
            {
                return;
            }

            try
            {
                StartSocket();

                _searchGateway = Observable
                    .Interval(TimeSpan.FromMilliseconds(SearchRefreshIntervalInMilliseconds))
                    .Subscribe(x => SearchGateway());
            }
            catch(Exception e)
            {
                // A failure while opening the socket is sent through the subject, so it reaches
                // the DoError handler instead of the caller.
                GatewayFoundSubject.OnError(e);
            }
        }

        private void Stop()
        {
            // Returns early while any observer remains or once the subject is already disposed, so
            // repeated calls do no further work.
            if(GatewayFoundSubject.HasObservers || GatewayFoundSubject.IsDisposed)
            {
                return;
            }

            try
            {
                StopSocket();
            }
            catch(Exception e)
            {
                GatewayFoundSubject.OnError(e);
            }
            finally
            {
                // This teardown runs even if StopSocket throws. Clearing the cached observable
                // pairs with the IsDisposed check in the getter.
                _searchGateway?.Dispose();
                GatewayFoundSubject.Dispose();

                _onGatewayFound = null;
            }
        }

        /// <summary>
        /// Returns the text of the first matching element anywhere in the document. It returns an
        /// empty string, never null, when no element matches.
        /// </summary>
        protected static string GetElementsValue(XmlDocument currentXmlDocument, string elementName)
        {
            var result = string.Empty;
            var nodeLst = currentXmlDocument.GetElementsByTagName(elementName);

            if(nodeLst.Count > 0)
            {
                result = nodeLst[0].InnerText;
            }

            return result;
        }
    }
}
