/*
 * Serves postbox data from memory: fixed deliverer and shipping provider lists, plus 1 to 14
 * random shipments built in the constructor. Read methods emit a copy of a list after 500 ms on
 * the task-pool scheduler resolved from the MvvmCross IoC container, so subscribers get a snapshot
 * taken at call time. Methods that change data mutate the shared lists when called, not on
 * subscription. Shipments point at deliverers only through DelivererId, which is how
 * DeleteDeliverer drops a deliverer's shipments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using MvvmCross;
using quadaRa.Core.Models.Postbox;
using quadaRa.Core.Utils;

namespace quadaRa.Core.Services.Postbox
{
    public class DemoPostboxApiService : IPostBoxApiService
    {
        private readonly Random _rng = new Random();
        /// <summary>
        /// Each ShippingProviderId and name matches an entry in _demoShippingProviders.
        /// UpdateDeliverer and DeleteDeliverer change this list in place.
        /// </summary>
        private readonly List<Deliverer> _demoDeliverers = new List<Deliverer>()
        {
            new Deliverer()
            {
                Id = 2,
                Name = "DHL",
                ShippingProviderId = 1,
                ShippingProviderName = "DHL",
                DelivererPin = "234678",
                DelivererPinTransmitted = true
            },
            new Deliverer()
            {
                Id = 4,
                Name = "DPD",
                ShippingProviderId = 3,
                ShippingProviderName = "DPD",
                DelivererPin = "222589",
                DelivererPinTransmitted = false
            },
            new Deliverer()
            {
                Id = 6,
                Name = "GLS",
                ShippingProviderId = 5,
                ShippingProviderName = "GLS",
                DelivererPin = "565789",
                DelivererPinTransmitted = true
            },
            new Deliverer()
            {
                Id = 8,
                Name = "Custom",
                ShippingProviderId = 7,
                ShippingProviderName = "Custom",
                DelivererPin = "113543",
                DelivererPinTransmitted = true
            }
        };
        
        private readonly List<ShippingProvider> _demoShippingProviders = new List<ShippingProvider>()
        {
            new ShippingProvider() { Id = 1, Name = "DHL" },
            new ShippingProvider() { Id = 2, Name = "Hermes" },
            new ShippingProvider() { Id = 3, Name = "DPD" },
            new ShippingProvider() { Id = 4, Name = "UPS" },
            new ShippingProvider() { Id = 5, Name = "GLS" },
            new ShippingProvider() { Id = 6, Name = "Amazon" },
            new ShippingProvider() { Id = 7, Name = "Custom" }
        };
        
        private readonly List<Shipment> _demoShipments;

        public DemoPostboxApiService()
        {
            // Next(1, 15) excludes 15, giving 1 to 14 shipments. Field initializers have already
            // filled the deliverer list that GenerateDemoShipment picks from.
            var amt = _rng.Next(1, 15);
            _demoShipments = new List<Shipment>();
            for (int i = 0; i < amt; i++)
            {
                _demoShipments.Add(GenerateDemoShipment());
            }
        }
        
        /// <summary>
        /// ToList copies the list but not the Shipment objects, so a later status change from
        /// TestRemoveShipment still shows in a list that was already emitted.
        /// </summary>
        public IObservable<List<Shipment>> GetShipments()
            => Observable.Return(_demoShipments.ToList()).Delay(TimeSpan.FromMilliseconds(500), Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler);

        public IObservable<List<Deliverer>> GetDeliverers()
            => Observable.Return(_demoDeliverers.ToList()).Delay(TimeSpan.FromMilliseconds(500), Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler);

        public IObservable<List<ShippingProvider>> GetShippingProviders()
            => Observable.Return(_demoShippingProviders.ToList()).Delay(TimeSpan.FromMilliseconds(500), Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler);

        /// <summary>
        /// The old entry is removed and the new one appended, so an updated deliverer moves to the
        /// end of the list. The result is emitted at once, with no delay.
        /// </summary>
        public IObservable<Deliverer> UpdateDeliverer(Deliverer updated)
        {
            _demoDeliverers.Remove(_demoDeliverers.Find(x => x.Id == updated.Id)); //always exists
            _demoDeliverers.Add(updated);
            return Observable.Return(updated);
        }

        public IObservable<Deliverer> AddDeliverer(ShippingProvider shippingProvider)
            => Observable.Return(new Deliverer()
                    {
                        Id = new Random().Next(), 
                        ShippingProviderId = shippingProvider.Id,
                        ShippingProviderName = shippingProvider.Name,
                        Name = shippingProvider.Name,
                        DelivererPin = GenerateRandomPin(6),
                        DelivererPinTransmitted = false
                    })
                    .Delay(TimeSpan.FromSeconds(1), Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler);

        public IObservable<Unit> DeleteDeliverer(int delivererId)
        {
            var toRemove = _demoDeliverers.Find(d => d.Id == delivererId);
            _demoDeliverers.Remove(toRemove);
            // Both removals run when the method is called, before the delayed Unit is emitted.
            _demoShipments.RemoveAll(x => x.DelivererId == delivererId);
            return Observable.Return(Unit.Default)
                .Delay(TimeSpan.FromSeconds(0.5), Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler);
        }

        /// <summary>
        /// The PIN is replaced on the passed instance itself, using the default of six digits.
        /// </summary>
        public IObservable<Deliverer> RegenerateDeliveryPin(Deliverer deliverer)
            => Observable.Start(() =>
                {
                    deliverer.DelivererPin = GenerateRandomPin();
                    return deliverer;
                })
                .Delay(TimeSpan.FromSeconds(1), Mvx.IoCProvider.Resolve<IKnowAllSchedulers>().TaskPoolScheduler);

        /// <summary>
        /// Stores the new shipment, so later GetShipments calls include it.
        /// </summary>
        public IObservable<Shipment> TestDeliverShipment(Deliverer deliverer)
        {
            var newShipment = GenerateDemoShipment(deliverer);
            _demoShipments.Add(newShipment);
            return Observable.Return(newShipment);
        }

        /// <summary>
        /// Marks the stored shipment as removed rather than deleting it. When no Id matches, the
        /// observable emits null.
        /// </summary>
        public IObservable<Shipment> TestRemoveShipment(Shipment shipment)
        {
            var toRemove = _demoShipments.FirstOrDefault(s => s.Id == shipment.Id);
            if (toRemove != null)
            {
                toRemove.Status = ShipmentStatus.Removed;
            }
            return Observable.Return(toRemove);
        }

        private Shipment GenerateDemoShipment(Deliverer deliverer = null)
        {
            if (deliverer == null)
            {
                deliverer = _demoDeliverers[_rng.Next(_demoDeliverers.Count)];
            }

            // Removed shipments get a RemovalTime between delivery and now. For example, with
            // delivery 3 days ago, Days is 3 and Next(0, 3) adds 0, 1 or 2 days. Delivered
            // shipments keep RemovalTime null.
            var status = _rng.NextDouble() > 0.5 ? ShipmentStatus.Delivered : ShipmentStatus.Removed;
            // Next(-10, 0) yields -10 to -1, so delivery lies one to ten days back.
            var delivTime = DateTime.Now.Add(TimeSpan.FromDays(_rng.Next(-10, 0)));
            // Each nested coin flip halves the remaining chance: XS 1/2, S 1/4, M 1/8, L 1/16. The
            // last 1/16 splits into no size (1/160) and XL (9/160). RemovalPin is 1000 to 999999,
            // so it has four to six digits.
            var shipment = new Shipment()
            {
                Id = _rng.Next(Int32.MaxValue),
                Status = status,
                DelivererId = deliverer.Id,
                BoxSize = (_rng.NextDouble() > 0.5
                    ? BoxSize.XS
                    : _rng.NextDouble() > 0.5
                        ? BoxSize.S
                        : _rng.NextDouble() > 0.5
                            ? BoxSize.M
                            : _rng.NextDouble() > 0.5
                                ? BoxSize.L
                                : _rng.NextDouble() < 0.1
                                    ? (BoxSize?) null
                                    : BoxSize.XL),
                DeliveryTime = delivTime,
                RemovalPin = _rng.Next(1000, 1000000).ToString(),
                RemovalTime = status != ShipmentStatus.Removed
                    ? (DateTime?) null
                    : delivTime.Add(TimeSpan.FromDays(_rng.Next(0, (DateTime.Now - delivTime).Days))),
                Info = _rng.NextDouble() < 0.075
                    ? "Lorem ipsum dolor sit amet, consetetur sadipscing elitr, sed diam nonumy eirmod tempor invidunt ut labore et dolore magna aliquyam erat, sed diam voluptua. At vero eos et accusam et justo duo dolores et ea rebum."
                    : null,
            };

            return shipment;
        }

        /// <summary>
        /// Appends one random digit from 0 to 9 per iteration, so the PIN has exactly the requested
        /// length and may start with zero.
        /// </summary>
        private string GenerateRandomPin(int digits = 6)
        {
            var pin = "";
            for (int i = 0; i < digits; i++)
            {
                pin += new Random().Next(10);
            }

            return pin;
        }
    }
}
