/*
 * Reports the installed app's version by reading its own package info through the application
 * context; GetVersion returns the version name and GetBuild the numeric version code as text.
 */
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using VelneTia.Mobile.Droid;
using VelneTia.Mobile.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace VelneTia.Mobile.Droid.Helpers
{
    public class FileHelper : IFileHelper
    {
        public string GetVersion()
        {
            Context context = global::Android.App.Application.Context;
            PackageManager pm = context.PackageManager;
            PackageInfo info = pm.GetPackageInfo(context.PackageName, 0);
            return info.VersionName;
        }

        public string GetBuild()
        {
            Context context = global::Android.App.Application.Context;
            PackageManager pm = context.PackageManager;
            PackageInfo info = pm.GetPackageInfo(context.PackageName, 0);
            // Version code is an integer, so 15 is returned as "15".
            return info.VersionCode.ToString();
        }
    }
}
