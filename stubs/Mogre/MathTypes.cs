// Stand-in for Mogre, the .NET wrapper of the OGRE 3D engine, which cannot be had here. It draws
// nothing. This file: the math value types, which compute for real.
namespace Mogre
{
    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// This indexer is read-only here, and an index outside 0 to 2 throws. OGRE's Vector3
        /// indexer can also be assigned through.
        /// </summary>
        public float this[int i]
        {
            get
            {
                switch (i)
                {
                    case 0: return x;
                    case 1: return y;
                    case 2: return z;
                    default: throw new System.IndexOutOfRangeException();
                }
            }
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);

        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);
    }

    public struct Radian
    {
        private readonly float mValue;

        public Radian(float r)
        {
            mValue = r;
        }

        public float ValueRadians => mValue;
    }

    public struct ColourValue
    {
        public float r, g, b, a;

        public ColourValue(float red, float green, float blue, float alpha = 1f)
        {
            r = red;
            g = green;
            b = blue;
            a = alpha;
        }
    }

    public class Ray
    {
        public Ray()
            : this(new Vector3(0, 0, 0), new Vector3(0, 0, 1))
        {
        }

        public Ray(Vector3 origin, Vector3 direction)
        {
            Origin = origin;
            Direction = direction;
        }

        public Vector3 Origin { get; set; }
        public Vector3 Direction { get; set; }
    }

    /// <summary>
    /// 4x4 matrix, row-major as in OGRE.
    /// </summary>
    public class Matrix4
    {
        private readonly float[,] m = new float[4, 4];

        internal static Matrix4 Identity()
        {
            var result = new Matrix4();
            for (int i = 0; i < 4; i++)
            {
                result.m[i, i] = 1;
            }
            return result;
        }

        public static Matrix4 operator *(Matrix4 a, Matrix4 b)
        {
            var result = new Matrix4();
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    for (int k = 0; k < 4; k++)
                    {
                        result.m[i, j] += a.m[i, k] * b.m[k, j];
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Transforms the point (w = 1) and divides by the resulting w.
        /// </summary>
        public static Vector3 operator *(Matrix4 a, Vector3 v)
        {
            float invW = 1f / (a.m[3, 0] * v.x + a.m[3, 1] * v.y + a.m[3, 2] * v.z + a.m[3, 3]);
            return new Vector3(
                (a.m[0, 0] * v.x + a.m[0, 1] * v.y + a.m[0, 2] * v.z + a.m[0, 3]) * invW,
                (a.m[1, 0] * v.x + a.m[1, 1] * v.y + a.m[1, 2] * v.z + a.m[1, 3]) * invW,
                (a.m[2, 0] * v.x + a.m[2, 1] * v.y + a.m[2, 2] * v.z + a.m[2, 3]) * invW);
        }
    }
}
