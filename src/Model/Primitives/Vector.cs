/*
 * A value-type 3D vector with component-wise arithmetic, dot and cross products, and per-axis Min
 * and Max, which BoxVolume.Extend uses to grow a box. Equality compares the components exactly,
 * with no tolerance, and the hash mixes all three components.
 */
using System;
using System.Globalization;

namespace RALRAREX.Application.Model.Primitives
{
    /// <summary>
    /// A point or direction in space (metres).
    /// </summary>
    public struct Vector : IEquatable<Vector>
    {
        /// <summary>
        /// Setting a component changes only this copy; a Vector read from a property such as
        /// BoxVolume.Min must be replaced whole, as Extend does.
        /// </summary>
        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        public Vector(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// 0 is X, 1 is Y, 2 is Z.
        /// </summary>
        public double this[int i]
        {
            get
            {
                switch (i)
                {
                    case 0: return X;
                    case 1: return Y;
                    case 2: return Z;
                    // Any other index throws, negative ones included.
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        public static Vector operator +(Vector a, Vector b)
        {
            return new Vector(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        }

        public static Vector operator -(Vector a, Vector b)
        {
            return new Vector(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        /// <summary>
        /// There is no division operator, so Normalize and BoxVolume.Center multiply by a
        /// reciprocal or by 0.5.
        /// </summary>
        public static Vector operator *(Vector v, double f)
        {
            return new Vector(v.X * f, v.Y * f, v.Z * f);
        }

        /// <summary>
        /// Example: (3, 4, 0) gives the root of 9 + 16 + 0, which is 5.
        /// </summary>
        public double GetLength()
        {
            return Math.Sqrt(GetSquaredLength());
        }

        public double GetSquaredLength()
        {
            return X * X + Y * Y + Z * Z;
        }

        public double DotProduct(Vector o)
        {
            return X * o.X + Y * o.Y + Z * o.Z;
        }

        public Vector CrossProduct(Vector o)
        {
            // Right-handed: (1,0,0) cross (0,1,0) gives (0*0-0*1, 0*0-1*0, 1*1-0*0) = (0,0,1).
            return new Vector(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        }

        /// <summary>
        /// Returns the unit vector of this direction; this vector stays unchanged.
        /// </summary>
        public Vector Normalize()
        {
            // A zero vector has length 0, so 1.0/0 is positive infinity and 0 times infinity makes
            // every component NaN; nothing throws.
            return this * (1.0 / GetLength());
        }

        /// <summary>
        /// Taken per component, so the result can be neither a nor b: Min((1,5,0),(3,2,0)) is
        /// (1,2,0).
        /// </summary>
        public static Vector Min(Vector a, Vector b)
        {
            return new Vector(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Min(a.Z, b.Z));
        }

        public static Vector Max(Vector a, Vector b)
        {
            return new Vector(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y), Math.Max(a.Z, b.Z));
        }

        public bool Equals(Vector o)
        {
            return X.Equals(o.X) && Y.Equals(o.Y) && Z.Equals(o.Z);
        }

        public override bool Equals(object obj)
        {
            return obj is Vector && Equals((Vector)obj);
        }

        public override int GetHashCode()
        {
            // The factor 397 makes swapped coordinates such as (1,2,0) and (2,1,0) hash
            // differently in most cases.
            return (X.GetHashCode() * 397 ^ Y.GetHashCode()) * 397 ^ Z.GetHashCode();
        }

        public override string ToString()
        {
            // The invariant culture keeps a decimal point whatever the user's locale, e.g. "(1.5,
            // 0, -2)".
            return string.Format(CultureInfo.InvariantCulture, "({0}, {1}, {2})", X, Y, Z);
        }
    }
}
