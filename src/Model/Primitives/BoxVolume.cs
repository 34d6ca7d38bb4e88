namespace RALRAREX.Application.Model.Primitives
{
    /// <summary>
    /// An axis-aligned box between two corners.
    /// </summary>
    public class BoxVolume
    {
        /// <summary>
        /// The default box spans 20 m around the origin, so a scene without parts still has a
        /// camera distance and view width.
        /// </summary>
        public BoxVolume()
        {
            Min = new Vector(-10, -10, -10);
            Max = new Vector(10, 10, 10);
        }

        public Vector Min { get; set; }
        public Vector Max { get; set; }

        public Vector Center => (Min + Max) * 0.5;

        public Vector Size => Max - Min;

        /// <summary>
        /// Grows the box so that it holds p.
        /// </summary>
        public void Extend(Vector p)
        {
            Min = Vector.Min(Min, p);
            Max = Vector.Max(Max, p);
        }

        public override bool Equals(object obj)
        {
            var o = obj as BoxVolume;
            return o != null && Min.Equals(o.Min) && Max.Equals(o.Max);
        }

        public override int GetHashCode()
        {
            return Min.GetHashCode() * 397 ^ Max.GetHashCode();
        }
    }
}
