// A stand-in for ArcObjects, not the real library: tables, feature classes, rows, features and cursors of the folder store (stand-in internals).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using NtsGeometry = NetTopologySuite.Geometries.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>Stand-in internals: a table of the folder store, held in memory as a DataTable.</summary>
    internal class StoreTable : ITable, IObjectClass, IDataset, IDatasetEditInfo, ISubtypes
    {
        internal readonly FolderWorkspace Ws;
        internal readonly string FilePath;
        internal DataTable Data;
        private readonly List<IField> fieldList = new List<IField>();
        private readonly Fields fields;
        private int oidIndex;
        private int nextOid;

        protected StoreTable(FolderWorkspace ws, string name, string filePath)
        {
            Ws = ws;
            Name = name;
            FilePath = filePath;
            fields = new Fields(fieldList);
        }

        internal static StoreTable Load(FolderWorkspace ws, string name, string file)
        {
            var data = ReadFile(file);
            bool spatial = !string.IsNullOrEmpty(StoreSchema.Prop(data.ExtendedProperties, StoreSchema.ShapeField))
                || data.Columns.Cast<DataColumn>().Any(c => StoreSchema.TypeOfColumn(c) == esriFieldType.esriFieldTypeGeometry);
            StoreTable t = spatial ? new StoreFeatureClass(ws, name, file) : new StoreTable(ws, name, file);
            t.Attach(data);
            t.Stamp();
            return t;
        }

        private static DataTable ReadFile(string file)
        {
            var data = new DataTable();
            data.ReadXml(file);
            return data;
        }

        private DateTime fileTime;
        private long fileLength;

        private void Stamp()
        {
            var info = new System.IO.FileInfo(FilePath);
            fileTime = info.LastWriteTimeUtc;
            fileLength = info.Length;
        }

        /// <summary>Whether the file was replaced or changed by someone else since it was read or saved here.</summary>
        internal bool ChangedOnDisk()
        {
            var info = new System.IO.FileInfo(FilePath);
            return info.Exists && (info.LastWriteTimeUtc != fileTime || info.Length != fileLength);
        }

        /// <summary>Takes the freshly read DataTable: finds the OID column and builds the fields.</summary>
        protected virtual void Attach(DataTable data)
        {
            Data = data;
            if (string.IsNullOrEmpty(Data.TableName)) Data.TableName = Name;
            var cols = Data.Columns.Cast<DataColumn>().ToList();
            var oidCol = cols.FirstOrDefault(c => StoreSchema.Prop(c.ExtendedProperties, StoreSchema.FieldType) == esriFieldType.esriFieldTypeOID.ToString())
                ?? cols.FirstOrDefault(c => string.Equals(c.ColumnName, "OBJECTID", StringComparison.OrdinalIgnoreCase))
                ?? (Data.PrimaryKey.Length == 1 ? Data.PrimaryKey[0] : null);
            if (oidCol == null) throw new COMException(string.Format("Table [{0}] has no OBJECTID column.", Name));
            oidCol.ExtendedProperties[StoreSchema.FieldType] = esriFieldType.esriFieldTypeOID.ToString();
            if (Data.PrimaryKey.Length != 1 || Data.PrimaryKey[0] != oidCol) Data.PrimaryKey = new[] { oidCol };
            oidIndex = oidCol.Ordinal;

            int maxOid = 0;
            foreach (DataRow r in Data.Rows)
            {
                if (r.RowState != DataRowState.Deleted && !(r[oidIndex] is DBNull)) maxOid = Math.Max(maxOid, Convert.ToInt32(r[oidIndex]));
            }
            nextOid = Math.Max(maxOid + 1, StoreSchema.Number(Data.ExtendedProperties, StoreSchema.NextOid, 1));

            fieldList.Clear();
            foreach (var c in cols) fieldList.Add(FieldOf(c));
        }

        internal void Save()
        {
            Data.AcceptChanges();
            Data.ExtendedProperties[StoreSchema.NextOid] = nextOid.ToString(CultureInfo.InvariantCulture);
            Data.WriteXml(FilePath, XmlWriteMode.WriteSchema);
            Stamp();
        }

        /// <summary>Drops unsaved changes by reading the file again (this object stays the same).</summary>
        internal void Reload()
        {
            Attach(ReadFile(FilePath));
            Stamp();
        }

        private Field FieldOf(DataColumn c)
        {
            var props = c.ExtendedProperties;
            var type = StoreSchema.TypeOfColumn(c);
            var f = new Field
            {
                Name = c.ColumnName,
                Type = type,
                AliasName = StoreSchema.Prop(props, StoreSchema.AliasName) ?? c.ColumnName,
                Length = StoreSchema.Number(props, StoreSchema.Length, type == esriFieldType.esriFieldTypeString ? (c.MaxLength > 0 ? c.MaxLength : 255) : 0),
                Precision = StoreSchema.Number(props, StoreSchema.Precision, 0),
                Scale = StoreSchema.Number(props, StoreSchema.Scale, 0),
                IsNullable = type != esriFieldType.esriFieldTypeOID && StoreSchema.Flag(props, StoreSchema.IsNullable, true),
                Domain = DomainOf(c, null)
            };
            if (type == esriFieldType.esriFieldTypeGeometry) f.GeometryDef = MakeGeometryDef();
            return f;
        }

        protected virtual IGeometryDef MakeGeometryDef() { return null; }

        /// <summary>The coded-value domain of a column, for a subtype when one is given (falling back to the field's own).</summary>
        private CodedValueDomain DomainOf(DataColumn c, int? subtype)
        {
            var props = c.ExtendedProperties;
            string suffix = subtype.HasValue ? "@" + subtype.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
            string codes = StoreSchema.Prop(props, StoreSchema.Domain + suffix);
            string name = StoreSchema.Prop(props, StoreSchema.DomainName + suffix) ?? StoreSchema.Prop(props, StoreSchema.DomainName);
            if (codes == null)
            {
                if (subtype.HasValue) return DomainOf(c, null);
                return null;
            }
            var d = new CodedValueDomain { Name = name ?? string.Empty, FieldType = StoreSchema.TypeOfColumn(c) };
            foreach (var kv in StoreSchema.Decode(codes))
            {
                object code;
                try { code = StoreSchema.ToColumnValue(kv.Key, c.DataType); }
                catch (Exception) { code = kv.Key; }
                d.AddCode(code, kv.Value);
            }
            return d;
        }

        internal int OidIndex { get { return oidIndex; } }

        internal DataColumn Column(int index) { return Data.Columns[index]; }

        internal int TakeOid()
        {
            int oid = nextOid++;
            Data.ExtendedProperties[StoreSchema.NextOid] = nextOid.ToString(CultureInfo.InvariantCulture);
            return oid;
        }

        internal DataRow FindRow(int oid) { return Data.Rows.Find(oid); }

        internal virtual StoreRow MakeRow(DataRow dr) { return new StoreRow(this, dr); }

        // ---- IDataset ----

        public string Name { get; private set; }

        public string BrowseName { get { return Name; } }

        public IWorkspace Workspace { get { return Ws; } }

        // ---- IDatasetEditInfo ----

        /// <summary>The folder store keeps no undo history.</summary>
        public bool CanUndo { get { return false; } }

        // ---- IClass / IObjectClass ----

        public IFields Fields { get { return fields; } }

        public int FindField(string name) { return fields.FindField(name); }

        public string OIDFieldName { get { return Data.Columns[oidIndex].ColumnName; } }

        public string AliasName
        {
            get { return StoreSchema.Prop(Data.ExtendedProperties, StoreSchema.AliasName) ?? Name; }
        }

        public int ObjectClassID
        {
            get
            {
                int id = StoreSchema.Number(Data.ExtendedProperties, StoreSchema.ObjectClassId, 0);
                return id > 0 ? id : Ws.DefaultObjectClassId(Name);
            }
        }

        /// <summary>Adds a column (existing rows get null) and saves the schema.</summary>
        public void AddField(IField field)
        {
            if (field == null) throw new ArgumentNullException("field");
            if (FindField(field.Name) != -1) throw new COMException(string.Format("Field [{0}] already exists in [{1}].", field.Name, Name), unchecked((int)0x80040655));
            if (field.Type == esriFieldType.esriFieldTypeOID || field.Type == esriFieldType.esriFieldTypeGeometry)
            {
                throw new COMException("An OID or geometry field cannot be added to an existing class.", unchecked((int)0x80040655));
            }
            var c = Data.Columns.Add(field.Name, StoreSchema.ClrType(field.Type));
            StoreSchema.AddColumnProperties(c, field);
            fieldList.Add(FieldOf(c));
            Ws.Changed(this);
        }

        // ---- ITable ----

        public IRow CreateRow() { return NewRow(); }

        /// <summary>Adds a row with a new OBJECTID and the fields' default values at once, as a geodatabase does.</summary>
        internal StoreRow NewRow()
        {
            var dr = Data.NewRow();
            dr[oidIndex] = TakeOid();
            foreach (DataColumn c in Data.Columns)
            {
                string def = StoreSchema.Prop(c.ExtendedProperties, StoreSchema.DefaultValue);
                if (c.Ordinal != oidIndex && def != null) dr[c] = StoreSchema.ToColumnValue(def, c.DataType);
            }
            Data.Rows.Add(dr);
            Ws.Changed(this);
            return MakeRow(dr);
        }

        public IRow GetRow(int oid) { return GetStoredRow(oid); }

        internal StoreRow GetStoredRow(int oid)
        {
            var dr = FindRow(oid);
            if (dr == null) throw new COMException(string.Format("A requested row object could not be located. [{0}: OID {1}]", Name, oid), unchecked((int)0x80040952));
            return MakeRow(dr);
        }

        /// <summary>
        /// The recycling flag is ignored, so every NextRow builds a new row object. An ArcObjects
        /// recycling cursor hands back the same row object, refilled, on each call.
        /// </summary>
        public ICursor Search(IQueryFilter queryFilter, bool recycling)
        {
            return new StoreCursor(this, QueryOids(queryFilter, null));
        }

        public int RowCount(IQueryFilter queryFilter)
        {
            return QueryOids(queryFilter, null).Count;
        }

        /// <summary>
        /// The OIDs of the rows the filter selects: its where clause is evaluated by DataTable.Select (or by a
        /// DataView when a sort is given, DataView.Sort ordering the rows), then a spatial filter's geometry test.
        /// Without a sort the rows come in OID order.
        /// </summary>
        internal List<int> QueryOids(IQueryFilter filter, string sort)
        {
            string where = filter != null ? filter.WhereClause : null;
            string expression = Translate(where);
            IEnumerable<DataRow> rows;
            try
            {
                if (sort == null)
                {
                    rows = Data.Select(expression, "[" + OIDFieldName + "] ASC");
                }
                else
                {
                    var view = new DataView(Data, expression, sort, DataViewRowState.CurrentRows);
                    rows = view.Cast<DataRowView>().Select(v => v.Row).ToList();
                }
            }
            catch (InvalidExpressionException e)
            {
                throw new COMException(string.Format("An invalid SQL statement was used. [{0}] {1}", where, e.Message), e);
            }
            rows = SpatialTest(rows, filter as ISpatialFilter);
            return rows.Select(r => Convert.ToInt32(r[oidIndex])).ToList();
        }

        protected virtual IEnumerable<DataRow> SpatialTest(IEnumerable<DataRow> rows, ISpatialFilter filter)
        {
            return rows;
        }

        /// <summary>
        /// Only the quoting differs between the geodatabase's where clauses and System.Data's expressions:
        /// a double-quoted field name becomes a bracketed one. Everything else is System.Data's own syntax.
        /// </summary>
        internal static string Translate(string where)
        {
            if (string.IsNullOrWhiteSpace(where)) return string.Empty;
            var sb = new StringBuilder(where.Length);
            bool inText = false;
            bool inName = false;
            foreach (char ch in where)
            {
                if (ch == '\'' && !inName) { inText = !inText; sb.Append(ch); }
                else if (ch == '"' && !inText) { sb.Append(inName ? ']' : '['); inName = !inName; }
                else sb.Append(ch);
            }
            return sb.ToString().Trim();
        }

        internal void WriteRow(int oid, object[] values)
        {
            var dr = FindRow(oid);
            if (dr == null) throw new COMException(string.Format("The row [{0}: OID {1}] no longer exists.", Name, oid), unchecked((int)0x80040952));
            for (int i = 0; i < values.Length && i < Data.Columns.Count; i++)
            {
                if (i == oidIndex) continue;
                if (!Equals(dr[i], values[i])) dr[i] = values[i];
            }
            Ws.Changed(this);
        }

        internal void DeleteRow(int oid)
        {
            var dr = FindRow(oid);
            if (dr == null) return;
            Data.Rows.Remove(dr);
            Ws.Changed(this);
        }

        // ---- ISubtypes ----

        internal string SubtypeFieldName { get { return StoreSchema.Prop(Data.ExtendedProperties, StoreSchema.SubtypeField); } }

        public bool HasSubtype { get { return !string.IsNullOrEmpty(SubtypeFieldName) && SubtypeFieldIndex != -1; } }

        public int SubtypeFieldIndex { get { return FindField(SubtypeFieldName); } }

        public int DefaultSubtypeCode
        {
            get
            {
                int code;
                if (int.TryParse(StoreSchema.Prop(Data.ExtendedProperties, StoreSchema.DefaultSubtypeCode), NumberStyles.Integer, CultureInfo.InvariantCulture, out code)) return code;
                var codes = SubtypeCodes();
                return codes.Count > 0 ? codes[0] : 0;
            }
        }

        internal List<int> SubtypeCodes()
        {
            var list = new List<int>();
            foreach (var kv in StoreSchema.Decode(StoreSchema.Prop(Data.ExtendedProperties, StoreSchema.Subtypes)))
            {
                int code;
                if (int.TryParse(kv.Key, NumberStyles.Integer, CultureInfo.InvariantCulture, out code)) list.Add(code);
            }
            return list;
        }

        public IDomain get_Domain(int subtypeCode, string fieldName)
        {
            int i = FindField(fieldName);
            if (i == -1) throw new COMException(string.Format("Field [{0}] is not found in [{1}].", fieldName, Name), unchecked((int)0x80040653));
            return DomainOf(Data.Columns[i], HasSubtype ? subtypeCode : (int?)null);
        }

        public object get_DefaultValue(int subtypeCode, string fieldName)
        {
            int i = FindField(fieldName);
            if (i == -1) throw new COMException(string.Format("Field [{0}] is not found in [{1}].", fieldName, Name), unchecked((int)0x80040653));
            var c = Data.Columns[i];
            if (HasSubtype && i == SubtypeFieldIndex) return subtypeCode;
            string text = (HasSubtype ? StoreSchema.Prop(c.ExtendedProperties, StoreSchema.DefaultValue + "@" + subtypeCode.ToString(CultureInfo.InvariantCulture)) : null)
                ?? StoreSchema.Prop(c.ExtendedProperties, StoreSchema.DefaultValue);
            return text == null ? DBNull.Value : StoreSchema.ToColumnValue(text, c.DataType);
        }

        public override string ToString() { return Name; }
    }

    /// <summary>Stand-in internals: a feature class of the folder store; the shape column holds WKT text.</summary>
    internal class StoreFeatureClass : StoreTable, IFeatureClass
    {
        private ISpatialReference spatialReference;

        internal StoreFeatureClass(FolderWorkspace ws, string name, string filePath) : base(ws, name, filePath) { }

        protected override void Attach(DataTable data)
        {
            string shapeField = StoreSchema.Prop(data.ExtendedProperties, StoreSchema.ShapeField);
            if (string.IsNullOrEmpty(shapeField) || !data.Columns.Contains(shapeField))
            {
                var c = data.Columns.Cast<DataColumn>().First(col => StoreSchema.TypeOfColumn(col) == esriFieldType.esriFieldTypeGeometry);
                data.ExtendedProperties[StoreSchema.ShapeField] = c.ColumnName;
            }
            data.Columns[StoreSchema.Prop(data.ExtendedProperties, StoreSchema.ShapeField)].ExtendedProperties[StoreSchema.FieldType] = esriFieldType.esriFieldTypeGeometry.ToString();
            spatialReference = null;
            base.Attach(data);
        }

        internal int ShapeIndex { get { return Data.Columns[ShapeFieldName].Ordinal; } }

        public string ShapeFieldName { get { return Data.Columns[StoreSchema.Prop(Data.ExtendedProperties, StoreSchema.ShapeField)].ColumnName; } }

        public esriGeometryType ShapeType { get { return StoreSchema.GeometryTypeOf(StoreSchema.Prop(Data.ExtendedProperties, StoreSchema.ShapeType)); } }

        /// <summary>The store has no feature datasets.</summary>
        public IFeatureDataset FeatureDataset { get { return null; } }

        internal bool HasZ { get { return StoreSchema.Flag(Data.ExtendedProperties, StoreSchema.HasZ, false); } }

        internal bool HasM { get { return StoreSchema.Flag(Data.ExtendedProperties, StoreSchema.HasM, false); } }

        internal ISpatialReference SpatialReference
        {
            get
            {
                if (spatialReference == null)
                {
                    spatialReference = NtsBridge.SpatialReferenceFromCode(StoreSchema.Number(Data.ExtendedProperties, StoreSchema.Wkid, 0));
                }
                return spatialReference;
            }
        }

        protected override IGeometryDef MakeGeometryDef()
        {
            return new GeometryDef { GeometryType = ShapeType, HasZ = HasZ, HasM = HasM, SpatialReference = SpatialReference };
        }

        internal override StoreRow MakeRow(DataRow dr) { return new StoreFeature(this, dr); }

        public IFeature CreateFeature() { return (IFeature)NewRow(); }

        public IFeature GetFeature(int oid) { return (IFeature)GetStoredRow(oid); }

        /// <summary>
        /// As in ITable.Search, recycling is ignored here, and each NextFeature gives a new feature
        /// object.
        /// </summary>
        IFeatureCursor IFeatureClass.Search(IQueryFilter filter, bool recycling)
        {
            return new StoreCursor(this, QueryOids(filter, null));
        }

        public int FeatureCount(IQueryFilter queryFilter) { return RowCount(queryFilter); }

        /// <summary>Keeps the rows whose shape meets the filter geometry (intersects).</summary>
        protected override IEnumerable<DataRow> SpatialTest(IEnumerable<DataRow> rows, ISpatialFilter filter)
        {
            // The filter's SpatialRel is never read, so every spatial filter tests intersection.
            // ArcObjects applies the chosen relation, such as contains or within.
            if (filter == null || filter.Geometry == null) return rows;
            NtsGeometry test = NtsBridge.ToNts(filter.Geometry);
            if (test == null || test.IsEmpty) return new List<DataRow>();
            string field = string.IsNullOrEmpty(filter.GeometryField) ? ShapeFieldName : filter.GeometryField;
            int index = Data.Columns.IndexOf(field);
            if (index < 0) index = ShapeIndex;
            var reader = new NetTopologySuite.IO.WKTReader();
            var kept = new List<DataRow>();
            foreach (var r in rows)
            {
                var wkt = r[index] as string;
                if (string.IsNullOrWhiteSpace(wkt)) continue;
                var shape = reader.Read(wkt);
                if (shape.IsEmpty) continue;
                if (test.Intersects(shape)) kept.Add(r);
            }
            return kept;
        }
    }

    /// <summary>Stand-in internals: a row; its values are a copy until Store writes them to the table.</summary>
    internal class StoreRow : IRow, IObject, IValidate
    {
        protected readonly StoreTable table;
        protected readonly object[] values;
        private readonly int oid;

        internal StoreRow(StoreTable table, DataRow dr)
        {
            this.table = table;
            values = dr.ItemArray;
            oid = Convert.ToInt32(dr[table.OidIndex]);
        }

        public int OID { get { return oid; } }

        public ITable Table { get { return table; } }

        public IObjectClass Class { get { return table; } }

        public IFields Fields { get { return table.Fields; } }

        public virtual object get_Value(int index)
        {
            CheckIndex(index);
            return values[index];
        }

        public virtual void set_Value(int index, object value)
        {
            CheckIndex(index);
            if (index == table.OidIndex) throw new COMException("The OBJECTID field is not editable.", unchecked((int)0x80040654));
            values[index] = StoreSchema.ToColumnValue(value, table.Column(index).DataType);
        }

        public IndexedView<object> Value { get { return new IndexedView<object>(get_Value); } }

        private void CheckIndex(int index)
        {
            if (index < 0 || index >= values.Length)
            {
                throw new COMException(string.Format("The field index {0} is outside the fields of [{1}].", index, table.Name), unchecked((int)0x80040653));
            }
        }

        protected virtual void PrepareStore() { }

        public void Store()
        {
            PrepareStore();
            table.WriteRow(oid, values);
        }

        public void Delete()
        {
            table.DeleteRow(oid);
        }

        /// <summary>
        /// False with a description for a null in a non-nullable field or a value outside the field's
        /// coded-value domain (the subtype's domain when the class has subtypes). A null subtype code throws
        /// "The value of the subtype code is NULL.", as a geodatabase does.
        /// </summary>
        public bool Validate(out string errorMessage)
        {
            int? subtype = null;
            if (table.HasSubtype)
            {
                object code = get_Value(table.SubtypeFieldIndex);
                if (code == null || code is DBNull)
                {
                    throw new COMException("The value of the subtype code is NULL.", unchecked((int)0x80040301));
                }
                subtype = Convert.ToInt32(code, CultureInfo.InvariantCulture);
                if (!table.SubtypeCodes().Contains(subtype.Value))
                {
                    errorMessage = string.Format("The value {0} of the subtype field [{1}] is not a valid subtype code.", subtype.Value, table.SubtypeFieldName);
                    return false;
                }
            }
            for (int i = 0; i < table.Fields.FieldCount; i++)
            {
                var field = table.Fields.get_Field(i);
                if (field.Type == esriFieldType.esriFieldTypeOID) continue;
                object value = get_Value(i);
                if (value == null || value is DBNull)
                {
                    if (!field.IsNullable)
                    {
                        errorMessage = string.Format("Field [{0}] does not allow a null value.", field.Name);
                        return false;
                    }
                    continue;
                }
                if (field.Type == esriFieldType.esriFieldTypeGeometry) continue;
                // Only coded-value domains are tested, since the store builds no other kind.
                // ArcObjects' Validate also tests range domains and the class's other validation
                // rules.
                var domain = (subtype.HasValue ? table.get_Domain(subtype.Value, field.Name) : field.Domain) as CodedValueDomain;
                if (domain != null && !domain.HasCode(value))
                {
                    errorMessage = string.Format("The value [{0}] of field [{1}] is not in the coded value domain [{2}].",
                        Convert.ToString(value, CultureInfo.InvariantCulture), field.Name, domain.Name);
                    return false;
                }
            }
            errorMessage = string.Empty;
            return true;
        }

        public override string ToString() { return table.Name + " " + oid.ToString(CultureInfo.InvariantCulture); }
    }

    /// <summary>Stand-in internals: a feature; its Shape is its own geometry object, written back as WKT on Store.</summary>
    internal class StoreFeature : StoreRow, IFeature, IFeatureEdit2
    {
        private IGeometry shape;
        private bool shapeRead;

        internal StoreFeature(StoreFeatureClass fc, DataRow dr) : base(fc, dr) { }

        private StoreFeatureClass FeatureClass { get { return (StoreFeatureClass)table; } }

        public IGeometry Shape
        {
            get
            {
                if (!shapeRead)
                {
                    shape = NtsBridge.FromWkt(values[FeatureClass.ShapeIndex] as string, FeatureClass.ShapeType, FeatureClass.SpatialReference);
                    shapeRead = true;
                }
                return shape;
            }
            set
            {
                shape = value;
                shapeRead = true;
            }
        }

        /// <summary>A copy of the shape (null when the feature has none).</summary>
        public IGeometry ShapeCopy
        {
            get
            {
                var g = Shape;
                if (g == null) return null;
                return NtsBridge.FromNts(NtsBridge.ToNts(g).Copy(), g.SpatialReference ?? FeatureClass.SpatialReference);
            }
        }

        public override object get_Value(int index)
        {
            if (index == FeatureClass.ShapeIndex) return (object)Shape ?? DBNull.Value;
            return base.get_Value(index);
        }

        public override void set_Value(int index, object value)
        {
            if (index == FeatureClass.ShapeIndex)
            {
                if (value == null || value is DBNull) Shape = null;
                else if (value is IGeometry) Shape = (IGeometry)value;
                else throw new COMException("The shape field takes a geometry.", unchecked((int)0x80040654));
                return;
            }
            base.set_Value(index, value);
        }

        protected override void PrepareStore()
        {
            if (shapeRead)
            {
                values[FeatureClass.ShapeIndex] = shape == null ? (object)DBNull.Value : (NtsBridge.ToWkt(shape) ?? (object)DBNull.Value);
            }
        }

        /// <summary>
        /// Cuts a polyline at the point (projected onto it): two new features carry this feature's attribute
        /// values with new ObjectIDs, and this feature is deleted. A point at an end of the line cannot split it.
        /// </summary>
        public void Split(IGeometry point)
        {
            if (point == null) throw new ArgumentNullException("point");
            var g = Shape;
            if (g == null || g.IsEmpty) throw new COMException("The feature has no shape to split.", unchecked((int)0x80040258));
            var line = NtsBridge.ToNts(g);
            // Only polyline features are split here. ArcObjects' Split can also cut a polygon
            // feature with a polyline.
            if (!(line is NetTopologySuite.Geometries.ILineal))
            {
                throw new COMException("Only polyline features are split at a point here.", unchecked((int)0x80040258));
            }
            var at = NtsBridge.ToNts(point).Coordinate;
            var indexed = new NetTopologySuite.LinearReferencing.LengthIndexedLine(line);
            double start = indexed.StartIndex;
            double end = indexed.EndIndex;
            double cut = indexed.Project(at);
            double tolerance = Math.Max(1e-9, (end - start) * 1e-9);
            if (cut <= start + tolerance || cut >= end - tolerance)
            {
                throw new COMException("The split point is at an end of the line.", unchecked((int)0x80040258));
            }
            var parts = new[] { indexed.ExtractLine(start, cut), indexed.ExtractLine(cut, end) };
            var sr = g.SpatialReference ?? FeatureClass.SpatialReference;
            foreach (var part in parts)
            {
                var created = (StoreFeature)FeatureClass.NewRow();
                // Every attribute is copied unchanged to both parts. Where a field's domain sets a
                // split policy (default value, duplicate or geometry ratio), ArcObjects applies
                // that policy instead.
                for (int i = 0; i < values.Length; i++)
                {
                    if (i == table.OidIndex || i == FeatureClass.ShapeIndex) continue;
                    created.values[i] = values[i];
                }
                created.Shape = NtsBridge.FromNts(part, sr);
                created.Store();
            }
            Delete();
        }
    }

    /// <summary>Stand-in internals: a cursor over a list of OIDs; each step reads the row as it is now.</summary>
    internal class StoreCursor : ICursor, IFeatureCursor
    {
        private readonly StoreTable table;
        private readonly List<int> oids;
        private int position;

        internal StoreCursor(StoreTable table, List<int> oids)
        {
            this.table = table;
            this.oids = oids;
        }

        public IRow NextRow()
        {
            while (position < oids.Count)
            {
                var dr = table.FindRow(oids[position++]);
                if (dr != null) return table.MakeRow(dr);
            }
            return null;
        }

        public IFeature NextFeature() { return NextRow() as IFeature; }
    }
}
