// A stand-in for ArcObjects, not the real library: geoprocessing domains (field, feature class, coded value, composite) and output schemas.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>The field types a field parameter accepts.</summary>
    public interface IGPFieldDomain : IGPDomain
    {
        void AddType(esriFieldType fieldType);
    }

    /// <summary>The geometry and feature types a layer parameter accepts.</summary>
    public interface IGPFeatureClassDomain : IGPDomain
    {
        void AddType(esriGeometryType geometryType);
        void AddFeatureType(esriFeatureType featureType);
    }

    /// <summary>A list of allowed values (code and shown name).</summary>
    public interface IGPCodedValueDomain : IGPDomain
    {
        void AddStringCode(string code, string name);
        int CodeCount { get; }
        IGPValue get_Value(int index);
    }

    /// <summary>One domain per column of a value table (null for a column without one).</summary>
    public interface IGPCompositeDomain : IGPDomain
    {
        void AddDomain(IGPDomain domain);
    }

    public class GPFieldDomain : IGPFieldDomain
    {
        private readonly List<esriFieldType> types = new List<esriFieldType>();

        public void AddType(esriFieldType fieldType) { if (!types.Contains(fieldType)) types.Add(fieldType); }
    }

    public class GPFieldDomainClass : GPFieldDomain { }

    public class GPFeatureClassDomain : IGPFeatureClassDomain
    {
        private readonly List<esriGeometryType> types = new List<esriGeometryType>();
        private readonly List<esriFeatureType> featureTypes = new List<esriFeatureType>();

        public void AddType(esriGeometryType geometryType) { if (!types.Contains(geometryType)) types.Add(geometryType); }
        public void AddFeatureType(esriFeatureType featureType) { if (!featureTypes.Contains(featureType)) featureTypes.Add(featureType); }
    }

    public class GPFeatureClassDomainClass : GPFeatureClassDomain { }

    public class GPCodedValueDomain : IGPCodedValueDomain
    {
        private readonly List<IGPValue> codes = new List<IGPValue>();
        private readonly List<string> names = new List<string>();

        public void AddStringCode(string code, string name)
        {
            AddCode(new GPStringClass { Value = code ?? string.Empty }, name);
        }

        public void AddCode(IGPValue code, string name)
        {
            codes.Add(code);
            names.Add(name ?? (code == null ? string.Empty : code.GetAsText()));
        }

        public int CodeCount { get { return codes.Count; } }
        public IGPValue get_Value(int index) { return codes[index]; }
    }

    public class GPCodedValueDomainClass : GPCodedValueDomain { }

    public class GPCompositeDomain : IGPCompositeDomain
    {
        private readonly List<IGPDomain> domains = new List<IGPDomain>();

        public void AddDomain(IGPDomain domain) { domains.Add(domain); }
    }

    public class GPCompositeDomainClass : GPCompositeDomain { }

    /// <summary>What an output parameter's dataset looks like.</summary>
    public interface IGPSchema
    {
        /// <summary>True: the output's schema is a copy of the schema of the parameter it depends on.</summary>
        bool CloneDependency { set; }
    }

    public interface IGPFeatureSchema : IGPSchema
    {
        /// <summary>Fields the output gets beyond the cloned ones.</summary>
        IFields AdditionalFields { set; }
    }

    public interface IGPTableSchema : IGPSchema
    {
    }

    public class GPFeatureSchema : IGPFeatureSchema
    {
        public bool CloneDependency { get; set; }
        public IFields AdditionalFields { get; set; }
    }

    public class GPFeatureSchemaClass : GPFeatureSchema { }

    public class GPTableSchema : IGPTableSchema
    {
        public bool CloneDependency { get; set; }
    }

    public class GPTableSchemaClass : GPTableSchema { }
}
