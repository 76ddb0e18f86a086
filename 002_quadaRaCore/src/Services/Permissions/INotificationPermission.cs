namespace quadaRa.Core.Services.Permissions
{
    /// <summary>
    /// Checks and requests the permission to show notifications.
    /// </summary>
    public interface INotificationPermission : IPermission
    {
    }
}
