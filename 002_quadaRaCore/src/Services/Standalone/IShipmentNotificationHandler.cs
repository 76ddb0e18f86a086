namespace quadaRa.Core.Services.Standalone
{
    /// <summary>
    /// Shows the shipment pushes and keeps the delivered-shipments badge up to date. Started once, with the standalone services.
    /// </summary>
    public interface IShipmentNotificationHandler
    {
    }
}
