/*
 * Computes a grid of float values over a rectangle in an axis-aligned plane. For every position of
 * every Quelle, it adds that position's strength factor divided by the squared distance to each
 * grid point, scaled by attenuation factors from the Bauteile in between. Do sizes the grid with
 * GetTextureDimensions and dispatches on the Adaptiv flag. DoFast casts triangle shadows of each
 * Bauteil from the source position onto the plane and multiplies per-pixel factors, using one
 * RenderData whose cache lives across all positions. DoAdaptiv traces a segment from each position
 * to each grid point and chains the factors of the Bauteile it hits.
 */
using Mogre;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RALRAREX.Application.Model.Basics;
using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;

namespace RALRAREX.Application.Calculations.Verteilung
{
    public class VerteilungsBerechnung
    {
        /// <summary>
        /// Caps the larger grid side; it is static and writable, so changing it affects every later
        /// call.
        /// </summary>
        internal static int MAX_TEXTURE_SIZE = 2048;

        /// <summary>
        /// Per-Bauteil values that stay the same between source positions: its triangles, its
        /// thickness, and the factor already looked up for each nuclide name.
        /// </summary>
        private class BauteilCacheData
        {
            public IEnumerable<Triangle> Triangles;
            public double DickeM;
            public Dictionary<string, double> NuklidRPSF = new Dictionary<string, double>();
        }

        /// <summary>
        /// Holds the plane, the grid size, and the helpers that turn Bauteil triangles into
        /// shadowed pixels. DoFast builds one per call and re-targets it with Init for each source
        /// position.
        /// </summary>
        private class RenderData
        {
            private Vector mPosition;
            private readonly PlaneArea mPlane;
            private string mNuklidName;

            /// <summary>
            /// Keyed by the Bauteil object, so triangles and thickness are fetched once per
            /// calculation rather than once per source position.
            /// </summary>
            private readonly Dictionary<IBauteilBase, BauteilCacheData> mBauteilCache = new Dictionary<IBauteilBase, BauteilCacheData>();
            private readonly IBauteilPolygonProvider mBauteilPolygonProvider;
            private readonly int mWidth;
            private readonly int mHeight;
            private readonly ITriangleShadowProjector mShadowProjector;
            private readonly WorldSpaceToImageSpaceProjector mWorldSpaceToImageSpace;
            private readonly IPlaneAreaClipper mClipper;
            private readonly IRasterizer mRasterizer;

            public RenderData(PlaneArea plane, int width, int height, IBauteilPolygonProvider bauteilPolygonProvider)
            {
                mBauteilPolygonProvider = bauteilPolygonProvider;
                mWidth = width;
                mHeight = height;
                mPlane = plane;
                mShadowProjector = new TriangleShadowProjector(mPlane);
                mClipper = new PlaneAreaClipper(mPlane, false);
                mWorldSpaceToImageSpace = new WorldSpaceToImageSpaceProjector(mPlane, width, height);
                mRasterizer = new RasterizerBresenham();
            }

            /// <summary>
            /// Has to run before RenderBauteil for each source position, because RenderBauteil
            /// reads the shadow origin and the nuclide key for the factor cache.
            /// </summary>
            public void Init(Vector position, string nuklidName)
            {
                mPosition = position;
                mNuklidName = nuklidName;
            }

            /// <summary>
            /// Fills the cache entry on first use and resolves the nuclide factor once. It then
            /// projects each triangle's shadow from the current position onto the plane, clips it,
            /// converts it to pixel coordinates and rasterizes it. The caller's pixelAction decides
            /// how the factor combines with earlier ones.
            /// </summary>
            public void RenderBauteil(IBauteilBase bauteil, Action<int, int, float> pixelAction)
            {
                BauteilCacheData cacheData;
                if (!mBauteilCache.TryGetValue(bauteil, out cacheData))
                {
                    cacheData = new BauteilCacheData();
                    cacheData.Triangles = mBauteilPolygonProvider.GetBauteilTriangles(bauteil);
                    cacheData.DickeM = bauteil.GetDicke();
                    mBauteilCache.Add(bauteil, cacheData);
                }

                double rpsfFaktor;
                // The factor depends on the nuclide as well as the Bauteil, so it is cached per
                // name inside the Bauteil's entry; GetRPSF receives the stored thickness
                // multiplied by 100.
                if (!cacheData.NuklidRPSF.TryGetValue(mNuklidName, out rpsfFaktor))
                {
                    rpsfFaktor = bauteil.GetNuklidRPSFs(mNuklidName).GetRPSF(cacheData.DickeM * 100);
                    cacheData.NuklidRPSF[mNuklidName] = rpsfFaktor;
                }
                float floatFaktor = (float)rpsfFaktor;

                // Render triangles
                foreach (Triangle triangle in cacheData.Triangles)
                {
                    // Project shadow
                    Polygon shadowPolygon = mShadowProjector.Project(mPosition, triangle);
                    // TriangleShadowProjector returns null for a triangle that does not face the
                    // source position, so such a triangle casts no shadow.
                    if (shadowPolygon == null)
                    {
                        continue;
                    }

                    // Clip shadow polygon to given plane
                    Polygon clippedPolygon = mClipper.Clip(shadowPolygon);
                    if (clippedPolygon == null)
                    {
                        continue;
                    }

                    // Project polygon into image space
                    Polygon imagePolygon = mWorldSpaceToImageSpace.Project(clippedPolygon);
                    mRasterizer.Rasterize(imagePolygon, (x, y) =>
                    {
                        pixelAction(x, y, floatFaktor);
                    });
                }
            }
        }

        /// <summary>
        /// Rounds each extent divided by the resolution to the nearest integer. If the larger side
        /// exceeds MAX_TEXTURE_SIZE, the resolution is recomputed so that side equals the cap and
        /// the other side scales to match. Example: 10 by 5 at 0.001 gives 10000 by 5000, then
        /// resolution 10/2048, which yields 2048 by 1024. An extent below half the resolution
        /// rounds to 0.
        /// </summary>
        public static void GetTextureDimensions(double dim1, double dim2, double aufloesung, out int width, out int height)
        {
            if (dim1 <= 0 || dim2 <= 0)
            {
                throw new ArgumentException("Dim1 und Dim2 müssen größer 0 sein.");
            }
            if (aufloesung <= 0)
            {
                throw new ArgumentException("Auflösung muss größer 0 sein.");
            }

            width = (int)(dim1 / aufloesung + 0.5);
            height = (int)(dim2 / aufloesung + 0.5);
            if (width >= height && width > MAX_TEXTURE_SIZE)
            {
                aufloesung = dim1 / MAX_TEXTURE_SIZE;
                width = MAX_TEXTURE_SIZE;
                height = (int)(dim2 / aufloesung + 0.5);
            }
            else if (height >= width && height > MAX_TEXTURE_SIZE)
            {
                aufloesung = dim2 / MAX_TEXTURE_SIZE;
                height = MAX_TEXTURE_SIZE;
                width = (int)(dim1 / aufloesung + 0.5);
            }
        }

        /// <summary>
        /// Places the two in-plane extents on the plane's axes with zero on the fixed axis, so XZ
        /// with 4 and 3 gives (4,0,3).
        /// </summary>
        public static Vector GetDimensionVector(Ebene ebene, double dim1, double dim2)
        {
            if (ebene == Ebene.XY)
            {
                return new Vector(dim1, dim2, 0);
            }
            else if (ebene == Ebene.XZ)
            {
                return new Vector(dim1, 0, dim2);
            }
            else if (ebene == Ebene.YZ)
            {
                return new Vector(0, dim1, dim2);
            }
            throw new ArgumentOutOfRangeException("Unbekannter Wert für VerteilungsEbene.");
        }

        private static Vector3 ToMogre(Vector v)
        {
            return new Vector3((float)v.X, (float)v.Y, (float)v.Z);
        }

        private static Vector3 ToMogreVector(double x, double y, double z)
        {
            return new Vector3((float)x, (float)y, (float)z);
        }

        /// <summary>
        /// Führt die Berechnung der Verteilung mit den gegebenen Parametern aus.
        /// </summary>
        /// <param name="verteilung">Die Verteilung, die berechnet werden soll.</param>
        /// <param name="quellen">Die Quellen, die für die Berechnung verwendet werden sollen.</param>
        /// <param name="bauteile">Die Bauteile, die für die Berechnung und Raumkorrektur verwendet werden sollen.</param>
        /// <param name="resultWidth">Die Breite der Ergebnistextur.</param>
        /// <param name="progressWatcher">Erhält Informationen über den Fortschritt der Berechnung.</param>
        /// <returns>Ein Array von floats der Größe resultWidth * resultHeight, wobei Element x + y * resultWidth das Ergebnis für Punkt (x, y) ist.</returns>
        public static float[] Do
            (
            IVerteilung verteilung,
            IEnumerable<IQuelle> quellen,
            IEnumerable<IBauteil> bauteile,
            out int resultWidth,
            Action<double> progressWatcher = null
            )
        {
            double aufloesung = verteilung.Aufloesung;

            int resultHeight;
            GetTextureDimensions(verteilung.Dim1, verteilung.Dim2, aufloesung, out resultWidth, out resultHeight);

            // CancellationToken.None is never cancelled, so neither path returns null when called
            // from here.
            if (verteilung.Adaptiv)
            {
                return DoAdaptiv(verteilung, quellen, bauteile, resultWidth, resultHeight, progressWatcher, CancellationToken.None);
            }
            else
            {
                return DoFast(verteilung, quellen, bauteile, resultWidth, resultHeight, progressWatcher, CancellationToken.None);
            }
        }

        private static float[] DoFast(IVerteilung verteilung, IEnumerable<IQuelle> quellen, IEnumerable<IBauteil> bauteile, int resultWidth, int resultHeight, Action<double> progressWatcher, CancellationToken cancellationToken)
        {
            ////////////////////////
            /// Init
            IBauteilPolygonProvider bauteilPolygonProvider = new BauteilPolygonProvider();

            BauteilFinder bauteilFinder = new BauteilFinder(bauteile);
            // The plane rectangle runs from the Verteilung's origin to the origin plus its two
            // extents placed on the plane's axes.
            Vector startVec = new Vector(verteilung.X, verteilung.Y, verteilung.Z);
            Vector endVec = startVec + GetDimensionVector(verteilung.Dimensionen, verteilung.Dim1, verteilung.Dim2);

            bool raumPunktBereinigt = verteilung.Raumkorrektur;

            // finalResult sums over all source positions. positionResult holds the product of
            // Bauteil factors per pixel for the current position only. hitByAny marks pixels
            // shadowed by any Bauteil for that position.
            float[] finalResult = new float[resultWidth * resultHeight];
            float[] positionResult = new float[resultWidth * resultHeight];
            BitArray mask = new BitArray(resultWidth * resultHeight);
            bool[] hitByAny = new bool[resultWidth * resultHeight];

            PlaneArea plane = new PlaneArea(startVec, endVec);

            RenderData renderData = new RenderData(plane, resultWidth, resultHeight, bauteilPolygonProvider);

            // Multiplies a pixel at most once per masked Bauteil group. Unterbauteile are rendered
            // before their parent, so if a Unterbauteil with 0.2 and its parent with 0.5 both
            // cover a pixel, the pixel gets 0.2.
            Action<int, int, float> pixelActionWithMask = (x, y, faktor) =>
             {
                 int index = y * resultWidth + x;
                 if (!mask[index])
                 {
                     mask[index] = true;
                     hitByAny[index] = true;
                     positionResult[index] *= faktor;
                 }
             };

            // Multiplies on every hit, so separate Bauteile stack: two covering one pixel at 0.5
            // each leave 0.25.
            Action<int, int, float> pixelActionNoMask = (x, y, faktor) =>
            {
                int index = y * resultWidth + x;
                hitByAny[index] = true;
                positionResult[index] *= faktor;
            };

            WorldSpaceToImageSpaceProjector worldSpaceToImageSpace = new WorldSpaceToImageSpaceProjector(plane, resultWidth, resultHeight);

            int progressAnzahl = 1;
            if (progressWatcher != null)
            {
                progressAnzahl = quellen.Sum(q => q.Positionen.Count());
            }
            int counter = 0;
            ////////////////////////
            /// Calculation
            foreach (var quelle in quellen)
            {
                foreach (var position in quelle.Positionen)
                {
                    float FaktorQ_d_uSv = (float)position.GetDL_h_pro_Tag(verteilung.Zeit, null);
                    Vector quellePos = new Vector(position.Position.X, position.Position.Y, position.Position.Z);
                    // The query box is the bounding box of the plane rectangle and the source
                    // position, which contains every segment from the source to a point of the
                    // rectangle.
                    IEnumerable<IBauteil> closeBauteile = bauteilFinder.FindBauteile(Vector.Min(plane.Min, quellePos), Vector.Max(plane.Max, quellePos));
                    bool hatEigenabschirmung = position.Abschirmung != null || quelle.Abschirmung != null || position.Position.Abschirmung != null;

                    renderData.Init(quellePos, quelle.Nuklid.Name);

                    // Reset to 1, the neutral value for the factors multiplied in below, rather
                    // than cleared to 0.
                    for (int i = 0; i < positionResult.Length; i++)
                    {
                        positionResult[i] = 1;
                    }

                    Array.Clear(hitByAny, 0, resultWidth * resultHeight);
                    foreach (IBauteil bauteil in closeBauteile)
                    {
                        // Checked between Bauteile; a cancellation discards all partial results.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            return null;
                        }

                        Action<int, int, float> pixelAction;
                        // The mask is cleared per Bauteil that has Unterbauteile, so the
                        // once-per-pixel rule applies within that group only.
                        if (bauteil.Unterbauteile.Any())
                        {
                            pixelAction = pixelActionWithMask;
                            mask.SetAll(false);
                        }
                        else
                        {
                            pixelAction = pixelActionNoMask;
                        }

                        foreach (IUnterbauteil unterbauteil in bauteil.Unterbauteile)
                        {
                            renderData.RenderBauteil(unterbauteil, pixelAction);
                        }

                        renderData.RenderBauteil(bauteil, pixelAction);
                    }

                    // Runs after all shadows for this position are rendered; each row writes only
                    // its own indices of finalResult, so rows need no locking.
                    Parallel.For(0, resultHeight, y =>
                    {
                        int by = y * resultWidth;
                        for (int x = 0; x < resultWidth; x++)
                        {
                            Vector v2 = worldSpaceToImageSpace.Unproject(x, y);
                            Vector v1 = quellePos;
                            double entfernung = (v2 - v1).GetSquaredLength();
                            int resultIndex = by + x;

                            // A shadowed pixel adds strength times the factor product over the
                            // squared distance: strength 8, product 0.5 and squared distance 4 add
                            // 1. An unshadowed pixel adds the unattenuated 2 only when the
                            // position has its own shielding or Raumkorrektur is off; otherwise it
                            // gets nothing from this position.
                            if (hitByAny[resultIndex])
                            {
                                finalResult[resultIndex] += positionResult[resultIndex] * FaktorQ_d_uSv / (float)entfernung;
                            }
                            else if (hatEigenabschirmung || !raumPunktBereinigt)
                            {
                                finalResult[resultIndex] += FaktorQ_d_uSv / (float)entfernung;
                            }

                        }
                    });
                    counter++;

                    if (progressWatcher != null)
                    {
                        progressWatcher((double)counter / progressAnzahl);
                    }
                }
            }

            if (progressWatcher != null)
            {
                progressWatcher(1);
            }

            return finalResult;
        }

        /// <summary>
        /// Samples every grid point directly. For each position of each Quelle it collects the
        /// Bauteile hit on the segment from the position to the point and chains their factors. It
        /// then adds strength times the chained factor over the squared distance.
        /// </summary>
        private static float[] DoAdaptiv(IVerteilung verteilung, IEnumerable<IQuelle> quellen, IEnumerable<IBauteil> bauteile, int resultWidth, int resultHeight, Action<double> progressWatcher, CancellationToken cancellationToken)
        {
            OptimizedBauteilIntersector bauteilIntersector = new OptimizedBauteilIntersector(bauteile, new BauteilPolygonProvider());

            Vector start = new Vector(verteilung.X, verteilung.Y, verteilung.Z);
            // Grid point x lies x times Dim1 / width from the origin: width 4 and Dim1 2 give
            // offsets 0, 0.5, 1 and 1.5.
            double stepX = verteilung.Dim1 / resultWidth;
            double stepY = verteilung.Dim2 / resultHeight;

            float[] result = new float[resultWidth * resultHeight];
            int progressCounter = 0;
            Parallel.For(0, resultHeight, (y) =>
            {
                // Each row gets its own list, so parallel rows never share one.
                List<BauteilHit> hits = new List<BauteilHit>(128);
                int indexY = y * resultWidth;
                // After cancellation, rows not yet started return at once, and rows in progress
                // stop after their current pixel.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }
                for (int x = 0; x < resultWidth; x++)
                {
                    Vector end = start + GetDimensionVector(verteilung.Dimensionen, x * stepX, y * stepY);

                    foreach (var quelle in quellen)
                    {
                        foreach (IQuellePosition quellenposition in quelle.Positionen)
                        {
                            double faktorQuelle = quellenposition.GetDL_h_pro_Tag(verteilung.Zeit, null);
                            bool hatEigenabschirmung = quellenposition.Abschirmung != null || quelle.Abschirmung != null || quellenposition.Position.Abschirmung != null;

                            IPosition quellePosition = quellenposition.Position;
                            // Cleared so hits from the previous source position are not counted
                            // again.
                            hits.Clear();
                            Vector startQuelle = new Vector(quellePosition.X, quellePosition.Y, quellePosition.Z);
                            bauteilIntersector.IntersectBauteileInLine(hits, startQuelle, end);

                            double entfernung = (end - startQuelle).GetSquaredLength();
                            if (hits.Count > 0 || hatEigenabschirmung || !verteilung.Raumkorrektur)
                            {
                                // The chained factor depends on the order of the hits, so they are
                                // sorted with BauteilHitComparer before combining.
                                hits.Sort(BauteilHitComparer.INSTANCE);

                                // Starts at 1, meaning no attenuation. For each hit, TryGetDicke
                                // maps the running factor to a value, the Bauteil's thickness
                                // times 100 is added, and GetRPSF of the sum becomes the new
                                // factor, clamped so it never rises. A null from TryGetDicke
                                // leaves the factor unchanged. Example: running 0.4, TryGetDicke
                                // 3, thickness 0.02 gives GetRPSF(5); a result of 0.25 is kept,
                                // while 0.5 leaves 0.4.
                                double rpsfFaktorSum = 1;
                                foreach (BauteilHit hit in hits)
                                {
                                    IRPSFResolver resolver = hit.Bauteil.GetNuklidRPSFs(quelle.Nuklid.Name);
                                    double? dicke = resolver.TryGetDicke(rpsfFaktorSum);
                                    if (dicke != null)
                                    {
                                        double rpsfFaktor = resolver.GetRPSF(hit.Bauteil.GetDicke() * 100 + dicke.Value);
                                        if (rpsfFaktor >= rpsfFaktorSum)
                                        {
                                            rpsfFaktor = rpsfFaktorSum;
                                        }

                                        rpsfFaktorSum = rpsfFaktor;
                                    }
                                }

                                // Only this row's iteration writes this index, so += needs no
                                // lock.
                                result[indexY + x] += (float)(faktorQuelle * rpsfFaktorSum / entfernung);
                            }
                        }
                    }

                    // The counter is shared by all rows, hence Interlocked. Progress is reported
                    // every 150 pixels and may be invoked from worker threads.
                    int counter = Interlocked.Increment(ref progressCounter);
                    if (counter % 150 == 0)
                    {
                        progressWatcher?.Invoke((double)counter / (resultWidth * resultHeight));
                    }
                    if (cancellationToken.IsCancellationRequested)
                    {
                        return;
                    }
                }
            });

            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            progressWatcher?.Invoke(1);



            return result;
        }
    }
}
