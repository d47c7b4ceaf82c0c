/*
 * Draws a tree of objects through a native drawing handle. Each object sets up its own transform
 * and clip, draws itself, and then draws its children in the order they were added, all inside
 * that transform and clip scope. Children are kept in a list, which is used to dispose them, and
 * in a multicast delegate, which is used to draw them.
 */
namespace Common.Drawbot
{
    #region DisplayObject.cs

    using System;
    using System.Collections.Generic;
    using Common.Geometry;

    public class DisplayObject : IDisposable
    {
        public DisplayObject()
        {
            // A zero matrix means no transform: Draw skips creating a Transform, and the x and y
            // setters switch it to identity first.
            transform = MatrixF32.Zero();
        }

        ~DisplayObject()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!mDisposed)
            {
                if (disposing)
                {
                    DoDispose();
                }

                // Children are disposed on both the Dispose and finalizer paths. mDisposed makes
                // repeat calls do nothing.
                foreach (DisplayObject child in mChildObjects)
                {
                    child.Dispose();
                }

                mDisposed = true;
            }
        }

        protected virtual void DoDispose()
        {
        }

        public void Draw(IntPtr drawbot)
        {
            // The using blocks end in reverse order, so the clip is released before the transform.
            // A null resource is skipped by using.
            using (Transform xform = transform.IsZero() ? null : new Transform(drawbot, transform, true))
            using (Clip xclip = clip == null ? null : new Clip(drawbot, clip, true))
            {
                DoDraw(drawbot);

                if (drawChildrenCallback != null)
                {
                    drawChildrenCallback(drawbot);
                }
            }
        }

        public Path clip { get; set; }

        public MatrixF32 transform { get; set; }

        public float x
        {
            get 
            {
                return transform.xTranslation;
            }

            set
            {
                if (transform.IsZero())
                {
                    transform = MatrixF32.Identity();
                }

                // Translate gets the difference from the current translation. For example, an
                // xTranslation of 10 and a value of 25 gives Translate(15, 0).
                transform.Translate(value - transform.xTranslation, 0);
            }
        }

        public float y
        {
            get 
            {
                return transform.yTranslation;
            }

            set
            {
                if (transform.IsZero())
                {
                    transform = MatrixF32.Identity();
                }

                transform.Translate(0, value - transform.yTranslation);
            }
        }

        public void AddChild(DisplayObject child)
        {
            mChildObjects.Add(child);
            // Adding the same child twice draws it twice. RemoveChild removes one entry from each.
            drawChildrenCallback += child.Draw;
        }

        public void RemoveChild(DisplayObject child)
        {
            mChildObjects.Remove(child);
            drawChildrenCallback -= child.Draw;
        }

        protected virtual void DoDraw(IntPtr drawbot)
        {
        }

        private delegate void DrawCallbackDelegate(IntPtr drawbot);
        private DrawCallbackDelegate drawChildrenCallback;

        private List<DisplayObject> mChildObjects = new List<DisplayObject>();
        private bool mDisposed;
    }

    #endregion
}
