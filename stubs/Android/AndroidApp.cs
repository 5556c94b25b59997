// Stand-in for the parts of Android (Mono.Android) that 002 and its MainActivity call:
// Activity, Application.Context, Bundle, Context with PackageName / PackageManager, PackageInfo
// (version read from 002's AndroidManifest.xml), ResourceIdManager, and Android.Net.Uri,
// Android.Graphics and Java.IO (named by using lines only).
using System;
using System.IO;
using System.Xml.Linq;
using Xamarin.Forms.Platform.Android;

namespace Android.OS
{
    public sealed class Bundle { }
}

namespace Android.Content
{
    public class Context
    {
        public virtual string PackageName => global::Android.Content.PM.AndroidManifest.Current.Package;
        public virtual global::Android.Content.PM.PackageManager PackageManager { get; } = new global::Android.Content.PM.PackageManager();
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum PackageInfoFlags { Activities = 1, MetaData = 128 }

    public class PackageInfo
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
    }

    public class PackageManager
    {
        /// <summary>The installed app's package info: this project's own, read from its AndroidManifest.xml.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var manifest = AndroidManifest.Current;
            if (packageName != manifest.Package) throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = manifest.Package, VersionName = manifest.VersionName, VersionCode = manifest.VersionCode };
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
    }

    public class Activity : global::Android.Content.Context
    {
        protected virtual void OnCreate(global::Android.OS.Bundle savedInstanceState) { }
        protected virtual void OnStart() { }

        /// <summary>
        /// What Android does when it starts the activity: OnCreate then OnStart, on the main thread
        /// (MainThread), waiting for them and rethrowing what they throw.
        /// </summary>
        public void PerformCreate(global::Android.OS.Bundle savedInstanceState = null)
        {
            MainThread.Invoke(() =>
            {
                OnCreate(savedInstanceState);
                OnStart();
            });
        }
    }

    public class Application : global::Android.Content.Context
    {
        static readonly Lazy<Application> _context = new Lazy<Application>(() => new Application());

        /// <summary>The application's context.</summary>
        public static global::Android.Content.Context Context => _context.Value;
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>On a phone this fixes up resource ids of library projects; here the ids are final.</summary>
        public static void UpdateIdValues() { }
    }
}

namespace Android.Net
{
    /// <summary>Placeholder: 002 only names it in a using alias.</summary>
    public sealed class Uri { }
}

namespace Android.Graphics
{
    /// <summary>Placeholder: 002 only names the namespace in a using line.</summary>
    public sealed class Bitmap { }
}

namespace Java.IO
{
    /// <summary>Placeholder: 002 only names the namespace in a using line.</summary>
    public interface ISerializable { }
}

namespace Android.Content.PM
{
    /// <summary>The project's AndroidManifest.xml: package, android:versionName, android:versionCode.</summary>
    internal sealed class AndroidManifest
    {
        static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";
        static readonly Lazy<AndroidManifest> _current = new Lazy<AndroidManifest>(() => Load(Locate()));

        public string Package { get; private set; }
        public string VersionName { get; private set; }
        public int VersionCode { get; private set; }

        public static AndroidManifest Current => _current.Value;

        static AndroidManifest Load(string path)
        {
            var root = XDocument.Load(path).Root;
            return new AndroidManifest
            {
                Package = (string)root.Attribute("package"),
                VersionName = (string)root.Attribute(AndroidNs + "versionName"),
                VersionCode = int.TryParse((string)root.Attribute(AndroidNs + "versionCode"), out var code) ? code : 0,
            };
        }

        // 002 copies its manifest next to the program; else the repo's copy, found by walking up.
        static string Locate()
        {
            var beside = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            if (File.Exists(beside)) return beside;
            foreach (var start in new[] { AppContext.BaseDirectory, Environment.CurrentDirectory })
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    var candidate = Path.Combine(dir.FullName, "002_VelneTiaMobileDroid", "Properties", "AndroidManifest.xml");
                    if (File.Exists(candidate)) return candidate;
                }
            throw new FileNotFoundException("AndroidManifest.xml of 002_VelneTiaMobileDroid was not found beside the program nor above it.");
        }
    }
}
