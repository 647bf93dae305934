// Stand-in for Managed DirectX's Vector3 and Matrix: only the 2D part a sprite transform uses is kept.
namespace Microsoft.DirectX
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float _x, float _y, float _z)
        {
            X = _x;
            Y = _y;
            Z = _z;
        }

        public static Vector3 operator -(Vector3 _v)
        {
            return new Vector3(-_v.X, -_v.Y, -_v.Z);
        }
    }

    /// <summary>
    /// Row-vector affine matrix as Direct3D lays it out: p' = p * M, with M41, M42 the translation.
    /// </summary>
    public struct Matrix
    {
        public float M11, M12, M21, M22, M41, M42;

        public static Matrix Identity
        {
            get { Matrix m = new Matrix(); m.M11 = 1; m.M22 = 1; return m; }
        }

        public static Matrix Translation(Vector3 _v)
        {
            Matrix m = Identity;
            m.M41 = _v.X;
            m.M42 = _v.Y;
            return m;
        }

        public static Matrix RotationZ(float _angle)
        {
            Matrix m = new Matrix();
            m.M11 = m.M22 = (float)System.Math.Cos(_angle);
            m.M12 = (float)System.Math.Sin(_angle);
            m.M21 = -m.M12;
            return m;
        }

        /// <summary>
        /// In this stub _z is ignored, while the real Matrix.Scaling puts it in M33; Translation
        /// likewise drops Z, which the real one stores in M43. Only the six 2D affine entries exist
        /// here.
        /// </summary>
        public static Matrix Scaling(float _x, float _y, float _z)
        {
            Matrix m = new Matrix();
            m.M11 = _x;
            m.M22 = _y;
            return m;
        }

        public void Scale(float _x, float _y, float _z)
        {
            this = Scaling(_x, _y, _z);
        }

        public void Translate(float _x, float _y, float _z)
        {
            this = Translation(new Vector3(_x, _y, _z));
        }

        public static Matrix operator *(Matrix _a, Matrix _b)
        {
            Matrix m = new Matrix();
            m.M11 = _a.M11 * _b.M11 + _a.M12 * _b.M21;
            m.M12 = _a.M11 * _b.M12 + _a.M12 * _b.M22;
            m.M21 = _a.M21 * _b.M11 + _a.M22 * _b.M21;
            m.M22 = _a.M21 * _b.M12 + _a.M22 * _b.M22;
            m.M41 = _a.M41 * _b.M11 + _a.M42 * _b.M21 + _b.M41;
            m.M42 = _a.M41 * _b.M12 + _a.M42 * _b.M22 + _b.M42;
            return m;
        }
    }
}
