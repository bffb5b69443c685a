// A stand-in for ArcObjects, not the real library: nearest point along a curve (QueryPointAndDistance) and splitting a polyline at a point.
using System;
using System.Collections.Generic;
using System.Linq;
using Nts = NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>Stand-in internals: measuring along curves given as lists of parts.</summary>
    internal static class CurveMath
    {
        private struct Hit
        {
            public int Part;
            public int Segment;
            public double T;
            public Nts.CoordinateZM Point;
            public double Along;
            public double Distance;
            public bool RightSide;
        }

        public static void QueryPointAndDistance(List<List<Nts.CoordinateZM>> parts, esriSegmentExtension extension, IPoint inPoint,
            bool asRatio, IPoint outPoint, ref double distanceAlongCurve, ref double distanceFromCurve, ref bool bRightSide)
        {
            if (inPoint == null || inPoint.IsEmpty)
            {
                throw new ArgumentException("The point to measure from is empty.", "inPoint");
            }
            var hit = Nearest(parts, extension, inPoint.X, inPoint.Y);
            double total = parts.Sum(PartLength);
            distanceAlongCurve = asRatio ? (total > 0 ? hit.Along / total : 0.0) : hit.Along;
            distanceFromCurve = hit.Distance;
            bRightSide = hit.RightSide;
            if (outPoint != null)
            {
                outPoint.PutCoords(hit.Point.X, hit.Point.Y);
                outPoint.Z = hit.Point.Z;
                outPoint.M = hit.Point.M;
            }
        }

        /// <summary>
        /// The location on the curve nearest to (x, y). With a tangent extension the first segment may be
        /// followed backwards past the start and the last one forwards past the end.
        /// </summary>
        private static Hit Nearest(List<List<Nts.CoordinateZM>> parts, esriSegmentExtension extension, double x, double y)
        {
            var used = parts.Where(p => p.Count > 0).ToList();
            if (used.Count == 0)
            {
                throw new InvalidOperationException("The curve is empty.");
            }
            bool extendFrom = ((int)extension & (int)esriSegmentExtension.esriExtendTangentAtFrom) != 0;
            bool extendTo = ((int)extension & (int)esriSegmentExtension.esriExtendTangentAtTo) != 0;
            int lastPart = parts.FindLastIndex(p => p.Count > 1);
            int firstPart = parts.FindIndex(p => p.Count > 1);
            if (lastPart < 0)
            {
                // No segment at all: the single vertex is the nearest point.
                var c = used[0][0];
                return new Hit { Part = parts.IndexOf(used[0]), Point = Copy(c), Distance = Math.Sqrt((x - c.X) * (x - c.X) + (y - c.Y) * (y - c.Y)) };
            }
            var best = new Hit { Distance = double.PositiveInfinity };
            double start = 0;
            for (int pi = 0; pi < parts.Count; pi++)
            {
                var part = parts[pi];
                for (int s = 0; s + 1 < part.Count; s++)
                {
                    var a = part[s];
                    var b = part[s + 1];
                    double dx = b.X - a.X, dy = b.Y - a.Y;
                    double len2 = dx * dx + dy * dy;
                    double t = len2 > 0 ? ((x - a.X) * dx + (y - a.Y) * dy) / len2 : 0.0;
                    double lo = extendFrom && pi == firstPart && s == 0 ? double.NegativeInfinity : 0.0;
                    double hi = extendTo && pi == lastPart && s + 2 == part.Count ? double.PositiveInfinity : 1.0;
                    t = Math.Max(lo, Math.Min(hi, t));
                    double qx = a.X + t * dx, qy = a.Y + t * dy;
                    double d = Math.Sqrt((x - qx) * (x - qx) + (y - qy) * (y - qy));
                    if (d < best.Distance)
                    {
                        best = new Hit
                        {
                            Part = pi,
                            Segment = s,
                            T = t,
                            Point = new Nts.CoordinateZM(qx, qy, a.Z + t * (b.Z - a.Z), a.M + t * (b.M - a.M)),
                            Along = start + t * Math.Sqrt(len2),
                            Distance = d,
                            // The point is on the right when it lies clockwise of the segment's direction.
                            RightSide = dx * (y - a.Y) - dy * (x - a.X) < 0
                        };
                    }
                    start += Math.Sqrt(len2);
                }
            }
            return best;
        }

        private static double PartLength(List<Nts.CoordinateZM> part)
        {
            double length = 0;
            for (int i = 0; i + 1 < part.Count; i++)
            {
                length += part[i].Distance(part[i + 1]);
            }
            return length;
        }

        private static Nts.CoordinateZM Copy(Nts.CoordinateZM c)
        {
            return new Nts.CoordinateZM(c.X, c.Y, c.Z, c.M);
        }
    }
}
