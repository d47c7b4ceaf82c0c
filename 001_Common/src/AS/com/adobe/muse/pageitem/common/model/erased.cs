/*
 * Wraps objects that live in the scripted host runtime so C# code can read their properties and
 * call their methods, and adds the native glue used at startup and while the app is idle. Each
 * wrapper holds an obj handle. It forwards a call by passing a private enum member and an argument
 * array to CallMethod or GetProperty, then casts or rewraps what comes back. Static helpers reach
 * class-level members through GetClass().obj. Native.Init must run before Idle, idleScheduler or
 * Args are used, because it installs the IdleSynchronizationContext whose queue Idle drains in
 * short slices. The P/Invoke helpers all use two calls: one asks the host executable for the size
 * it needs, and the second fills a buffer of that size.
 */
namespace AS.com.adobe.muse.pageitem.common.model
{
	/// <summary>
	/// Instance members forward to the wrapped obj and pass other wrappers as their .obj handles.
	/// getSupportedIBEMergeOperations is static and calls through the class object instead.
	/// </summary>
	public class PageItem : AS.com.adobe.muse.framework.objectModel.IPersist
	{
		/// <summary>
		/// GetClass and GetASClass both use the generic Wrapper lookups keyed on this C# type, so
		/// the class handle and the host class name always refer to PageItem.
		/// </summary>
		public static global::AS.Class<global::AS.com.adobe.muse.pageitem.common.model.PageItem> GetClass() { return global::AS.Wrapper.GetClass<global::AS.com.adobe.muse.pageitem.common.model.PageItem>(); }
		public static string GetASClass() { return global::AS.Wrapper.GetASClass<global::AS.com.adobe.muse.pageitem.common.model.PageItem>(); }
		public PageItem(global::Common.Actionscript.Atom toWrap) : base(toWrap) {}
		public PageItem(global::Common.Actionscript.Obj obj) : base(obj) {}
		/// <summary>
		/// Takes no arguments, so it passes an empty array rather than null.
		/// </summary>
		public bool SupportsHyperlink() { return (bool)obj.CallMethod(Method.supportsHyperlink, new object[0]); }
		/// <summary>
		/// rc is unwrapped to rc.obj, while attr and state go across unchanged. state defaults to
		/// null, so callers that want the default state can leave it out. A null rc throws
		/// NullReferenceException before any host call is made.
		/// </summary>
		public global::Common.Actionscript.Atom GetGraphicAttr(global::AS.com.adobe.muse.site.styles.GeneratedGraphicAttributes.Attr attr, global::AS.com.adobe.muse.pageitem.responsive.ResponsiveContext rc, string state = null) { return obj.CallMethod(Method.getGraphicAttr, new object[] { attr, rc.obj, state }); }
		/// <summary>
		/// Mirrors GetGraphicAttr with the argument order attr, value, rc.obj, state. value is
		/// handed over without conversion.
		/// </summary>
		public void SetGraphicAttr(global::AS.com.adobe.muse.site.styles.GeneratedGraphicAttributes.Attr attr, object value, global::AS.com.adobe.muse.pageitem.responsive.ResponsiveContext rc, string state = null) { obj.CallMethod(Method.setGraphicAttr, new object[] { attr, value, rc.obj, state }); }
		/// <summary>
		/// Wraps the host result in a new LocalizableString on every call. plural and usePartName
		/// are sent in that order.
		/// </summary>
		public global::AS.com.adobe.common.utils.LocalizableString GetItemLabel(bool plural, bool usePartName) { return new global::AS.com.adobe.common.utils.LocalizableString(obj.CallMethod(Method.getItemLabel, new object[] { plural, usePartName })); }
		/// <summary>
		/// Each read builds a new PagePageItem around the property value, so two reads give two
		/// distinct wrapper objects.
		/// </summary>
		public global::AS.com.adobe.muse.pageitem.page.PagePageItem parentPage {
			get { return new global::AS.com.adobe.muse.pageitem.page.PagePageItem(obj.GetProperty(Property.parentPage)); }
		}
		public global::AS.com.adobe.muse.site.model.SiteRendition parentSiteRendition {
			get { return new global::AS.com.adobe.muse.site.model.SiteRendition(obj.GetProperty(Property.parentSiteRendition)); }
		}
		/// <summary>
		/// The host is asked for the position per ResponsiveContext, so the same item can report
		/// different values for different rc arguments. The result is unboxed as double.
		/// </summary>
		public double GetX(global::AS.com.adobe.muse.pageitem.responsive.ResponsiveContext rc) { return (double)obj.CallMethod(Method.getX, new object[] { rc.obj }); }
		public double GetY(global::AS.com.adobe.muse.pageitem.responsive.ResponsiveContext rc) { return (double)obj.CallMethod(Method.getY, new object[] { rc.obj }); }
		/// <summary>
		/// Static, so it is invoked on the class object rather than an instance. The host array
		/// that comes back is converted to string[] by Array.ToArray&lt;string&gt;.
		/// </summary>
		public static string[] getSupportedIBEMergeOperations() { return new global::AS.Array(GetClass().obj.CallMethod(Method.getSupportedIBEMergeOperations, new object[0])).ToArray<string>(); }
		public string name {
			get { return (string)obj.GetProperty(Property.name); }
		}
		/// <summary>
		/// Each member is passed as the first argument of CallMethod to identify the host method
		/// that runs, so it must stay in step with the calls above.
		/// </summary>
		private enum Method
		{
			supportsHyperlink,
			getGraphicAttr,
			setGraphicAttr,
			getItemLabel,
			getSupportedIBEMergeOperations,
			getX,
			getY,
		}
		/// <summary>
		/// Keys handed to GetProperty for the read-only properties above. No property here has a
		/// setter.
		/// </summary>
		private enum Property
		{
			parentPage,
			parentSiteRendition,
			name,
		}
	}
	/// <summary>
	/// A stateless facade with no instances. Every method calls a class-level host function through
	/// GetClass().obj and passes the wrapped handles pi.obj and rc.obj, not the C# wrappers.
	/// </summary>
	public class PageItemUtils : global::AS.Wrapper
	{
		public static global::AS.Class<global::AS.com.adobe.muse.pageitem.common.model.PageItemUtils> GetClass() 
		{
			return global::AS.Wrapper.GetClass<global::AS.com.adobe.muse.pageitem.common.model.PageItemUtils>();
		}
		public static void setAltText(global::AS.com.adobe.muse.pageitem.common.model.PageItem pi, string altText) 
		{
			GetClass().obj.CallMethod(Method.setAltText, new object[] { pi.obj, altText });
		}
		/// <summary>
		/// The C# name setTitle sends the setCodeGenTitle member, so searching the host side for
		/// setTitle will not find this call.
		/// </summary>
		public static void setTitle(global::AS.com.adobe.muse.pageitem.common.model.PageItem pi, string title) 
		{
			GetClass().obj.CallMethod(Method.setCodeGenTitle, new object[] { pi.obj, title });
		}
		/// <summary>
		/// GetXOffset and GetYOffset differ only in the enum member they pass. Both unbox the
		/// result as double.
		/// </summary>
		public static double GetXOffset(global::AS.com.adobe.muse.pageitem.common.model.PageItem pi, global::AS.com.adobe.muse.pageitem.responsive.ResponsiveContext rc) 
		{
			return (double)GetClass().obj.CallMethod(Method.getXOffset, new object[] { pi.obj, rc.obj });
		}
		public static double GetYOffset(global::AS.com.adobe.muse.pageitem.common.model.PageItem pi, global::AS.com.adobe.muse.pageitem.responsive.ResponsiveContext rc) 
		{
			return (double)GetClass().obj.CallMethod(Method.getYOffset, new object[] { pi.obj, rc.obj });
		}
		private enum Method
		{
			setAltText,
			setCodeGenTitle,
			getXOffset,
			getYOffset,
		}
	}
}
namespace AS.com.adobe.muse.pageitem.common.graphics.library
{
	/// <summary>
	/// Declares no constructors of its own. It only provides the class handle and a file-name
	/// constant.
	/// </summary>
	public class GraphicLibrary : global::AS.Wrapper
	{
		public const string kBlankFilename = "blank.gif";
		public static global::AS.Class<global::AS.com.adobe.muse.pageitem.common.graphics.library.GraphicLibrary> GetClass() 
		{
			return global::AS.Wrapper.GetClass<global::AS.com.adobe.muse.pageitem.common.graphics.library.GraphicLibrary>();
		}
	}
}
namespace AS.com.adobe.muse.pageitem.data
{
	/// <summary>
	/// Follows the same pattern as PageItem, except that its method enum is named Methods rather
	/// than Method.
	/// </summary>
	public class ContentCollectionRecord : AS.com.adobe.muse.framework.objectModel.IPersist
	{
		public static string GetASClass() 
		{
			return global::AS.Wrapper.GetASClass<global::AS.com.adobe.muse.pageitem.data.ContentCollectionRecord>();
		}
		public static global::AS.Class<global::AS.com.adobe.muse.pageitem.data.ContentCollectionRecord> GetClass() 
		{
			return global::AS.Wrapper.GetClass<global::AS.com.adobe.muse.pageitem.data.ContentCollectionRecord>();
		}
		public ContentCollectionRecord(global::Common.Actionscript.Atom toWrap) : base(toWrap) {}
		public ContentCollectionRecord(global::Common.Actionscript.Obj obj) : base(obj) {}
		/// <summary>
		/// Each access wraps the property value in a new ContentCollection.
		/// </summary>
		public global::AS.com.adobe.muse.pageitem.data.ContentCollection contentCollection {
			get { return new global::AS.com.adobe.muse.pageitem.data.ContentCollection(obj.GetProperty(Property.contentCollection)); }
		}
		public static string[] getSupportedIBEMergeOperations() 
		{
			return new global::AS.Array(GetClass().obj.CallMethod(Methods.getSupportedIBEMergeOperations, new object[0])).ToArray<string>();
		}
		/// <summary>
		/// The record is the receiver and the field travels as dataField.obj, so a null dataField
		/// throws before the host is reached.
		/// </summary>
		public void dispatchRecordDataChangedEvent(global::AS.com.adobe.muse.pageitem.data.ContentCollectionField dataField) 
		{
			obj.CallMethod(Methods.dispatchRecordDataChangedEvent, new object[] { dataField.obj });
		}
		private enum Methods
		{
			getSupportedIBEMergeOperations,
			dispatchRecordDataChangedEvent,
		}
		private enum Property
		{
			contentCollection,
		}
	}
	/// <summary>
	/// kJsonVersionKey is a compile-time string constant. Its value is inlined into any assembly
	/// that reads it.
	/// </summary>
	public class ContentCollection : AS.com.adobe.muse.framework.objectModel.IPersist
	{
		public const string kJsonVersionKey = "generator";
		public static string GetASClass() { return global::AS.Wrapper.GetASClass<global::AS.com.adobe.muse.pageitem.data.ContentCollection>(); }
		public static global::AS.Class<global::AS.com.adobe.muse.pageitem.data.ContentCollection> GetClass() 
		{
			return global::AS.Wrapper.GetClass<global::AS.com.adobe.muse.pageitem.data.ContentCollection>();
		}
		public ContentCollection(global::Common.Actionscript.Atom toWrap) : base(toWrap) {}
		public ContentCollection(global::Common.Actionscript.Obj obj) : base(obj) {}
		public string label {
			get { return (string)obj.GetProperty(Property.label); }
		}
		private enum Property
		{
			label,
		}
	}
	/// <summary>
	/// Same shape as ContentCollection: the class lookups, two wrapping constructors and a
	/// read-only label.
	/// </summary>
	public class ContentCollectionField : AS.com.adobe.muse.framework.objectModel.IPersist
	{
		public static string GetASClass() 
		{
			return global::AS.Wrapper.GetASClass<global::AS.com.adobe.muse.pageitem.data.ContentCollectionField>();
		}
		public static global::AS.Class<global::AS.com.adobe.muse.pageitem.data.ContentCollectionField> GetClass() 
		{
			return global::AS.Wrapper.GetClass<global::AS.com.adobe.muse.pageitem.data.ContentCollectionField>();
		}
		public ContentCollectionField(global::Common.Actionscript.Atom toWrap) : base(toWrap) {}
		public ContentCollectionField(global::Common.Actionscript.Obj obj) : base(obj) {}
		public string label {
			get { return (string)obj.GetProperty(Property.label); }
		}
		private enum Property
		{
			label,
		}
	}
	/// <summary>
	/// Moves field data between a record and a text-flow object through class-level host functions.
	/// The text flow stays an opaque host Obj and is never wrapped in a C# type.
	/// </summary>
	public class ContentCollectionFacade : global::AS.Wrapper
	{
		public static global::AS.Class<global::AS.com.adobe.muse.pageitem.data.ContentCollectionFacade> GetClass() 
		{
			return global::AS.Wrapper.GetClass<global::AS.com.adobe.muse.pageitem.data.ContentCollectionFacade>();
		}
		/// <summary>
		/// The host result is cast to Obj and returned as is, so the caller receives the host's
		/// text-flow object directly.
		/// </summary>
		public static global::Common.Actionscript.Obj getFieldDataFromRecordAsTextFlow(global::AS.com.adobe.muse.pageitem.data.ContentCollectionRecord ccr, global::AS.com.adobe.muse.pageitem.data.ContentCollectionField ccf) 
		{
			return (global::Common.Actionscript.Obj)GetClass().obj.CallMethod(Method.getFieldDataFromRecordAsTextFlow, new object[] { ccr.obj, ccf.obj });
		}
		/// <summary>
		/// textFlow is forwarded as the Obj itself, while ccr and ccf are unwrapped to their .obj
		/// handles.
		/// </summary>
		public static void setFieldDataForRecordFromTextFlow(global::AS.com.adobe.muse.pageitem.data.ContentCollectionRecord ccr, global::AS.com.adobe.muse.pageitem.data.ContentCollectionField ccf, global::Common.Actionscript.Obj textFlow) 
		{
			GetClass().obj.CallMethod(Method.setFieldDataForRecordFromTextFlow, new object[] { ccr.obj, ccf.obj, textFlow });
		}
		/// <summary>
		/// The result is wrapped in an Array without converting its elements, so callers unwrap the
		/// page items themselves.
		/// </summary>
		public static global::AS.Array calculatePageItemsTaggedByField(global::AS.com.adobe.muse.pageitem.data.ContentCollectionField ccf) 
		{
			return new global::AS.Array(GetClass().obj.CallMethod(Method.calculatePageItemsTaggedByField, new object[] { ccf.obj }));
		}
		private enum Method
		{
			getFieldDataFromRecordAsTextFlow,
			setFieldDataForRecordFromTextFlow,
			calculatePageItemsTaggedByField,
		}
	}
}
namespace AS.com.adobe.pash.ape
{
	/// <summary>
	/// The constructors build obj with Obj.Wrap instead of chaining to a base constructor. The Obj
	/// overload rewraps toWrap.atom.
	/// </summary>
	public class Host : global::AS.Wrapper
	{
		public Host(global::Common.Actionscript.Atom toWrap){ obj = global::Common.Actionscript.Obj.Wrap(toWrap); }
		public Host(global::Common.Actionscript.Obj toWrap){ obj = global::Common.Actionscript.Obj.Wrap(toWrap.atom); }
		/// <summary>
		/// Each read creates a new APEKeychain around the keychain property.
		/// </summary>
		public global::AS.com.adobe.pash.ape.APEKeychain keychain {
			get { return new global::AS.com.adobe.pash.ape.APEKeychain(obj.GetProperty(Property.keychain)); }
		}
		public dynamic documentManager {
			get { return global::Common.Actionscript.Obj.Wrap(obj.GetProperty(Property.documentManager)); }
		}
		private enum Property
		{
			keychain,
			documentManager,
		}
	}
	public class APEKeychain : global::AS.Wrapper
	{
		public APEKeychain(global::Common.Actionscript.Atom toWrap) : base(toWrap) {}
		public APEKeychain(global::Common.Actionscript.Obj obj) : base(obj) {}
		/// <summary>
		/// Lets a derived class be built without a host handle and supply its own override of the
		/// virtual GetBCCredentials.
		/// </summary>
		protected APEKeychain() {}
		/// <summary>
		/// Returns two values across the boundary. A fresh host Object is passed with the key names
		/// "username" and "password", the host sets those keys on it, and each value is then read
		/// back and cast to string.
		/// </summary>
		public virtual void GetBCCredentials(out string username, out string password) 
		{
			global::Common.Actionscript.Obj result = global::Common.Actionscript.Obj.WrapClass("Object");
			obj.CallMethod(Method.getBCCredentials, new object[] { result, "username", "password" });
			username = (string)result.GetProperty("username");
			password = (string)result.GetProperty("password");
		}
		private enum Method
		{
			getBCCredentials,
		}
	}
}
namespace AS.com.adobe.pash.events
{
	/// <summary>
	/// Constructing it creates a host object with no arguments and caches that object's callback
	/// property atom once. The callback getter then returns the same atom every time.
	/// </summary>
	public class DotNetCallback : global::AS.Wrapper
	{
		public DotNetCallback() : base(new object[0]) { mCallbackAtom = obj.GetProperty(Property.callback); }
		public global::Common.Actionscript.Atom callback {
			get { return mCallbackAtom; }
		}
		/// <summary>
		/// Disposes the cached atom before the base disposal, so the handle taken in the
		/// constructor is released together with the wrapper.
		/// </summary>
		protected override void DoDispose() 
		{
			mCallbackAtom.Dispose();
			base.DoDispose();
		}
		private global::Common.Actionscript.Atom mCallbackAtom;
		public enum Property
		{
			callback,
		}
	}
}
namespace AS.com.adobe.serialization.json
{
	/// <summary>
	/// Both methods call class-level host functions. Encode sends obj.atom, and Decode casts the
	/// host result to Obj.
	/// </summary>
	public class JSON : global::AS.Wrapper
	{
		public static global::AS.Class<global::AS.com.adobe.serialization.json.JSON> GetClass() 
		{
			return global::AS.Wrapper.GetClass<global::AS.com.adobe.serialization.json.JSON>();
		}
		public static global::Common.Actionscript.Obj Decode(string jsonString) 
		{
			return (global::Common.Actionscript.Obj)GetClass().obj.CallMethod(Method.decode, new object[] { jsonString });
		}
		public static string Encode(global::Common.Actionscript.Obj obj) 
		{
			return (string)GetClass().obj.CallMethod(Method.encode, new object[] { obj.atom });
		}
		public enum Method
		{
			encode,
			decode,
		}
	}
}
namespace AS.flash.display
{
	public class BitmapData : global::AS.Wrapper
	{
		public static global::AS.Class<global::AS.flash.display.BitmapData> GetClass() 
		{
			return global::AS.Wrapper.GetClass<global::AS.flash.display.BitmapData>();
		}
		public BitmapData(global::Common.Actionscript.Obj o) : base(o) {}
		public BitmapData(global::Common.Actionscript.Atom a) : base(a) {}
	}
}
namespace AS.flash.utils
{
	/// <summary>
	/// The byte[] constructor turns data into an Atom with Atom.FromObject before wrapping it. The
	/// data getter casts that same atom back to byte[].
	/// </summary>
	public class ByteArray : global::AS.Wrapper
	{
		public ByteArray(byte[] data) : base(global::Common.Actionscript.Atom.FromObject(data)) {}
		public ByteArray(global::Common.Actionscript.Atom asByteArray) : base(asByteArray) {}
		public ByteArray(global::Common.Actionscript.Obj asByteArray) : base(asByteArray) {}
		/// <summary>
		/// Every property reads and writes through GetProperty and SetProperty. Setters convert the
		/// C# value to an Atom explicitly before sending it.
		/// </summary>
		public int bytesAvailable {
			get { return (int)obj.GetProperty(Property.bytesAvailable); }
		}
		public string endian {
			get {
				return (string)obj.GetProperty(Property.endian);
			}
			set {
				obj.SetProperty(Property.endian, (global::Common.Actionscript.Atom)value);
			}
		}
		public int length {
			get {
				return (int)obj.GetProperty(Property.length);
			}
			set {
				obj.SetProperty(Property.length, (global::Common.Actionscript.Atom)value);
			}
		}
		public int objectEncoding {
			get {
				return (int)obj.GetProperty(Property.objectEncoding);
			}
			set {
				obj.SetProperty(Property.objectEncoding, (global::Common.Actionscript.Atom)value);
			}
		}
		public int position {
			get {
				return (int)obj.GetProperty(Property.position);
			}
			set {
				obj.SetProperty(Property.position, (global::Common.Actionscript.Atom)value);
			}
		}
		/// <summary>
		/// Casts the wrapped atom itself, not a property of it, to byte[].
		/// </summary>
		public byte[] data {
			get { return (byte[])obj.atom; }
		}
		public enum Property
		{
			bytesAvailable,
			endian,
			length,
			objectEncoding,
			position,
		}
	}
}
namespace AS.flash.geom
{
	/// <summary>
	/// The constructor hands x, y, width and height to the host in that order. Every getter asks
	/// the host again and keeps no local copy.
	/// </summary>
	public class Rectangle : global::AS.Wrapper
	{
		public Rectangle(float x, float y, float width, float height) : base(new object[] { x, y, width, height }) {}
		public float x {
			get {
				return (float)(double)obj.GetProperty(Property.x);
			}
		}
		public float y {
			get {
				return (float)(double)obj.GetProperty(Property.y);
			}
		}
		public float width {
			get {
				return (float)(double)obj.GetProperty(Property.width);
			}
		}
		public float height {
			get {
				return (float)(double)obj.GetProperty(Property.height);
			}
		}
		public float left {
			get {
				return (float)(double)obj.GetProperty(Property.left);
			}
		}
		public float top {
			get {
				return (float)(double)obj.GetProperty(Property.top);
			}
		}
		public float right {
			get {
				return (float)(double)obj.GetProperty(Property.right);
			}
		}
		public float bottom {
			get {
				return (float)(double)obj.GetProperty(Property.bottom);
			}
		}
		/// <summary>
		/// Reads x, y, width and height, so one conversion makes four host property reads.
		/// </summary>
		public static implicit operator global::Common.Geometry.RectF32 (global::AS.flash.geom.Rectangle r) { return new global::Common.Geometry.RectF32(r.x, r.y, r.width, r.height); }
		/// <summary>
		/// Passes r.l, r.t, r.w and r.h as the constructor's x, y, width and height, which creates
		/// a new host rectangle.
		/// </summary>
		public static implicit operator global::AS.flash.geom.Rectangle (global::Common.Geometry.RectF32 r) { return new global::AS.flash.geom.Rectangle(r.l, r.t, r.w, r.h); }
		public enum Property
		{
			x,
			y,
			width,
			height,
			left,
			top,
			right,
			bottom,
		}
	}
}
namespace Common
{
	/// <summary>
	/// Init stores the assembly name in the static callback table and registers the table with the
	/// host executable. It always returns 0.
	/// </summary>
	public class CommonInit
	{
		public static int Init(string assemblyName) 
		{
			sCallbacks.assemblyName = assemblyName;
			// The unmanaged size of the struct, taken from Marshal.SizeOf, is sent along with the
			// table.
			int size = global::System.Runtime.InteropServices.Marshal.SizeOf(typeof(global::Common.CommonInit.CommonCallbacks));
			RegisterCallbacks(ref sCallbacks, size);
			return 0;
		}
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "RegisterCallbacks")]
		private static extern void RegisterCallbacks(ref global::Common.CommonInit.CommonCallbacks callbacks, int nEntries);
		/// <summary>
		/// Kept in a static field so the delegate in registerPlatformDataTypes stays referenced for
		/// the whole process. A delegate marshalled as a function pointer must not be collected
		/// while native code can still call it.
		/// </summary>
		private static global::Common.CommonInit.CommonCallbacks sCallbacks =  new global::Common.CommonInit.CommonCallbacks() {
			assemblyName = "", 
			registerPlatformDataTypes = global::Common.UI.DataTypes.RegisterTypes, 
		};
		/// <summary>
		/// C# structs use sequential layout by default, so the order of these fields is the order
		/// native code reads them in.
		/// </summary>
		public struct CommonCallbacks
		{
			/// <summary>
			/// Marshalled as a pointer to a UTF-16 string.
			/// </summary>
			[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)]
			public string assemblyName;
			public global::Common.CommonInit.RegisterPlatformDataTypesDelegate registerPlatformDataTypes;
		}
		/// <summary>
		/// Uses Cdecl to match the calling convention of the imported functions.
		/// </summary>
		[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public delegate void RegisterPlatformDataTypesDelegate();
	}
	/// <summary>
	/// Static gateway to the host executable for paths, platform, the path separator and the idle
	/// scheduler.
	/// </summary>
	public static class Native
	{
		public static void Init(string arg) 
		{
			// Records the calling thread's id as mainThreadID. The scheduler created below is
			// bound to the context installed on this same thread.
			mainThreadID = global::System.Threading.Thread.CurrentThread.ManagedThreadId;
			sSynchronizationContext = new global::Common.IdleSynchronizationContext();
			global::System.Threading.SynchronizationContext.SetSynchronizationContext(sSynchronizationContext);
			// FromCurrentSynchronizationContext captures the context set just above. Tasks
			// scheduled on idleScheduler are therefore Posted to the idle queue and run only when
			// Idle drains it. Reversing these two lines would capture whatever context was current
			// before.
			idleScheduler = global::System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext();
			// arg is the tab-separated command line that CommandlineContext parses.
			Args = new global::Common.CommandlineContext(arg);
		}
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseSysGetPath")]
		private static extern int GetPath(global::Common.Native.PathID pathID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] global::System.Text.StringBuilder pathBuffer, int bufferSize);
		/// <summary>
		/// The first call passes a null buffer and size 0, and its return value becomes the
		/// StringBuilder capacity. The second call fills a buffer of exactly that capacity.
		/// </summary>
		public static string GetPath(global::Common.Native.PathID pathID) 
		{
			global::System.Text.StringBuilder buffer = new global::System.Text.StringBuilder(GetPath(pathID, (global::System.Text.StringBuilder)null, 0));
			GetPath(pathID, buffer, buffer.Capacity);
			return buffer.ToString();
		}
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseSysGetFilePath")]
		private static extern int GetFilePath(global::Common.Native.PathID pathID, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string filename, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool mustExist, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] global::System.Text.StringBuilder pathBuffer, int bufferSize);
		/// <summary>
		/// The size query passes false for mustExist, and only the filling call passes the caller's
		/// mustExist.
		/// </summary>
		public static string GetPath(global::Common.Native.PathID pathID, string filename, bool mustExist) 
		{
			global::System.Text.StringBuilder buffer = new global::System.Text.StringBuilder(GetFilePath(pathID, filename, false, null, 0));
			GetFilePath(pathID, filename, mustExist, buffer, buffer.Capacity);
			return buffer.ToString();
		}
		public static global::System.Threading.Tasks.TaskScheduler idleScheduler {
			get;
			private set;
		}
		public static int mainThreadID {
			get;
			private set;
		}
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseSysGetPlatform")]
		private static extern global::Common.Native.Platform GetPlatform();
		/// <summary>
		/// Not cached, so each read calls into the executable.
		/// </summary>
		public static global::Common.Native.Platform platform {
			get { return GetPlatform(); }
		}
		/// <summary>
		/// Does nothing before Init, because sSynchronizationContext is still null. It also does
		/// nothing when the queue is empty.
		/// </summary>
		public static void Idle() 
		{
			if (sSynchronizationContext != null && sSynchronizationContext.HasQueuedTasks())
			{
				sSynchronizationContext.RunQueuedTasks();
			}
		}
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseSysGetPathSeperator")]
		private static extern int GetPathSeperator([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] global::System.Text.StringBuilder pathBuffer, int bufferSize);
		/// <summary>
		/// Uses the same two-call sizing as GetPath.
		/// </summary>
		public static string GetPathSeperator() 
		{
			global::System.Text.StringBuilder buffer = new global::System.Text.StringBuilder(GetPathSeperator((global::System.Text.StringBuilder)null, 0));
			GetPathSeperator(buffer, buffer.Capacity);
			return buffer.ToString();
		}
		public static global::Common.CommandlineContext Args {
			get;
			private set;
		}
		/// <summary>
		/// Stays null until Init runs, which is why Idle checks it.
		/// </summary>
		private static global::Common.IdleSynchronizationContext sSynchronizationContext;
		public const string kExeName = "Muse.exe";
		/// <summary>
		/// Sent to the native calls as its integer value, so reordering members changes which path
		/// is requested.
		/// </summary>
		public enum PathID
		{
			kAPECore,
			kSWF,
			kLinguistics,
			kResource,
			kLocalizedResource,
			kPref,
			kUserDoc,
			kSharedDoc,
			kTemp,
			kGlobalCommonFile,
			kAssemblies,
			kPathInTemplateContent,
		}
		/// <summary>
		/// Returned by the native call as an integer: 0 maps to kMac and 1 to kWindows.
		/// </summary>
		public enum Platform
		{
			kMac,
			kWindows,
		}
	}
}
namespace Common
{
	/// <summary>
	/// Post and Send only enqueue work. Nothing runs until RunQueuedTasks is called, and
	/// Native.Idle triggers that.
	/// </summary>
	internal class IdleSynchronizationContext : global::System.Threading.SynchronizationContext
	{
		/// <summary>
		/// Shared by the posting threads and the thread that drains it, so every access is under
		/// lock(mWorkQueue).
		/// </summary>
		private global::System.Collections.Generic.Queue<global::Common.SendOrPostCallbackItem> mWorkQueue = new global::System.Collections.Generic.Queue<global::Common.SendOrPostCallbackItem>();
		/// <summary>
		/// Blocks the caller until the item has run, then rethrows any exception it recorded. Send
		/// builds its item with false as the third argument, while Post uses true.
		/// </summary>
		public override void Send(global::System.Threading.SendOrPostCallback d, object state) 
		{
			global::Common.SendOrPostCallbackItem item = new global::Common.SendOrPostCallbackItem(d, state, false);
			lock (mWorkQueue)
			{
				mWorkQueue.Enqueue(item);
			}
			// The wait happens outside the lock so the draining thread can still dequeue this
			// item. Waiting while holding the lock would keep it from ever running.
			item.executionCompleteWaitHandle.WaitOne();
			if (item.executedWithException)
			{
				throw item.exception;
			}
		}
		public override void Post(global::System.Threading.SendOrPostCallback d, object state) 
		{
			lock (mWorkQueue)
			{
				mWorkQueue.Enqueue(new global::Common.SendOrPostCallbackItem(d, state, true));
			}
		}
		/// <summary>
		/// Returns the same instance, so every captured copy feeds the one shared queue.
		/// </summary>
		public override global::System.Threading.SynchronizationContext CreateCopy() 
		{
			return this;
		}
		public bool HasQueuedTasks() 
		{
			lock (mWorkQueue)
			{
				return mWorkQueue.Count > 0;
			}
		}
		/// <summary>
		/// Drains in FIFO order for about 200 ms. Elapsed time is checked after each item, so at
		/// least one item always runs, and one long item can push the slice past 200 ms. Example:
		/// with five 60 ms items, the clock reads 240 ms after the fourth, so one item is left for
		/// the next Idle call.
		/// </summary>
		public void RunQueuedTasks() 
		{
			global::Common.SendOrPostCallbackItem item;
			global::System.Diagnostics.Stopwatch stopwatch = new global::System.Diagnostics.Stopwatch();
			stopwatch.Start();
			do
			{
				item = null;
				lock (mWorkQueue)
				{
					if (mWorkQueue.Count > 0)
					{
						item = mWorkQueue.Dequeue();
					}
				}
				// Execute runs outside the lock, so a callback can Post more work without
				// blocking. Work posted during the drain may run in the same slice.
				if (item != null)
				{
					item.Execute();
				}
			} while (item != null && stopwatch.ElapsedMilliseconds < 200L);
		}
	}
	/// <summary>
	/// Unknown tokens are ignored. Options that take a value consume the token that follows them.
	/// </summary>
	public class CommandlineContext
	{
		public CommandlineContext(string cmd)
		{
			// Only tabs separate tokens, so a value may contain spaces. Example:
			// "--testing<TAB>-n<TAB>Alpha Tests<TAB>-t<TAB>smoke" gives Testing true, one NUnit
			// name "Alpha Tests" and one tag "smoke", and it turns RunAll off.
			string[] args = cmd.Split(new char[] { '\t' });
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i])
				{
					// Sets both the instance flag and the static one read by RunningAutomation.
					// Nothing resets the static flag, so it stays true once any instance has seen
					// --testing.
					case "--testing":
						mTesting = true;
						testing = true;
						break;
					case "-a":
					case "--aggregate":
						mAggregate = true;
						break;
					case "-n":
						// ++i steps past the value, so the value is never also matched as an
						// option.
						mNunitTests.Add(args[++i]);
						break;
					case "-c":
						mCatchTests.Add(args[++i]);
						break;
					case "-f":
						mAsTests.Add(args[++i]);
						break;
					case "-t":
					case "--tag":
						mTags.Add(args[++i]);
						break;
					case "-o":
					case "--output":
						// Environment variables are expanded before the path is validated below.
						mOutputPath = global::System.Environment.ExpandEnvironmentVariables(args[++i]);
						break;
					case "-r":
						// If TryParse fails, mReporter is set to its default, junit, the first
						// enum member. The match is case-sensitive, so "Human" falls back to
						// junit.
						global::System.Enum.TryParse<global::Common.CommandlineContext.ReporterType>(args[++i], out mReporter);
						break;
					case "--quitmuse":
						mQuit = true;
						break;
				}
			}
			// With aggregate on, the output must be a file path whose directory already exists.
			// Without it, the output must be an existing directory. An invalid value is reported
			// through Trace and reset to empty.
			if (!string.IsNullOrWhiteSpace(mOutputPath))
			{
				if (mAggregate)
				{
					// Example: with -a, "C:\out\results.xml" passes when C:\out exists, but
					// "C:\out" is rejected because it is a directory. A bare "results.xml" has an
					// empty directory part, so Directory.Exists returns false and it is rejected
					// too.
					if (global::System.IO.Directory.Exists(mOutputPath) || !global::System.IO.Directory.Exists(global::System.IO.Path.GetDirectoryName(mOutputPath)))
					{
						global::System.Diagnostics.Trace.WriteLine("When aggregate results is defined, the path to the file must be valid and you cannot specify only the directory.");
						mOutputPath = "";
					}
				}
				else
				{
					if (global::System.IO.File.Exists(mOutputPath) || !global::System.IO.Directory.Exists(mOutputPath))
					{
						global::System.Diagnostics.Trace.WriteLine("When aggregate results is not defined, you must specify a directory since multiple files will be written out.");
						mOutputPath = "";
					}
				}
			}
			// Any explicit test name or tag turns RunAll off. --testing, -a, -o, -r or --quitmuse
			// on their own leave it on.
			if (mAsTests.Count > 0 || mCatchTests.Count > 0 || mNunitTests.Count > 0 || mTags.Count > 0)
			{
				mRunAll = false;
			}
		}
		private bool mTesting;
		/// <summary>
		/// Static so RunningAutomation can answer without a CommandlineContext instance.
		/// </summary>
		private static bool testing;
		public static bool RunningAutomation() 
		{
			return testing;
		}
		public bool Testing {
			get { return mTesting; }
		}
		private bool mAggregate;
		public bool Aggregate {
			get { return mAggregate; }
		}
		private bool mQuit;
		public bool Quit {
			get { return mQuit; }
		}
		/// <summary>
		/// Starts true and is only ever cleared by the check at the end of the constructor.
		/// </summary>
		private bool mRunAll = true;
		public bool RunAll {
			get { return mRunAll; }
		}
		private string mOutputPath = "";
		public string OutputPath {
			get { return mOutputPath; }
		}
		private global::System.Collections.Generic.List<string> mCatchTests = new global::System.Collections.Generic.List<string>();
		public global::System.Collections.Generic.IEnumerable<string> CatchTests {
			get { return mCatchTests; }
		}
		private global::System.Collections.Generic.List<string> mNunitTests = new global::System.Collections.Generic.List<string>();
		public global::System.Collections.Generic.IEnumerable<string> NunitTests {
			get { return mNunitTests; }
		}
		private global::System.Collections.Generic.List<string> mAsTests = new global::System.Collections.Generic.List<string>();
		public global::System.Collections.Generic.IEnumerable<string> ASTests {
			get { return mAsTests; }
		}
		private global::System.Collections.Generic.List<string> mTags = new global::System.Collections.Generic.List<string>();
		public global::System.Collections.Generic.IEnumerable<string> Tags {
			get { return mTags; }
		}
		/// <summary>
		/// Holds junit when -r is absent or its value does not parse.
		/// </summary>
		private global::Common.CommandlineContext.ReporterType mReporter;
		public global::Common.CommandlineContext.ReporterType Reporter {
			get { return mReporter; }
		}
		public enum ReporterType
		{
			junit,
			xml,
			human,
		}
		/// <summary>
		/// Delegate signature for handing RunningAutomation to native code. Its bool return is
		/// marshalled as a single byte (U1).
		/// </summary>
		[System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public delegate bool runningAutomationDelegate();
	}
	public static class LocStrings
	{
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseStringGetTranslatedString")]
		private static extern int MuseStringGetTranslatedString(int id, global::System.IntPtr buffer, int bufferSize);
		/// <summary>
		/// Extension on StrIDS. A first call with IntPtr.Zero and size 0 returns the byte count. An
		/// unmanaged buffer of that size is filled, copied into a managed array, freed, and decoded
		/// as UTF-8.
		/// </summary>
		public static string Get(this global::Common.StrIDS id) 
		{
			int size = MuseStringGetTranslatedString((int)id, global::System.IntPtr.Zero, 0);
			global::System.IntPtr buffer = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
			byte[] bytes = new byte[size];
			MuseStringGetTranslatedString((int)id, buffer, size);
			global::System.Runtime.InteropServices.Marshal.Copy(buffer, bytes, 0, size);
			global::System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
			return global::System.Text.Encoding.UTF8.GetString(bytes);
		}
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseStringAddSubstitution", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
		private static extern void MuseStringAddSubstitution([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPStr)] string key, global::System.IntPtr utf8Substitution);
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseStringClearSubstitutions")]
		private static extern void MuseStringClearSubstitutions();
		/// <summary>
		/// Clears the native substitution set, registers each key and value, then calls the
		/// single-argument Get so the lookup uses exactly this call's substitutions. With no
		/// substitutions passed, it behaves like the plain Get after a clear.
		/// </summary>
		public static string Get(this global::Common.StrIDS id, params global::Common.LocStrings.Substitution[] substitutions) 
		{
			MuseStringClearSubstitutions();
			foreach (global::Common.LocStrings.Substitution substitution in substitutions)
			{
				string value = substitution.Value;
				// Allocates one byte more than the UTF-8 length and leaves it zero, so the value
				// reaches native code NUL-terminated. Example: "é" is 2 UTF-8 bytes, so the buffer
				// is 3 bytes.
				byte[] bytes = new byte[global::System.Text.Encoding.UTF8.GetByteCount(value) + 1];
				global::System.Text.Encoding.UTF8.GetBytes(value, 0, value.Length, bytes, 0);
				global::System.IntPtr buffer = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(bytes.Length);
				global::System.Runtime.InteropServices.Marshal.Copy(bytes, 0, buffer, bytes.Length);
				MuseStringAddSubstitution(substitution.Key, buffer);
				// The buffer is freed right after the add-substitution call, so native code has to
				// copy the value during that call.
				global::System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
			}
			return Get(id);
		}
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseGetLocale")]
		private static extern int MuseGetLocale(global::System.IntPtr buffer, int bufferSize);
		/// <summary>
		/// Uses the same sizing, copy and UTF-8 decoding steps as the single-argument Get.
		/// </summary>
		public static string GetLocale() 
		{
			int size = MuseGetLocale(global::System.IntPtr.Zero, 0);
			global::System.IntPtr buffer = global::System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
			byte[] bytes = new byte[size];
			MuseGetLocale(buffer, size);
			global::System.Runtime.InteropServices.Marshal.Copy(buffer, bytes, 0, size);
			global::System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer);
			return global::System.Text.Encoding.UTF8.GetString(bytes);
		}
		[System.Runtime.InteropServices.DllImport("Muse.exe", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "MuseStringGetUnitString")]
		private static extern int MuseStringGetUnitString(double value, int decimalPlaces, global::Common.LocStrings.NumberEditUnit unit, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPWStr)] global::System.Text.StringBuilder buffer, int bufferSize);
		/// <summary>
		/// Both calls get the same value, decimalPlaces and units, so the size from the first call
		/// matches the string the second call writes.
		/// </summary>
		public static string GetUnitString(double value, int decimalPlaces, global::Common.LocStrings.NumberEditUnit units) 
		{
			global::System.Text.StringBuilder buffer = new global::System.Text.StringBuilder(MuseStringGetUnitString(value, decimalPlaces, units, null, 0));
			MuseStringGetUnitString(value, decimalPlaces, units, buffer, buffer.Capacity);
			return buffer.ToString();
		}
		public class Substitution
		{
			public Substitution(string key, string value) { mKey = key; mValue = value; }
			/// <summary>
			/// The StrIDS overload resolves the value right away through the single-argument Get,
			/// with no substitutions.
			/// </summary>
			public Substitution(string key, global::Common.StrIDS value) { mKey = key; mValue = global::Common.LocStrings.Get(value); }
			private string mKey;
			public string Key {
				get { return mKey; }
			}
			private string mValue;
			public string Value {
				get { return mValue; }
			}
		}
		/// <summary>
		/// Passed to the native unit-string call as its integer value, so inserting or reordering
		/// members shifts the values native code receives.
		/// </summary>
		public enum NumberEditUnit
		{
			NoUnit,
			Point,
			Inch,
			MM,
			CM,
			Pica,
			Percent,
			Degree,
			Q,
			Base16,
			Pixel,
			Ha,
			Time,
		}
	}
}
