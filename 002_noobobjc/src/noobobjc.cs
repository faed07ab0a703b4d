/*
 * Exposes a native Objective-C class to managed code. Each wrapper method sends a cached selector
 * with the instance's native handle, passing NSString arguments as handles and wrapping any
 * returned handle as a managed NSString. Every constructor sets IsDirectBinding, and each method
 * uses it to choose between messaging the object directly and messaging its superclass
 * implementation.
 */
using System;
using System.ComponentModel;
using Foundation;
using ObjCRuntime;
using CoreGraphics;
using ApiDefinition;
namespace noobobjc
{
	[Register ("noobobjc", true)]
	public class noobobjc : NSObject
	{
		/// <summary>
		/// Selectors are resolved once, when the type initializes, and reused on every call.
		/// </summary>
		static readonly IntPtr selApp_group_container_ = Selector.GetHandle ("app_group_container:");
		static readonly IntPtr selGet_open_folder_path_value = Selector.GetHandle ("get_open_folder_path_value");
		static readonly IntPtr selSelectFileButtonAction = Selector.GetHandle ("selectFileButtonAction");
		static readonly IntPtr selSet_events = Selector.GetHandle ("set_events");
		static readonly IntPtr selSet_window_ = Selector.GetHandle ("set_window:");
		/// <summary>
		/// ClassHandle returns this handle, which tells the runtime which native class backs these
		/// instances.
		/// </summary>
		static readonly IntPtr class_ptr = Class.GetHandle ("noobobjc");
		public override IntPtr ClassHandle { get { return class_ptr; } }
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		[Export ("init")]
		public noobobjc () : base (NSObjectFlag.Empty)
		{
			// This is true only when the instance's actual type is defined in the same assembly as
			// Messaging. A subclass from another assembly sends init through the superclass
			// instead of dispatching back to its own override.
			IsDirectBinding = (GetType ().Assembly == Messaging.this_assembly);
			if (IsDirectBinding) {
				// The handle returned by native init becomes this object's handle.
				InitializeHandle (Messaging.IntPtr_objc_msgSend (this.Handle, Selector.GetHandle ("init")), "init");
			} else {
				InitializeHandle (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, Selector.GetHandle ("init")), "init");
			}
		}
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected noobobjc (NSObjectFlag t) : base (t)
		{
			IsDirectBinding = (GetType ().Assembly == Messaging.this_assembly);
		}
		/// <summary>
		/// Wraps an existing native object without sending init.
		/// </summary>
		[EditorBrowsable (EditorBrowsableState.Advanced)]
		protected internal noobobjc (IntPtr handle) : base (handle)
		{
			IsDirectBinding = (GetType ().Assembly == Messaging.this_assembly);
		}
		[Export ("app_group_container:")]
		public virtual NSString app_group_container (NSString app_group_name)
		{
			// A null argument throws, naming the parameter, before any message is sent.
			IntPtr intPtrapp_group_name = app_group_name.GetNonNullHandle ("app_group_name");
			// Runtime.GetNSObject returns null when the native method returns nil.
			if (IsDirectBinding)
				return Runtime.GetNSObject<NSString> (Messaging.IntPtr_objc_msgSend_IntPtr (this.Handle, selApp_group_container_, intPtrapp_group_name));
			else
				return Runtime.GetNSObject<NSString> (Messaging.IntPtr_objc_msgSendSuper_IntPtr     (this.SuperHandle, selApp_group_container_, intPtrapp_group_name));
		}
		[Export ("get_open_folder_path_value")]
		public virtual NSString get_open_folder_path_value ()
		{
			if (IsDirectBinding)
				return Runtime.GetNSObject<NSString> (Messaging.IntPtr_objc_msgSend (this.Handle, selGet_open_folder_path_value));
			else
				return Runtime.GetNSObject<NSString> (Messaging.IntPtr_objc_msgSendSuper (this.SuperHandle, selGet_open_folder_path_value));
		}
		[Export ("selectFileButtonAction")]
		public virtual void selectFileButtonAction ()
		{
			// Void messages discard any native result.
			if (IsDirectBinding)
				Messaging.void_objc_msgSend (this.Handle, selSelectFileButtonAction);
			else
				Messaging.void_objc_msgSendSuper (this.SuperHandle, selSelectFileButtonAction);
		}
		[Export ("set_events")]
		public virtual void set_events ()
		{
			if (IsDirectBinding)
				Messaging.void_objc_msgSend (this.Handle, selSet_events);
			else
				Messaging.void_objc_msgSendSuper (this.SuperHandle, selSet_events);
		}
		[Export ("set_window:")]
		public virtual void set_window (NSString title)
		{
			// A null title throws before the message is sent.
			IntPtr intPtrtitle = title.GetNonNullHandle ("title");
			if (IsDirectBinding)
				Messaging.void_objc_msgSend_IntPtr (this.Handle, selSet_window_, intPtrtitle);
			else
				Messaging.void_objc_msgSendSuper_IntPtr (this.SuperHandle, selSet_window_, intPtrtitle);
		}
	}
}
