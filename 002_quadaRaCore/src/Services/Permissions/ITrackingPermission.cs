namespace quadaRa.Core.Services.Permissions
{
    /// <summary>
    /// Checks and requests the permission to track the user across apps.
    /// </summary>
    public interface ITrackingPermission : IPermission
    {
    }
}
