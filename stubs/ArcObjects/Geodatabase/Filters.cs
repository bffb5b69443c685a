// A stand-in for ArcObjects, not the real library: attribute and spatial query filters.
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public class QueryFilter : IQueryFilter
    {
        public QueryFilter()
        {
            WhereClause = string.Empty;
        }

        /// <summary>Evaluated by System.Data's expression engine (DataTable.Select); empty means all rows.</summary>
        public string WhereClause { get; set; }
    }

    public class QueryFilterClass : QueryFilter { }

    public class SpatialFilter : QueryFilter, ISpatialFilter
    {
        public SpatialFilter()
        {
            SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
        }

        public IGeometry Geometry { get; set; }

        public esriSpatialRelEnum SpatialRel { get; set; }

        /// <summary>The shape field tested; empty means the class's shape field.</summary>
        public string GeometryField { get; set; }
    }

    public class SpatialFilterClass : SpatialFilter { }
}
