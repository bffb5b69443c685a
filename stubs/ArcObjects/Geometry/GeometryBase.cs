// A stand-in for ArcObjects, not the real library: what all geometries share (spatial reference, Z/M flags, topological and proximity operators) on NetTopologySuite.
using System;
using System.Collections.Generic;
using NetTopologySuite.Operation.Distance;
using NetTopologySuite.Operation.Overlay;
using NetTopologySuite.Operation.OverlayNG;
using Nts = NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.Geometry
{
    /// <summary>
    /// Stand-in internals: the base of every geometry class here. A subclass keeps its own vertices and
    /// builds an NTS geometry from them on demand (cached until the geometry changes); the operators
    /// work on those NTS geometries and turn the results back into geometries of the asked kind.
    /// </summary>
    public abstract class GeometryBase : IGeometry, IZAware, IMAware, ITopologicalOperator4, IProximityOperator
    {
        private static readonly UnknownCoordinateSystem Unknown = new UnknownCoordinateSystem();
        private ISpatialReference spatialReference;
        private bool zAware;
        private bool mAware;
        private Nts.Geometry cache;

        public abstract esriGeometryType GeometryType { get; }
        public abstract esriGeometryDimension Dimension { get; }
        public abstract bool IsEmpty { get; }
        public abstract void SetEmpty();

        /// <summary>Builds a new NTS geometry from this geometry's vertices.</summary>
        internal abstract Nts.Geometry BuildNts();

        /// <summary>Replaces this geometry's vertices by the parts of <paramref name="g"/> of this geometry's dimension.</summary>
        internal abstract void LoadNts(Nts.Geometry g);

        /// <summary>The cached NTS form; never hand it out to be changed.</summary>
        internal Nts.Geometry NtsShape
        {
            get
            {
                if (!Cacheable)
                {
                    return BuildNts();
                }
                return cache ?? (cache = BuildNts());
            }
        }

        /// <summary>False where the NTS form depends on other objects that may change (the bag's members).</summary>
        internal virtual bool Cacheable { get { return true; } }

        /// <summary>Called after every change of the vertices or flags.</summary>
        protected void Changed()
        {
            cache = null;
            IsKnownSimple = false;
        }

        internal void CopyStateFrom(GeometryBase other)
        {
            spatialReference = other.spatialReference;
            zAware = other.zAware;
            mAware = other.mAware;
            Changed();
        }

        internal ISpatialReference OwnSpatialReference { get { return spatialReference; } }

        public IEnvelope Envelope
        {
            get
            {
                var envelope = new EnvelopeClass();
                if (!IsEmpty)
                {
                    var e = NtsShape.EnvelopeInternal;
                    envelope.PutCoords(e.MinX, e.MinY, e.MaxX, e.MaxY);
                }
                envelope.SpatialReference = spatialReference;
                return envelope;
            }
        }

        /// <summary>A geometry without a spatial reference reports the unknown one (Name "Unknown").</summary>
        public ISpatialReference SpatialReference
        {
            get { return spatialReference ?? Unknown; }
            set { spatialReference = value; }
        }

        /// <summary>
        /// Gives a geometry that has no (or an unknown) spatial reference the new one, or the same one again.
        /// Projecting to the unknown system changes nothing. There is no re-projection here: a change
        /// between two different known systems is refused.
        /// </summary>
        public void Project(ISpatialReference newReferenceSystem)
        {
            if (newReferenceSystem == null)
            {
                throw new ArgumentNullException("newReferenceSystem");
            }
            if (newReferenceSystem.FactoryCode == 0)
            {
                return;
            }
            if (spatialReference == null || spatialReference.FactoryCode == 0
                || spatialReference.FactoryCode == newReferenceSystem.FactoryCode)
            {
                spatialReference = newReferenceSystem;
                return;
            }
            throw new InvalidOperationException(string.Format(
                "The ArcObjects stand-in does not re-project: cannot project from {0} ({1}) to {2} ({3}).",
                spatialReference.Name, spatialReference.FactoryCode, newReferenceSystem.Name, newReferenceSystem.FactoryCode));
        }

        public bool ZAware
        {
            get { return zAware; }
            set { zAware = value; Changed(); }
        }

        public bool MAware
        {
            get { return mAware; }
            set { mAware = value; Changed(); }
        }

        // ---- ITopologicalOperator ----

        public bool IsKnownSimple { get; set; }

        public virtual void Simplify()
        {
            IsKnownSimple = true;
        }

        public IGeometry Buffer(double distance)
        {
            return Result(NtsShape.Buffer(distance, 32), esriGeometryType.esriGeometryPolygon);
        }

        /// <summary>Keeps only the parts of the asked dimension (0 multipoint, 1 polyline, 2 polygon); empty when there are none.</summary>
        public IGeometry Intersect(IGeometry other, esriGeometryDimension resultDimension)
        {
            var g = OverlayNGRobust.Overlay(NtsShape, NtsBridge.Shared(other), SpatialFunction.Intersection);
            return Result(g, KindOf(resultDimension));
        }

        public IGeometry Union(IGeometry other)
        {
            var g = OverlayNGRobust.Overlay(NtsShape, NtsBridge.Shared(other), SpatialFunction.Union);
            return Result(g, CombinedKind);
        }

        public IGeometry Difference(IGeometry other)
        {
            var g = OverlayNGRobust.Overlay(NtsShape, NtsBridge.Shared(other), SpatialFunction.Difference);
            return Result(g, GeometryType == esriGeometryType.esriGeometryPoint ? esriGeometryType.esriGeometryPoint : CombinedKind);
        }

        /// <summary>Clips this geometry in place to the envelope.</summary>
        public void Clip(IEnvelope clipperEnvelope)
        {
            if (clipperEnvelope == null || clipperEnvelope.IsEmpty || IsEmpty)
            {
                SetEmpty();
                return;
            }
            var box = NtsBridge.Box(clipperEnvelope.XMin, clipperEnvelope.YMin, clipperEnvelope.XMax, clipperEnvelope.YMax);
            var g = OverlayNGRobust.Overlay(NtsShape, box, SpatialFunction.Intersection);
            LoadNts(g);
        }

        /// <summary>Makes this geometry the union of all geometries of the enumeration.</summary>
        public void ConstructUnion(IEnumGeometry geometries)
        {
            var shapes = new List<Nts.Geometry>();
            GeometryBase first = null;
            geometries.Reset();
            for (var g = geometries.Next(); g != null; g = geometries.Next())
            {
                var gb = NtsBridge.AsBase(g);
                if (first == null)
                {
                    first = gb;
                }
                if (!gb.IsEmpty)
                {
                    shapes.Add(gb.NtsShape);
                }
            }
            var union = shapes.Count == 0
                ? (Nts.Geometry)NtsBridge.Factory.CreateGeometryCollection()
                : OverlayNGRobust.Union(NtsBridge.Factory.BuildGeometry(shapes));
            if (GeometryType == esriGeometryType.esriGeometryPoint && NtsBridge.Extract(union, 0).Count > 1)
            {
                throw new InvalidOperationException("The union of several points does not fit in one point.");
            }
            LoadNts(union);
            if (first != null)
            {
                if (spatialReference == null)
                {
                    spatialReference = first.spatialReference;
                }
                zAware = first.zAware;
                mAware = first.mAware;
                Changed();
            }
        }

        // ---- IProximityOperator ----

        public double ReturnDistance(IGeometry other)
        {
            return NtsShape.Distance(NtsBridge.Shared(other));
        }

        public virtual IPoint ReturnNearestPoint(IPoint p, esriSegmentExtension extension)
        {
            var nearest = DistanceOp.NearestPoints(NtsShape, NtsBridge.Shared(p))[0];
            return NewPoint(nearest);
        }

        // ---- helpers for subclasses ----

        /// <summary>A new point with this geometry's spatial reference and flags.</summary>
        internal PointClass NewPoint(Nts.Coordinate c)
        {
            var point = new PointClass();
            point.CopyStateFrom(this);
            point.X = c.X;
            point.Y = c.Y;
            point.Z = c.Z;
            point.M = c.M;
            return point;
        }

        /// <summary>Turns an NTS result into a geometry of the given kind with this geometry's reference and flags.</summary>
        private IGeometry Result(Nts.Geometry g, esriGeometryType kind)
        {
            var result = NtsBridge.Create(kind);
            result.LoadNts(g);
            result.CopyStateFrom(this);
            return result;
        }

        private static esriGeometryType KindOf(esriGeometryDimension dimension)
        {
            switch (dimension)
            {
                case esriGeometryDimension.esriGeometry0Dimension: return esriGeometryType.esriGeometryMultipoint;
                case esriGeometryDimension.esriGeometry1Dimension: return esriGeometryType.esriGeometryPolyline;
                default: return esriGeometryType.esriGeometryPolygon;
            }
        }

        /// <summary>The kind that can hold several parts of this geometry's dimension.</summary>
        private esriGeometryType CombinedKind
        {
            get { return KindOf(Dimension); }
        }
    }
}
