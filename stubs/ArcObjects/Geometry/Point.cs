// A stand-in for ArcObjects, not the real library: the point geometry.
using Nts = NetTopologySuite.Geometries;

namespace ESRI.ArcGIS.Geometry
{
    public class Point : GeometryBase, IPoint
    {
        private double x = double.NaN;
        private double y = double.NaN;
        private double z = double.NaN;
        private double m = double.NaN;

        public double X { get { return x; } set { x = value; Changed(); } }
        public double Y { get { return y; } set { y = value; Changed(); } }
        public double Z { get { return z; } set { z = value; Changed(); } }
        public double M { get { return m; } set { m = value; Changed(); } }

        public void PutCoords(double x, double y)
        {
            this.x = x;
            this.y = y;
            Changed();
        }

        public override esriGeometryType GeometryType { get { return esriGeometryType.esriGeometryPoint; } }
        public override esriGeometryDimension Dimension { get { return esriGeometryDimension.esriGeometry0Dimension; } }
        public override bool IsEmpty { get { return double.IsNaN(x) || double.IsNaN(y); } }

        public override void SetEmpty()
        {
            x = y = z = m = double.NaN;
            Changed();
        }

        internal Nts.CoordinateZM Coordinate { get { return new Nts.CoordinateZM(x, y, z, m); } }

        internal override Nts.Geometry BuildNts()
        {
            if (IsEmpty)
            {
                return NtsBridge.Factory.CreatePoint();
            }
            return NtsBridge.Factory.CreatePoint(NtsBridge.ToNtsCoordinate(Coordinate, ZAware, MAware));
        }

        internal override void LoadNts(Nts.Geometry g)
        {
            var points = NtsBridge.Extract(g, 0);
            if (points.Count == 0 || points[0].IsEmpty)
            {
                SetEmpty();
                return;
            }
            var c = points[0].Coordinate;
            x = c.X;
            y = c.Y;
            z = c.Z;
            m = c.M;
            Changed();
        }
    }

    public class PointClass : Point { }
}
