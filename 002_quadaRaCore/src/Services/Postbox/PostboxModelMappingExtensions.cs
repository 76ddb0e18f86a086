/*
 * Extension methods convert postbox shipping providers, deliverers and shipments between the
 * IPClient API models and the core models, in both directions. The API-to-core direction turns
 * nullable IDs and flags into their default values, and the core-to-API direction copies values
 * through. Shipment status and box size are mapped by hand. Status collapses to Delivered or Open,
 * and box size goes through BoxSizeMap, read forward for API to core and searched by value for
 * core to API.
 */
using System.Collections.Generic;
using System.Linq;
using quadaRa.Core.Models.Postbox;
using quadaRa.Core.Models.Logger;

namespace quadaRa.Core.Services.Postbox
{
    public static class PostboxModelMappingExtensions
    {
        /// <summary>
        /// A null API Id becomes 0.
        /// </summary>
        public static ShippingProvider ToCoreModel(this IPClient.Model.ShippingProvider sp)
        {
            return new ShippingProvider
            {
                Id = sp.Id.GetValueOrDefault(),
                Name = sp.Name
            };
        }
        
        public static IPClient.Model.ShippingProvider ToApiModel(this ShippingProvider sp)
        {
            return new IPClient.Model.ShippingProvider()
            {
                Id = sp.Id,
                Name = sp.Name
            };
        }
        
        /// <summary>
        /// The API deliverer has no provider name, so the caller passes it in; every nullable field
        /// becomes its default, for example a null DeliveryPinTransmitted becomes false.
        /// </summary>
        public static Deliverer ToCoreModel(this IPClient.Model.Deliverer d, string shippingProviderName)
        {
            return new Deliverer
            {
                Id = d.Id.GetValueOrDefault(),
                Name = d.Name,
                DelivererPin = d.DeliveryPin,
                DelivererPinTransmitted = d.DeliveryPinTransmitted.GetValueOrDefault(),
                ShippingProviderId = d.ShippingProviderId.GetValueOrDefault(),
                ShippingProviderName = shippingProviderName
            };
        }
        
        /// <summary>
        /// ShippingProviderName is not sent back, since the API deliverer carries only the provider
        /// Id.
        /// </summary>
        public static IPClient.Model.Deliverer ToApiModel(this Deliverer d)
        {
            return new IPClient.Model.Deliverer
            {
                Id = d.Id,
                Name = d.Name,
                DeliveryPin = d.DelivererPin,
                DeliveryPinTransmitted = d.DelivererPinTransmitted,
                ShippingProviderId = d.ShippingProviderId,
            };
        }
        
        // Doesn't use the extension methods to prevent string -> enum conversion issues
        public static Shipment ToCoreModel(this IPClient.Model.Shipment s)
        {
            // Delivered maps to Delivered, any other non-null API status to Open, and null stays
            // null; an API box size not present in BoxSizeMap makes the indexer throw
            // KeyNotFoundException.
            return new Shipment
            {
                Id = s.Id.GetValueOrDefault(),
                Info = s.Info,
                Status = s.Status == IPClient.Model.Shipment.StatusEnum.Delivered ? ShipmentStatus.Delivered : s.Status.HasValue ? ShipmentStatus.Open : default(ShipmentStatus?),
                BoxSize = s.BoxSize.HasValue ? BoxSizeMap[s.BoxSize.Value] : default(BoxSize?),
                DeliveryTime = s.DeliveryTime,
                DelivererId = s.DelivererId.GetValueOrDefault(),
                RemovalTime = s.RemovalTime,
                RemovalPin = s.RemovalPin,
            };
        }

        public static IPClient.Model.Shipment ToApiModel(this Shipment s)
        {
            // Reverse lookup by value: BoxSize.M finds the key BoxSizeEnum.M, and a core size
            // missing from the map, or a null size, gives null.
            var boxSize = s.BoxSize.HasValue && BoxSizeMap.ContainsValue(s.BoxSize.Value) ? BoxSizeMap.FirstOrDefault(kv => kv.Value == s.BoxSize.Value).Key : default(IPClient.Model.Shipment.BoxSizeEnum?);

            return new IPClient.Model.Shipment
            {
                Id = s.Id,
                Info = s.Info,
                Status = s.Status == ShipmentStatus.Delivered ? IPClient.Model.Shipment.StatusEnum.Delivered : s.Status.HasValue ? IPClient.Model.Shipment.StatusEnum.Open : default(IPClient.Model.Shipment.StatusEnum?),
                BoxSize = boxSize,
                DeliveryTime = s.DeliveryTime,
                DelivererId = s.DelivererId,
                RemovalTime = s.RemovalTime,
                RemovalPin = s.RemovalPin,
            };
        }

        // Unknown is not mapped on purpose
        # pragma warning disable CS0618
        private static readonly Dictionary<IPClient.Model.Shipment.BoxSizeEnum, BoxSize> BoxSizeMap =
            new Dictionary<IPClient.Model.Shipment.BoxSizeEnum, BoxSize>
            {
                {IPClient.Model.Shipment.BoxSizeEnum.XS, BoxSize.XS},
                {IPClient.Model.Shipment.BoxSizeEnum.S, BoxSize.S},
                {IPClient.Model.Shipment.BoxSizeEnum.M, BoxSize.M},
                {IPClient.Model.Shipment.BoxSizeEnum.L, BoxSize.L},
                {IPClient.Model.Shipment.BoxSizeEnum.XL, BoxSize.XL}
            };
        # pragma warning restore CS0618
    }
}
