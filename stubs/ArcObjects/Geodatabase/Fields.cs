// A stand-in for ArcObjects, not the real library: fields, field collections, geometry definitions and coded-value domains.
using System;
using System.Collections.Generic;
using System.Globalization;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// Has fewer members than the ArcObjects IField, which also offers Editable, Required,
    /// DefaultValue and more.
    /// </summary>
    public interface IField
    {
        string Name { get; }
        string AliasName { get; }
        esriFieldType Type { get; }
        int Length { get; }
        int Precision { get; }
        int Scale { get; }
        bool IsNullable { get; }
        IDomain Domain { get; }
        IGeometryDef GeometryDef { get; }
    }

    public interface IFieldEdit : IField
    {
        new string Name { set; }
        new string AliasName { set; }
        new esriFieldType Type { set; }
        new int Length { set; }
        new int Precision { set; }
        new int Scale { set; }
        new bool IsNullable { set; }
        new IGeometryDef GeometryDef { set; }
    }

    /// <summary>
    /// A field. It is also a geoprocessing value whose text is the field name (field parameters hold one).
    /// </summary>
    public class Field : IFieldEdit, IGPValue
    {
        private string aliasName;

        public Field()
        {
            IsNullable = true;
        }

        public string Name { get; set; }

        /// <summary>The alias falls back to the name when none was given.</summary>
        public string AliasName
        {
            get { return string.IsNullOrEmpty(aliasName) ? Name : aliasName; }
            set { aliasName = value; }
        }

        public esriFieldType Type { get; set; }
        public int Length { get; set; }
        public int Precision { get; set; }
        public int Scale { get; set; }
        public bool IsNullable { get; set; }
        public IDomain Domain { get; set; }
        public IGeometryDef GeometryDef { get; set; }

        // IGPValue: the value's text is the field name.
        public IGPDataType DataType { get { return new GPFieldType(); } }

        public bool IsEmpty() { return string.IsNullOrEmpty(Name); }

        public string GetAsText() { return Name ?? string.Empty; }

        public IGPMessage SetAsText(string text)
        {
            Name = text;
            return null;
        }

        public override string ToString() { return GetAsText(); }
    }

    public class FieldClass : Field { }

    public interface IFields
    {
        int FieldCount { get; }
        IField get_Field(int index);
        IndexedView<IField> Field { get; }
        int FindField(string name);
    }

    public interface IFieldsEdit : IFields
    {
        void AddField(IField field);
    }

    /// <summary>An ordered field collection; names are found without regard to case.</summary>
    public class Fields : IFieldsEdit
    {
        internal readonly List<IField> Items;

        public Fields() : this(new List<IField>()) { }

        internal Fields(List<IField> items) { Items = items; }

        public int FieldCount { get { return Items.Count; } }

        public IField get_Field(int index) { return Items[index]; }

        public IndexedView<IField> Field { get { return new IndexedView<IField>(get_Field); } }

        public int FindField(string name)
        {
            if (string.IsNullOrEmpty(name)) return -1;
            for (int i = 0; i < Items.Count; i++)
            {
                if (string.Equals(Items[i].Name, name, StringComparison.OrdinalIgnoreCase)) return i;
            }
            return -1;
        }

        public void AddField(IField field)
        {
            if (field == null) throw new ArgumentNullException("field");
            Items.Add(field);
        }
    }

    public class FieldsClass : Fields { }

    public interface IGeometryDef
    {
        esriGeometryType GeometryType { get; }
        bool HasZ { get; }
        bool HasM { get; }
        ISpatialReference SpatialReference { get; }
    }

    public interface IGeometryDefEdit : IGeometryDef
    {
        new esriGeometryType GeometryType { set; }
        new bool HasZ { set; }
        new bool HasM { set; }
        new ISpatialReference SpatialReference { set; }
    }

    public class GeometryDef : IGeometryDefEdit
    {
        public esriGeometryType GeometryType { get; set; }
        public bool HasZ { get; set; }
        public bool HasM { get; set; }
        public ISpatialReference SpatialReference { get; set; }
    }

    public class GeometryDefClass : GeometryDef { }

    /// <summary>
    /// Only the name here; the ArcObjects IDomain also gives the domain's type, field type,
    /// description, owner and split and merge policies.
    /// </summary>
    public interface IDomain
    {
        string Name { get; }
    }

    public interface ICodedValueDomain : IDomain
    {
        int CodeCount { get; }
        string get_Name(int index);
        object get_Value(int index);
    }

    /// <summary>A list of allowed codes, each with a description.</summary>
    public class CodedValueDomain : ICodedValueDomain
    {
        private readonly List<KeyValuePair<object, string>> codes = new List<KeyValuePair<object, string>>();

        public string Name { get; set; }
        public esriFieldType FieldType { get; set; }

        public int CodeCount { get { return codes.Count; } }

        public string get_Name(int index) { return codes[index].Value; }

        public object get_Value(int index) { return codes[index].Key; }

        public void AddCode(object value, string name)
        {
            codes.Add(new KeyValuePair<object, string>(value, name));
        }

        /// <summary>Stand-in internals: whether a (non-null) value is one of the codes.</summary>
        internal bool HasCode(object value)
        {
            foreach (var code in codes)
            {
                if (StoreValues.SameValue(code.Key, value)) return true;
            }
            return false;
        }
    }

    public class CodedValueDomainClass : CodedValueDomain { }

    /// <summary>Stand-in internals: value comparison and conversion used by the folder store.</summary>
    internal static class StoreValues
    {
        internal static bool SameValue(object a, object b)
        {
            if (a == null || b == null || a is DBNull || b is DBNull) return false;
            double da, db;
            if (TryNumber(a, out da) && TryNumber(b, out db)) return da == db;
            return string.Equals(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture), StringComparison.Ordinal);
        }

        private static bool TryNumber(object v, out double d)
        {
            d = 0;
            if (v is string || v is DateTime || v is bool) return false;
            if (v is IConvertible)
            {
                try { d = Convert.ToDouble(v, CultureInfo.InvariantCulture); return true; }
                catch (Exception) { return false; }
            }
            return false;
        }
    }
}
