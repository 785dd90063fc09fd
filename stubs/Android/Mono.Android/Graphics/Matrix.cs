// Stand-in for Android.Graphics.Matrix: a real 3x3 matrix with Android's semantics. Values are
// row-major [MscaleX, MskewX, MtransX, MskewY, MscaleY, MtransY, Mpersp0, Mpersp1, Mpersp2];
// pre* multiplies on the right (M = M * X, X acts on points first), post* on the left (M = X * M);
// angles are in degrees.
using System;

namespace Android.Graphics
{
    public class Matrix : Java.Lang.Object
    {
        public const int MscaleX = 0, MskewX = 1, MtransX = 2, MskewY = 3, MscaleY = 4, MtransY = 5, Mpersp0 = 6, Mpersp1 = 7, Mpersp2 = 8;

        readonly float[] m = new float[9];

        public Matrix() { Reset(); }
        public Matrix(Matrix src) { if (src == null) Reset(); else Set(src); }

        public bool IsIdentity => m[0] == 1 && m[1] == 0 && m[2] == 0 && m[3] == 0 && m[4] == 1 && m[5] == 0 && m[6] == 0 && m[7] == 0 && m[8] == 1;

        public void Reset() { Array.Clear(m, 0, 9); m[0] = m[4] = m[8] = 1; }
        public void Set(Matrix src) { if (src == null) Reset(); else Array.Copy(src.m, m, 9); }
        public void SetValues(float[] values) => Array.Copy(values, m, 9);
        public void GetValues(float[] values) => Array.Copy(m, values, 9);

        public void SetTranslate(float dx, float dy) { Reset(); m[2] = dx; m[5] = dy; }
        public void SetScale(float sx, float sy) { Reset(); m[0] = sx; m[4] = sy; }
        public void SetScale(float sx, float sy, float px, float py) { Reset(); m[0] = sx; m[4] = sy; m[2] = px - sx * px; m[5] = py - sy * py; }
        public void SetRotate(float degrees) => SetRotate(degrees, 0, 0);
        public void SetRotate(float degrees, float px, float py)
        {
            double r = degrees * Math.PI / 180.0;
            float c = (float)Math.Cos(r), s = (float)Math.Sin(r);
            Reset();
            m[0] = c; m[1] = -s; m[3] = s; m[4] = c;
            m[2] = px - c * px + s * py;
            m[5] = py - s * px - c * py;
        }
        public void SetSkew(float kx, float ky) { Reset(); m[1] = kx; m[3] = ky; }
        public void SetConcat(Matrix a, Matrix b) => Array.Copy(Multiply(a.m, b.m), m, 9);

        public bool PreConcat(Matrix other) { Array.Copy(Multiply(m, other.m), m, 9); return true; }
        public bool PostConcat(Matrix other) { Array.Copy(Multiply(other.m, m), m, 9); return true; }

        public bool PreTranslate(float dx, float dy) => Pre(T(dx, dy));
        public bool PreScale(float sx, float sy) => Pre(S(sx, sy));
        public bool PreScale(float sx, float sy, float px, float py) { var x = new Matrix(); x.SetScale(sx, sy, px, py); return Pre(x.m); }
        public bool PreRotate(float degrees) { var x = new Matrix(); x.SetRotate(degrees); return Pre(x.m); }
        public bool PreRotate(float degrees, float px, float py) { var x = new Matrix(); x.SetRotate(degrees, px, py); return Pre(x.m); }
        public bool PreSkew(float kx, float ky) { var x = new Matrix(); x.SetSkew(kx, ky); return Pre(x.m); }

        public bool PostTranslate(float dx, float dy) => Post(T(dx, dy));
        public bool PostScale(float sx, float sy) => Post(S(sx, sy));
        public bool PostScale(float sx, float sy, float px, float py) { var x = new Matrix(); x.SetScale(sx, sy, px, py); return Post(x.m); }
        public bool PostRotate(float degrees) { var x = new Matrix(); x.SetRotate(degrees); return Post(x.m); }
        public bool PostRotate(float degrees, float px, float py) { var x = new Matrix(); x.SetRotate(degrees, px, py); return Post(x.m); }
        public bool PostSkew(float kx, float ky) { var x = new Matrix(); x.SetSkew(kx, ky); return Post(x.m); }

        /// <summary>Maps x,y pairs in place.</summary>
        public void MapPoints(float[] pts) => MapPoints(pts, pts);

        public void MapPoints(float[] dst, float[] src)
        {
            for (int i = 0; i + 1 < src.Length; i += 2)
            {
                float x = src[i], y = src[i + 1];
                float w = m[6] * x + m[7] * y + m[8];
                if (w == 0) w = 1;
                dst[i] = (m[0] * x + m[1] * y + m[2]) / w;
                dst[i + 1] = (m[3] * x + m[4] * y + m[5]) / w;
            }
        }

        /// <summary>Maps the rectangle's corners and stores their bounds; true if it stays a rectangle.</summary>
        public bool MapRect(RectF rect)
        {
            var p = new[] { rect.Left, rect.Top, rect.Right, rect.Top, rect.Right, rect.Bottom, rect.Left, rect.Bottom };
            MapPoints(p);
            rect.Left = Math.Min(Math.Min(p[0], p[2]), Math.Min(p[4], p[6]));
            rect.Right = Math.Max(Math.Max(p[0], p[2]), Math.Max(p[4], p[6]));
            rect.Top = Math.Min(Math.Min(p[1], p[3]), Math.Min(p[5], p[7]));
            rect.Bottom = Math.Max(Math.Max(p[1], p[3]), Math.Max(p[5], p[7]));
            return m[1] == 0 && m[3] == 0 || m[0] == 0 && m[4] == 0;
        }

        public bool Invert(Matrix inverse)
        {
            double a = m[0], b = m[1], c = m[2], d = m[3], e = m[4], f = m[5], g = m[6], h = m[7], i = m[8];
            double A = e * i - f * h, B = -(d * i - f * g), C = d * h - e * g;
            double det = a * A + b * B + c * C;
            if (Math.Abs(det) < 1e-12) return false;
            var r = new double[]
            {
                A, -(b * i - c * h), b * f - c * e,
                B, a * i - c * g, -(a * f - c * d),
                C, -(a * h - b * g), a * e - b * d,
            };
            if (inverse != null) for (int k = 0; k < 9; k++) inverse.m[k] = (float)(r[k] / det);
            return true;
        }

        bool Pre(float[] x) { Array.Copy(Multiply(m, x), m, 9); return true; }
        bool Post(float[] x) { Array.Copy(Multiply(x, m), m, 9); return true; }
        static float[] T(float dx, float dy) => new float[] { 1, 0, dx, 0, 1, dy, 0, 0, 1 };
        static float[] S(float sx, float sy) => new float[] { sx, 0, 0, 0, sy, 0, 0, 0, 1 };

        static float[] Multiply(float[] a, float[] b)
        {
            var r = new float[9];
            for (int row = 0; row < 3; row++)
                for (int col = 0; col < 3; col++)
                    r[row * 3 + col] = a[row * 3] * b[col] + a[row * 3 + 1] * b[3 + col] + a[row * 3 + 2] * b[6 + col];
            return r;
        }

        public override bool Equals(object obj) => obj is Matrix o && ((ReadOnlySpan<float>)o.m).SequenceEqual(m);
        public override int GetHashCode() => HashCode.Combine(m[0], m[1], m[2], m[3], m[4], m[5]);
        public override string ToString() => "Matrix{[" + m[0] + ", " + m[1] + ", " + m[2] + "][" + m[3] + ", " + m[4] + ", " + m[5] + "][" + m[6] + ", " + m[7] + ", " + m[8] + "]}";
    }
}
