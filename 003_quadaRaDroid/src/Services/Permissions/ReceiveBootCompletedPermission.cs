/*
 * Declares the one Android permission behind this Xamarin.Essentials platform permission, which
 * lets the app receive the boot-completed broadcast.
 */
using System.Collections.Generic;
using Android;
using Android.Content;
using Android.OS;

using Java.Interop;
using quadaRa.Core.Services.Permissions;
using Xamarin.Essentials;
using static Xamarin.Essentials.Permissions;

namespace quadaRa.Droid.Services.Permissions
{
    public class ReceiveBootCompletedPermission : Xamarin.Essentials.Permissions.BasePlatformPermission, IReceiveBootCompletedPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                List<(string permission, bool isRuntime)> permissions =
                    new List<(string permission, bool isRuntime)>();


                // Marked as runtime, so the permission goes through the same check and request
                // path as the basic permissions.
                permissions.Add((Manifest.Permission.ReceiveBootCompleted, true));

                return permissions.ToArray();
            }
        }
    }

}
