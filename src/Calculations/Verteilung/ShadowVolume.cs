/*
 * Models a triangular prism between a front triangle and a back triangle, where the back is either
 * given directly or made by pushing each front corner away from a starting point by a fixed
 * distance. CollideWithPlane tests all nine prism edges against a plane and keeps hits whose fx
 * lies between 0 and 1. It then walks from the last kept hit through an edge-adjacency table to
 * order the hit points into a polygon. GetEdge fixes the edge numbering that both the hit array
 * and the adjacency table use.
 */
#region Using Directives

using RALRAREX.Application.Model.Primitives;
using RALRAREX.Application.Model.Views;

using System;
using System.Collections.Generic;

#endregion

namespace RALRAREX.Application.Calculations.Verteilung
{
    public class ShadowVolume
    {
        #region Private Constants

        /// <summary>
        /// A 9 by 9 table indexed by GetEdge edge numbers; a nonzero entry at [a, b] lets the walk
        /// in CollideWithPlane step from a hit on edge a to a hit on edge b.
        /// </summary>
        private static readonly byte[,] ADJACENCE_MATRIX;

        #endregion Private Constants

        #region Constructors
        
        /// <summary>
        /// Runs once, before the first use of the class, so the table is filled before any
        /// CollideWithPlane call.
        /// </summary>
        static ShadowVolume()
        {
            ADJACENCE_MATRIX = new byte[,]
            { 
                { 0, 1, 1, 1, 1, 0, 1, 0, 0 },
                { 1, 0, 1, 0, 1, 1, 0, 1, 0 },
                { 1, 1, 0, 1, 0, 1, 0, 0, 1 },
                { 1, 0, 1, 0, 1, 1, 1, 0, 1 },
                { 1, 1, 0, 1, 0, 1, 1, 1, 0 },
                { 0, 1, 1, 1, 1, 0, 0, 1, 1 },
                { 1, 0, 0, 1, 1, 0, 0, 1, 1 },
                { 0, 1, 0, 0, 1, 1, 1, 0, 1 },
                { 0, 0, 1, 1, 0, 1, 1, 1, 0 }
            };
        }

        /// <summary>
        ///     Konstruktor
        /// </summary>
        /// <param name="front">Front-Polygon</param>
        /// <param name="startingPos">Projektions-Startposition</param>
        /// <param name="distance">Projektions-Distanz</param>
        public ShadowVolume(Triangle front, Vector startingPos, double distance)
        {
            Vector[] backPoints = new Vector[3];

            // Back corner i is built from front corner i, which the connecting edges 3 to 5 in
            // GetEdge rely on.
            for (int i = 0; i < 3; i++)
            {
                Vector projectionTarget = front[i];
                Vector fwd = (projectionTarget - startingPos).Normalize();
                // The corner moves further along the ray from startingPos through it; e.g.
                // startingPos (0,0,0), corner (1,0,0), distance 2 gives (3,0,0) if Normalize
                // yields a unit vector.
                backPoints[i] = projectionTarget + fwd * distance;
            }

            Initialize(front, new Triangle(backPoints[0], backPoints[1], backPoints[2]));
        }

        /// <summary>
        ///     Konstruktor
        /// </summary>
        /// <param name="front">Front-Polygon</param>
        /// <param name="back">Back-Polygon</param>
        public ShadowVolume(Triangle front, Triangle back)
        {
            Initialize(front, back);
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        ///     Schneidet das Schattenpolygon mit einer Ebene.
        /// </summary>
        /// <param name="schnittEbene">Schnitt Ebene</param>
        /// <param name="schnittEbenePosition">Schnitt Ebene Position</param>
        /// <returns>Liefert eine Liste mit Schatten-Punkten</returns>
        public Polygon CollideWithPlane(Ebene schnittEbene, double schnittEbenePosition)
        {
            List<Vector> shadowVertecies = new List<Vector>();
            // One slot per edge, indexed by edge number.
            IntersectionResult[] intersections = new IntersectionResult[9];
            // After the scan this holds the highest-numbered edge with a kept hit, where the walk
            // starts; it stays -1 when nothing was hit, so the walk is skipped and null is
            // returned.
            int lastIntersection = -1;
            int i;

            for (i = 0; i <= 8; i++)
            {
                GetEdge(i, out Vector edgePoint1, out Vector edgePoint2);
                Vector? intersection = Intersection.TryIntersect(edgePoint1, edgePoint2, schnittEbene, schnittEbenePosition, out double fx);

                if (intersection.HasValue && fx >= 0.0 && fx <= 1.0)
                {
                    intersections[i].Fx = fx;
                    intersections[i].IntersectionPoint = intersection.Value;

                    lastIntersection = i;
                }
                else
                {
                    // Misses are marked with Fx -1 and a null point so the walk never selects
                    // them.
                    intersections[i].Fx = -1.0;
                    intersections[i].IntersectionPoint = null;
                }
            }

            int currentPosIndex;

            // Each pass moves to the lowest-numbered hit that is still unvisited and adjacent to
            // the current edge; the walk stops when no such hit exists.
            for (; lastIntersection >= 0; lastIntersection = currentPosIndex)
            {
                currentPosIndex = -1;

                for (int j = 0; j < 9; j++)
                {
                    // The starting edge's hit is not cleared beforehand, so it is added only once
                    // the walk reaches it again from a neighbour.
                    if (intersections[j].IntersectionPoint.HasValue && intersections[j].Fx > -1.0 && ADJACENCE_MATRIX[lastIntersection, j] != 0)
                    {
                        currentPosIndex = j;
                        break;
                    }
                }

                if (currentPosIndex < 0)
                {
                    break;
                }

                Vector newVertice = intersections[currentPosIndex].IntersectionPoint.Value;
                // Removing before adding moves a point equal to one already stored to the end, so
                // a point shared by several edges, such as a corner lying on the plane, appears
                // only once.
                shadowVertecies.Remove(newVertice);
                shadowVertecies.Add(newVertice);
                // Clearing marks the hit as visited, so each pass uses up one slot and the walk
                // ends after at most nine passes.
                intersections[currentPosIndex].IntersectionPoint = null;
            }

            // Fewer than three distinct points cannot form an area, so null is returned instead of
            // a polygon.
            if (shadowVertecies.Count < 3)
            {
                return null;
            }

            return new Polygon(shadowVertecies);
        }
        
        #endregion Public Methods

        #region Private Fields

        /// <summary>
        /// Front and back corners are paired by index; both are set only through Initialize.
        /// </summary>
        private Triangle mFrontPolygon;
        private Triangle mBackPolygon;
        
        #endregion Private Fields

        #region Private Methods

        /// <summary>
        ///     Initialisierung des ShadowVolumes
        /// </summary>
        /// <param name="front">Front-Polygon</param>
        /// <param name="back">Back-Polygon</param>
        private void Initialize(Triangle front, Triangle back)
        {
            mFrontPolygon = front;
            mBackPolygon  = back;
        }

        /// <summary>
        ///     Gibt Informationen über eine Kante zurück.
        /// </summary>
        /// <param name="index">Index der Kante</param>
        /// <param name="start">[out] Startpunkt der Kante</param>
        /// <param name="target">[out] Endpunkt der Kante</param>
        private void GetEdge(int index, out Vector start, out Vector target)
        {
            // Edges 0 to 2 run around the front triangle, 3 to 5 join front corner i to back
            // corner i, and 6 to 8 run around the back triangle.
            switch (index)
            {
                case 0:
                    start = mFrontPolygon[0];
                    target = mFrontPolygon[1];
                    return;
                case 1:
                    start = mFrontPolygon[1];
                    target = mFrontPolygon[2];
                    return;
                case 2:
                    start = mFrontPolygon[2];
                    target = mFrontPolygon[0];
                    return;
                case 3:
                    start = mFrontPolygon[0];
                    target = mBackPolygon[0];
                    return;
                case 4:
                    start = mFrontPolygon[1];
                    target = mBackPolygon[1];
                    return;
                case 5:
                    start = mFrontPolygon[2];
                    target = mBackPolygon[2];
                    return;
                case 6:
                    start = mBackPolygon[0];
                    target = mBackPolygon[1];
                    return;
                case 7:
                    start = mBackPolygon[1];
                    target = mBackPolygon[2];
                    return;
                case 8:
                    start = mBackPolygon[2];
                    target = mBackPolygon[0];
                    return;
                default:
                    // Only indices 0 to 8 are valid; CollideWithPlane never passes anything else.
                    throw new InvalidOperationException($"Unerwarteter index {index}.");
            }
        }

        #endregion Private Methods

        /// <summary>
        /// Per-edge record of the plane test, with a null point meaning a miss or an already
        /// visited hit.
        /// </summary>
        private struct IntersectionResult
        {
            public double Fx;
            public Vector? IntersectionPoint;

        }
    }
}
