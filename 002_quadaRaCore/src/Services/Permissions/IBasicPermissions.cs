namespace quadaRa.Core.Services.Permissions
{
    /// <summary>
    /// Checks and requests the storage and phone-state permissions asked for at the first start.
    /// </summary>
    public interface IBasicPermissions : IPermission
    {
    }
}
