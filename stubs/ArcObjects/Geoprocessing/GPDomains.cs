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
        int TypeCount { get; }
        esriFieldType GetType(int index);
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
        void AddCode(IGPValue code, string name);
        int CodeCount { get; }
        IGPValue get_Value(int index);
        string get_Name(int index);
    }

    /// <summary>One domain per column of a value table (null for a column without one).</summary>
    public interface IGPCompositeDomain : IGPDomain
    {
        void AddDomain(IGPDomain domain);
        int DomainCount { get; }
        IGPDomain GetDomain(int index);
    }

    public class GPFieldDomain : IGPFieldDomain
    {
        private readonly List<esriFieldType> types = new List<esriFieldType>();

        public void AddType(esriFieldType fieldType) { if (!types.Contains(fieldType)) types.Add(fieldType); }
        public int TypeCount { get { return types.Count; } }
        public esriFieldType GetType(int index) { return types[index]; }
        public bool Allows(esriFieldType fieldType) { return types.Count == 0 || types.Contains(fieldType); }

        /// <summary>A field is checked by its type. GPUtilities.InternalValidate passes the field as found in
        /// the table the parameter depends on (a field value from text carries only the name).</summary>
        public IGPMessage MemberOf(IGPValue value)
        {
            IField field = value as IField;
            if (field == null || value.IsEmpty()) return null;
            return Allows(field.Type) ? null : GPText.Error(string.Format("ERROR 000800: Field {0} is of type {1}, which is not allowed here ({2}).",
                field.Name, field.Type, TypeList()));
        }

        public string TypeList()
        {
            return string.Join(", ", types.ConvertAll(t => t.ToString().Replace("esriFieldType", string.Empty)));
        }
    }

    public class GPFieldDomainClass : GPFieldDomain { }

    public class GPFeatureClassDomain : IGPFeatureClassDomain
    {
        private readonly List<esriGeometryType> types = new List<esriGeometryType>();
        private readonly List<esriFeatureType> featureTypes = new List<esriFeatureType>();

        public void AddType(esriGeometryType geometryType) { if (!types.Contains(geometryType)) types.Add(geometryType); }
        public void AddFeatureType(esriFeatureType featureType) { if (!featureTypes.Contains(featureType)) featureTypes.Add(featureType); }

        /// <summary>The value's catalog path is opened; a feature class of another geometry type is not a member.</summary>
        public IGPMessage MemberOf(IGPValue value)
        {
            if (value == null || value.IsEmpty()) return null;
            IFeatureClass fc = GPUtilities.OpenDataset(value) as IFeatureClass;
            if (fc == null) return null;
            if (types.Count > 0 && !types.Contains(fc.ShapeType))
            {
                return GPText.Error(string.Format("ERROR 000366: Invalid geometry type: {0} is {1}; expected {2}.", value.GetAsText(),
                    fc.ShapeType.ToString().Replace("esriGeometry", string.Empty),
                    string.Join(", ", types.ConvertAll(t => t.ToString().Replace("esriGeometry", string.Empty)))));
            }
            if (featureTypes.Count > 0 && !featureTypes.Contains(fc.FeatureType))
            {
                return GPText.Error(string.Format("ERROR 000366: Invalid feature type: {0} is {1}.", value.GetAsText(), fc.FeatureType));
            }
            return null;
        }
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
        public string get_Name(int index) { return names[index]; }

        /// <summary>A value is a member when its text equals a code's text (case aside) or a code's name.</summary>
        public IGPMessage MemberOf(IGPValue value)
        {
            if (value == null || value.IsEmpty()) return null;
            string text = value.GetAsText();
            for (int i = 0; i < codes.Count; i++)
            {
                if (string.Equals(codes[i].GetAsText(), text, StringComparison.OrdinalIgnoreCase)) return null;
                if (string.Equals(names[i], text, StringComparison.OrdinalIgnoreCase)) return null;
            }
            List<string> all = codes.ConvertAll(c => c.GetAsText());
            return GPText.Error(string.Format("ERROR 000800: The value is not a member of {0}.", string.Join(" | ", all)));
        }
    }

    public class GPCodedValueDomainClass : GPCodedValueDomain { }

    public class GPCompositeDomain : IGPCompositeDomain
    {
        private readonly List<IGPDomain> domains = new List<IGPDomain>();

        public void AddDomain(IGPDomain domain) { domains.Add(domain); }
        public int DomainCount { get { return domains.Count; } }
        public IGPDomain GetDomain(int index) { return domains[index]; }

        /// <summary>For a value table, each cell is checked with its column's domain; otherwise the value
        /// must be a member of every domain.</summary>
        public IGPMessage MemberOf(IGPValue value)
        {
            if (value == null || value.IsEmpty()) return null;
            IGPValueTable table = value as IGPValueTable;
            if (table == null)
            {
                foreach (IGPDomain d in domains)
                {
                    IGPMessage m = d == null ? null : d.MemberOf(value);
                    if (m != null) return m;
                }
                return null;
            }
            for (int r = 0; r < table.RecordCount; r++)
            {
                for (int c = 0; c < domains.Count; c++)
                {
                    if (domains[c] == null) continue;
                    IGPValue cell = c < table.GetRecord(r).Count ? table.GetValue(r, c) : null;
                    IGPMessage m = cell == null ? null : domains[c].MemberOf(cell);
                    if (m != null) return m;
                }
            }
            return null;
        }
    }

    public class GPCompositeDomainClass : GPCompositeDomain { }

    /// <summary>What an output parameter's dataset looks like.</summary>
    public interface IGPSchema
    {
        /// <summary>True: the output's schema is a copy of the schema of the parameter it depends on.</summary>
        bool CloneDependency { get; set; }
    }

    public interface IGPFeatureSchema : IGPSchema
    {
        /// <summary>Fields the output gets beyond the cloned ones.</summary>
        IFields AdditionalFields { get; set; }
        esriGeometryType GeometryType { get; set; }
    }

    public interface IGPTableSchema : IGPSchema
    {
        IFields AdditionalFields { get; set; }
    }

    public class GPFeatureSchema : IGPFeatureSchema
    {
        public bool CloneDependency { get; set; }
        public IFields AdditionalFields { get; set; }
        public esriGeometryType GeometryType { get; set; }
    }

    public class GPFeatureSchemaClass : GPFeatureSchema { }

    public class GPTableSchema : IGPTableSchema
    {
        public bool CloneDependency { get; set; }
        public IFields AdditionalFields { get; set; }
    }

    public class GPTableSchemaClass : GPTableSchema { }
}
