// A stand-in for ArcObjects, not the real library: the ESRI.ArcGIS.Geometry enumerations.
namespace ESRI.ArcGIS.Geometry
{
    public enum esriGeometryType
    {
        esriGeometryNull = 0,
        esriGeometryPoint = 1,
        esriGeometryMultipoint = 2,
        esriGeometryPolyline = 3,
        esriGeometryPolygon = 4,
        esriGeometryEnvelope = 5,
        esriGeometryPath = 6,
        esriGeometryRing = 11,
        esriGeometryLine = 13,
        esriGeometryBag = 17
    }

    public enum esriGeometryDimension
    {
        esriGeometry0Dimension = 1,
        esriGeometry1Dimension = 2,
        esriGeometry2Dimension = 4
    }

    /// <summary>How a curve is extended past its ends when a nearest point is looked for.</summary>
    public enum esriSegmentExtension
    {
        esriNoExtension = 0,
        esriExtendTangentAtFrom = 1,
        esriExtendTangentAtTo = 4,
        esriExtendTangents = 5
    }

    /// <summary>Projected coordinate systems by their factory code (WKID).</summary>
    public enum esriSRProjCS4Type
    {
        esriSRProjCS_LKS1992_LatviaTM = 3059
    }
}
