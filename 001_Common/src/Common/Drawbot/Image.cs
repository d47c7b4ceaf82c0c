/*
 * A display object that draws an image through one of four native-backed backends kept in mImage.
 * ImageFile holds JPEG or PNG bytes recognised by their header. ImageData holds a raw pixel
 * buffer. ImageBlitter is driven by a managed PixelProvider type, and OffscreenImage is rendered
 * by a managed Drawbot type. Size, pixel reads and the two quality policies forward to the
 * backend. DoDraw hands the backend a rectangle of width by height at the origin, plus the global
 * position of the local origin. Disposing the image disposes the backend.
 */
using System;
using Common.Geometry;
using Common.Utils;
using System.Runtime.InteropServices;
using System.IO;
using System.Linq;
using ObjectID = System.Int64;

namespace Common.Drawbot
{
	public class Image : DisplayObject
	{
		public enum AntiAliasPolicy : int
		{
			kNone,
			kMed,
			kHigh
		}

		public enum InterpolationPolicy : int
		{
			kNone,
			kMed,
			kHigh
		}

		public enum FileType : int
		{
			kJPEG,
			kPNG,

			kNONE		= -1
		}

		/// <summary>
		/// Width and height are not assigned on this path and stay 0 until set directly or through
		/// bounds.
		/// </summary>
		public static Image Create<T> () where T : PixelProvider
		{
			return new Image (typeof(T));
		}

		/// <summary>
		/// In the object initializer the drawbot type is sent to native code before the bounds,
		/// because initializer assignments run in order.
		/// </summary>
		public static Image CreateOffscreen<T> (RectF32 imageBounds) where T : Drawbot
		{
			return new Image (new OffscreenImage () { drawbotType = typeof(T), bounds = imageBounds });
		}

		/// <summary>
		/// File.ReadAllBytes throws if the path cannot be read. Content that is neither JPEG nor
		/// PNG leaves mImage null, with width and height at 0.
		/// </summary>
		public Image (string path) {
			InitImageFile (File.ReadAllBytes (path));

			width = mImage != null ? mImage.width : 0;
			height = mImage != null ? mImage.height : 0;
		}

		public Image (byte[] data) {
			InitImageFile (data);

			width = mImage != null ? mImage.width : 0;
			height = mImage != null ? mImage.height : 0;
		}

		/// <summary>
		/// ImageData dereferences data for its length, so a null array throws there.
		/// </summary>
		public Image (int width, int height, PixelLayout pixelLayout, byte[] data) {
			mImage = new ImageData (width, height, pixelLayout, data);

			this.width = mImage.width;
			this.height = mImage.height;
		}

		/// <summary>
		/// Picks the backend by leading bytes. For example, data starting with the three JPEG bytes
		/// and longer than three bytes becomes kJPEG. Because the length test is strict, data of
		/// exactly three or eight bytes is never recognised.
		/// </summary>
		private void InitImageFile (byte[] data)
		{
			FileType type = FileType.kNONE;

			if (data != null) {
				byte[] headJpeg = { 0xff, 0xd8, 0xff };
				byte[] headPng = { 0x89, 0x50, 0x4e, 0x47, 0xd, 0xa, 0x1a, 0xa };
				if (data.Length > headJpeg.Length && headJpeg.SequenceEqual (data.Take (headJpeg.Length)))
					type = FileType.kJPEG;
				else if (data.Length > headPng.Length && headPng.SequenceEqual (data.Take (headPng.Length)))
					type = FileType.kPNG;

				// With kNONE, mImage is left untouched, which is null when called from the
				// constructors.
				if (type != FileType.kNONE) {
					mImage = new ImageFile (type, data);
				}
			}
		}

		public bool hasImageData
		{
			get { return mImage != null; }
		}

		public float width { get; set; }
		public float height { get; set; }
		public UIMatrixF32 localToGlobalMatrix { get; set; }

		/// <summary>
		/// The position comes from the inherited x and y, and the size from this class's width and
		/// height.
		/// </summary>
		public RectF32 bounds
		{
			get { return new RectF32 (x, y, width, height); }
			set
			{
				// Setting bounds resets the transform to identity, discarding any scale or
				// rotation before placing the image. For example, l=10, t=20, w=100, h=50 gives
				// x=10, y=20, width=100 and height=50.
				transform = MatrixF32.Identity ();
				x = value.l;
				y = value.t;
				width = value.w;
				height = value.h;
			}
		}

		/// <summary>
		/// Returns 0 without calling native code when there is no backend. Otherwise the native
		/// result is returned as is.
		/// </summary>
		public int GetPixels (PixelLayout layout, byte[] pixels)
		{
			if (mImage == null) {
				return 0;
			}

			return mImage.GetPixels (layout, pixels);
		}

		public AntiAliasPolicy antiAliasPolicy
		{
			get { return mImage.antiAliasPolicy; }
			set { mImage.antiAliasPolicy = value; }
		}

		public InterpolationPolicy interpolationPolicy
		{
			get { return mImage.interpolationPolicy; }
			set { mImage.interpolationPolicy = value; }
		}

		/// <summary>
		/// Only the protected constructors used by the factories set localToGlobalMatrix; the
		/// public constructors do not assign it.
		/// </summary>
		protected Image (Type blitterType)
		{
			mImage = new ImageBlitter (blitterType);
			localToGlobalMatrix = UIMatrixF32.Identity ();
		}

		protected Image (ImageBase backingImage)
		{
			mImage = backingImage;
			localToGlobalMatrix = UIMatrixF32.Identity ();
		}

		/// <summary>
		/// The backend is disposed before the base class cleanup runs.
		/// </summary>
		override protected void DoDispose ()
		{
			if (mImage != null) {
				mImage.Dispose ();
			}

			base.DoDispose ();
		}

		/// <summary>
		/// The draw rectangle always starts at (0,0); placement is carried by the offset that
		/// localToGlobalMatrix gives for the local origin. Only ImageBlitter passes that offset on
		/// to native code.
		/// </summary>
		override protected void DoDraw (System.IntPtr drawbot)
		{
			if (mImage != null) {
				mImage.Draw (drawbot, new RectF32 (0, 0, width, height),
				             localToGlobalMatrix.Transform (new PointF32 (0, 0)));
			}
		}

		/// <summary>
		/// Holds the native accessors every backend shares; each subclass adds its own setup and
		/// draw delegate.
		/// </summary>
		protected abstract class ImageBase : NativeObjectProxy
		{
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate void SetAntiAliasPolicyCallbackDelegate (IntPtr nativeObj, AntiAliasPolicy policy);
			private static SetAntiAliasPolicyCallbackDelegate setAntiAliasPolicyCallback;

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate AntiAliasPolicy GetAntiAliasPolicyCallbackDelegate (IntPtr nativeObj);
			private static GetAntiAliasPolicyCallbackDelegate getAntiAliasPolicyCallback;

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate void SetInterpolationPolicyCallbackDelegate (IntPtr nativeObj, InterpolationPolicy policy);
			private static SetInterpolationPolicyCallbackDelegate setInterpolationPolicyCallback;

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate InterpolationPolicy GetInterpolationPolicyCallbackDelegate (IntPtr nativeObj);
			private static GetInterpolationPolicyCallbackDelegate getInterpolationPolicyCallback;

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate int GetWidthCallbackDelegate (IntPtr nativeObj);
			private static GetWidthCallbackDelegate getWidthCallback;

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate int GetHeightCallbackDelegate (IntPtr nativeObj);
			private static GetHeightCallbackDelegate getHeightCallback;

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate int GetPixelsCallbackDelegate (IntPtr nativeObj, PixelLayout pixelLayout,
			                                                [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] Byte[] pixelData,
			                                                Int32 numBytes);
			private static GetPixelsCallbackDelegate getPixelsCallback;

			public int width
			{
				get { return getWidthCallback (nativeObjPtr); }
			}

			public int height
			{
				get { return getHeightCallback (nativeObjPtr); }
			}

			public int GetPixels (PixelLayout layout, byte[] pixels)
			{
				// A null buffer is sent with a byte count of 0. Otherwise the array's full length
				// is the count.
				return getPixelsCallback (nativeObjPtr, layout, pixels, pixels != null ? pixels.Length : 0);
			}

			public AntiAliasPolicy antiAliasPolicy
			{
				get { return getAntiAliasPolicyCallback (nativeObjPtr); }
				set { setAntiAliasPolicyCallback (nativeObjPtr, value); }
			}

			public InterpolationPolicy interpolationPolicy
			{
				get { return getInterpolationPolicyCallback (nativeObjPtr); }
				set { setInterpolationPolicyCallback (nativeObjPtr, value); }
			}

			protected ImageBase () : base (null)
			{
			}

			public abstract void Draw(IntPtr	drawbot, RectF32 drawRect, PointF32 globalOffset);
		}

		private class ImageBlitter : ImageBase
		{
			/// <summary>
			/// The assembly's simple name and the type's full name are what identify the
			/// PixelProvider type to native code.
			/// </summary>
			public ImageBlitter (Type	imageBlitterType)
			{
				setImageTypeCallback (nativeObjPtr, imageBlitterType.Assembly.GetName ().Name,
				                      imageBlitterType.FullName);
			}

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate void SetImageTypeCallbackDelegate (IntPtr nativeObj, string assemblyName, string typeName);
			private static SetImageTypeCallbackDelegate setImageTypeCallback;

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate void DrawCallbackDelegate (IntPtr nativeObj, IntPtr drawbot, ref RectF32 drawRect, ref PointF32 globalOffset);
			private static DrawCallbackDelegate drawCallback;

			public override void Draw (IntPtr drawbot, RectF32 drawRect, PointF32 globalOffset)
			{
				drawCallback (nativeObjPtr, drawbot, ref drawRect, ref globalOffset);
			}

			protected override string nativeTypeName
			{
				get { return "DotNetImage";	}
			}
		}

		protected class OffscreenImage : ImageBase
		{
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate void SetDrawbotCallbackDelegate (IntPtr nativeObj, [MarshalAs(UnmanagedType.LPStr)] string assemblyName,
			                                             [MarshalAs(UnmanagedType.LPStr)] string drawbotTypeName);
			private static SetDrawbotCallbackDelegate setDrawbotCallback;

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate void SetBoundsCallbackDelegate (IntPtr nativeObj, ref RectF32 bounds);
			private static SetBoundsCallbackDelegate setBoundsCallback;

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate RectF32 GetBoundsCallbackDelegate (IntPtr nativeObj);
			private static GetBoundsCallbackDelegate getBoundsCallback;

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate void DrawCallbackDelegate (IntPtr nativeObject, IntPtr drawbot, ref RectF32 drawRect);
			private static DrawCallbackDelegate drawCallback;

			public virtual RectF32 bounds
			{
				get { return getBoundsCallback (nativeObjPtr); }
				set { setBoundsCallback (nativeObjPtr, ref value); }
			}

			/// <summary>
			/// The setter is write-only and sends the assembly name and type name as ANSI (LPStr)
			/// strings, unlike the UTF-16 strings Font uses.
			/// </summary>
			public Type drawbotType
			{
				set
				{
					setDrawbotCallback (nativeObjPtr, value.Assembly.GetName ().Name, value.FullName);
				}
			}
			/// <summary>
			/// The global offset is ignored; native code receives only the draw rectangle.
			/// </summary>
			public override void Draw (IntPtr drawbot, RectF32 drawRect, PointF32 globalOffset)
			{
				drawCallback (nativeObjPtr, drawbot, ref drawRect);
			}

			protected override string nativeTypeName
			{
				get { return "DotNetOffscreenImage";	}
			}
		}

		private class ImageData : ImageBase
		{
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate void SetImageDataCallbackDelegate (IntPtr nativeObj, Int32 width, Int32 height,
			                                               Int32 span, PixelLayout pixelLayout,
			                                               [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] Byte[] data,
			                                               Int32 numBytes);
			private static SetImageDataCallbackDelegate setImageDataCallback;

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate void DrawCallbackDelegate (IntPtr nativeObject, IntPtr drawbot, ref RectF32 drawRect);
			private static DrawCallbackDelegate drawCallback;

			public ImageData (Int32 width, Int32 height, PixelLayout pixelLayout, byte[] data) {
				// The row span is assumed to be 4 bytes per pixel, so width 100 gives 400 bytes
				// per row. The byte count is data.Length, taken independently of width and height.
				setImageDataCallback (nativeObjPtr, width, height, width * 4, pixelLayout, data, data.Length);
			}

			public override void Draw (IntPtr drawbot, RectF32 drawRect, PointF32 globalOffset)
			{
				drawCallback (nativeObjPtr, drawbot, ref drawRect);
			}

			protected override string nativeTypeName
			{
				get { return "DotNetImageData"; }
			}
		}

		private class ImageFile : ImageBase
		{
			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate void SetImageDataCallbackDelegate (IntPtr nativeObj, int imageType,
			                                               [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)] Byte[] data,
			                                               Int32 numBytes);
			private static SetImageDataCallbackDelegate setImageDataCallback;

			[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
			private delegate void DrawCallbackDelegate (IntPtr nativeObject, IntPtr drawbot, ref RectF32 drawRect);
			private static DrawCallbackDelegate drawCallback;

			public ImageFile (FileType type, byte[] data) {
				// The file type goes over as its enum value, 0 for kJPEG and 1 for kPNG.
				setImageDataCallback (nativeObjPtr, (int)type, data, data.Length);
			}

			public override void Draw (IntPtr drawbot, RectF32 drawRect, PointF32 globalOffset)
			{
				drawCallback (nativeObjPtr, drawbot, ref drawRect);
			}

			protected override string nativeTypeName
			{
				get { return "DotNetImageFile"; }
			}
		}

		/// <summary>
		/// The managed side of a blitter. Native code calls ConvertCallback with an object ID, and
		/// the matching instance fills the native pixel buffer in ProvidePixels for the given
		/// bounds and invalid region.
		/// </summary>
		public abstract class PixelProvider : ProxiedObject
		{
			private delegate void ConvertDelegate (ObjectID objID, ref RectF32 bounds, ref RectF32 invalRegion,
			                                       PixelLayout pixelLayout, IntPtr pixels);
			private static void ConvertCallback (ObjectID objID, ref RectF32 bounds, ref RectF32 invalRegion,
			                                     PixelLayout pixelLayout, IntPtr pixels)
			{
				((PixelProvider)(ProxyManager.GetProxiedObject (objID))).ProvidePixels (bounds, invalRegion,
				                                                                      pixelLayout, pixels);
			}

			public abstract void ProvidePixels(RectF32 bounds, RectF32 invalRegion, PixelLayout pixelLayout,
			                                   System.IntPtr pixels);

			private static bool	sCallbacksRegistered	= false;
			private static readonly object sCallbackLock = new object();
			protected static void RegisterCallbacks ()
			{
				// Same double-checked, once-per-process registration as in Drawbot, here for the
				// single convert delegate.
				if (!sCallbacksRegistered) {
					lock (sCallbackLock) {
						if (!sCallbacksRegistered) {
							SetManagedCallback (typeof(PixelProvider.ConvertDelegate));

							sCallbacksRegistered = true;
						}
					}
				}
			}

			protected PixelProvider ()
			{
				RegisterCallbacks ();
			}
		}

		protected ImageBase mImage;
	}
}
