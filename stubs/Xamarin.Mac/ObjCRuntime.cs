// Stand-in for Xamarin.Mac's ObjCRuntime namespace and for the Objective-C runtime beneath it:
// native classes registered by name, objects behind handles, and message sends that look the
// selector up on the receiver's class (its superclass for a super send).
using System;
using System.Collections.Generic;
using Foundation;

namespace ObjCRuntime
{
    public class Class
    {
        public static IntPtr GetHandle(string name) => Runtime.class_handle(name);
    }

    public class Selector
    {
        static Dictionary<string, IntPtr> selectors = new Dictionary<string, IntPtr>();
        internal static Dictionary<IntPtr, string> names = new Dictionary<IntPtr, string>();

        public static IntPtr GetHandle(string name)
        {
            lock (selectors)
            {
                if (!selectors.TryGetValue(name, out IntPtr handle))
                {
                    handle = Runtime.next_handle();
                    selectors[name] = handle;
                    names[handle] = name;
                }
                return handle;
            }
        }
    }

    public static class NativeObjectExtensions
    {
        /// <summary>
        /// The object's handle; a null object throws before anything is sent.
        /// </summary>
        public static IntPtr GetNonNullHandle(this NSObject self, string argumentName)
        {
            if (self == null)
            {
                throw new ArgumentNullException(argumentName);
            }
            return self.Handle;
        }
    }

    public static partial class Runtime
    {
        class native_class
        {
            public native_class super_class;
            public Dictionary<string, Func<IntPtr, IntPtr[], IntPtr>> methods;
        }

        class native_object
        {
            public native_class cls;
            public object value;
            public NSObject peer;
        }

        static object guard = new object();
        static long last_handle = 0x1000;
        static Dictionary<string, IntPtr> class_names = new Dictionary<string, IntPtr>();
        static Dictionary<IntPtr, native_class> class_handles = new Dictionary<IntPtr, native_class>();
        static Dictionary<IntPtr, native_object> objects = new Dictionary<IntPtr, native_object>();
        static Dictionary<IntPtr, Tuple<IntPtr, native_class>> supers = new Dictionary<IntPtr, Tuple<IntPtr, native_class>>();

        static Runtime()
        {
            register_class("NSObject", null, new Dictionary<string, Func<IntPtr, IntPtr[], IntPtr>> { { "init", (self, args) => self } });
            register_class("NSString", "NSObject", new Dictionary<string, Func<IntPtr, IntPtr[], IntPtr>>());
        }

        internal static IntPtr next_handle() => new IntPtr(System.Threading.Interlocked.Add(ref last_handle, 16));

        /// <summary>
        /// Registers a native class, as loading its library would; methods are keyed by selector.
        /// </summary>
        public static void register_class(string name, string super_name, Dictionary<string, Func<IntPtr, IntPtr[], IntPtr>> methods)
        {
            lock (guard)
            {
                IntPtr handle = next_handle();
                class_handles[handle] = new native_class { super_class = super_name == null ? null : class_handles[class_names[super_name]], methods = methods };
                class_names[name] = handle;
            }
        }

        internal static IntPtr class_handle(string name)
        {
            lock (guard)
            {
                return class_names.TryGetValue(name, out IntPtr handle) ? handle : IntPtr.Zero;
            }
        }

        /// <summary>
        /// A new object of the class, as alloc makes it; peer is its managed object, if any.
        /// </summary>
        public static IntPtr alloc(IntPtr class_handle, NSObject peer = null, object value = null)
        {
            lock (guard)
            {
                IntPtr handle = next_handle();
                objects[handle] = new native_object { cls = class_handles[class_handle], peer = peer, value = value };
                return handle;
            }
        }

        internal static IntPtr super_handle(IntPtr receiver, IntPtr class_handle)
        {
            lock (guard)
            {
                IntPtr handle = next_handle();
                supers[handle] = Tuple.Create(receiver, class_handles[class_handle].super_class);
                return handle;
            }
        }

        public static object value(IntPtr handle)
        {
            lock (guard)
            {
                return objects.TryGetValue(handle, out native_object found) ? found.value : null;
            }
        }

        internal static void set_peer(IntPtr handle, NSObject peer)
        {
            lock (guard)
            {
                objects[handle].peer = peer;
            }
        }

        /// <summary>
        /// Sends selector to receiver, or, for a super send, to the receiver of the super handle
        /// starting at its superclass. A selector the class chain lacks throws, as an unrecognized
        /// selector does; nil receives every message and answers nil.
        /// </summary>
        public static IntPtr send(IntPtr receiver, IntPtr selector, bool super, params IntPtr[] args)
        {
            native_class cls;
            lock (guard)
            {
                if (super)
                {
                    Tuple<IntPtr, native_class> found = supers[receiver];
                    receiver = found.Item1;
                    cls = found.Item2;
                }
                else if (receiver == IntPtr.Zero)
                {
                    return IntPtr.Zero;
                }
                else
                {
                    cls = objects[receiver].cls;
                }
            }
            string name = Selector.names[selector];
            for (; cls != null; cls = cls.super_class)
            {
                if (cls.methods.TryGetValue(name, out Func<IntPtr, IntPtr[], IntPtr> method))
                {
                    return method(receiver, args);
                }
            }
            throw new InvalidOperationException("unrecognized selector sent to instance: " + name);
        }

        public static T GetNSObject<T>(IntPtr ptr) where T : NSObject
        {
            if (ptr == IntPtr.Zero)
            {
                return null;
            }
            lock (guard)
            {
                if (objects[ptr].peer is T peer)
                {
                    return peer;
                }
            }
            return (T)Activator.CreateInstance(typeof(T), ptr);
        }
    }
}
