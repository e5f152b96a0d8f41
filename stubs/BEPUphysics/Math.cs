// Stand-in for BEPUphysics v1, written from the game's callers (see README).
using Microsoft.Xna.Framework;

namespace BEPUphysics.MathExtensions
{
    /// <summary>
    /// 3x3 matrix, used for inertia tensors and orientations. Rows are M1x, M2x, M3x as in XNA.
    /// </summary>
    public struct Matrix3X3
    {
        public float M11, M12, M13;
        public float M21, M22, M23;
        public float M31, M32, M33;

        public Matrix3X3(float m11, float m12, float m13, float m21, float m22, float m23, float m31, float m32, float m33)
        {
            M11 = m11; M12 = m12; M13 = m13;
            M21 = m21; M22 = m22; M23 = m23;
            M31 = m31; M32 = m32; M33 = m33;
        }

        public static Matrix3X3 Identity
        {
            get { return new Matrix3X3(1, 0, 0, 0, 1, 0, 0, 0, 1); }
        }

        public Vector3 Up
        {
            get { return new Vector3(M21, M22, M23); }
        }

        public Vector3 Down
        {
            get { return new Vector3(-M21, -M22, -M23); }
        }

        public static Matrix3X3 CreateFromAxisAngle(Vector3 axis, float angle)
        {
            return FromMatrix(Matrix.CreateFromAxisAngle(axis, angle));
        }

        internal static Matrix3X3 FromMatrix(Matrix m)
        {
            return new Matrix3X3(m.M11, m.M12, m.M13, m.M21, m.M22, m.M23, m.M31, m.M32, m.M33);
        }

        internal Matrix ToMatrix()
        {
            return new Matrix(M11, M12, M13, 0, M21, M22, M23, 0, M31, M32, M33, 0, 0, 0, 0, 1);
        }

        internal bool IsZero
        {
            get
            {
                return M11 == 0 && M12 == 0 && M13 == 0 && M21 == 0 && M22 == 0 && M23 == 0
                    && M31 == 0 && M32 == 0 && M33 == 0;
            }
        }
    }

    /// <summary>
    /// Position and orientation.
    /// </summary>
    public struct RigidTransform
    {
        /// <summary>
        /// Position and Orientation are internal in this stub, so game code can neither read nor
        /// set them, unlike BEPUphysics, where both are public fields.
        /// </summary>
        internal Vector3 Position;
        internal Quaternion Orientation;

        public RigidTransform(Vector3 position)
        {
            Position = position;
            Orientation = Quaternion.Identity;
        }
    }
}
