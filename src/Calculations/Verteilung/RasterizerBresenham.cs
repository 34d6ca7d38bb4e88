/*
 * Turns a polygon's XY projection into integer pixel positions passed to a callback; Z is dropped
 * and coordinates are truncated to int. The polygon is split into a fan of triangles from vertex
 * 0. For each triangle, Bresenham walks record the lowest and highest x touched in each row. Each
 * row span is then trimmed with barycentric tests, and pixelAction is called for every x left in
 * it. The two per-row arrays belong to the instance and are overwritten by every triangle.
 */
namespace RALRAREX.Application.Calculations.Verteilung
{
    using RALRAREX.Application.Model.Primitives;
    using System;

    public class RasterizerBresenham : IRasterizer
    {
        /// <summary>
        /// Row arrays are indexed directly by y, so every projected vertex y has to lie in 0..4095.
        /// </summary>
        const int MAX_TEX_SIZE = 4096;

        private readonly int[] mMinxpos = new int[MAX_TEX_SIZE];
        private readonly int[] mMaxxpos = new int[MAX_TEX_SIZE];

        public RasterizerBresenham()
        {
        }

        /// <summary>
        /// dimy[0] and dimy[1] track the lowest and highest row touched; the arrays track the
        /// lowest and highest x per row.
        /// </summary>
        private unsafe void FillMinMax(int* dimy, int[] minxpos, int[] maxxpos, Vec2i p)
        {
            if (p.Y < dimy[0])
            {
                dimy[0] = p.Y;
            }
            if (p.Y > dimy[1])
            {
                dimy[1] = p.Y;
            }
            if (p.X < minxpos[p.Y])
            {
                minxpos[p.Y] = p.X;
            }
            if (p.X > maxxpos[p.Y])
            {
                maxxpos[p.Y] = p.X;
            }
        }

        /// <summary>
        /// The walk does not visit its start point, which is why RasterDreieck adds the three
        /// corners separately afterwards.
        /// </summary>
        private unsafe void FillMinMax(int* dimy, int[] minxpos, int[] maxxpos, Vec2f start, Vec2f ende)
        {
            var bh = new Bresenham();
            bh.Init((int)start.X, (int)start.Y, (int)ende.X, (int)ende.Y);
            bh.VisitPointsOnLine((Vec2i p) =>
            {
                FillMinMax(dimy, minxpos, maxxpos, p);
            });
        }

        public unsafe void Rasterize(Polygon polygon, Action<int, int> pixelAction)
        {
            if (polygon.VertexCount < 3)
            {
                return;
            }
            // One three-slot triangle is reused for the whole fan.
            Vec2f* v1 = stackalloc Vec2f[3];
            v1[0].FromVector(polygon[0]);
            v1[1].FromVector(polygon[1]);
            v1[2].FromVector(polygon[2]);

            RasterDreieck(v1, pixelAction);
            for (int i = 3; i < polygon.VertexCount; i++)
            {
                // Keeps vertex 0 and shifts the last vertex into the middle slot. Example, a
                // pentagon gives triangles 0-1-2, 0-2-3 and 0-3-4.
                v1[1] = v1[2];
                v1[2].FromVector(polygon[i]);
                RasterDreieck(v1, pixelAction);
            }
        }

        /// <summary>
        /// Builds the line f(x,y) = (a.Y−b.Y)x + (b.X−a.X)y + (a.X·b.Y − b.X·a.Y), which is zero
        /// through a and b. parts[3] is f at c, so f(p)/f(c) is c's barycentric weight. Example:
        /// a=(1,0), b=(0,1), c=(0,0) gives parts −1, −1, 1 and f(c)=1.
        /// </summary>
        private unsafe void fr_parts(Vec2f a, Vec2f b, Vec2f c, float* parts)
        {
            parts[0] = a.Y - b.Y;
            parts[1] = b.X - a.X;
            parts[2] = a.X * b.Y - b.X * a.Y;
            parts[3] = parts[0] * c.X + parts[1] * c.Y + parts[2];
        }

        private unsafe float fri_part(float* parts, int actX, int actY)
        {
            return parts[0] * actX + parts[1] * actY + parts[2];
        }

        /// <summary>
        /// A pixel corner passes when all three weights lie in [0,1]. For a degenerate triangle
        /// f(c) is 0, the divisions give infinity or NaN, and every check fails, so no pixel is
        /// drawn.
        /// </summary>
        private unsafe bool Check(int actX, int actY, float* parts12, float* parts20, float* parts01)
        {
            var A = fri_part(parts12, actX, actY) / parts12[3];
            var B = fri_part(parts20, actX, actY) / parts20[3];
            var C = fri_part(parts01, actX, actY) / parts01[3];

            return A >= 0 && A <= 1 && B >= 0 && B <= 1 && C >= 0 && C <= 1;
        }

        /// <summary>
        /// Moves startX right and endeX left until each passes Check. If no pixel in the row
        /// passes, startX ends at endeX+1 and the caller's loop draws nothing.
        /// </summary>
        private unsafe void LineClamp(ref int startX, ref int endeX, int y, float* parts12, float* parts20, float* parts01)
        {
            while (!Check(startX, y, parts12, parts20, parts01))
            {
                startX++;
                if (startX > endeX)
                {
                    return;
                }
            }

            while (!Check(endeX, y, parts12, parts20, parts01))
            {
                endeX--;
                if (endeX < startX)
                {
                    return;
                }
            }
        }

        private unsafe void RasterDreieck(Vec2f* dreieck, Action<int, int> pixelAction)
        {
            // Starts the row range inverted so that the first point sets the minimum.
            int* dimy = stackalloc int[2] { MAX_TEX_SIZE, 0 };
            // Resets only the rows this triangle can touch. Example, ys 2.3 and 7.8: minlen is 2
            // and maxlen is (int)9.3 = 9. Min x starts at int.MaxValue and max x at 0, so the
            // first point in a row sets both.
            int minlen = Math.Max((int)Math.Min(Math.Min(dreieck[0].Y, dreieck[1].Y), dreieck[2].Y), 0);
            int maxlen = Math.Min((int)(Math.Max(Math.Max(dreieck[0].Y, dreieck[1].Y), dreieck[2].Y) + 1.5f), mMinxpos.Length);
            Array.Clear(mMaxxpos, minlen, maxlen - minlen);
            for (int i = minlen; i < maxlen; i++)
            {
                mMinxpos[i] = int.MaxValue;
            }

            FillMinMax(dimy, mMinxpos, mMaxxpos, dreieck[0], dreieck[1]);
            FillMinMax(dimy, mMinxpos, mMaxxpos, dreieck[1], dreieck[2]);
            FillMinMax(dimy, mMinxpos, mMaxxpos, dreieck[2], dreieck[0]);
            FillMinMax(dimy, mMinxpos, mMaxxpos, new Vec2i((int)dreieck[0].X, (int)dreieck[0].Y));
            FillMinMax(dimy, mMinxpos, mMaxxpos, new Vec2i((int)dreieck[1].X, (int)dreieck[1].Y));
            FillMinMax(dimy, mMinxpos, mMaxxpos, new Vec2i((int)dreieck[2].X, (int)dreieck[2].Y));

            float* parts12 = stackalloc float[4];
            float* parts20 = stackalloc float[4];
            float* parts01 = stackalloc float[4];
            fr_parts(dreieck[1], dreieck[2], dreieck[0], parts12);
            fr_parts(dreieck[2], dreieck[0], dreieck[1], parts20);
            fr_parts(dreieck[0], dreieck[1], dreieck[2], parts01);

            for (int y = dimy[0], ende = Math.Min(dimy[1] + 1, MAX_TEX_SIZE); y < ende; y++)
            {
                int startX = mMinxpos[y];
                // The span reaches one pixel past the recorded maximum; LineClamp trims it back if
                // that pixel fails Check.
                int endeX = mMaxxpos[y] + 1;
                LineClamp(ref startX, ref endeX, y, parts12, parts20, parts01);
                for (int d = startX; d <= endeX; d++)
                {
                    pixelAction(d, y);
                }
            }

        }

        private struct Vec2f
        {
            public float X;
            public float Y;

            public void FromVector(Vector v)
            {
                X = (float)v.X;
                Y = (float)v.Y;
            }
        }

        private struct Vec2i
        {
            public int X;
            public int Y;

            public Vec2i(int x, int y)
            {
                X = x;
                Y = y;
            }
        }

        // Note: converted from C and extended to all 8 octants.
        // Also 'Init' can be used to later re-use the algorithm
        // for another line.
        private struct Bresenham
        {
            /// <summary>
            /// These fields carry the walk state between Init and VisitPointsOnLine: position, step
            /// count t and the error term.
            /// </summary>
            private int x;
            private int y;
            private int t;

            private int dx;
            private int dy;
            private int pdx;
            private int pdy;
            private int ddx;
            private int ddy;
            private int es;
            private int el;
            private int err;
            private int incx;
            private int incy;

            /// <summary>
            /// el is the length along the longer axis and also the step count, and es is the
            /// shorter length. pdx/pdy is the straight step and ddx/ddy the diagonal step. Example
            /// (0,0)→(5,2): x-major, es=2, el=5, err=2. When dx equals dy the y-major branch is
            /// used and every step is diagonal.
            /// </summary>
            public void Init(int xstart, int ystart, int xend, int yend)
            {
                dx = xend - xstart; dy = yend - ystart;
                incx = Sign(dx); incy = Sign(dy);
                if (dx < 0) dx = -dx;
                if (dy < 0) dy = -dy;
                if (dx > dy)
                {
                    pdx = incx; pdy = 0;
                    ddx = incx; ddy = incy;
                    es = dy; el = dx;
                }
                else
                {
                    pdx = 0; pdy = incy;
                    ddx = incx; ddy = incy;
                    es = dx; el = dy;
                }
                x = xstart; y = ystart;
                err = el / 2; t = 0;
            }

            /// <summary>
            /// Steps before each call, so it visits the end point but not the start point. Example
            /// (0,0)→(5,2) visits (1,0),(2,1),(3,1),(4,2),(5,2). A zero-length line visits nothing.
            /// </summary>
            public void VisitPointsOnLine(Action<Vec2i> pointAction)
            {
                while (t < el)
                {
                    err -= es;
                    if (err < 0)
                    {
                        err += el;
                        x += ddx;
                        y += ddy;
                    }
                    else
                    {
                        x += pdx;
                        y += pdy;
                    }

                    pointAction(new Vec2i { X = x, Y = y });
                    t++;
                }
            }

            /// <summary>
            /// Zero gives +1; for an axis-parallel line es is 0, the error never goes negative, and
            /// the diagonal step using this sign is never taken.
            /// </summary>
            static int Sign(int x)
            {
                if (x < 0)
                {
                    return -1;
                }
                else
                {
                    return 1;
                }
            }
        }
    }
}
