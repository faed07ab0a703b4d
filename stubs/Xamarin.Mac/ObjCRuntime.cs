// Stand-in for Xamarin.Mac's ObjCRuntime namespace.
namespace ObjCRuntime
{
    public static partial class Runtime
    {
    }
}
