/*
 * Routes postbox operations either to the remote API or to a lazily created DemoPostboxApiService,
 * depending on the current account. Each public method first subscribes to
 * _galreRo.GetPaketBoxAccount() and then branches on IsDemoAccount inside SelectMany, so every
 * emitted account is handled on its own. Real reads of deliverers and shipping providers are
 * cached for one hour under per-account keys. Deliverer updates, additions, deletions and PIN
 * regenerations clear the deliverer key so that the next read refetches. Deliverer results are
 * joined with the shipping provider list to fill in each provider name, and shipment lists refresh
 * the delivered-badge counter.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using quadaRa.Core.Models.Postbox;
using quadaRa.Core.Services.Api;
using quadaRa.Core.Utils;
using ShippingProvider = quadaRa.Core.Models.Postbox.ShippingProvider;

namespace quadaRa.Core.Services.Postbox
{
    public class PostboxApiService : IPostBoxApiService
    {
        private readonly IApi _api;
        private readonly IGalreRo _galreRo;
        private readonly Http.ICachingService _cachingService;
        private readonly IBadgeService _badgeService;
        private DemoPostboxApiService _demoPostboxApi;
        /// <summary>
        /// Created on first access from a demo-account branch and reused afterwards, so accounts
        /// that are not demo accounts never construct it.
        /// </summary>
        private DemoPostboxApiService DemoPostboxApi => _demoPostboxApi ??= new DemoPostboxApiService();

        public PostboxApiService(IApi api, IGalreRo galreRo, Http.ICachingService cachingService, IBadgeService badgeService)
        {
            _api = api;
            _galreRo = galreRo;
            _cachingService = cachingService;
            _badgeService = badgeService;
        }

        public IObservable<System.Collections.Generic.List<Shipment>> GetShipments()
        {
            return _galreRo.GetPaketBoxAccount().SelectMany(account =>
                {
                    if (!account.IsDemoAccount)
                    {
                        // Unlike deliverers and providers, shipments are not cached here, so each
                        // subscription issues a fresh API call.
                        return _api.CallApi(x => x.UsersCurrentShipmentGetAsync(), account).Select(x => x.Select(s => s.ToCoreModel()).ToList());
                    }
                    return DemoPostboxApi.GetShipments();
                })
                .Do(shipments =>
                {
                    // Runs after the branch, so demo results also update the badge. For example, a
                    // list of 5 shipments with 2 in Delivered status sets the count to 2,
                    // replacing any earlier value.
                    _badgeService.DeliveredShipmentsBadgeCount.Value = shipments.Count(s => s.Status == ShipmentStatus.Delivered);
                });
        }

        public IObservable<System.Collections.Generic.List<Deliverer>> GetDeliverers()
        {
            return _galreRo.GetPaketBoxAccount().SelectMany(account =>
                {
                    if (!account.IsDemoAccount)
                    {
                        // For each deliverer list, GetShippingProviders is subscribed again; that
                        // call re-reads the account and may be answered from its own cache. The
                        // pair is then mapped so each deliverer carries its provider's name. The
                        // expiry is computed when the account emits, which is one hour after that
                        // moment.
                        return _api.CallApi(x => x.UsersCurrentDelivererGetAsync(), account)
                            .SelectMany(deliverers => GetShippingProviders().Select(providers => (deliverers, providers)))
                            .Select(x => x.deliverers.Select(d => d.ToCoreModel(GetShippingProviderName(x.providers, d.ShippingProviderId))).ToList())
                            .Cache(GetDeliverersCacheKey(account), DateTime.Now + TimeSpan.FromHours(1), _cachingService);
                    }
                    return DemoPostboxApi.GetDeliverers();
                }
            );
        }

        private string GetShippingProviderName(System.Collections.Generic.List<ShippingProvider> providers, int? shippingProviderId)
        {
            // Yields null when the list is null or when no provider has a matching Id, and the
            // deliverer is then built with a null name.
            return providers?.FirstOrDefault(sp => sp.Id == shippingProviderId)?.Name;
        }

        public IObservable<System.Collections.Generic.List<ShippingProvider>> GetShippingProviders()
        {
            return _galreRo.GetPaketBoxAccount().SelectMany(account =>
                {
                    if (!account.IsDemoAccount)
                    {
                        // Cached under a key that differs from the deliverer key, so deliverer
                        // mutations below leave this entry in place until it expires.
                        return _api.CallApi(x => x.ShippingProvidersGetAsync(), account)
                            .Select(x => x.Select(sp => sp.ToCoreModel()).ToList())
                            .Cache(GetShippingProvidersCacheKey(account), DateTime.Now + TimeSpan.FromHours(1), _cachingService);
                    }
                    return DemoPostboxApi.GetShippingProviders();
                }
            );
        }

        public IObservable<Deliverer> UpdateDeliverer(Deliverer updated)
        {
            return _galreRo.GetPaketBoxAccount().SelectMany(account =>
                {
                    if (!account.IsDemoAccount)
                    {
                        // The returned API deliverer is enriched with its provider name. The
                        // deliverer cache is cleared in Do, which runs only when a value is
                        // emitted, so a failed call leaves the cached list intact.
                        return _api.CallApi(x => x.UsersCurrentDelivererDelivererIdPutAsync(updated.Id, updated.ToApiModel()), account).AddShippingProviderName(GetShippingProviders())
                            .Do(_ =>
                            {
                                _cachingService.ClearWithKey(GetDeliverersCacheKey(account));
                            });
                    }
                    return DemoPostboxApi.UpdateDeliverer(updated);
                }
            );
        }

        public IObservable<Deliverer> AddDeliverer(ShippingProvider shippingProvider)
        {
            return _galreRo.GetPaketBoxAccount().SelectMany(account =>
                {
                    if (!account.IsDemoAccount)
                    {
                        // The new deliverer takes the provider's Name as its own name and links to
                        // it through ShippingProviderId.
                        return _api.CallApi(x => x.UsersCurrentDelivererPostAsync(
                            new IPClient.Model.AddDelivererRequest { ShippingProviderId = shippingProvider.Id, Name = shippingProvider.Name }), account).AddShippingProviderName(GetShippingProviders())
                            .Do(_ =>
                            {
                                _cachingService.ClearWithKey(GetDeliverersCacheKey(account));
                            });
                    }
                    return DemoPostboxApi.AddDeliverer(shippingProvider);
                }
            );
        }

        public IObservable<Unit> DeleteDeliverer(int delivererId)
        {
            return _galreRo.GetPaketBoxAccount().SelectMany(account =>
                {
                    if (!account.IsDemoAccount)
                    {
                        // Emits Unit rather than a deliverer, so no provider lookup is needed.
                        // Only the deliverer key is invalidated.
                        return _api.CallApi(x => x.UsersCurrentDelivererDelivererIdDeleteAsync(delivererId), account)
                            .Do(_ =>
                            {
                                _cachingService.ClearWithKey(GetDeliverersCacheKey(account));
                            });
                    }
                    return DemoPostboxApi.DeleteDeliverer(delivererId);
                }
            );
        }

        public IObservable<Deliverer> RegenerateDeliveryPin(Deliverer deliverer)
        {
            return _galreRo.GetPaketBoxAccount().SelectMany(account =>
                {
                    if (!account.IsDemoAccount)
                    {
                        // A new PIN changes the deliverer, so the cached list is dropped for the
                        // same reason as in UpdateDeliverer.
                        return _api.CallApi(x => x.UsersCurrentDelivererDelivererIdDeliveryPinPostAsync(deliverer.Id), account).AddShippingProviderName(GetShippingProviders())
                            .Do(_ =>
                            {
                                _cachingService.ClearWithKey(GetDeliverersCacheKey(account));
                            });
                    }
                    return DemoPostboxApi.RegenerateDeliveryPin(deliverer);
                }
            );
        }

        [Obsolete("uses /postbox/users/current/shipmentTest to test delivery of new shipments (never used in real life)")]
        public IObservable<Shipment> TestDeliverShipment(Deliverer deliverer)
        {
            return _galreRo.GetPaketBoxAccount().SelectMany(account =>
                {
                    if (!account.IsDemoAccount)
                    {
                        // Random.Next(1, 6) returns 1 to 5 inclusive, and that value is cast
                        // directly to the box size enum. A new Random is created on each call.
                        return _api.CallApi(x => x.UsersCurrentShipmentTestPostAsync(new IPClient.Model.TestDeliverShipmentRequest { DelivererId = deliverer.Id, BoxSize = (IPClient.Model.Shipment.BoxSizeEnum)new Random().Next(1, 6) }), account).Select(x => x.ToCoreModel());
                    }
                    return DemoPostboxApi.TestDeliverShipment(deliverer);
                }
            );
        }

        [Obsolete("uses /postbox/users/current/shipmentTest to test removal of delivered shipments (never used in real life)")]
        public IObservable<Shipment> TestRemoveShipment(Shipment shipment)
        {
            return _galreRo.GetPaketBoxAccount().SelectMany(account =>
                {
                    if (!account.IsDemoAccount)
                    {
                        // The shipment list is not cached, so there is no key to clear after this
                        // call.
                        return _api.CallApi(x => x.UsersCurrentShipmentTestPutShipmentIdRemovedAsync(shipment.Id), account).Select(x => x.ToCoreModel());
                    }
                    return DemoPostboxApi.TestRemoveShipment(shipment);
                }
            );
        }

        /// <summary>
        /// For username "u1" and domain "d1", this produces "u1@d1 get deliverers". The Cache call
        /// and every ClearWithKey call must build the key the same way, or the invalidation misses.
        /// </summary>
        private string GetDeliverersCacheKey(IAccount account)
        {
            return account.Username + "@" + account.Domain + " get deliverers";
        }

        private string GetShipmentsCacheKey(IAccount account)
        {
            return account.Username + "@" + account.Domain + " get shipments";
        }

        private string GetShippingProvidersCacheKey(IAccount account)
        {
            return account.Username + "@" + account.Domain + " get shipping providers";
        }
    }

    public static class PostBoxApiServiceAddons
    {
        /// <summary>
        /// For every deliverer emitted by obs, subscribes to the provider stream and emits one core
        /// Deliverer per provider list received. The name is null when no provider Id matches the
        /// deliverer's ShippingProviderId.
        /// </summary>
        public static IObservable<Deliverer> AddShippingProviderName(this IObservable<IPClient.Model.Deliverer> obs, IObservable<System.Collections.Generic.List<ShippingProvider>> getShippingProviders)
        {
            return obs.SelectMany(d =>
                getShippingProviders.Select(sps=> sps.FirstOrDefault(sp => sp.Id == d.ShippingProviderId))
                    .Select(sp => (d, sp))
                    .Select(x => x.d.ToCoreModel(x.sp?.Name))
            );
        }
    }
}
