namespace quadaRa.Core.Models.Postbox
{
    /// <summary>
    /// No member is 0, so default(ShipmentStatus) matches neither Delivered nor Removed.
    /// </summary>
    public enum ShipmentStatus
    {
        Delivered = 1,
        Removed = 2,
        // The API's "open" (no longer in the box) under the name the mapping uses.
        Open = Removed
    }
}
