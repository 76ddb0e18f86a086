namespace quadaRa.Core.Services.Standalone
{
    /// <summary>
    /// Takes the badge counts from the status pushes. Started once, with the standalone services.
    /// </summary>
    public interface IStatusNotificationHandler
    {
    }
}
