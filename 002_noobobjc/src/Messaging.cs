using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using ObjCRuntime;

namespace ApiDefinition
{
    /// <summary>
    /// The message sends the binding generator writes beside a binding. On a Mac they are
    /// libobjc's objc_msgSend and objc_msgSendSuper; here they send through the stand-in
    /// Objective-C runtime.
    /// </summary>
    static class Messaging
    {
        internal static readonly Assembly this_assembly = typeof(Messaging).Assembly;

        /// <summary>
        /// On a Mac the native noobobjc library is linked into the binding; here its replacement in
        /// stubs/ registers its class when this assembly loads.
        /// </summary>
        [ModuleInitializer]
        internal static void link_native_library() => noobobjc_native.native_noobobjc.register();

        public static IntPtr IntPtr_objc_msgSend(IntPtr receiver, IntPtr selector) => Runtime.send(receiver, selector, false);
        public static IntPtr IntPtr_objc_msgSendSuper(IntPtr receiver, IntPtr selector) => Runtime.send(receiver, selector, true);
        public static IntPtr IntPtr_objc_msgSend_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg1) => Runtime.send(receiver, selector, false, arg1);
        public static IntPtr IntPtr_objc_msgSendSuper_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg1) => Runtime.send(receiver, selector, true, arg1);
        public static void void_objc_msgSend(IntPtr receiver, IntPtr selector) => Runtime.send(receiver, selector, false);
        public static void void_objc_msgSendSuper(IntPtr receiver, IntPtr selector) => Runtime.send(receiver, selector, true);
        public static void void_objc_msgSend_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg1) => Runtime.send(receiver, selector, false, arg1);
        public static void void_objc_msgSendSuper_IntPtr(IntPtr receiver, IntPtr selector, IntPtr arg1) => Runtime.send(receiver, selector, true, arg1);
    }
}
