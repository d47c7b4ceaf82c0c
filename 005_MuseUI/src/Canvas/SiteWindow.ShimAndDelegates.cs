/*
 * Lets ActionScript-side scripting reach a SiteWindow through static methods keyed by a GUID
 * string. Each call parses the string, finds the nested Shim in ShimStore and reads or changes the
 * wrapped window's thumbnail size, thumbnail display, vertical layout or thumbnail generation.
 * Release takes the shim out of the store by the same GUID. The rest of the class declares
 * delegate signatures for native callbacks and per-object calls keyed by a long ID, plus enums
 * naming listened events and watched properties.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.InteropServices;
using Common.Actionscript;
using Common.Drawbot;
using Common.UI;
using AS.com.adobe.muse.site.model;
using BCAPI;
using Binder = Microsoft.CSharp.RuntimeBinder.Binder;
using Direction = System.ComponentModel.ListSortDirection;
namespace MuseUI.Canvas
{
	public partial class SiteWindow : DocumentWindow
	{
		#region Shim
		
		public partial class Shim : Common.Actionscript.Shim
		{
			#region Auto Generated Methods - DO NOT MODIFY
			/// <summary>
			/// GetWindow(Obj) and Release(Obj) pass guid to GetProperty to read the shim GUID
			/// stored on an ActionScript window object.
			/// </summary>
			private enum Property
			{
				guid,
			}
			
			private enum Method
			{
			    call,
			    dispatchEvent,
			    hasEventListener,
			}
			
			/// <summary>
			/// Set only by the constructor, so a shim stays bound to one window.
			/// </summary>
			public SiteWindow wrappedInstance {get; private set;}
			
			public Shim (SiteWindow window)
			{
				wrappedInstance = window;
			}
			
			#endregion
			#region MuseScripting Shim Methods
			
			/// <summary>
			/// Calls GetWindow twice, so the GUID is parsed and looked up twice. The rendition is
			/// matched by the window's site and the string form of siteRenditionDevice.
			/// </summary>
			public static Obj GetAssociatedSiteRendition(string guidString)
			{
				return SiteRendition.FindByDeviceAndScreenWidth(GetWindow(guidString).mSite.asSite, GetWindow(guidString).siteRenditionDevice.ToString());
			}
			
			public static int GetThumbnailSize(string guidString)
			{
				return GetWindow(guidString).thumbnailSize;
			}
			
			public static void SetThumbnailSize(string guidString, int size)
			{
				GetWindow(guidString).thumbnailSize = size;
			}
			
			public static bool GetEnableThumbnails(string guidString)
			{
				return GetWindow(guidString).showThumbnails;
			}
			
			public static void SetEnableThumbnails(string guidString, bool enable)
			{
				GetWindow(guidString).showThumbnails = enable;
			}
			
			public static bool GetVertical(string guidString)
			{
				return GetWindow(guidString).vertical;
			}
			
			public static void SetVertical(string guidString, bool vertical)
			{
				GetWindow(guidString).vertical = vertical;
			}
			
			public static void ForceThumbnailGeneration(string guidString, bool force)
			{
				GetWindow(guidString).ForceThumbnailGeneration(force);
			}
			
			/// <summary>
			/// Cancels through SiteMapNode with the window's site, not through the window itself.
			/// </summary>
			public static void CancelThumbnailGeneration(string guidString)
			{
				SiteMapNode.CancelThumbnailGeneration(GetWindow(guidString).mSite);
			}
			
			#endregion
			
			#region Shim Helper Methods
			
			/// <summary>
			/// Guid.Parse throws FormatException on a malformed string. If the stored object is not
			/// this Shim type, `as` yields null, and GetWindow then throws NullReferenceException
			/// when reading wrappedInstance.
			/// </summary>
			public static Shim GetShim(string shimGUID)
			{
				return ShimStore.Get(Guid.Parse(shimGUID)) as Shim;
			}
			
			public static SiteWindow GetWindow(string shimGUID)
			{
				return GetShim(shimGUID).wrappedInstance;
			}
			
			/// <summary>
			/// The cast throws InvalidCastException if the guid property holds a non-string. A null
			/// value passes the cast, and Guid.Parse then throws ArgumentNullException.
			/// </summary>
			public static SiteWindow GetWindow(Obj actionScriptWindow)
			{
				return GetWindow((string)actionScriptWindow.GetProperty(Property.guid));
			}
			
			/// <summary>
			/// The GUID string goes to RemoveShim unparsed, unlike GetShim, which parses it first.
			/// </summary>
			public static void Release(string shimGUID)
			{
				ShimStore.RemoveShim(shimGUID);
			}
			
			public static void Release(Obj actionScriptWindow)
			{
				Release((string)actionScriptWindow.GetProperty(Property.guid));
			}

			#endregion
		}
		#endregion
		
		#region Tinderbox Message Handlers

		/// <summary>
		/// Description attributes hold the event names as strings. propertyChange has none.
		/// </summary>
		protected enum EventListener
		{
			propertyChange,
			[Description("MuseSite.deleteSiteRendition")]
			museSiteDeleteSiteRendition,
			[Description("MuseSite.siteClosed")]
			documentClosed,
			[Description("DataBaseEvent::CLOSE_COMPLETE")]
			closeComplete,
			[Description("DataBaseEvent::SAVE_AS_COMPLETE")]
			saveAsComplete
		}
		
		#endregion END #region Tinderbox Message Handlers
		#region delegates
		
		/// <summary>
		/// Cdecl matches native callers that pass a native object pointer and a site atom.
		/// </summary>
		[UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
		protected delegate void DidSetSiteCallbackDelegate(IntPtr nativeObj, IntPtr siteAtom);
		
		[UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
		protected delegate void WillSetSiteCallbackDelegate(IntPtr nativeObj, IntPtr siteAtom);
		
		private delegate void SetShowMasterBadgesDelegate(long objID, bool show);
		
		private delegate bool IsShowingMasterBadgesDelegate(long objID);
		
		private delegate void SetShowThumbnailsDelegate(long objID, bool show);
		
		private delegate bool IsShowingThumbnailsDelegate(long objID);
		
		private delegate void PreviewThumbnailSizeDelegate(long objID, int size);
		
		private delegate void SetThumbnailSizeDelegate(long objID, int size);
		
		private delegate int GetThumbnailSizeDelegate(long objID);
		
		/// <summary>
		/// U1 marshals the returned bool as a single byte instead of the default four-byte form.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private delegate bool IsGeneratingThumbnailsDelegate(long objID);
		
		/// <summary>
		/// The vertical flag is likewise marshalled as one byte.
		/// </summary>
		private delegate void SetVerticalDelegate(long objID, [MarshalAs(UnmanagedType.U1)] bool vertical);
		
		[return: MarshalAs(UnmanagedType.U1)]
		private delegate bool IsVerticalDelegate(long objID);
		
		[UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
		private delegate void SetShimCanvasCallbackDelegate(IntPtr nativeObj, IntPtr canvasAtom);
		
		private delegate void SetSiteRenditionDelegate(long objID, int renditionType);
		
		/// <summary>
		/// Event callbacks take the event as a plain object, so any typed access needs a cast or
		/// dynamic binding.
		/// </summary>
		private delegate void DataBaseEventCallbackDelegate(object dataBaseEvent);
		
		private delegate void PropertyChangedCallbackDelegate(object propertyChangedEvent);
		
		private delegate void SiteClosedCallbackDelegate(object documentListEvent);
		
		private delegate void SiteRenditionDeletedCallbackDelegate(object museSiteEvent);
		
		private delegate void CreateNewPageDelegate(long objID);
		private delegate void CreateNewMasterPageDelegate(long objID);
		
		/// <summary>
		/// saveNeeded is listed alongside the four plan-view display settings.
		/// </summary>
		protected enum WatchedProperty
		{
			planViewThumbSize,
			planViewThumbnailEnabled,
			planViewMasterBadgeEnabled,
			planViewVertical,
			saveNeeded
		}
		
		#endregion
	}
}
