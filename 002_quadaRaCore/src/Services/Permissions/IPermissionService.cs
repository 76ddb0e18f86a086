using System.Threading.Tasks;

namespace quadaRa.Core.Services.Permissions
{
    public enum PermissionType
    {
        Notification,
        ReceiveBootCompleted,
        Microphone,
        FileSystem,
        Tracking,
        Notifications = Notification
    }

    /// <summary>
    /// Each result pairs a permission with whether it was granted.
    /// </summary>
    public interface IPermissionService
    {
        /// <summary>
        /// Requests microphone, file system and push notification permission in one call
        /// </summary>
        Task<(PermissionType permission, bool isAllowed)[]> RequestBasicPermissions();

        /// <summary>
        /// Requests all permissions (basic & others) for sip (microphone, notification, boot complete)
        /// This will also open a settings page which has to be opened manually for ReceiveBootCompleted and Notification
        /// </summary>
        Task<(PermissionType permission, bool isAllowed)[]> RequestSipPermissions();
    }
}
