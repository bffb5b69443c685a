// A stand-in for ArcObjects, not the real library: spatial references known by their factory code (WKID).
using System;
using System.Collections.Generic;

namespace ESRI.ArcGIS.Geometry
{
    public interface ISpatialReference
    {
        /// <summary>The WKID; 0 for the unknown coordinate system.</summary>
        int FactoryCode { get; }
        string Name { get; }
    }

    public interface IProjectedCoordinateSystem : ISpatialReference
    {
    }

    public interface IGeographicCoordinateSystem : ISpatialReference
    {
    }

    public interface ISpatialReferenceFactory
    {
        IProjectedCoordinateSystem CreateProjectedCoordinateSystem(int pcsType);
    }

    /// <summary>The reference of a geometry that has none: Name "Unknown", FactoryCode 0.</summary>
    public class UnknownCoordinateSystem : ISpatialReference
    {
        public int FactoryCode { get { return 0; } }
        public string Name { get { return "Unknown"; } }
        public override string ToString() { return Name; }
    }

    public class ProjectedCoordinateSystem : IProjectedCoordinateSystem
    {
        public ProjectedCoordinateSystem(int factoryCode, string name)
        {
            FactoryCode = factoryCode;
            Name = name;
        }

        public int FactoryCode { get; private set; }
        public string Name { get; private set; }
        public override string ToString() { return Name; }
    }

    public class GeographicCoordinateSystem : IGeographicCoordinateSystem
    {
        public GeographicCoordinateSystem(int factoryCode, string name)
        {
            FactoryCode = factoryCode;
            Name = name;
        }

        public int FactoryCode { get; private set; }
        public string Name { get; private set; }
        public override string ToString() { return Name; }
    }

    public class SpatialReferenceEnvironment : ISpatialReferenceFactory
    {
        // Names of the few systems this stand-in knows by code; other codes get a plain "WKID_<code>" name.
        internal static readonly Dictionary<int, string> ProjectedNames = new Dictionary<int, string>
        {
            { 3059, "LKS_1992_Latvia_TM" },
            { 3857, "WGS_1984_Web_Mercator_Auxiliary_Sphere" },
            { 32634, "WGS_1984_UTM_Zone_34N" },
            { 32635, "WGS_1984_UTM_Zone_35N" }
        };

        internal static readonly Dictionary<int, string> GeographicNames = new Dictionary<int, string>
        {
            { 4326, "GCS_WGS_1984" },
            { 4661, "GCS_LKS_1992" }
        };

        public IProjectedCoordinateSystem CreateProjectedCoordinateSystem(int pcsType)
        {
            if (pcsType <= 0 || GeographicNames.ContainsKey(pcsType))
            {
                throw new ArgumentException("Not a projected coordinate system code: " + pcsType, "pcsType");
            }
            string name;
            // Any positive code that is not a listed geographic one still succeeds and gets a
            // made-up "WKID_" name. ArcObjects raises an error for a code it has no definition
            // for.
            if (!ProjectedNames.TryGetValue(pcsType, out name))
            {
                name = "WKID_" + pcsType;
            }
            return new ProjectedCoordinateSystem(pcsType, name);
        }
    }

    public class SpatialReferenceEnvironmentClass : SpatialReferenceEnvironment { }
}
