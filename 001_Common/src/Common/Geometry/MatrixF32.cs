using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Common.Utils;

namespace Common.Geometry
{
    /// <summary>32 Bit Float Matrix Type.</summary>
    public struct MatrixF32
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9, ArraySubType = UnmanagedType.R4)]
        private float[] data;

        public MatrixF32(bool identity)
        {
            float v = identity ? 1.0f : 0.0f;
            data = new float[] { v, 0, 0, 
                                 0, v, 0,
                                 0, 0, v };
        }
        public MatrixF32(params float[] values)
        {
            data = new float[9];
            for (int i = 0; i < values.Length && i < 9; ++i)
                data[i] = values[i];
        }

        public override int GetHashCode()
        {
            int hash = -2128831035;
            foreach (float c in data)
                hash = hash * (16777619 ^ c.GetHashCode());
            return hash;
        }

        public override bool Equals(Object obj)
        {
            bool result = false;

            if (obj is MatrixF32)
            {
                MatrixF32 other = (MatrixF32)obj;
                if (data != null && other.data != null && other.data.Length == data.Length)
                {
                    var comparer = EqualityComparer<float>.Default;

                    result = true;
                    for (int i = 0; i < data.Length; ++i)
                    {
                        if (!comparer.Equals(data[i], other.data[i]))
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        public static bool operator ==(MatrixF32 a, MatrixF32 b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(MatrixF32 a, MatrixF32 b)
        {
            return !a.Equals(b);
        }

        public override string ToString()
        {
            if (data == null || data.Length != 9)
                return "MatrixF32 { bad matrix }";
            return "MatrixF32 { [" + this[0, 0] + " "
                                    + this[1, 0] + " "
                                    + this[2, 0] + "]  ["
                                  + this[0, 1] + " "
                                    + this[1, 1] + " "
                                    + this[2, 1] + "]  ["
                                  + this[0, 2] + " "
                                    + this[1, 2] + " "
                                    + this[2, 2] + "] }";
        }

        // changed from columns x rows to rows x columns index
        public float this[int x, int y]
        {
            get { return data[(x * 3) + y]; }
            set { data[(x * 3) + y] = value; }
        }

        public static MatrixF32 Zero()
        {
            return new MatrixF32(false);
        }

        public static MatrixF32 Identity()
        {
            return new MatrixF32(true);
        }


        public bool IsZero()
        {
            if (data == null)
                return true;
            if (data.Length != 9)
                return false;
            return (Array.TrueForAll(data, (f) => f == 0));
        }

        public bool IsIdentity()
        {
            return IsIdentityWithinEpsilon(0);
        }

        public bool IsIdentityWithinEpsilon(float epsilon)
        {
            bool result = (data != null && data.Length == 9);

            if (result)
                for (int i = 0; result && i < 3; i++)
                    for (int j = 0; result && j < 3; j++)
                        if (i == j)
                            result = Math.Abs(this[i, j] - 1) <= epsilon;
                        else
                            result = Math.Abs(this[i, j]) <= epsilon;
            return result;
        }

        public PointF32 scale
        {
            get { return new PointF32(xScale, yScale); }
        }

        public float xScale
        {
            get { return (float)Math.Sqrt(data[0] * data[0] + data[3] * data[3]); } // magnitude of rows 0 and 1
        }

        public float yScale
        {
            get { return (float)Math.Sqrt(data[1] * data[1] + data[4] * data[4]); }
        }

        public MatrixF32 Scale(PointF32 scale)
        {
            return Scale(scale.x, scale.y, 0, 0);
        }

        public MatrixF32 Scale(PointF32 scale, PointF32 about)
        {
            return Scale(scale.x, scale.y, about.x, about.y);
        }

        public MatrixF32 Scale(float scaleX, float scaleY, float aboutX = 0, float aboutY = 0)
        {
            MatrixF32 m = new MatrixF32(true);
            m.data[0] = scaleX;
            m.data[4] = scaleY;
            m.data[6] = (1 - scaleX) * aboutX;
            m.data[7] = (1 - scaleY) * aboutY;
            return Concatenate(m);
        }

        public PointF32 translation
        {
            get { return new PointF32(xTranslation, yTranslation); }
        }

        public float xTranslation
        {
            get { return data[6]; }
        }

        public float yTranslation
        {
            get { return data[7]; }
        }

        public MatrixF32 Translate(PointF32 delta)
        {
            return Translate(delta.x, delta.y);
        }

        public MatrixF32 Translate(float x, float y)
        {
            MatrixF32 m = new MatrixF32(true);
            m.data[6] = x;
            m.data[7] = y;
            return Concatenate(m);
        }

        public float rotation
        {
            get { return (float)Math.Atan2(data[1], data[4]) * 180 / (float)Math.PI; }
        }

        // ReSharper disable IntroduceOptionalParameters.Global
        public MatrixF32 Rotate(float degrees, PointF32 about)
        {
            return Rotate(degrees, about.x, about.y);
        }
        // ReSharper restore IntroduceOptionalParameters.Global

        public MatrixF32 Rotate(float degrees, float aboutX, float aboutY)
        {
            MatrixF32 m = new MatrixF32(true);

            float r = degrees * (float)Math.PI / 180;
            float cost = (float)Math.Cos(r);
            float sint = (float)Math.Sin(r);

            m.data[0] = cost;
            m.data[1] = sint;
            m.data[3] = -sint;
            m.data[4] = cost;
            m.data[6] = (1 - cost) * aboutX + sint * aboutY;
            m.data[7] = (1 - cost) * aboutY - sint * aboutX;

            return Concatenate(m);
        }

        public MatrixF32 Concatenate(MatrixF32 m)
        {
            #region concatenate the matrices

            float a = data[0];
            float b = data[1];
            float c = data[2];
            float d = data[3];
            float e = data[4];
            float f = data[5];
            float g = data[6];
            float h = data[7];
            float i = data[8];

            float j = m.data[0];
            float k = m.data[1];
            float l = m.data[2];
            float n = m.data[3];
            float o = m.data[4];
            float p = m.data[5];
            float q = m.data[6];
            float r = m.data[7];
            float s = m.data[8];

            data = new float[9];
            data[0] = a * j + b * n + c * q;
            data[1] = a * k + b * o + c * r;
            data[2] = a * l + b * p + c * s;
            data[3] = d * j + e * n + f * q;
            data[4] = d * k + e * o + f * r;
            data[5] = d * l + e * p + f * s;
            data[6] = g * j + h * n + i * q;
            data[7] = g * k + h * o + i * r;
            data[8] = g * l + h * p + i * s;
            #endregion

            return this;
        }

        public bool Invert()
        {
            bool result = false;
            float a = data[0];
            float b = data[1];
            float c = data[2];
            float d = data[3];
            float e = data[4];
            float f = data[5];
            float g = data[6];
            float h = data[7];
            float i = data[8];

            result = Math.Abs(b * d - a * e) > 0.000000001;
            if (result)
            {
                float j = 1 / (b * d - a * e);
                data[0] = -e * j;
                data[1] = b * j;
                data[2] = c;
                data[3] = d * j;
                data[4] = -a * j;
                data[5] = f;
                data[6] = -(g * data[0] + h * data[3]);
                data[7] = -(g * data[1] + h * data[4]);
                data[8] = i;
            }
            return result;
        }

        public PointF32 Transform(PointF32 pt)
        {
            return new PointF32((data[0] * pt.x) + (data[3] * pt.y) + data[6],
                             (data[1] * pt.x) + (data[4] * pt.y) + data[7]);
        }

        public PointF32[] Transform(params PointF32[] pts)
        {
            MatrixF32 matrix = this;
            return pts.Map((pt) => matrix.Transform(pt));
        }

        public PointF32[] Transform(RectF32 rect)
        {
            return Transform(rect.topLeft, rect.topRight, rect.bottomRight, rect.bottomLeft);
        }
    }

    /// <summary>32 Bit Float Matrix Type With Special 2D Support.</summary>
    public struct UIMatrixF32
    {
        public PointF32 transPt;                            /// <summary>XY Translation.</summary>
        public PointF32 scalePt;                               /// <summary>XY Scale.</summary>

        /// <summary>UIMatrixF32 constructor.</summary>
        /// <remarks>Constructs a UIMatrixF32 in row-aligned form, which is transposed from the usual HLSL column-aligned form</remarks>
        /// <param name="xScale"> The x-axis scale</param>
        /// <param name="yScale"> The y-axis scale</param>
        /// <param name="xTrans"> The x-axis offset</param>
        /// <param name="yTrans"> The y-axis offset</param>
        public UIMatrixF32(float xScale, float yScale, float xTrans, float yTrans)
        {
            scalePt = new PointF32(xScale, yScale);
            transPt = new PointF32(xTrans, yTrans);
        }

        public override int GetHashCode()
        {
            return -2128831035 * (16777619 ^ transPt.GetHashCode()) * (16777619 ^ scalePt.GetHashCode());
        }

        public override bool Equals(object obj)
        {
            bool result = false;
            if (obj is UIMatrixF32)
            {
                UIMatrixF32 other = (UIMatrixF32)obj;
                result = other.transPt == transPt && other.scalePt == scalePt;
            }
            return result;
        }

        public static bool operator ==(UIMatrixF32 a, UIMatrixF32 b)
        {
            return a.transPt == b.transPt && a.scalePt == b.scalePt;
        }

        public static bool operator !=(UIMatrixF32 a, UIMatrixF32 b)
        {
            return a.transPt != b.transPt || a.scalePt != b.scalePt;
        }

        public override string ToString()
        {
            return "UIMatrixF32 { [" + scalePt.x + " "
                                      + "0" + " "
                                      + transPt.x + "]  ["
                                    + "0" + " "
                                      + scalePt.y + " "
                                      + transPt.y + "]  ["
                                    + "0" + " "
                                      + "0" + " "
                                      + "1" + "] }";
        }

        /// <summary>Returns a zero-ed form of UIMatrixF32.</summary>
        /// <remarks>May not be the most appropriate use of the type, just included for completion in interface.</remarks>
        public static UIMatrixF32 Zero()
        {
            return new UIMatrixF32(0, 0, 0, 0);
        }

        /// <summary>Returns an identity form of UIMatrixF32.</summary>
        /// Unlike the general purpose MatrixF32, this returns the UIMatrixF32 type's preferred identity, with a scale of 1.0 and no translation.
        public static UIMatrixF32 Identity()
        {
            return new UIMatrixF32(1, 1, 0, 0);
        }

        /// <summary>Sets the translation and scale components of the UIMatrixF32.</summary>
        /// <param name="xScale">The x-axis scale</param>
        /// <param name="yScale">The y-axis scale</param>
        /// <remarks>no shear support in this type currently</remarks>
        /// <param name="xTrans">The x-axis offset</param>
        /// <param name="yTrans">The y-axis offset</param>
        public void Set(float xScale, float yScale, float xTrans, float yTrans)
        {
            scalePt.Set(xScale, yScale);
            transPt.Set(xTrans, yTrans);
        }

        /// <summary>Sets the current UIMatrixF32 to zero-ed form.</summary>
        public void SetZero()
        {
            scalePt.SetZero();
            transPt.SetZero();
        }

        /// <summary>Sets the current UIMatrixF32 to identity.</summary>
        public void SetIdentity()
        {
            scalePt.Set(1f, 1f);
            transPt.SetZero();
        }

        /// <summary>Tests whether the UIMatrixF32 is in zero-ed form</summary>
        public bool IsZero()
        {
            return (scalePt.x == 0 && scalePt.y == 0 && transPt.x == 0 && transPt.y == 0);
        }

        /// <summary>Tests whether the state of the UIMatrixF32 is identity.</summary>
        /// <remarks>Due to floating point ops, this function will likely never return true after a rotation.</remarks>
        public bool IsIdentity()
        {
            return (scalePt.x == 1 && scalePt.y == 1 && transPt.x == 0 && transPt.y == 0);
        }

        /// <summary>Tests whether the state of the UIMatrixF32 is identity.</summary>
        /// Provide an acceptable amount of error to evaluate as identity, useful for comparing to other UIMatrixF32 instances
        /// as the specialization of this type uses translation, scale and rotation but does not support shearing
        /// beware: scale and translation values are NOT normalized in this implementation,
        /// use approximations with care as they may have different scales of precision depending on specifcs
        public bool IsIdentityWithinEpsilon(float epsilon)
        {
            return Math.Abs(scalePt.x - 1) <= epsilon && Math.Abs(scalePt.y - 1) <= epsilon && Math.Abs(transPt.x) <= epsilon && Math.Abs(transPt.y) <= epsilon;
        }

        /// <summary>Gets or sets the XY Scale.</summary>
        public PointF32 scale { get { return scalePt; } set { scalePt = value; } }

        /// <summary>Gets or sets the X Scale.</summary>
        public float xScale { get { return scalePt.x; } set { scalePt.x = value; } }

        /// <summary>Gets or sets the Y Scale.</summary>
        public float yScale { get { return scalePt.y; } set { scalePt.y = value; } }

        /// <summary>Scales by the input amount about 0,0.</summary>
        public void Scale(PointF32 scale)
        {
            Scale(scale.x, scale.y, 0, 0);
        }

        /// <summary>Scales by the input amount about the given parameter x and y axes.</summary>
        /// <param name="scale"> The x-axis and y-axis scale amounts</param>
        /// <param name="about"> The x and y axes to scale about</param>
        public void Scale(PointF32 scale, PointF32 about)
        {
            Scale(scale.x, scale.y, about.x, about.y);
        }

        /// <summary>Scales by the input amounts about the given parameter x and y axes.</summary>
        /// <param name="scaleX"> The x-axis scale amount</param>
        /// <param name="scaleY"> The y-axis scale amount</param>
        /// <param name="aboutX"> The x-axis to scale about</param>
        /// <param name="aboutY"> The y-axis to scale about</param>
        public void Scale(float scaleX, float scaleY, float aboutX = 0, float aboutY = 0)
        {
            if (scaleX == 1.0f && scaleY == 1.0f)
                return; // no effect

            if (aboutX != 0 || aboutY != 0)
            {
                float xOff = (1.0f - scaleX) * aboutX;
                float yOff = (1.0f - scaleY) * aboutY;

                scalePt.x *= scaleX;
                scalePt.y *= scaleY;

                transPt.x = transPt.x * scaleX + xOff;
                transPt.y = transPt.y * scaleY + yOff;
            }
            else
            {
                scalePt.x *= scaleX;
                scalePt.y *= scaleY;

                transPt.x *= scaleX;
                transPt.y *= scaleY;
            }
        }

        /// <summary>Returns the x and y axis translation.</summary>
        public PointF32 translation { get { return transPt; } set { transPt = value; } }

        /// <summary>Returns the x-axis translation.</summary>
        public float xTranslation { get { return transPt.x; } set { transPt.x = value; } }

        /// <summary>Returns the y-axis translation.</summary>
        public float yTranslation { get { return transPt.y; } set { transPt.y = value; } }

        /// <summary>Translates the given delta.</summary>
        public void Translate(float deltaX, float deltaY)
        {
            transPt.x += deltaX;
            transPt.y += deltaY;
        }

        public void Translate(PointF32 delta)
        {
            transPt += delta;
        }

        public static UIMatrixF32 operator *(UIMatrixF32 a, UIMatrixF32 b)
        {
            return a.Concatenate(b);
        }

        /// <summary>Concatenates the given matrix.</summary>
        public UIMatrixF32 Concatenate(UIMatrixF32 b)
        {
            scalePt.x *= b.scalePt.x;
            scalePt.y *= b.scalePt.y;
            transPt.x = transPt.x * b.scalePt.x + b.transPt.x;
            transPt.y = transPt.y * b.scalePt.y + b.transPt.y;
            return this;
        }

        /// <summary>Inverts the UIMatrixF32.</summary>
        public bool Invert()
        {
            PointF32 scale = new PointF32(0, 0);
            bool retVal = true;

            if (xScale != 0)
                scale.x = 1 / xScale;
            else
                retVal = false;
            if (yScale != 0)
                scale.y = 1 / yScale;
            else
                retVal = false;

            transPt *= -scale;
            scalePt = scale;

            return retVal;
        }

        public PointF32 Transform(PointF32 pt)
        {
            return new PointF32((xScale * pt.x) + xTranslation,
                              (yScale * pt.y) + yTranslation);
        }

        public RectF32 Transform(RectF32 r)
        {
            return new RectF32(Transform(r.topLeft), Transform(r.bottomRight));
        }
    }
}
