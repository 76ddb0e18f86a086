namespace quadaRa.Core.Models.Postbox
{
    /// <summary>
    /// A parcel service a deliverer can belong to.
    /// </summary>
    public class ShippingProvider
    {
        public int Id { get; set; }
        public string Name { get; set; }
    }
}
