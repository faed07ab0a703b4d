// Stand-in for Xamarin.Mac's Foundation namespace: the members FenleVia calls, doing their work
// with this machine's files (group containers under $HOME/Library/Group Containers).
using System;
using System.IO;
using System.Linq;
using System.Text;
using AppKit;
using ObjCRuntime;

namespace Foundation
{
    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterAttribute : Attribute
    {
        public string Name { get; }
        public bool IsWrapper { get; }
        public RegisterAttribute(string name) { Name = name; }
        public RegisterAttribute(string name, bool isWrapper) { Name = name; IsWrapper = isWrapper; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property)]
    public class ExportAttribute : Attribute
    {
        public string Selector { get; }
        public ExportAttribute(string selector) { Selector = selector; }
    }

    public struct NSObjectFlag
    {
        public static readonly NSObjectFlag Empty;
    }

    public partial class NSObject
    {
        static readonly IntPtr class_ptr = Class.GetHandle("NSObject");

        public IntPtr Handle { get; private set; }
        public virtual IntPtr ClassHandle => class_ptr;
        protected internal bool IsDirectBinding { get; set; } = true;

        /// <summary>
        /// The receiver with its class's superclass, for a super send.
        /// </summary>
        public IntPtr SuperHandle => Runtime.super_handle(Handle, ClassHandle);

        public NSObject() : this(NSObjectFlag.Empty) { }

        /// <summary>
        /// Allocates the native object; init is left to the caller.
        /// </summary>
        protected NSObject(NSObjectFlag x)
        {
            Handle = Runtime.alloc(ClassHandle, this);
        }

        /// <summary>
        /// Wraps an existing native object.
        /// </summary>
        public NSObject(IntPtr handle)
        {
            Handle = handle;
        }

        protected void InitializeHandle(IntPtr handle, string initSelector)
        {
            if (handle == IntPtr.Zero)
            {
                throw new Exception("Could not initialize an instance of " + GetType() + ": the native '" + initSelector + "' method returned nil.");
            }
            Handle = handle;
            Runtime.set_peer(handle, this);
        }

        public void InvokeOnMainThread(Action action) => NSApplication.main_loop.send(action);
        public void BeginInvokeOnMainThread(Action action) => NSApplication.main_loop.post(action);
    }

    public class NSNotification : NSObject { }

    public class NSDictionary : NSObject { }

    public class NSError : NSObject { }

    public class NSData : NSObject
    {
        internal byte[] bytes;
        internal NSData(byte[] bytes) { this.bytes = bytes; }
    }

    public partial class NSString : NSObject
    {
        static readonly IntPtr class_ptr = Class.GetHandle("NSString");
        string value;
        public NSString(string value) : base(Runtime.alloc(class_ptr, null, value)) { this.value = value; Runtime.set_peer(Handle, this); }
        public NSString(IntPtr handle) : base(handle) { value = (string)Runtime.value(handle); }
        public NSString CreateStringByRemovingPercentEncoding() => new NSString(Uri.UnescapeDataString(value));
        public override string ToString() => value;
    }

    public enum NSUrlBookmarkCreationOptions : ulong { WithSecurityScope = 1 << 11 }

    public enum NSUrlBookmarkResolutionOptions : ulong { WithSecurityScope = 1 << 10 }

    public class NSUrl : NSObject
    {
        public string AbsoluteString { get; }

        public NSUrl(string url) { AbsoluteString = url; }

        /// <summary>
        /// Resolves bookmark data made by CreateBookmarkData; stale when its folder is gone.
        /// </summary>
        public NSUrl(NSData bookmarkData, NSUrlBookmarkResolutionOptions options, NSUrl relativeUrl, out bool isStale, out NSError error)
        {
            AbsoluteString = Encoding.UTF8.GetString(bookmarkData.bytes);
            // The error here is always null, whereas Foundation reports a bookmark it cannot
            // resolve through error.
            isStale = !Directory.Exists(Path) && !File.Exists(Path);
            error = null;
        }

        /// <summary>
        /// A file URL, percent-encoded as on a Mac; a folder's ends in "/".
        /// </summary>
        public static NSUrl FromFilename(string path)
        {
            if (Directory.Exists(path) && !path.EndsWith("/"))
            {
                path += "/";
            }
            return new NSUrl("file://" + string.Join("/", path.Split('/').Select(Uri.EscapeDataString)));
        }

        public string Path => AbsoluteString.StartsWith("file://") ? Uri.UnescapeDataString(AbsoluteString.Substring("file://".Length)) : null;

        public NSData CreateBookmarkData(NSUrlBookmarkCreationOptions options, string[] resourceValues, NSUrl relativeUrl, out NSError error)
        {
            error = null;
            // The options, resource values and relative URL are ignored, so the bookmark is just
            // the URL string's bytes and carries no security scope.
            return new NSData(Encoding.UTF8.GetBytes(AbsoluteString));
        }

        /// <summary>
        /// This returns true whenever the path exists, whether or not the URL has a security scope,
        /// unlike Foundation.
        /// </summary>
        public bool StartAccessingSecurityScopedResource() => Path != null && (Directory.Exists(Path) || File.Exists(Path));
    }

    public class NSFileManager : NSObject
    {
        public static NSFileManager DefaultManager { get; } = new NSFileManager();

        public NSUrl GetContainerUrl(string securityApplicationGroupIdentifier)
        {
            string home = Environment.GetEnvironmentVariable("HOME") ?? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            // This always gives a path under HOME and skips the entitlement check that makes
            // Foundation return null.
            return NSUrl.FromFilename(System.IO.Path.Combine(home, "Library", "Group Containers", securityApplicationGroupIdentifier) + "/");
        }

        public bool FileExists(string path, ref bool isDirectory)
        {
            isDirectory = Directory.Exists(path);
            return isDirectory || File.Exists(path);
        }

        public bool CreateDirectory(NSUrl url, bool createIntermediates, NSDictionary attributes, out NSError error)
        {
            error = null;
            // createIntermediates and attributes are ignored and the result is always true; a
            // failure throws instead of filling error.
            Directory.CreateDirectory(url.Path);
            return true;
        }
    }

    /// <summary>
    /// Archives an NSUrl or NSData to a file, in this stand-in's own two-line form.
    /// </summary>
    public class NSKeyedArchiver : NSObject
    {
        public static bool ArchiveRootObjectToFile(NSObject rootObject, string file)
        {
            // Any other object returns false here, and the file written is not a keyed archive
            // that Foundation could read.
            string archived = rootObject is NSUrl url ? "NSUrl\n" + url.AbsoluteString : rootObject is NSData data ? "NSData\n" + Convert.ToBase64String(data.bytes) : null;
            if (archived == null)
            {
                return false;
            }
            File.WriteAllText(file, archived);
            return true;
        }
    }

    public class NSKeyedUnarchiver : NSObject
    {
        public static NSObject UnarchiveFile(string file)
        {
            if (!File.Exists(file))
            {
                return null;
            }
            string[] archived = File.ReadAllText(file).Split('\n', 2);
            return archived[0] == "NSUrl" ? new NSUrl(archived[1]) : archived[0] == "NSData" ? new NSData(Convert.FromBase64String(archived[1])) : null;
        }
    }
}
