namespace quadaRa.Core.Models.Postbox
{
    /// <summary>
    /// A deliverer allowed to open the parcel box with its PIN.
    /// </summary>
    public class Deliverer
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string DelivererPin { get; set; }
        public bool DelivererPinTransmitted { get; set; }
        public int ShippingProviderId { get; set; }
        public string ShippingProviderName { get; set; }
    }
}
