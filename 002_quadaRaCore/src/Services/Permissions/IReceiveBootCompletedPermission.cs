namespace quadaRa.Core.Services.Permissions
{
    /// <summary>
    /// Checks and requests the permission to start after the device boots.
    /// </summary>
    public interface IReceiveBootCompletedPermission : IPermission
    {
    }
}
