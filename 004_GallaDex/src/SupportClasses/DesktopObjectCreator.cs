/*
 * Desktop factory for ArcObjects helpers: each call builds a new query filter, spatial filter or
 * spatial reference environment, so no two callers get the same instance.
 */
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using GallaDex.Interfaces;

namespace GallaDex.SupportClasses
{
    public class DesktopObjectCreator: IObjectCreator
    {
        public IQueryFilter NewQueryFilter()
        {
            return new QueryFilterClass();
        }

        public ISpatialFilter NewSpatialFilter()
        {
            return new SpatialFilterClass();
        }

        public ISpatialReferenceFactory NewSpatialReferenceEnvironment()
        {
            return new SpatialReferenceEnvironmentClass();
        }
    }
}
