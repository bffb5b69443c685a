// A stand-in for ArcObjects, not the real library: the line segment, the envelope and the geometry bag.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using Nts = NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>A straight segment between two points.</summary>
    public class LineClass : GeometryBase, ILine
    {
        private Nts.CoordinateZM from;
        private Nts.CoordinateZM to;

        internal void PutCoords(Nts.CoordinateZM fromCoordinate, Nts.CoordinateZM toCoordinate)
        {
            from = new Nts.CoordinateZM(fromCoordinate.X, fromCoordinate.Y, fromCoordinate.Z, fromCoordinate.M);
            to = new Nts.CoordinateZM(toCoordinate.X, toCoordinate.Y, toCoordinate.Z, toCoordinate.M);
            Changed();
        }

        public override esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryLine; } }
        public override esriGeometryDimension Dimension { get { return esriGeometryDimension.esriGeometry1Dimension; } }
        public override bool IsEmpty { get { return from == null || to == null; } }

        public override void SetEmpty()
        {
            from = to = null;
            Changed();
        }

        public double Length { get { return IsEmpty ? 0.0 : from.Distance(to); } }
        public IPoint FromPoint { get { return IsEmpty ? new PointClass() : NewPoint(from); } }
        public IPoint ToPoint { get { return IsEmpty ? new PointClass() : NewPoint(to); } }

        /// <summary>Angle from the positive x axis in radians; a segment pointing up gives pi/2.</summary>
        public double Angle { get { return Math.Atan2(to.Y - from.Y, to.X - from.X); } }

        public void QueryPointAndDistance(esriSegmentExtension extension, IPoint inPoint, bool asRatio, IPoint outPoint,
            ref double distanceAlongCurve, ref double distanceFromCurve, ref bool bRightSide)
        {
            CurveMath.QueryPointAndDistance(Parts(), extension, inPoint, asRatio, outPoint,
                ref distanceAlongCurve, ref distanceFromCurve, ref bRightSide);
        }

        private List<List<Nts.CoordinateZM>> Parts()
        {
            var parts = new List<List<Nts.CoordinateZM>>();
            if (!IsEmpty)
            {
                parts.Add(new List<Nts.CoordinateZM> { from, to });
            }
            return parts;
        }

        internal override Nts.Geometry BuildNts()
        {
            if (IsEmpty)
            {
                return NtsBridge.Factory.CreateLineString();
            }
            return NtsBridge.Factory.CreateLineString(new[]
            {
                NtsBridge.ToNtsCoordinate(from, ZAware, MAware), NtsBridge.ToNtsCoordinate(to, ZAware, MAware)
            });
        }

        internal override void LoadNts(Nts.Geometry g)
        {
            var line = NtsBridge.Extract(g, 1).FirstOrDefault(l => !l.IsEmpty);
            if (line == null)
            {
                SetEmpty();
                return;
            }
            var c = line.Coordinates;
            PutCoords(PointCollectionBase.PartOf(new[] { c[0] })[0], PointCollectionBase.PartOf(new[] { c[c.Length - 1] })[0]);
        }
    }

    public class EnvelopeClass : GeometryBase, IEnvelope, IArea
    {
        private double xMin = double.NaN;
        private double yMin = double.NaN;
        private double xMax = double.NaN;
        private double yMax = double.NaN;

        public double XMin { get { return xMin; } }
        public double YMin { get { return yMin; } }
        public double XMax { get { return xMax; } }
        public double YMax { get { return yMax; } }
        public double Width { get { return IsEmpty ? 0.0 : xMax - xMin; } }
        public double Height { get { return IsEmpty ? 0.0 : yMax - yMin; } }
        public double Area { get { return Width * Height; } }

        public void PutCoords(double xMin, double yMin, double xMax, double yMax)
        {
            this.xMin = Math.Min(xMin, xMax);
            this.xMax = Math.Max(xMin, xMax);
            this.yMin = Math.Min(yMin, yMax);
            this.yMax = Math.Max(yMin, yMax);
            Changed();
        }

        public override esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryEnvelope; } }
        public override esriGeometryDimension Dimension { get { return esriGeometryDimension.esriGeometry2Dimension; } }

        public override bool IsEmpty
        {
            get { return double.IsNaN(xMin) || double.IsNaN(yMin) || double.IsNaN(xMax) || double.IsNaN(yMax); }
        }

        public override void SetEmpty()
        {
            xMin = yMin = xMax = yMax = double.NaN;
            Changed();
        }

        /// <summary>A rectangle polygon (a point or a line when the envelope has no width or height).</summary>
        internal override Nts.Geometry BuildNts()
        {
            if (IsEmpty)
            {
                return NtsBridge.Factory.CreatePolygon();
            }
            return NtsBridge.Box(xMin, yMin, xMax, yMax);
        }

        internal override void LoadNts(Nts.Geometry g)
        {
            if (g == null || g.IsEmpty)
            {
                SetEmpty();
                return;
            }
            var e = g.EnvelopeInternal;
            PutCoords(e.MinX, e.MinY, e.MaxX, e.MaxY);
        }
    }

    /// <summary>An ordered bag of geometries (kept by reference); it also enumerates them.</summary>
    public class GeometryBagClass : GeometryBase, IGeometryCollection, IEnumGeometry
    {
        private readonly List<IGeometry> members = new List<IGeometry>();
        private int cursor;

        public int GeometryCount { get { return members.Count; } }

        public IGeometry get_Geometry(int i) { return members[i]; }

        public IndexedView<IGeometry> Geometry { get { return new IndexedView<IGeometry>(get_Geometry); } }

        /// <summary>
        /// This AddGeometry takes only the geometry and always appends it at the end. The
        /// ArcObjects IGeometryCollection.AddGeometry also takes optional before and after
        /// arguments that place the new member relative to an existing index.
        /// </summary>
        public void AddGeometry(IGeometry inGeometry)
        {
            if (inGeometry == null)
            {
                throw new ArgumentNullException("inGeometry");
            }
            members.Add(inGeometry);
            Changed();
        }

        public IGeometry Next()
        {
            return cursor < members.Count ? members[cursor++] : null;
        }

        public void Reset()
        {
            cursor = 0;
        }

        public override esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryBag; } }

        internal override bool Cacheable { get { return false; } }

        public override esriGeometryDimension Dimension
        {
            get
            {
                return members.Count == 0
                    ? esriGeometryDimension.esriGeometry0Dimension
                    : members.Select(m => m.Dimension).Max();
            }
        }

        public override bool IsEmpty { get { return members.All(m => m.IsEmpty); } }

        public override void SetEmpty()
        {
            members.Clear();
            cursor = 0;
            Changed();
        }

        internal override Nts.Geometry BuildNts()
        {
            return NtsBridge.Factory.CreateGeometryCollection(members.Select(m => NtsBridge.Shared(m)).ToArray());
        }

        internal override void LoadNts(Nts.Geometry g)
        {
            members.Clear();
            cursor = 0;
            for (int i = 0; i < g.NumGeometries; i++)
            {
                var part = g.GetGeometryN(i);
                if (!part.IsEmpty)
                {
                    members.Add(NtsBridge.FromNts(part, OwnSpatialReference));
                }
            }
            Changed();
        }
    }
}
