/*
 * Declares the Android permissions behind a Xamarin.Essentials platform permission: read and write
 * external storage, and read phone state. Each one is marked as a runtime permission. The array is
 * built anew on every read of the property.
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
    public class BasicPermissions : Xamarin.Essentials.Permissions.BasePlatformPermission, IBasicPermissions
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                List<(string permission, bool isRuntime)> permissions =
                    new List<(string permission, bool isRuntime)>();


                // A true second item tells Xamarin.Essentials to check and request the permission
                // at runtime, not only expect it in the manifest.
                permissions.Add((Manifest.Permission.ReadExternalStorage, true));
                permissions.Add((Manifest.Permission.WriteExternalStorage, true));
                permissions.Add((Manifest.Permission.ReadPhoneState, true));

                return permissions.ToArray();
            }
        }
    }
}
