/*
 * Wire models of the gateway's packet box. Deliverer.ShippingProviderId refers to a
 * ShippingProvider.Id, and Shipment.DelivererId refers to a Deliverer.Id; the two request types
 * carry only the fields the client sends. Both enums use Json.NET's StringEnumConverter, so they
 * travel as their EnumMember strings, such as "open" or "XL", not as numbers. Their members start
 * at 1, so 0 names no member, and an absent value stays null on the nullable properties.
 */
using System;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace IPClient.Model {
    /// <summary>
    ///     A parcel service whose deliverers may open the packet box.
    /// </summary>
    [DataContract]
    public class ShippingProvider {
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public int? Id { get; set; }

        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }
    }

    /// <summary>
    ///     A deliverer of a shipping provider and the PIN that opens the packet box for it.
    /// </summary>
    [DataContract]
    public class Deliverer {
        [DataMember(Name = "id", EmitDefaultValue = false)]
        public int? Id { get; set; }

        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(Name = "deliveryPin", EmitDefaultValue = false)]
        public string DeliveryPin { get; set; }

        [DataMember(Name = "deliveryPinTransmitted", EmitDefaultValue = false)]
        public bool? DeliveryPinTransmitted { get; set; }

        /// <summary>
        /// Points at ShippingProvider.Id; resolving the provider's name means matching this value
        /// against the provider list.
        /// </summary>
        [DataMember(Name = "shippingProviderId", EmitDefaultValue = false)]
        public int? ShippingProviderId { get; set; }
    }

    /// <summary>
    /// Holds only the provider and the name. Id, DeliveryPin and DeliveryPinTransmitted are not
    /// part of this request.
    /// </summary>
    [DataContract]
    public class AddDelivererRequest {
        [DataMember(Name = "shippingProviderId", EmitDefaultValue = false)]
        public int? ShippingProviderId { get; set; }

        [DataMember(Name = "name", EmitDefaultValue = false)]
        public string Name { get; set; }
    }

    /// <summary>
    ///     A shipment put into the packet box, and the PIN that takes it out.
    /// </summary>
    [DataContract]
    public class Shipment {
        /// <summary>
        /// The converter sits on the enum type itself, so every property of this type is written
        /// and read as "delivered" or "open" without its own attribute.
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum StatusEnum {
            [EnumMember(Value = "delivered")] Delivered = 1,
            [EnumMember(Value = "open")] Open = 2
        }

        /// <summary>
        /// Box sizes run from XS = 1 to XL = 5 in size order; on the wire each is written as its
        /// letters, for example M as "M".
        /// </summary>
        [JsonConverter(typeof(StringEnumConverter))]
        public enum BoxSizeEnum {
            [EnumMember(Value = "XS")] XS = 1,
            [EnumMember(Value = "S")] S = 2,
            [EnumMember(Value = "M")] M = 3,
            [EnumMember(Value = "L")] L = 4,
            [EnumMember(Value = "XL")] XL = 5
        }

        [DataMember(Name = "id", EmitDefaultValue = false)]
        public int? Id { get; set; }

        [DataMember(Name = "info", EmitDefaultValue = false)]
        public string Info { get; set; }

        [DataMember(Name = "status", EmitDefaultValue = false)]
        public StatusEnum? Status { get; set; }

        [DataMember(Name = "boxSize", EmitDefaultValue = false)]
        public BoxSizeEnum? BoxSize { get; set; }

        [DataMember(Name = "deliveryTime", EmitDefaultValue = false)]
        public DateTime? DeliveryTime { get; set; }

        [DataMember(Name = "removalTime", EmitDefaultValue = false)]
        public DateTime? RemovalTime { get; set; }

        /// <summary>
        /// Matches Deliverer.Id of the deliverer who put the shipment in.
        /// </summary>
        [DataMember(Name = "delivererId", EmitDefaultValue = false)]
        public int? DelivererId { get; set; }

        [DataMember(Name = "removalPin", EmitDefaultValue = false)]
        public string RemovalPin { get; set; }
    }

    /// <summary>
    ///     Has the gateway book a test delivery by this deliverer (developer mode).
    /// </summary>
    [DataContract]
    public class TestDeliverShipmentRequest {
        [DataMember(Name = "delivererId", EmitDefaultValue = false)]
        public int? DelivererId { get; set; }

        /// <summary>
        /// Reuses Shipment.BoxSizeEnum, so a test delivery sends the same size strings ("XS" …
        /// "XL") as a real shipment.
        /// </summary>
        [DataMember(Name = "boxSize", EmitDefaultValue = false)]
        public Shipment.BoxSizeEnum? BoxSize { get; set; }
    }
}
