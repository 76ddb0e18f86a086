/*
 * Loads the smart home layout from one of two sources: the cloud API, using the door call account,
 * or an address configured in the general settings. It then assigns topic paths across the
 * resulting compartment tree.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using IPClient.Api;
using IPClient.Client;
using Newtonsoft.Json;
using quadaRa.Core.Models.SmartHome;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Services.Settings;
using quadaRa.Core.Utils;
using quadaRa.Http;

namespace quadaRa.Core.Services.SmartHome
{
    public class SmartHomeApiService : ISmartHomeApiService
    {
        private readonly IApi _api;
        private readonly ISettingsService _settingsService;
        private readonly ICachingService _cachingService;
        private readonly IGalreRo _galreRo;

        public SmartHomeApiService(IApi api, ISettingsService settingsService, ICachingService cachingService, IGalreRo galreRo)
        {
            _api = api;
            _settingsService = settingsService;
            _cachingService = cachingService;
            _galreRo = galreRo;
        }

        public IObservable<ISmartHomeStructure> GetSmartHomeStructure()
        {
            var ip = _settingsService.CurrentSettings.CurrentGeneralSettings.SmartHomeIP;

            // A blank or whitespace SmartHomeIP selects the API path. Each account from
            // GetDoorCallAccount triggers an IotCompartmentsGetAsync call, cached under a key
            // built from username and domain with an expiry one minute ahead, so different
            // accounts never share an entry. Otherwise, the string fetched from the IP is
            // deserialized as JSON.
            IObservable<ISmartHomeStructure> structures = string.IsNullOrWhiteSpace(ip)
                ? _galreRo.GetDoorCallAccount().SelectMany(account =>
                    _api.CallApi<ApiResponse<IPClient.Model.IotResponse>>((IDefaultApi x) =>
                            x.IotCompartmentsGetAsync(), account)
                        .Cache("smarthomestructure_" + account.Username + "_" + account.Domain, DateTime.Now + TimeSpan.FromMinutes(1), _cachingService))
                .Select(response => (ISmartHomeStructure)response.Data.ToSmartHomeStructure())
                : _api.GetString(ip).Select(apiAnswer => JsonConvert.DeserializeObject<SmartHomeStructure>(apiAnswer));

            // Runs for every emitted structure, starting topic paths from an empty prefix.
            return structures.Do(structure => structure.Compartments.SetTopicPaths(new string[0]));
        }
    }
}
