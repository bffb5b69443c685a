// A stand-in for ArcObjects, not the real library: the geodatabase enumerations the code uses.
namespace ESRI.ArcGIS.Geodatabase
{
    public enum esriFieldType
    {
        esriFieldTypeSmallInteger = 0,
        esriFieldTypeInteger = 1,
        esriFieldTypeSingle = 2,
        esriFieldTypeDouble = 3,
        esriFieldTypeString = 4,
        esriFieldTypeDate = 5,
        esriFieldTypeOID = 6,
        esriFieldTypeGeometry = 7,
        esriFieldTypeBlob = 8,
        esriFieldTypeRaster = 9,
        esriFieldTypeGUID = 10,
        esriFieldTypeGlobalID = 11,
        esriFieldTypeXML = 12
    }

    public enum esriFeatureType
    {
        esriFTSimple = 1
    }

    public enum esriSpatialRelEnum
    {
        esriSpatialRelIntersects = 1
    }

    /// <summary>
    /// Has only two members here; ArcObjects also defines a remote database workspace type.
    /// </summary>
    public enum esriWorkspaceType
    {
        esriFileSystemWorkspace = 0,
        esriLocalDatabaseWorkspace = 1
    }
}
