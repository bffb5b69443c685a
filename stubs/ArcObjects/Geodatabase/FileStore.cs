// A stand-in for ArcObjects, not the real library: the folder file store behind workspaces (stand-in internals).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>
    /// Stand-in internals. A workspace is a folder whose name ends in .gdb, .mdb or .sde; each table or feature
    /// class in it is one file &lt;Name&gt;.xml written by DataTable.WriteXml(path, XmlWriteMode.WriteSchema).
    /// </summary>
    public static class FileStore
    {
        private static readonly Dictionary<string, FolderWorkspace> Workspaces = new Dictionary<string, FolderWorkspace>(StringComparer.Ordinal);

        /// <summary>Opens the workspace folder; the same full path gives the same object. A missing folder throws.</summary>
        public static IWorkspace OpenWorkspace(string path)
        {
            if (string.IsNullOrEmpty(path)) throw new ArgumentNullException("path");
            string full = Normalize(path);
            lock (Workspaces)
            {
                FolderWorkspace ws;
                if (!Directory.Exists(full))
                {
                    Workspaces.Remove(full);
                    throw new COMException(string.Format("Workspace or data source does not exist: [{0}]", path), unchecked((int)0x80040228));
                }
                if (Workspaces.TryGetValue(full, out ws)) return ws;
                ws = new FolderWorkspace(full);
                Workspaces[full] = ws;
                return ws;
            }
        }

        /// <summary>Creates the workspace folder when missing and opens it.</summary>
        public static IWorkspace CreateWorkspace(string path)
        {
            Directory.CreateDirectory(Normalize(path));
            return OpenWorkspace(path);
        }

        /// <summary>Whether the path names a workspace folder (ends in .gdb, .mdb or .sde).</summary>
        public static bool IsWorkspacePath(string path)
        {
            if (string.IsNullOrEmpty(path)) return false;
            string ext = Path.GetExtension(path.TrimEnd('/', '\\')).ToLowerInvariant();
            return ext == ".gdb" || ext == ".mdb" || ext == ".sde";
        }

        /// <summary>
        /// The table or feature class at "folder/x.gdb/Name" (a feature dataset level, "x.gdb/ds/Name", is
        /// skipped over), or null when the workspace or the dataset is missing.
        /// </summary>
        public static IDataset OpenDataset(string catalogPath)
        {
            if (string.IsNullOrEmpty(catalogPath)) return null;
            string full = Normalize(catalogPath);
            string dir = full;
            string name = null;
            while (!string.IsNullOrEmpty(dir) && !IsWorkspacePath(dir))
            {
                if (name == null) name = Path.GetFileName(dir);
                dir = Path.GetDirectoryName(dir);
            }
            if (string.IsNullOrEmpty(dir) || name == null || !Directory.Exists(dir)) return null;
            var ws = (FolderWorkspace)OpenWorkspace(dir);
            return ws.TryOpen(name);
        }

        /// <summary>
        /// Creates the table (shapeType esriGeometryNull and no geometry field) or feature class and writes its
        /// file. An OBJECTID field is added first when the fields have no OID field, and a SHAPE field when a
        /// shape type is given and the fields have no geometry field. An existing dataset of the name is replaced.
        /// </summary>
        public static ITable CreateTable(IWorkspace ws, string name, IFields fields, esriGeometryType shapeType, ISpatialReference sr)
        {
            var folder = ws as FolderWorkspace;
            if (folder == null) throw new ArgumentException("Not a workspace of the folder store.", "ws");
            return folder.Create(name, fields, shapeType, sr);
        }

        /// <summary>Deletes a dataset's file (used when an output is overwritten).</summary>
        public static bool DeleteDataset(IWorkspace ws, string name)
        {
            var folder = ws as FolderWorkspace;
            return folder != null && folder.Delete(name);
        }

        internal static string Normalize(string path)
        {
            return Path.GetFullPath(path).TrimEnd('/', '\\');
        }
    }

    /// <summary>Stand-in internals: a workspace folder with its edit session.</summary>
    internal class FolderWorkspace : IWorkspace, IFeatureWorkspace, IWorkspaceEdit
    {
        private readonly Dictionary<string, StoreTable> open = new Dictionary<string, StoreTable>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<StoreTable> dirty = new HashSet<StoreTable>();
        private bool editing;

        internal FolderWorkspace(string fullPath)
        {
            PathName = fullPath;
        }

        public string PathName { get; private set; }

        /// <summary>
        /// The type is fixed at local database, even for a folder ending in .sde. ArcObjects
        /// reports esriRemoteDatabaseWorkspace for an enterprise geodatabase workspace.
        /// </summary>
        public esriWorkspaceType Type { get { return esriWorkspaceType.esriLocalDatabaseWorkspace; } }

        public override string ToString() { return PathName; }

        // ---- IFeatureWorkspace ----

        public IFeatureClass OpenFeatureClass(string name)
        {
            var t = TryOpen(name);
            if (t == null) throw new COMException(string.Format("Cannot open feature class [{0}]: it does not exist.", name), unchecked((int)0x80040351));
            var fc = t as IFeatureClass;
            if (fc == null) throw new COMException(string.Format("[{0}] is a table, not a feature class.", name), unchecked((int)0x80040351));
            return fc;
        }

        public ITable OpenTable(string name)
        {
            var t = TryOpen(name);
            if (t == null) throw new COMException(string.Format("Cannot open table [{0}]: it does not exist.", name), unchecked((int)0x80040351));
            return t;
        }

        // ---- IWorkspaceEdit ----

        public bool IsBeingEdited() { return editing; }

        /// <summary>
        /// withUndoRedo is ignored and no undo history is kept. In ArcObjects a true value lets the
        /// session's edit operations be undone and redone.
        /// </summary>
        public void StartEditing(bool withUndoRedo)
        {
            if (editing) throw new COMException("An edit session is already active on the workspace.", unchecked((int)0x80040353));
            editing = true;
            InOperation = false;
        }

        public void StopEditing(bool saveEdits)
        {
            if (!editing) throw new COMException("The workspace is not being edited.", unchecked((int)0x80040354));
            editing = false;
            InOperation = false;
            var tables = dirty.ToList();
            dirty.Clear();
            foreach (var t in tables)
            {
                if (saveEdits) t.Save();
                else t.Reload();
            }
        }

        public void StartEditOperation()
        {
            if (!editing) throw new COMException("The workspace is not being edited.", unchecked((int)0x80040354));
            InOperation = true;
        }

        public void StopEditOperation()
        {
            InOperation = false;
        }

        internal bool InOperation { get; private set; }

        // ---- store ----

        /// <summary>Called after a change to a table: saves at once outside an edit session, else keeps it for StopEditing.</summary>
        internal void Changed(StoreTable t)
        {
            if (editing) dirty.Add(t);
            else t.Save();
        }

        internal string FileOf(string name)
        {
            return Path.Combine(PathName, name + ".xml");
        }

        /// <summary>Finds "name", or the part after an owner prefix ("owner.name"), without regard to case.</summary>
        internal StoreTable TryOpen(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            name = name.Trim();
            StoreTable t;
            if (open.TryGetValue(name, out t) && Current(t)) return t;
            string file = FindFile(name);
            if (file == null && name.Contains("."))
            {
                name = name.Substring(name.LastIndexOf('.') + 1);
                if (open.TryGetValue(name, out t) && Current(t)) return t;
                file = FindFile(name);
            }
            if (file == null) return null;
            string realName = Path.GetFileNameWithoutExtension(file);
            if (open.TryGetValue(realName, out t) && Current(t)) return t;
            t = StoreTable.Load(this, realName, file);
            open[realName] = t;
            return t;
        }

        /// <summary>
        /// Keeps an opened table in step with its file: a file that was replaced from outside (outside an edit
        /// session) is read again into the same object; a file that is gone drops the table.
        /// </summary>
        private bool Current(StoreTable t)
        {
            if (!File.Exists(t.FilePath))
            {
                open.Remove(t.Name);
                dirty.Remove(t);
                return false;
            }
            if (!editing && !dirty.Contains(t) && t.ChangedOnDisk()) t.Reload();
            return true;
        }

        private string FindFile(string name)
        {
            if (!Directory.Exists(PathName)) return null;
            string exact = FileOf(name);
            if (File.Exists(exact)) return exact;
            return Directory.GetFiles(PathName, "*.xml")
                .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase));
        }

        internal int NewObjectClassId()
        {
            int max = 0;
            foreach (var f in Directory.GetFiles(PathName, "*.xml"))
            {
                try
                {
                    var t = TryOpen(Path.GetFileNameWithoutExtension(f));
                    if (t != null) max = Math.Max(max, t.ObjectClassID);
                }
                catch (Exception)
                {
                    // A file that is not a table of the store takes no class ID.
                }
            }
            return max + 1;
        }

        internal int DefaultObjectClassId(string name)
        {
            var names = Directory.GetFiles(PathName, "*.xml").Select(Path.GetFileNameWithoutExtension)
                .OrderBy(n => n, StringComparer.OrdinalIgnoreCase).ToList();
            int i = names.FindIndex(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            return i + 1;
        }

        internal bool Delete(string name)
        {
            var t = TryOpen(name);
            if (t == null) return false;
            open.Remove(t.Name);
            dirty.Remove(t);
            File.Delete(t.FilePath);
            return true;
        }

        internal ITable Create(string name, IFields fields, esriGeometryType shapeType, ISpatialReference sr)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentNullException("name");
            if (name.Contains(".")) name = name.Substring(name.LastIndexOf('.') + 1);
            Delete(name);
            int classId = NewObjectClassId();
            var data = StoreSchema.Build(name, fields, shapeType, sr);
            data.ExtendedProperties["ObjectClassID"] = classId.ToString(CultureInfo.InvariantCulture);
            string file = FileOf(name);
            data.WriteXml(file, XmlWriteMode.WriteSchema);
            var t = StoreTable.Load(this, name, file);
            open[name] = t;
            return t;
        }
    }

    /// <summary>
    /// Stand-in internals: how fields map to DataTable columns and their ExtendedProperties (all values are text).
    /// </summary>
    internal static class StoreSchema
    {
        // Column properties.
        internal const string FieldType = "FieldType";      // esriFieldType name, e.g. esriFieldTypeString
        internal const string AliasName = "AliasName";
        internal const string Length = "Length";
        internal const string Precision = "Precision";
        internal const string Scale = "Scale";
        internal const string IsNullable = "IsNullable";    // "true"/"false"
        internal const string DomainName = "DomainName";    // coded-value domain name (optionally "DomainName@<subtype>")
        internal const string Domain = "Domain";            // "code=name|code=name" (optionally "Domain@<subtype>")
        internal const string DefaultValue = "DefaultValue"; // text (optionally "DefaultValue@<subtype>")
        // Table properties.
        internal const string ShapeField = "ShapeField";
        internal const string ShapeType = "ShapeType";      // esriGeometryType name, e.g. esriGeometryPolyline
        internal const string HasZ = "HasZ";
        internal const string HasM = "HasM";
        internal const string Wkid = "WKID";
        internal const string ObjectClassId = "ObjectClassID";
        internal const string NextOid = "NextOID";
        internal const string SubtypeField = "SubtypeField";
        internal const string Subtypes = "Subtypes";        // "code=name|code=name"
        internal const string DefaultSubtypeCode = "DefaultSubtypeCode";

        internal static Type ClrType(esriFieldType t)
        {
            switch (t)
            {
                case esriFieldType.esriFieldTypeSmallInteger: return typeof(short);
                case esriFieldType.esriFieldTypeInteger:
                case esriFieldType.esriFieldTypeOID: return typeof(int);
                case esriFieldType.esriFieldTypeSingle: return typeof(float);
                case esriFieldType.esriFieldTypeDouble: return typeof(double);
                case esriFieldType.esriFieldTypeDate: return typeof(DateTime);
                case esriFieldType.esriFieldTypeBlob:
                case esriFieldType.esriFieldTypeRaster: return typeof(byte[]);
                default: return typeof(string);
            }
        }

        internal static esriFieldType TypeOfColumn(DataColumn c)
        {
            string s = Prop(c.ExtendedProperties, FieldType);
            if (!string.IsNullOrEmpty(s))
            {
                esriFieldType parsed;
                if (Enum.TryParse(s, true, out parsed)) return parsed;
            }
            var t = c.DataType;
            if (t == typeof(short) || t == typeof(byte) || t == typeof(sbyte)) return esriFieldType.esriFieldTypeSmallInteger;
            if (t == typeof(int) || t == typeof(long)) return esriFieldType.esriFieldTypeInteger;
            if (t == typeof(float)) return esriFieldType.esriFieldTypeSingle;
            if (t == typeof(double) || t == typeof(decimal)) return esriFieldType.esriFieldTypeDouble;
            if (t == typeof(DateTime)) return esriFieldType.esriFieldTypeDate;
            if (t == typeof(byte[])) return esriFieldType.esriFieldTypeBlob;
            return esriFieldType.esriFieldTypeString;
        }

        internal static string Prop(PropertyCollection props, string key)
        {
            return props.ContainsKey(key) && props[key] != null ? Convert.ToString(props[key], CultureInfo.InvariantCulture) : null;
        }

        internal static bool Flag(PropertyCollection props, string key, bool fallback)
        {
            string s = Prop(props, key);
            if (string.IsNullOrEmpty(s)) return fallback;
            return s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        internal static int Number(PropertyCollection props, string key, int fallback)
        {
            int v;
            return int.TryParse(Prop(props, key), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : fallback;
        }

        internal static esriGeometryType GeometryTypeOf(string s)
        {
            esriGeometryType parsed;
            if (!string.IsNullOrEmpty(s) && Enum.TryParse(s, true, out parsed)) return parsed;
            return esriGeometryType.esriGeometryNull;
        }

        /// <summary>Converts a value to the column's type; null and DBNull give DBNull.</summary>
        internal static object ToColumnValue(object value, Type type)
        {
            if (value == null || value is DBNull) return DBNull.Value;
            if (type.IsInstanceOfType(value)) return value;
            if (value is string && ((string)value).Length == 0 && type != typeof(string)) return DBNull.Value;
            if (type == typeof(string)) return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (type == typeof(byte[])) throw new InvalidCastException("A blob field takes a byte array.");
            if (type == typeof(short) || type == typeof(int) || type == typeof(long))
            {
                // Whole numbers only; a fractional value is rounded as a database would.
                if (value is double || value is float || value is decimal)
                {
                    return Convert.ChangeType(Math.Round(Convert.ToDouble(value, CultureInfo.InvariantCulture)), type, CultureInfo.InvariantCulture);
                }
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        internal static string Encode(IEnumerable<KeyValuePair<object, string>> codes)
        {
            return string.Join("|", codes.Select(c => Convert.ToString(c.Key, CultureInfo.InvariantCulture) + "=" + c.Value));
        }

        internal static List<KeyValuePair<string, string>> Decode(string text)
        {
            var list = new List<KeyValuePair<string, string>>();
            if (string.IsNullOrEmpty(text)) return list;
            foreach (var part in text.Split('|'))
            {
                if (part.Length == 0) continue;
                int eq = part.IndexOf('=');
                string code = eq < 0 ? part : part.Substring(0, eq);
                string name = eq < 0 ? part : part.Substring(eq + 1);
                list.Add(new KeyValuePair<string, string>(code.Trim(), name));
            }
            return list;
        }

        /// <summary>Builds the DataTable (columns and properties) for a new table or feature class.</summary>
        internal static DataTable Build(string name, IFields fields, esriGeometryType shapeType, ISpatialReference sr)
        {
            var list = new List<IField>();
            if (fields != null)
            {
                for (int i = 0; i < fields.FieldCount; i++) list.Add(fields.get_Field(i));
            }
            if (!list.Any(f => f.Type == esriFieldType.esriFieldTypeOID))
            {
                list.Insert(0, new Field { Name = "OBJECTID", Type = esriFieldType.esriFieldTypeOID, IsNullable = false });
            }
            if (shapeType != esriGeometryType.esriGeometryNull && !list.Any(f => f.Type == esriFieldType.esriFieldTypeGeometry))
            {
                list.Insert(1, new Field { Name = "SHAPE", Type = esriFieldType.esriFieldTypeGeometry });
            }

            var data = new DataTable(name);
            data.ExtendedProperties[AliasName] = name;
            foreach (var f in list)
            {
                var c = data.Columns.Add(f.Name, ClrType(f.Type));
                AddColumnProperties(c, f);
                if (f.Type == esriFieldType.esriFieldTypeOID)
                {
                    c.AllowDBNull = false;
                    if (data.PrimaryKey.Length == 0) data.PrimaryKey = new[] { c };
                }
                if (f.Type == esriFieldType.esriFieldTypeGeometry && !data.ExtendedProperties.ContainsKey(ShapeField))
                {
                    var def = f.GeometryDef;
                    var type = shapeType != esriGeometryType.esriGeometryNull ? shapeType : (def != null ? def.GeometryType : esriGeometryType.esriGeometryPolygon);
                    var sref = sr ?? (def != null ? def.SpatialReference : null);
                    data.ExtendedProperties[ShapeField] = f.Name;
                    data.ExtendedProperties[ShapeType] = type.ToString();
                    data.ExtendedProperties[HasZ] = (def != null && def.HasZ) ? "true" : "false";
                    data.ExtendedProperties[HasM] = (def != null && def.HasM) ? "true" : "false";
                    data.ExtendedProperties[Wkid] = (sref != null ? sref.FactoryCode : 0).ToString(CultureInfo.InvariantCulture);
                }
            }
            data.ExtendedProperties[NextOid] = "1";
            return data;
        }

        internal static void AddColumnProperties(DataColumn c, IField f)
        {
            c.ExtendedProperties[FieldType] = f.Type.ToString();
            c.ExtendedProperties[AliasName] = string.IsNullOrEmpty(f.AliasName) ? f.Name : f.AliasName;
            int length = f.Length;
            if (length <= 0 && f.Type == esriFieldType.esriFieldTypeString) length = 50;
            c.ExtendedProperties[Length] = length.ToString(CultureInfo.InvariantCulture);
            if (f.Precision != 0) c.ExtendedProperties[Precision] = f.Precision.ToString(CultureInfo.InvariantCulture);
            if (f.Scale != 0) c.ExtendedProperties[Scale] = f.Scale.ToString(CultureInfo.InvariantCulture);
            bool nullable = f.Type != esriFieldType.esriFieldTypeOID && f.IsNullable;
            c.ExtendedProperties[IsNullable] = nullable ? "true" : "false";
            var cvd = f.Domain as ICodedValueDomain;
            if (cvd != null)
            {
                var codes = new List<KeyValuePair<object, string>>();
                for (int i = 0; i < cvd.CodeCount; i++) codes.Add(new KeyValuePair<object, string>(cvd.get_Value(i), cvd.get_Name(i)));
                c.ExtendedProperties[DomainName] = cvd.Name ?? string.Empty;
                c.ExtendedProperties[Domain] = Encode(codes);
            }
        }
    }
}
