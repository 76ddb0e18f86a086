using System;

namespace quadaRa.Core.Models.Postbox
{
    /// <summary>
    /// A parcel in the box; RemovalPin opens the box to take it out.
    /// </summary>
    public class Shipment
    {
        public int Id { get; set; }
        public string Info { get; set; }
        public ShipmentStatus? Status { get; set; }
        public BoxSize? BoxSize { get; set; }
        public DateTime? DeliveryTime { get; set; }
        public int DelivererId { get; set; }
        public DateTime? RemovalTime { get; set; }
        public string RemovalPin { get; set; }
    }
}
