/*
 * Managed proxies for native drawing objects. Path records each drawing call as a closure appended
 * to a multicast Segment delegate, and replays the chain into its native object the first time
 * nativePath is read after a non-zero drawbot is set. Setting drawbot arms an initial segment that
 * binds the native object to that drawbot; reading nativePath runs it, then the recorded steps,
 * then disarms it. Transform binds its native object to a drawbot, pushes its matrix on
 * construction unless told not to, and pops it on dispose, so it brackets drawing code. The static
 * Cdecl delegates are the native entry points both classes call.
 */
namespace Common
{
	using Common.Geometry;
	using Common.Utils;
	using System;
	using System.Linq;
	using System.Runtime.InteropServices;

	namespace Drawbot
	{
		//------------------------------------------------------------------------------
		//
		//  Path
		//
		//------------------------------------------------------------------------------

		public class Path : NativeObjectProxy
		{
			/// <summary>
			/// Signature of each recorded step: it receives the native path object and issues one
			/// native call on it.
			/// </summary>
			public delegate void Segment(System.IntPtr pathNativeObj); // segments accepted by the Drawbot
													  // Path interface, used to construct
													  // non-standard path shapes

			public static Path FromPoints(PointF32[] pts, PathFillType fillType = PathFillType.kWinding)
			{
				// Builds a closed polygon: MoveTo the first point, LineTo the rest, then Close, so
				// five points give one move, four lines and a close. An empty array records
				// nothing and keeps the constructor's winding default instead of the fillType
				// argument.
				Path path = new Path();

				if(pts.Length > 0)
				{
					path.MoveTo(pts[0]);
					if(pts.Length > 1)
					{
						path.LineTo(pts.Skip(1).ToArray());
					}
					path.Close();
					path.fillType = fillType;
				}

				return path;
			}

			/// <summary>
			/// Assigning drawbot through the property also runs Reset, so a non-zero pointer arms
			/// the replay at once.
			/// </summary>
			public Path(System.IntPtr drawbot = default(System.IntPtr)) : base(null)
			{
				this.drawbot = drawbot;
				this.fillType = PathFillType.kWinding;
			}

			/// <summary>
			/// Drops every recorded step; neither the native object nor an armed initial segment is
			/// touched.
			/// </summary>
			public void Clear()
			{
				this.mPathSegments = null;
			}

			/// <summary>
			/// Re-arms the one-shot initial segment for the current drawbot; with a zero drawbot it
			/// does nothing.
			/// </summary>
			public void Reset()
			{
				if(this.drawbot != System.IntPtr.Zero)
				{
					this.mInitialSegment = (System.IntPtr pathNativeObj) =>
					{
						setDrawbotCallback(pathNativeObj, this.drawbot);
					};
				}
			}

			public void MoveTo(PointF32 pt)
			{
				// Each closure captures its own copy of pt, and += builds a new delegate chain, so
				// steps replay in the order they were added.
				this.mPathSegments += (System.IntPtr pathNativeObj) =>
				{
					moveToCallback(pathNativeObj, ref pt);
				};
			}

			public void LineTo(PointF32 pt)
			{
				this.mPathSegments += (System.IntPtr pathNativeObj) =>
				{
					lineToCallback(pathNativeObj, ref pt);
				};
			}
			
			public void BezierTo(PointF32 pt1, PointF32 pt2, PointF32 pt3)
			{
				this.mPathSegments += (System.IntPtr pathNativeObj) =>
				{
					bezierToCallback(pathNativeObj, ref pt1, ref pt2, ref pt3);
				};
			}

			public void AddRect(RectF32 rect)
			{
				this.mPathSegments += (System.IntPtr pathNativeObj) =>
				{
					addRectCallback(pathNativeObj, ref rect);
				};
			}

			public void AddArc(PointF32 center, float radius, float startAngle, float sweep)
			{
				this.mPathSegments += (System.IntPtr pathNativeObj) =>
				{
					addArcCallback(pathNativeObj, ref center, radius, startAngle, sweep);
				};
			}
            
			public void Close()
			{
				this.mPathSegments += (System.IntPtr pathNativeObj) =>
				{
					closeCallback(pathNativeObj);
				};
			}

			/// <summary>
			/// The copy into endPoint is required because a foreach variable is read-only and
			/// cannot be passed by ref to the callback.
			/// </summary>
			public void LineTo(params PointF32[] pts)
			{
				foreach(PointF32 pt in pts)
				{
					PointF32 endPoint = pt;
					this.mPathSegments += (System.IntPtr pathNativeObj) =>
					{
						lineToCallback(pathNativeObj, ref endPoint);
					};
				}
			}

			// Drawbot API used by the native path instance when drawing

			[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
			private delegate void SetDrawbotCallbackDelegate(IntPtr nativeObj, IntPtr drawbot);
			/// <summary>
			/// Native entry that binds a native path object to a drawbot; the initial segment calls
			/// it before any recorded step.
			/// </summary>
			private static SetDrawbotCallbackDelegate setDrawbotCallback;
			
			[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
			private delegate void MoveToCallbackDelegate(System.IntPtr nativeObj, [In] ref PointF32 pt);
			private static MoveToCallbackDelegate moveToCallback;

			[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
			private delegate void LineToCallbackDelegate(System.IntPtr nativeObj, [In] ref PointF32 pt);
			private static LineToCallbackDelegate lineToCallback;

			[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
			private delegate void BezierToCallbackDelegate(System.IntPtr nativeObj, [In] ref PointF32 pt1, [In] ref PointF32 pt2, [In] ref PointF32 pt3);
			private static BezierToCallbackDelegate bezierToCallback;

			[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
			private delegate void AddRectCallbackDelegate(System.IntPtr nativeObj, [In] ref RectF32 rect);
			private static AddRectCallbackDelegate addRectCallback;

			[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
			private delegate void AddArcCallbackDelegate(System.IntPtr nativeObj, [In] ref PointF32 center, float radius, float startAngle, float sweep);
			private static AddArcCallbackDelegate addArcCallback;

			[UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
			private delegate void CloseCallbackDelegate(System.IntPtr nativeObj);
			private static CloseCallbackDelegate closeCallback;

			public PathFillType fillType { get; set; }

			/// <summary>
			/// Replays lazily: only while an initial segment is armed, it binds the drawbot, runs
			/// every recorded step, then disarms. Later reads return the same native object without
			/// replaying, and steps added afterwards are not sent until Reset or a drawbot change
			/// arms it again.
			/// </summary>
			public System.IntPtr nativePath
			{
				get
				{
					// Load the initial drawbot on demand
					if(this.mInitialSegment != null)
					{
						this.mInitialSegment(nativeObjPtr);

						if(this.mPathSegments != null)
						{
							this.mPathSegments(nativeObjPtr);
						}

						this.mInitialSegment = null; // exec once
					}

					return nativeObjPtr;
				}
			}

			public System.IntPtr drawbot
			{
				get
				{
					return this.mDrawbot;
				}
				set
				{
					this.mDrawbot = value;
					this.Reset();
				}
			}

			protected override string nativeTypeName
			{
				get
				{
					return "DotNetPath";
				}
			}

			private System.IntPtr mDrawbot = System.IntPtr.Zero;

			/// <summary>
			/// Recorded steps; null when nothing has been recorded or after Clear.
			/// </summary>
			protected Segment mPathSegments;
			protected Segment mInitialSegment;

			public Segment pathSegments { get { return mPathSegments; } }

			/// <summary>
			/// True when no step has been recorded.
			/// </summary>
			public bool isEmpty { get { return mPathSegments == null || mPathSegments.GetInvocationList().Length < 1; } }

			/// <summary>
			/// The clone shares the current step chain, but delegates are immutable, so steps added
			/// later to either path never reach the other. Reset then arms the clone to replay into
			/// its own native object.
			/// </summary>
			public Path Clone()
			{
				Path clonedPath = new Path(this.drawbot);
				clonedPath.mPathSegments = this.mPathSegments;
				clonedPath.fillType = this.fillType;
				clonedPath.Reset(); // reset the initial segment, since it changes with each new drawbot
				return clonedPath;
			}
		}

		//------------------------------------------------------------------------------
		//
		//  Transform
		//
		//------------------------------------------------------------------------------

		public class Transform : NativeObjectProxy
		{
			/// <summary>
			/// Binds the native object to drawbot before the optional push.
			/// </summary>
			public Transform(System.IntPtr drawbot, MatrixF32 matrix, bool push = true) : base(null)
			{
				setDrawbotCallback(this.nativeObjPtr, drawbot);
				this.mMatrix = matrix;
				if(push)
				{
					PushTransform();
				}
			}

			/// <summary>
			/// Disposing pops the matrix if it is still pushed, so a using block scopes the
			/// transform.
			/// </summary>
			protected override void DoDispose()
			{
				PopTransform();
				base.DoDispose();
			}

			/// <summary>
			/// Guarded by mTransformPushed, so repeated pushes send the matrix only once until a
			/// pop.
			/// </summary>
			public void PushTransform()
			{
				if(!this.mTransformPushed)
				{
					this.mTransformPushed = true;
					pushTransformCallback(this.nativeObjPtr, ref this.mMatrix);
				}
			}

			public void PopTransform()
			{
				if(this.mTransformPushed)
				{
					popTransformCallback(this.nativeObjPtr);
					this.mTransformPushed = false;
				}
			}

			public MatrixF32 matrix
			{
				get
				{
					return mMatrix;
				}
			}

			/// <summary>
			/// Scale, Translate and Rotate edit only the managed mMatrix. Nothing is sent to native
			/// code until PushTransform, which sends nothing while a push is already active, so
			/// PopTransform must come first.
			/// </summary>
			public void Scale(PointF32 scale)
			{
				mMatrix.Scale(scale);
			}

			public void Scale(PointF32 scale, PointF32 about)
			{
				mMatrix.Scale(scale, about);
			}

			public void Scale(float scaleX, float scaleY, float aboutX = 0, float aboutY = 0)
			{
				mMatrix.Scale(scaleX, scaleY, aboutX, aboutY);
			}

			public void Translate(PointF32 translation)
			{
				mMatrix.Translate(translation);
			}

			public void Translate(float x, float y)
			{
				mMatrix.Translate(x, y);
			}

			public void Rotate(float degrees, PointF32 about)
			{
				mMatrix.Rotate(degrees, about);
			}

			public void Rotate(float degrees, float aboutX, float aboutY)
			{
				mMatrix.Rotate(degrees, aboutX, aboutY);
			}
            
			protected override string nativeTypeName
			{
				get
				{
					return "DotNetTransform";
				}
			}

            [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
			private delegate void SetDrawbotCallbackDelegate(IntPtr nativeObj, IntPtr drawbot);
            static SetDrawbotCallbackDelegate setDrawbotCallback;

            [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
            private delegate void PushTransformCallbackDelegate(System.IntPtr nativeObj, [In] ref MatrixF32 matrix);
            static PushTransformCallbackDelegate pushTransformCallback;

            [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
            private delegate void PopTransformCallbackDelegate(System.IntPtr nativeObj);
            static PopTransformCallbackDelegate popTransformCallback;

            /// <summary>
            /// True between a push and its matching pop.
            /// </summary>
            protected bool mTransformPushed;
            protected MatrixF32 mMatrix;
		}
	}
}
