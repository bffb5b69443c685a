// A stand-in for ArcObjects, not the real library: geoprocessing data types and values (text in, text out).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    public interface IGPString : IGPValue { string Value { get; set; } }
    public interface IGPDouble : IGPValue { double Value { get; set; } }
    /// <summary>
    /// IGPLong here only lets Value be set, while in ArcObjects the interface's Value can also be
    /// read; reading it through this interface is not possible in this stub, only through the
    /// GPLong class.
    /// </summary>
    public interface IGPLong : IGPValue { int Value { set; } }
    public interface IGPBoolean : IGPValue { bool Value { get; set; } }
    public interface IGPSQLExpression : IGPValue { }

    public interface IGPStringType : IGPDataType { }

    public interface IEnumGPValue
    {
        /// <summary>The next value, or null after the last.</summary>
        IGPValue Next();
    }

    public interface IGPMultiValue : IGPValue
    {
        /// <summary>
        /// MemberDataType can only be set through this interface in this stub, unlike ArcObjects,
        /// where IGPMultiValue's MemberDataType can also be read.
        /// </summary>
        IGPDataType MemberDataType { set; }
        int Count { get; }
        IGPValue get_Value(int index);
        IEnumGPValue Values { get; }
    }

    public interface IGPMultiValueType : IGPDataType
    {
        /// <summary>
        /// The multivalue type's MemberDataType can only be set through this interface here, unlike
        /// ArcObjects, where it can also be read.
        /// </summary>
        IGPDataType MemberDataType { set; }
    }

    /// <summary>A table of values: each record is an IArray of IGPValue, one per column.</summary>
    public interface IGPValueTable : IGPValue
    {
        void AddDataType(IGPDataType dataType);
        int RecordCount { get; }
        IArray GetRecord(int index);
    }

    public interface IGPValueTableType : IGPDataType
    {
        void AddDataType(IGPDataType dataType, string name, int width, IGPDomain domain);
    }

    // ---------------------------------------------------------------------------------------------
    // stand-in internals: shared bases and text helpers

    /// <summary>Stand-in internals: a data type whose CreateValue makes a new value and sets its text.</summary>
    public abstract class GPDataTypeBase : IGPDataType
    {
        public abstract string Name { get; }
        protected abstract IGPValue NewValue();

        /// <summary>Makes a value from text; throws ArgumentException when the text is not a valid value of this type.</summary>
        public IGPValue CreateValue(string text)
        {
            IGPValue value = NewValue();
            IGPMessage error = value.SetAsText(text ?? string.Empty);
            if (error != null) throw new ArgumentException(error.Description);
            return value;
        }

        public override string ToString() { return Name; }
    }

    /// <summary>Stand-in internals: a value that is its text.</summary>
    public abstract class GPTextValue : IGPValue
    {
        protected string text = string.Empty;

        public abstract IGPDataType DataType { get; }
        public virtual string GetAsText() { return text; }

        public virtual IGPMessage SetAsText(string newText)
        {
            text = newText ?? string.Empty;
            OnTextChanged();
            return null;
        }

        protected virtual void OnTextChanged() { }
        public virtual bool IsEmpty() { return text.Length == 0; }
        public override string ToString() { return GetAsText(); }
    }

    /// <summary>Stand-in internals: a value whose text is a catalog path (layer, table view, dataset, file).
    /// It keeps the object GPUtilities decoded from it until the text changes.</summary>
    public abstract class GPCatalogPathValue : GPTextValue
    {
        /// <summary>The layer / standalone table GPUtilities decoded from this value (kept until the text changes).</summary>
        internal object DecodedLayer;
        internal object DecodedTable;

        protected override void OnTextChanged() { DecodedLayer = null; DecodedTable = null; }
    }

    /// <summary>Stand-in internals: splitting and joining value text the way ArcGIS writes it.</summary>
    public static class GPText
    {
        /// <summary>Splits at a separator outside single quotes ('a b';c). With sep ' ' any run of
        /// whitespace separates and empty parts are dropped. Parts keep their quotes (see Unquote).</summary>
        public static List<string> SplitRaw(string text, char sep)
        {
            List<string> parts = new List<string>();
            if (string.IsNullOrEmpty(text)) return parts;
            StringBuilder current = new StringBuilder();
            bool inQuote = false;
            foreach (char c in text)
            {
                if (c == '\'') inQuote = !inQuote;
                bool isSep = !inQuote && (sep == ' ' ? char.IsWhiteSpace(c) : c == sep);
                if (!isSep) { current.Append(c); continue; }
                if (sep != ' ' || current.Length > 0) parts.Add(current.ToString());
                current.Clear();
            }
            if (sep != ' ' || current.Length > 0) parts.Add(current.ToString());
            return parts;
        }

        /// <summary>Trims a part, takes off surrounding single quotes; "#" stands for an empty part.</summary>
        public static string Unquote(string part)
        {
            string p = (part ?? string.Empty).Trim();
            if (p.Length >= 2 && p[0] == '\'' && p[p.Length - 1] == '\'') p = p.Substring(1, p.Length - 2);
            return p == "#" ? string.Empty : p;
        }

        /// <summary>Quotes a part that holds a space or a separator; an empty part becomes "#".</summary>
        public static string Quote(string part, bool emptyAsHash)
        {
            if (string.IsNullOrEmpty(part)) return emptyAsHash ? "#" : string.Empty;
            if (part.IndexOf(' ') >= 0 || part.IndexOf(';') >= 0) return "'" + part + "'";
            return part;
        }

        public static IGPMessage Error(string description)
        {
            return new GPMessage(esriGPMessageType.esriGPMessageTypeError, 1, description);
        }
    }

    // ---------------------------------------------------------------------------------------------
    // string, SQL expression, numbers, boolean

    public class GPStringType : GPDataTypeBase, IGPStringType
    {
        public override string Name { get { return "GPString"; } }
        protected override IGPValue NewValue() { return new GPStringClass(); }
    }

    public class GPStringTypeClass : GPStringType { }

    public class GPString : GPTextValue, IGPString
    {
        public override IGPDataType DataType { get { return new GPStringTypeClass(); } }
        public string Value { get { return text; } set { SetAsText(value); } }
    }

    public class GPStringClass : GPString { }

    public class GPSQLExpressionType : GPDataTypeBase
    {
        public override string Name { get { return "GPSQLExpression"; } }
        protected override IGPValue NewValue() { return new GPSQLExpressionClass(); }
    }

    public class GPSQLExpressionTypeClass : GPSQLExpressionType { }

    public class GPSQLExpression : GPTextValue, IGPSQLExpression
    {
        public override IGPDataType DataType { get { return new GPSQLExpressionTypeClass(); } }
    }

    public class GPSQLExpressionClass : GPSQLExpression { }

    public class GPDoubleType : GPDataTypeBase
    {
        public override string Name { get { return "GPDouble"; } }
        protected override IGPValue NewValue() { return new GPDoubleClass(); }
    }

    public class GPDoubleTypeClass : GPDoubleType { }

    /// <summary>A double; empty until a value is set. Text uses a dot as decimal separator.</summary>
    public class GPDouble : IGPDouble
    {
        private double value;
        private bool empty = true;

        public IGPDataType DataType { get { return new GPDoubleTypeClass(); } }
        public double Value { get { return value; } set { this.value = value; empty = false; } }

        public string GetAsText() { return empty ? string.Empty : value.ToString("R", CultureInfo.InvariantCulture); }

        public IGPMessage SetAsText(string text)
        {
            string t = (text ?? string.Empty).Trim();
            if (t.Length == 0) { Empty(); return null; }
            double d;
            if (!double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return GPText.Error(string.Format("'{0}' is not a valid Double.", text));
            Value = d;
            return null;
        }

        public bool IsEmpty() { return empty; }
        public void Empty() { value = 0; empty = true; }
        public override string ToString() { return GetAsText(); }
    }

    public class GPDoubleClass : GPDouble { }

    public class GPLongType : GPDataTypeBase
    {
        public override string Name { get { return "GPLong"; } }
        protected override IGPValue NewValue() { return new GPLongClass(); }
    }

    public class GPLongTypeClass : GPLongType { }

    /// <summary>A 32-bit integer; empty until a value is set.</summary>
    public class GPLong : IGPLong
    {
        private int value;
        private bool empty = true;

        public IGPDataType DataType { get { return new GPLongTypeClass(); } }
        public int Value { get { return value; } set { this.value = value; empty = false; } }

        public string GetAsText() { return empty ? string.Empty : value.ToString(CultureInfo.InvariantCulture); }

        public IGPMessage SetAsText(string text)
        {
            string t = (text ?? string.Empty).Trim();
            if (t.Length == 0) { Empty(); return null; }
            int i;
            if (!int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
                return GPText.Error(string.Format("'{0}' is not a valid Long.", text));
            Value = i;
            return null;
        }

        public bool IsEmpty() { return empty; }
        public void Empty() { value = 0; empty = true; }
        public override string ToString() { return GetAsText(); }
    }

    public class GPLongClass : GPLong { }

    public class GPBooleanType : GPDataTypeBase
    {
        public override string Name { get { return "GPBoolean"; } }
        protected override IGPValue NewValue() { return new GPBooleanClass(); }
    }

    public class GPBooleanTypeClass : GPBooleanType { }

    /// <summary>A boolean; text "true"/"false" (also accepts 1/0, yes/no).</summary>
    public class GPBoolean : IGPBoolean
    {
        public IGPDataType DataType { get { return new GPBooleanTypeClass(); } }
        public bool Value { get; set; }

        public string GetAsText() { return Value ? "true" : "false"; }

        public IGPMessage SetAsText(string text)
        {
            string t = (text ?? string.Empty).Trim().ToLowerInvariant();
            if (t == "true" || t == "1" || t == "yes") Value = true;
            else if (t == "false" || t == "0" || t == "no" || t.Length == 0) Value = false;
            else return GPText.Error(string.Format("'{0}' is not a valid Boolean.", text));
            return null;
        }

        public bool IsEmpty() { return false; }
        public override string ToString() { return GetAsText(); }
    }

    public class GPBooleanClass : GPBoolean { }

    // ---------------------------------------------------------------------------------------------
    // layers and table views

    public class GPFeatureLayerType : GPDataTypeBase
    {
        public override string Name { get { return "GPFeatureLayer"; } }
        protected override IGPValue NewValue() { return new GPFeatureLayerClass(); }
    }

    public class GPFeatureLayerTypeClass : GPFeatureLayerType { }

    /// <summary>A feature layer named by the catalog path of its feature class (data/sample.gdb/parcels).
    /// GPUtilities.DecodeLayer gives the same layer object each time until the text changes.</summary>
    public class GPFeatureLayer : GPCatalogPathValue
    {
        public override IGPDataType DataType { get { return new GPFeatureLayerTypeClass(); } }
    }

    public class GPFeatureLayerClass : GPFeatureLayer { }

    public class GPTableViewType : GPDataTypeBase
    {
        public override string Name { get { return "GPTableView"; } }
        protected override IGPValue NewValue() { return new GPTableViewClass(); }
    }

    public class GPTableViewTypeClass : GPTableViewType { }

    /// <summary>A table view named by the catalog path of its table or feature class.
    /// GPUtilities.DecodeStandaloneTable gives the same table object each time until the text changes.</summary>
    public class GPTableView : GPCatalogPathValue
    {
        public override IGPDataType DataType { get { return new GPTableViewTypeClass(); } }
    }

    public class GPTableViewClass : GPTableView { }

    // ---------------------------------------------------------------------------------------------
    // multi-value

    public class GPMultiValueType : GPDataTypeBase, IGPMultiValueType
    {
        public IGPDataType MemberDataType { get; set; }
        public override string Name { get { return "GPMultiValue"; } }

        protected override IGPValue NewValue() { return new GPMultiValueClass { MemberDataType = MemberDataType }; }
    }

    public class GPMultiValueTypeClass : GPMultiValueType { }

    /// <summary>A list of values of the member type; text "a;b;'c d'".</summary>
    public class GPMultiValue : IGPMultiValue
    {
        private readonly List<IGPValue> values = new List<IGPValue>();

        public IGPDataType MemberDataType { get; set; }
        public IGPDataType DataType { get { return new GPMultiValueTypeClass { MemberDataType = MemberDataType }; } }
        public int Count { get { return values.Count; } }
        public IGPValue get_Value(int index) { return values[index]; }
        public IEnumGPValue Values { get { return new EnumGPValue(values); } }

        public string GetAsText()
        {
            List<string> parts = new List<string>();
            foreach (IGPValue v in values) parts.Add(GPText.Quote(v == null ? string.Empty : v.GetAsText(), false));
            return string.Join(";", parts);
        }

        public IGPMessage SetAsText(string text)
        {
            List<IGPValue> made = new List<IGPValue>();
            IGPDataType member = MemberDataType ?? new GPStringTypeClass();
            foreach (string raw in GPText.SplitRaw(text, ';'))
            {
                string part = GPText.Unquote(raw);
                if (part.Length == 0) continue;
                try { made.Add(member.CreateValue(part)); }
                catch (ArgumentException e) { return GPText.Error(e.Message); }
            }
            values.Clear();
            values.AddRange(made);
            return null;
        }

        public bool IsEmpty() { return values.Count == 0; }
        public override string ToString() { return GetAsText(); }

        private class EnumGPValue : IEnumGPValue
        {
            private readonly List<IGPValue> list;
            private int next;
            public EnumGPValue(List<IGPValue> list) { this.list = new List<IGPValue>(list); }
            public IGPValue Next() { return next < list.Count ? list[next++] : null; }
        }
    }

    public class GPMultiValueClass : GPMultiValue { }

    // ---------------------------------------------------------------------------------------------
    // value table

    public class GPValueTableType : GPDataTypeBase, IGPValueTableType
    {
        private readonly List<IGPDataType> types = new List<IGPDataType>();

        public override string Name { get { return "GPValueTable"; } }

        /// <summary>
        /// Only the data type is kept. The column name, width and domain are ignored in this stub,
        /// whereas the value table type in ArcObjects records them for each column.
        /// </summary>
        public void AddDataType(IGPDataType dataType, string name, int width, IGPDomain domain)
        {
            types.Add(dataType);
        }

        protected override IGPValue NewValue()
        {
            GPValueTableClass table = new GPValueTableClass();
            foreach (IGPDataType t in types) table.AddDataType(t);
            return table;
        }
    }

    public class GPValueTableTypeClass : GPValueTableType { }

    /// <summary>Rows of values; text: rows split by ';', columns by spaces ('a b' quotes, # is empty).
    /// A row given with fewer columns gets empty values for the rest.</summary>
    public class GPValueTable : IGPValueTable
    {
        private readonly List<IGPDataType> columns = new List<IGPDataType>();
        private readonly List<IArray> records = new List<IArray>();

        public IGPDataType DataType
        {
            get
            {
                GPValueTableTypeClass type = new GPValueTableTypeClass();
                for (int i = 0; i < columns.Count; i++) type.AddDataType(columns[i], "Column" + i, 100, null);
                return type;
            }
        }

        public void AddDataType(IGPDataType dataType) { columns.Add(dataType ?? new GPStringTypeClass()); }
        public int RecordCount { get { return records.Count; } }
        public IArray GetRecord(int index) { return records[index]; }

        public string GetAsText()
        {
            List<string> rows = new List<string>();
            foreach (IArray r in records)
            {
                List<string> cells = new List<string>();
                for (int c = 0; c < r.Count; c++)
                {
                    IGPValue v = r.get_Element(c) as IGPValue;
                    cells.Add(GPText.Quote(v == null || v.IsEmpty() ? string.Empty : v.GetAsText(), true));
                }
                rows.Add(string.Join(" ", cells));
            }
            return string.Join(";", rows);
        }

        public IGPMessage SetAsText(string text)
        {
            List<IArray> made = new List<IArray>();
            foreach (string row in GPText.SplitRaw(text, ';'))
            {
                if (row.Trim().Length == 0) continue;
                List<string> cells = GPText.SplitRaw(row, ' ').ConvertAll(GPText.Unquote);
                while (columns.Count < cells.Count) columns.Add(new GPStringTypeClass());
                IArray record = new ESRI.ArcGIS.esriSystem.Array();
                for (int c = 0; c < columns.Count; c++)
                {
                    string cell = c < cells.Count ? cells[c] : string.Empty;
                    try { record.Add(columns[c].CreateValue(cell)); }
                    catch (ArgumentException e) { return GPText.Error(e.Message); }
                }
                made.Add(record);
            }
            records.Clear();
            records.AddRange(made);
            return null;
        }

        public bool IsEmpty() { return records.Count == 0; }
        public override string ToString() { return GetAsText(); }
    }

    public class GPValueTableClass : GPValueTable { }
}

namespace ESRI.ArcGIS.Geodatabase
{
    using ESRI.ArcGIS.Geoprocessing;

    public interface IFieldType : IGPDataType { }

    /// <summary>The field data type: its values are Field objects (FieldClass) whose text is the field name.</summary>
    public class FieldType : GPDataTypeBase, IFieldType
    {
        public override string Name { get { return "Field"; } }
        protected override IGPValue NewValue() { return (IGPValue)new FieldClass(); }
    }

    public class FieldTypeClass : FieldType { }

    public class DEFeatureClassType : GPDataTypeBase
    {
        public override string Name { get { return "DEFeatureClass"; } }
        protected override IGPValue NewValue() { return new DEFeatureClassClass(); }
    }

    public class DEFeatureClassTypeClass : DEFeatureClassType { }

    /// <summary>A feature class named by its catalog path.</summary>
    public class DEFeatureClass : GPCatalogPathValue
    {
        public override IGPDataType DataType { get { return new DEFeatureClassTypeClass(); } }
    }

    public class DEFeatureClassClass : DEFeatureClass { }

    public class DEFileType : GPDataTypeBase
    {
        public override string Name { get { return "DEFile"; } }
        protected override IGPValue NewValue() { return new DEFileClass(); }
    }

    public class DEFileTypeClass : DEFileType { }

    /// <summary>A file named by its path.</summary>
    public class DEFile : GPCatalogPathValue
    {
        public override IGPDataType DataType { get { return new DEFileTypeClass(); } }
    }

    public class DEFileClass : DEFile { }
}

namespace ESRI.ArcGIS.Carto
{
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.Geoprocessing;

    public class DEMapDocumentType : GPDataTypeBase
    {
        public override string Name { get { return "DEMapDocument"; } }
        protected override IGPValue NewValue() { return new DEMapDocumentClass(); }
    }

    public class DEMapDocumentTypeClass : DEMapDocumentType { }

    /// <summary>A map document named by its file path.</summary>
    public class DEMapDocument : GPCatalogPathValue
    {
        public override IGPDataType DataType { get { return new DEMapDocumentTypeClass(); } }
    }

    public class DEMapDocumentClass : DEMapDocument { }
}

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>The field data type under the name GPFieldType (same as FieldType).</summary>
    public class GPFieldType : ESRI.ArcGIS.Geodatabase.FieldType { }
}
