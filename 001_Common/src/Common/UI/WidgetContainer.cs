using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

using Common.Geometry;
using Common.Utils;

namespace Common.UI
{
	public abstract class WidgetContainer : Widget
	{
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		private delegate bool GetDoesChildLayoutCallbackDelegate(IntPtr nativeObj);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SetDoesChildLayoutCallbackDelegate(IntPtr nativeObj, [MarshalAs(UnmanagedType.U1)] bool doLayout);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void AddChildCallbackDelegate(IntPtr nativeObj, IntPtr childNativeObj);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void InsertChildBeforeCallbackDelegate(IntPtr nativeObj, IntPtr childNativeObj, IntPtr relativeNativeObj);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void InsertChildAfterCallbackDelegate(IntPtr nativeObj, IntPtr childNativeObj, IntPtr relativeNativeObj);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void RemoveChildCallbackDelegate(IntPtr nativeObj, IntPtr childNativeObj);

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate Int64 GetChildFromIDCallbackDelegate(IntPtr nativeObj,
													 [MarshalAs(UnmanagedType.LPWStr)] string managedTypeName,
													 [MarshalAs(UnmanagedType.LPWStr)] string widgetID);

		private static SetDoesChildLayoutCallbackDelegate setDoesChildLayoutCallback;
		public bool autoLayout
		{
			get { return getDoesChildLayoutCallback(nativeObjPtr); }
			set
			{
				setDoesChildLayoutCallback(nativeObjPtr, value);
				if (value && layout != null)
				{
					layout = null;
				}
			}
		}

		private static GetDoesChildLayoutCallbackDelegate getDoesChildLayoutCallback;
		
		private static AddChildCallbackDelegate addChildCallback;
		private static InsertChildBeforeCallbackDelegate insertChildBeforeCallback;
		private static InsertChildAfterCallbackDelegate insertChildAfterCallback;
		private static RemoveChildCallbackDelegate removeChildCallback;
		private static GetChildFromIDCallbackDelegate getChildFromIDCallback;

		private ILayout mLayout;
		public ILayout layout
		{
			get
			{
				return mLayout;
			}
			set
			{
				bool layoutWasNull = mLayout != null;
				mLayout = value;

				if (autoLayout && value != null)
				{
					autoLayout = false;
				}

				if (layoutWasNull && mLayout == null)
				{
					mChildWidgets.ForEach(widget => widget.sizeChanged -= HandleChildSizeChanged);
				}
				else if (!layoutWasNull && mLayout != null)
				{
					mChildWidgets.ForEach(widget => widget.sizeChanged += HandleChildSizeChanged);
				}
			}
		}

		protected virtual IBoundedObject[] layoutOrder { get { return mChildWidgets.ToArray(); } }

		protected virtual void LayoutChildren()
		{
			if (layout is BoundedLayout)
			{
				BoundedLayout layout = (BoundedLayout)this.layout;
				layout.width = this.bounds.width - layout.origin.x;
				layout.height = this.bounds.height - layout.origin.y;
			}
			
			if (layout != null)
			{
				layout.LayoutWidgets(layoutOrder);
			}
		}

		protected List<Widget> mChildWidgets = new List<Widget>();
		private WidgetCache mCachedWrappers = new WidgetCache();

		public WidgetContainer()
		{
			sizeChanged += (sender) => LayoutChildren();
		}

		public WidgetContainer(IntPtr nativeObj)
			: base(nativeObj)
		{
			sizeChanged += (sender) => LayoutChildren();
		}

		/// <summary>
		/// Returns the child of the specified type with the specified ID.
		/// If the child cannot be found in the cache, a new object is created by
		/// querying the native peer to find out whether the container has a 
		/// UI peer with the specified ID.
		/// 
		/// The newly created object is added to the cache before it is returned.
		/// </summary>
		/// <typeparam name="T">Child type.</typeparam>
		/// <param name="id">UI peer ID of the child.</param>
		/// <returns>The wrapped child object.</returns>
		public T GetChild<T>(string id) where T : Widget
		{
			// Is it one of the children the container owns?
			T retObj = (T)(mChildWidgets.Find(widget => (widget is T) && (widget.id == id)));
			if (retObj == null)
			{
				// Is it in the cache?
				retObj = mCachedWrappers.Find<T>(id);
			}

			if (retObj == null)
			{
				// No -- query native peer.
				retObj = (T)ProxyManager.GetProxiedObject(getChildFromIDCallback(nativeObjPtr, typeof(T).FullName, id));
			
				if (retObj != null)
				{
					// Cache the newly created object for future retrieval.
					mCachedWrappers.Add(retObj);
				}
			}

			// If the child was not found, retObj will be null.
			return retObj;
		}

		/// <summary>
		/// Adds a child to the back of the container child stack.
		/// </summary>
		/// <param name="child">The child to add.</param>
		public void AddChild(Widget child)
		{
			mChildWidgets.Add(child);
			addChildCallback(nativeObjPtr, child.nativeWidget);

			HookChildListeners(child);
		}

		/// <summary>
		/// Inserts the specified child in the container child list before the specified child.
		/// </summary>
		/// <param name="child">The child to insert.</param>
		/// <param name="relative">The child before which to insert the child.</param>
		/// <exception cref="ArgumentOutOfRangeException">If 'relative' is not a child of the container.</exception>
		public void InsertChildBefore(Widget child, Widget relative)
		{
			mChildWidgets.Insert(mChildWidgets.IndexOf(relative), child);
			insertChildBeforeCallback(nativeObjPtr, child.nativeWidget, relative.nativeWidget);

			HookChildListeners(child);
		}

		/// <summary>
		/// Inserts the specified child in the container child list after the specified child.
		/// </summary>
		/// <param name="child">The child to insert.</param>
		/// <param name="relative">The child after which to insert the child.</param>
		/// <exception cref="ArgumentOutOfRangeException">If 'relative' is not a child of the container.</exception>
		public void InsertChildAfter(Widget child, Widget relative)
		{
			int relativeIndex = mChildWidgets.IndexOf(relative);
			if (relativeIndex < 0)
			{
				throw new ArgumentOutOfRangeException("relative");
			}
			mChildWidgets.Insert(relativeIndex + 1, child);
			insertChildAfterCallback(nativeObjPtr, child.nativeWidget, relative.nativeWidget);

			HookChildListeners(child);
		}

		/// <summary>
		/// Remove the specified child from the container child list, if it is present.
		/// </summary>
		/// <param name="child">The child to remove.</param>
		public void RemoveChild(Widget child)
		{
			mChildWidgets.Remove(child);
			removeChildCallback(nativeObjPtr, child.nativeWidget);

			UnhookChildListeners(child);
		}

		protected void HookChildListeners(Widget child)
		{
			if (layout != null)
			{
				child.sizeChanged += HandleChildSizeChanged;
				LayoutChildren();
			}
		}

		protected void UnhookChildListeners(Widget child)
		{
			if (layout != null)
			{
				child.sizeChanged -= HandleChildSizeChanged;
				LayoutChildren();
			}
		}

		protected override void DoDispose()
		{
			mChildWidgets.ForEach(widget => widget.Dispose());
			mChildWidgets.Clear();
			mCachedWrappers.Clear();

			base.DoDispose();
		}

		protected void HandleChildSizeChanged(Widget child)
		{
			LayoutChildren();
		}

		public interface ILayout
		{
			PointF32 CalculateSize(params IBoundedObject[] itemsToLayout);
			void LayoutWidgets(params IBoundedObject[] itemsToLayout);
		}

		public abstract class SimpleLayout : ILayout
		{
			public virtual PointF32 origin { get; set; }

			public abstract PointF32 CalculateSize(params IBoundedObject[] itemsToLayout);

			public abstract void LayoutWidgets(params IBoundedObject[] itemsToLayout);
		}

		public abstract class BoundedLayout : SimpleLayout, IBoundedObject
		{
			public virtual void UpdateDimensions(params IBoundedObject[] itemsToLayout)
			{
				PointF32 size = CalculateSize(itemsToLayout);
				width = size.x;
				height = size.y;
			}

			public virtual RectF32 bounds
			{
				get
				{
					return new RectF32(origin, origin.Offset(width, height));
				}
				set
				{
					origin = value.topLeft;
					width = value.width;
					height = value.height;
				}
			}

			public float width { get; set; }
			public float height { get; set; }

			public float desiredWidth { get { return width; } }
			public float desiredHeight { get { return height; } }
		}

		public class RowLayout : SimpleLayout
		{
			public int padding { get; set;}

			public override PointF32 CalculateSize(params IBoundedObject[] itemsToLayout)
			{
				float width = 0;
				float height = 0;
				
				foreach (IBoundedObject item in itemsToLayout)
				{
					width += item.desiredWidth + padding;
					height = Math.Max(height, item.desiredHeight);
				}

				return new PointF32(width, height);
			}

			public void LayoutWidgets(float widthLimit, float heightLimit, params IBoundedObject[] itemsToLayout)
			{
				float x = origin.x;
				float y = origin.y;
				foreach (IBoundedObject item in itemsToLayout)
				{
					if (x + item.desiredWidth <= widthLimit + origin.x)
					{
						item.bounds = new RectF32(x, y, item.desiredWidth, (float)Math.Min(heightLimit, item.desiredHeight));
						x += (float)Math.Ceiling(item.desiredWidth) + padding;
					}
					else
					{
						break;
					}
				}
			}

			public override void LayoutWidgets(params IBoundedObject[] itemsToLayout)
			{
				LayoutWidgets(float.MaxValue, float.MaxValue, itemsToLayout);
			}
		}

		public class ColumnLayout : SimpleLayout
		{
			public int padding { get; set; }

			public override PointF32 CalculateSize(params IBoundedObject[] itemsToLayout)
			{
				float width = 0;
				float height = 0;
				
				foreach (IBoundedObject item in itemsToLayout)
				{
					width = Math.Max(width, item.desiredWidth);
					height += item.desiredHeight + padding;
				}

				return new PointF32(width, height);
			}

			public void LayoutWidgets(float widthLimit, float heightLimit, params IBoundedObject[] itemsToLayout)
			{
				float x = origin.x;
				float y = origin.y;
				foreach (IBoundedObject item in itemsToLayout)
				{
					if (y + item.desiredHeight <= heightLimit + origin.y)
					{
						item.bounds = new RectF32(x, y, (float)Math.Min(widthLimit, item.desiredWidth), item.desiredHeight);
						y += item.desiredHeight + padding;
					}
					else
					{
						break;
					}
				}
			}
			
			public override void LayoutWidgets(params IBoundedObject[] itemsToLayout)
			{
				LayoutWidgets(float.MaxValue, float.MaxValue, itemsToLayout);
			}
		}

		public class BoundedRowLayout : BoundedLayout
		{
			public override PointF32 origin { get { return mLayout.origin; } set { mLayout.origin = value; } }

			public override PointF32 CalculateSize(params IBoundedObject[] itemsToLayout)
			{
				return mLayout.CalculateSize(itemsToLayout);
			}

			public override void LayoutWidgets(params IBoundedObject[] itemsToLayout)
			{
				mLayout.LayoutWidgets(width, height, itemsToLayout);
			}

			private RowLayout mLayout = new RowLayout();

			public int padding { get { return mLayout.padding; } set { mLayout.padding = value; } }
		}

		public class BoundedColumnLayout : BoundedLayout
		{
			public override PointF32 origin { get { return mLayout.origin; } set { mLayout.origin = value; } }

			public override PointF32 CalculateSize(params IBoundedObject[] itemsToLayout)
			{
				return mLayout.CalculateSize(itemsToLayout);
			}

			public override void LayoutWidgets(params IBoundedObject[] itemsToLayout)
			{
				mLayout.LayoutWidgets(width, height, itemsToLayout);
			}
			
			private ColumnLayout mLayout = new ColumnLayout();

			public int padding { get { return mLayout.padding; } set { mLayout.padding = value; } }
		}

		/// <summary>
		/// This is designed to be an internal helper class. There's really no reason to
		/// use this elsewhere.
		/// </summary>
		public class WidgetCache
		{
			private List<Widget> mWidgets = new List<Widget>();

			#region Function Definitions

			public void Add(Widget obj)
			{
				if (obj != null)
				{
					mWidgets.Add(obj);
				}
			}

			public T Find<T>(string id) where T : Widget
			{
				return (T)mWidgets.Find(widget => (widget is T) && (widget.id == id));
			}

			public void Clear()
			{
				// Currently cached objects need to be disposed if they've been removed from the UI peer
				mWidgets.ForEach(widget => widget.Dispose());
				mWidgets.Clear();
			}

			#endregion /Function Definitions
		}
	}
}
