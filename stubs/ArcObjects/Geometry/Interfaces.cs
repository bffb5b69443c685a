// A stand-in for ArcObjects, not the real library: the ESRI.ArcGIS.Geometry interfaces the code calls.
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geometry
{
    public interface IGeometry
    {
        esriGeometryType GeometryType { get; }
        esriGeometryDimension Dimension { get; }
        bool IsEmpty { get; }
        IEnvelope Envelope { get; }
        ISpatialReference SpatialReference { get; set; }
        void Project(ISpatialReference newReferenceSystem);
    }

    public interface IZAware
    {
        bool ZAware { get; set; }
    }

    public interface IMAware
    {
        bool MAware { get; set; }
    }

    public interface IZ
    {
        void SetConstantZ(double zLevel);
    }

    public interface IPoint : IGeometry
    {
        double X { get; }
        double Y { get; }
        double Z { get; set; }
        double M { get; set; }
        void PutCoords(double x, double y);
    }

    public interface IEnvelope : IGeometry
    {
        double XMin { get; }
        double YMin { get; }
        double XMax { get; }
        double YMax { get; }
        void PutCoords(double xMin, double yMin, double xMax, double yMax);
    }

    public interface IArea
    {
        double Area { get; }
    }

    public interface ICurve : IGeometry
    {
        double Length { get; }
        IPoint FromPoint { get; }
        IPoint ToPoint { get; }

        /// <summary>
        /// Finds the point of the curve nearest to <paramref name="inPoint"/>: its distance along the curve
        /// (a ratio of the length when asRatio), its distance from the curve and whether inPoint lies on
        /// the right side. outPoint (may be null) receives the point found.
        /// </summary>
        void QueryPointAndDistance(esriSegmentExtension extension, IPoint inPoint, bool asRatio, IPoint outPoint,
            ref double distanceAlongCurve, ref double distanceFromCurve, ref bool bRightSide);
    }

    public interface IPolycurve : ICurve
    {
    }

    public interface IPolyline : IPolycurve
    {
    }

    public interface ISegment : ICurve
    {
    }

    public interface ILine : ISegment
    {
        /// <summary>Angle of the line from the positive x axis, in radians (-pi..pi).</summary>
        double Angle { get; }
    }

    public interface IPointCollection
    {
        int PointCount { get; }
        IPoint get_Point(int i);
        IndexedView<IPoint> Point { get; }
        void AddPoint(IPoint inPoint);
    }

    public interface ISegmentCollection
    {
        int SegmentCount { get; }
        ISegment get_Segment(int i);
    }

    public interface IGeometryCollection
    {
        int GeometryCount { get; }
        IndexedView<IGeometry> Geometry { get; }
        void AddGeometry(IGeometry inGeometry);
    }

    public interface IEnumGeometry
    {
        IGeometry Next();
        void Reset();
    }

    public interface ITopologicalOperator
    {
        bool IsKnownSimple { set; }
        void Simplify();
        IGeometry Buffer(double distance);
        IGeometry Intersect(IGeometry other, esriGeometryDimension resultDimension);
        IGeometry Union(IGeometry other);
        IGeometry Difference(IGeometry other);
        void Clip(IEnvelope clipperEnvelope);
        void ConstructUnion(IEnumGeometry geometries);
    }

    public interface ITopologicalOperator3 : ITopologicalOperator
    {
    }

    public interface ITopologicalOperator4 : ITopologicalOperator3
    {
    }

    public interface IProximityOperator
    {
        double ReturnDistance(IGeometry other);
        IPoint ReturnNearestPoint(IPoint p, esriSegmentExtension extension);
    }
}
