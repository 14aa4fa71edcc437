/*
 * Checks runtime phone and storage permissions through the Plugin.Permissions cross-platform API
 * and requests any that are not yet granted. When a permission ends in a state other than granted
 * or unknown, the user gets an alert on the main thread. CheckPermissions goes through the
 * selected flags one at a time, and CheckAllPermissions requests both permissions in a single
 * call.
 */
namespace RendaVel.Helpers
{
    using System;
    using System.Threading.Tasks;
    using Plugin.Permissions;
    using Plugin.Permissions.Abstractions;
    using Xamarin.Forms;

    /// <summary>
    /// Helper class for permissions
    /// </summary>
    public static class Permissions
    {
        /// <summary>
        /// Flag values 1 and 2 let callers combine them; Phone | Storage is 3 and selects both
        /// branches of CheckPermissions.
        /// </summary>
        [FlagsAttribute]
        public enum AppPermission
        {
            Phone = 1,
            Storage = 2
        }

        /// <summary>
        /// Method which allows only on Permission.
        /// </summary>
        /// <param name="appPermission">App permission.</param>
        /// <returns></returns>
        public static async Task<bool> CheckPermissions(AppPermission appPermission)
        {
            // Each selected permission overwrites ret in turn, and a final status of Unknown
            // leaves ret unchanged without showing an alert.
            bool ret = false;
            PermissionStatus status = PermissionStatus.Unknown;

            if ((appPermission & AppPermission.Phone) == AppPermission.Phone)
            {
                status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone);
                if (status != PermissionStatus.Granted)
                {
                    // The request happens only when the check did not report Granted; if the
                    // result map lacks the key, status keeps the value from the check.
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Phone });
                    if (results.ContainsKey(Permission.Phone))
                    {
                        status = results[Permission.Phone];
                    }
                }

                if (status == PermissionStatus.Granted)
                {
                    ret = true;
                }
                else if (status != PermissionStatus.Unknown)
                {
                    ret = false;
                    // The alert is posted to the main thread and not awaited, so the method
                    // returns false before the user dismisses it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage.DisplayAlert(AppResources.PermissionPhoneTitle, AppResources.PermissionPhoneMessage, "OK");
                    });
                }
            }

            if ((appPermission & AppPermission.Storage) == AppPermission.Storage)
            {
                // status is reused here, so the phone result no longer affects this branch.
                status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);
                if (status != PermissionStatus.Granted)
                {
                    var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Storage });
                    if (results.ContainsKey(Permission.Storage))
                    {
                        status = results[Permission.Storage];
                    }
                }

                if (status == PermissionStatus.Granted)
                {
                    ret = true;
                }
                else if (status != PermissionStatus.Unknown)
                {
                    ret = false;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Application.Current.MainPage.DisplayAlert(AppResources.PermissionStorageTitle, AppResources.PermissionStorageMessage, "OK");
                    });
                }
            }

            return ret;
        }

        /// <summary>
        /// Method which allows all permissions.
        /// </summary>
        /// <returns>The check all permissions.</returns>
        public static async Task<bool> CheckAllPermissions()
        {
            // Both statuses are checked before anything is requested, so the request dialog
            // appears only if at least one is not granted.
            bool ret = false;
            var phoneStatus = PermissionStatus.Unknown;
            var storageStatus = PermissionStatus.Unknown;

            // Check pemissions
            phoneStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Phone);
            storageStatus = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Storage);

            // Double check if permissions are granted or not
            if (phoneStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
            {
                ret = true;
            }
            else
            {
                // Both permissions are requested together even when one of them is already
                // granted; missing keys keep the statuses from the check above.
                var results = await CrossPermissions.Current.RequestPermissionsAsync(new[] { Permission.Phone, Permission.Storage });
                if (results.ContainsKey(Permission.Phone))
                {
                    phoneStatus = results[Permission.Phone];
                }

                if (results.ContainsKey(Permission.Storage))
                {
                    storageStatus = results[Permission.Storage];
                }

                if (phoneStatus == PermissionStatus.Granted && storageStatus == PermissionStatus.Granted)
                {
                    ret = true;
                }
                else if (phoneStatus != PermissionStatus.Unknown || storageStatus != PermissionStatus.Unknown)
                {
                    ret = false;
                    // The lambda is async so that the storage alert waits until the phone alert is
                    // dismissed instead of both opening at once.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        if (phoneStatus != PermissionStatus.Unknown && phoneStatus != PermissionStatus.Granted)
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.PermissionPhoneTitle, AppResources.PermissionPhoneMessage, "OK");
                        }

                        if (storageStatus != PermissionStatus.Unknown && storageStatus != PermissionStatus.Granted)
                        {
                            await Application.Current.MainPage.DisplayAlert(AppResources.PermissionStorageTitle, AppResources.PermissionStorageMessage, "OK");
                        }
                    });
                }
            }

            return ret;
        }
    }
}
