/*
 * Declares the parcel box API calls. They read shipments, deliverers and shipping providers;
 * create, update and delete deliverers; regenerate a deliverer's delivery pin; and test delivering
 * or removing a shipment. The calls that change a deliverer or a shipment emit a Deliverer or a
 * Shipment.
 */
using quadaRa.Core.Models.Postbox;
using quadaRa.Core.Services.Api;
using System;
using System.Collections.Generic;
using System.Reactive;

namespace quadaRa.Core.Services.Postbox
{
    public interface IPostBoxApiService
    {
        IObservable<List<Shipment>> GetShipments();

        IObservable<List<Deliverer>> GetDeliverers();

        IObservable<List<ShippingProvider>> GetShippingProviders();

        // Returns updated deliverer
        IObservable<Deliverer> UpdateDeliverer(Deliverer updated);

        // Returns created deliverer
        IObservable<Deliverer> AddDeliverer(ShippingProvider shippingProvider);

        IObservable<Unit> DeleteDeliverer(int delivererId);
        IObservable<Deliverer> RegenerateDeliveryPin(Deliverer deliverer);
        IObservable<Shipment> TestDeliverShipment(Deliverer deliverer);
        IObservable<Shipment> TestRemoveShipment(Shipment shipment);
    }
}
