// A stand-in for ArcObjects, not the real library.
namespace ESRI.ArcGIS { }
namespace ESRI.ArcGIS.ADF { }
namespace ESRI.ArcGIS.ADF.CATIDs { }
namespace ESRI.ArcGIS.Carto { }
namespace ESRI.ArcGIS.DataManagementTools { }
namespace ESRI.ArcGIS.DataSourcesFile
{
    // The code imports this namespace and calls nothing in it; a namespace exists in an assembly only through a type.
    internal static class NamespaceMarker { }
}
namespace ESRI.ArcGIS.DataSourcesGDB { }
namespace ESRI.ArcGIS.Geodatabase { }
namespace ESRI.ArcGIS.Geometry { }
namespace ESRI.ArcGIS.Geoprocessing { }
namespace ESRI.ArcGIS.Geoprocessor { }
namespace ESRI.ArcGIS.esriSystem { }
