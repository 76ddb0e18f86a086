/*
 * Pairs one shipment with its deliverer as a plain settable holder.
 */
namespace quadaRa.Core.Models.Postbox
{
    public class ShipmentWithDeliverer
    {
        public Shipment Shipment { get; set; }
        public Deliverer Deliverer { get; set; }
    }
}
