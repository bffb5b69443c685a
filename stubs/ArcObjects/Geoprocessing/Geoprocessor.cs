// A stand-in for ArcObjects, not the real library: the Geoprocessor and the system tools the code runs (CreateFileGDB, CreateFeatureclass, AddField).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geoprocessing
{
    /// <summary>The result of one Geoprocessor.Execute.</summary>
    public interface IGeoProcessorResult
    {
        /// <summary>0 informative only, 1 warnings, 2 errors.</summary>
        int MaxSeverity { get; }
        /// <summary>Messages of the severity (0 or null: all), one per line.</summary>
        string GetMessages(object severity);
    }

    /// <summary>Stand-in internals: one message of the Geoprocessor (text and severity 0/1/2).</summary>
    public class GeoProcessorMessage
    {
        public GeoProcessorMessage(int severity, string text) { Severity = severity; Text = text; }
        public int Severity { get; private set; }
        public string Text { get; private set; }
    }

    /// <summary>Stand-in internals: message list shared by the Geoprocessor and its results.</summary>
    public static class GeoProcessorMessageText
    {
        public static string Join(List<GeoProcessorMessage> messages, object severity)
        {
            int wanted = 0;
            if (severity != null)
            {
                try { wanted = Convert.ToInt32(severity, CultureInfo.InvariantCulture); }
                catch (Exception) { wanted = 0; }
            }
            List<string> lines = new List<string>();
            foreach (GeoProcessorMessage m in messages)
            {
                if (wanted == 0 || m.Severity == wanted) lines.Add(m.Text);
            }
            return string.Join(Environment.NewLine, lines);
        }

        public static int Max(List<GeoProcessorMessage> messages)
        {
            int max = 0;
            foreach (GeoProcessorMessage m in messages) max = Math.Max(max, m.Severity);
            return max;
        }
    }

    public class GeoProcessorResult : IGeoProcessorResult
    {
        private readonly List<GeoProcessorMessage> messages;

        public GeoProcessorResult(List<GeoProcessorMessage> messages)
        {
            this.messages = new List<GeoProcessorMessage>(messages);
        }

        public int MaxSeverity { get { return GeoProcessorMessageText.Max(messages); } }
        public string GetMessages(object severity) { return GeoProcessorMessageText.Join(messages, severity); }
    }

    public class GeoProcessorResultClass : GeoProcessorResult
    {
        public GeoProcessorResultClass(List<GeoProcessorMessage> messages)
            : base(messages) { }
    }
}

namespace ESRI.ArcGIS.Geoprocessor
{
    using ESRI.ArcGIS.Geoprocessing;

    /// <summary>A tool the Geoprocessor can run: its name, toolbox and parameter values.</summary>
    public interface IGPProcess
    {
        string ToolName { get; }
        object[] ParameterInfo { get; }
    }

    /// <summary>Stand-in internals: a system tool's work, run by the Geoprocessor.</summary>
    public interface ISystemToolRun
    {
        /// <summary>Does the work; adds messages; throws (after adding an error) on failure. Returns the output.</summary>
        object Run(Geoprocessor gp, List<GeoProcessorMessage> messages);
    }

    /// <summary>
    /// Runs system tools on the geodatabase file store. Messages accumulate until ClearMessages; a failing tool
    /// adds its error messages (severity 2) and Execute throws a COMException, as the host does.
    /// </summary>
    public class Geoprocessor
    {
        private readonly List<GeoProcessorMessage> messages = new List<GeoProcessorMessage>();

        public bool OverwriteOutput { get; set; }
        /// <summary>
        /// AddOutputsToMap and TemporaryMapLayers are only stored; nothing in this stub reads them,
        /// whereas the real Geoprocessor uses AddOutputsToMap to decide whether tool outputs are
        /// added to the current map.
        /// </summary>
        public bool AddOutputsToMap { get; set; }
        public bool TemporaryMapLayers { get; set; }

        /// <summary>0 informative only, 1 warnings, 2 errors (over the messages not yet cleared).</summary>
        public int MaxSeverity { get { return GeoProcessorMessageText.Max(messages); } }
        public int MessageCount { get { return messages.Count; } }
        public string GetMessage(int index) { return messages[index].Text; }

        /// <summary>The messages of the given severity (0 or null: all), one per line.</summary>
        public string GetMessages(ref object severity) { return GeoProcessorMessageText.Join(messages, severity); }

        public void ClearMessages() { messages.Clear(); }

        public IGeoProcessorResult Execute(IGPProcess process, ITrackCancel trackCancel)
        {
            if (process == null) throw new ArgumentNullException("process");
            List<GeoProcessorMessage> run = new List<GeoProcessorMessage>();
            DateTime start = DateTime.Now;
            run.Add(new GeoProcessorMessage(0, "Executing: " + process.ToolName + " " + ArgumentText(process)));
            run.Add(new GeoProcessorMessage(0, "Start Time: " + start.ToString("ddd MMM d HH:mm:ss yyyy", CultureInfo.InvariantCulture)));
            Exception failure = null;
            ISystemToolRun tool = process as ISystemToolRun;
            if (trackCancel != null && !trackCancel.Continue())
            {
                run.Add(new GeoProcessorMessage(2, "ERROR 000000: Cancelled function"));
                failure = new COMException("Cancelled function");
            }
            else if (tool == null)
            {
                run.Add(new GeoProcessorMessage(2, "ERROR 000816: The tool is not valid."));
                failure = new COMException("The tool is not valid: " + process.ToolName);
            }
            else
            {
                try
                {
                    tool.Run(this, run);
                }
                catch (Exception e)
                {
                    if (GeoProcessorMessageText.Max(run) < 2) run.Add(new GeoProcessorMessage(2, "ERROR 999999: " + e.Message));
                    failure = e;
                }
            }
            DateTime end = DateTime.Now;
            string when = end.ToString("ddd MMM d HH:mm:ss yyyy", CultureInfo.InvariantCulture);
            string elapsed = (end - start).TotalSeconds.ToString("0.00", CultureInfo.InvariantCulture) + " seconds";
            if (failure == null) run.Add(new GeoProcessorMessage(0, "Succeeded at " + when + " (Elapsed Time: " + elapsed + ")"));
            else run.Add(new GeoProcessorMessage(2, "Failed to execute (" + process.ToolName + ")."));
            messages.AddRange(run);
            if (failure != null)
            {
                throw new COMException(GeoProcessorMessageText.Join(run, 2), failure);
            }
            return new GeoProcessorResultClass(run);
        }

        private static string ArgumentText(IGPProcess process)
        {
            List<string> parts = new List<string>();
            foreach (object o in process.ParameterInfo ?? new object[0])
            {
                string s = o == null ? "#" : Convert.ToString(o, CultureInfo.InvariantCulture);
                parts.Add(string.IsNullOrEmpty(s) ? "#" : (s.IndexOf(' ') >= 0 ? "\"" + s + "\"" : s));
            }
            return string.Join(" ", parts);
        }

        // ---------------------------------------------------------------------------------------------
        // stand-in internals shared by the system tools

        internal static string Text(object o)
        {
            return o == null ? string.Empty : Convert.ToString(o, CultureInfo.InvariantCulture).Trim();
        }

        internal static Exception Fail(List<GeoProcessorMessage> messages, string text)
        {
            messages.Add(new GeoProcessorMessage(2, text));
            return new COMException(text);
        }
    }
}

namespace ESRI.ArcGIS.DataManagementTools
{
    using ESRI.ArcGIS.Geoprocessing;
    using ESRI.ArcGIS.Geoprocessor;

    /// <summary>Creates a file geodatabase folder (out_folder_path/out_name.gdb).</summary>
    public class CreateFileGDB : IGPProcess, ISystemToolRun
    {
        public CreateFileGDB(object out_folder_path, object out_name)
        {
            this.out_folder_path = out_folder_path;
            this.out_name = out_name;
        }

        public object out_folder_path { get; set; }
        public object out_name { get; set; }
        /// <summary>
        /// out_version appears in the argument text but Run never reads it, so every geodatabase is
        /// made the same way; the real tool uses this value to choose which geodatabase release to
        /// create.
        /// </summary>
        public object out_version { get; set; }
        public object out_file_gdb { get; set; }

        public string ToolName { get { return "CreateFileGDB_management"; } }
        public object[] ParameterInfo { get { return new[] { out_folder_path, out_name, out_version, out_file_gdb }; } }

        object ISystemToolRun.Run(Geoprocessor gp, List<GeoProcessorMessage> messages)
        {
            string folder = Geoprocessor.Text(out_folder_path);
            string name = Geoprocessor.Text(out_name);
            if (folder.Length == 0) throw Geoprocessor.Fail(messages, "ERROR 000735: File GDB Location: Value is required");
            if (name.Length == 0) throw Geoprocessor.Fail(messages, "ERROR 000735: File GDB Name: Value is required");
            string full = Path.GetFullPath(folder);
            if (!Directory.Exists(full)) throw Geoprocessor.Fail(messages, "ERROR 000732: File GDB Location: Dataset " + folder + " does not exist or is not supported");
            if (!name.EndsWith(".gdb", StringComparison.OrdinalIgnoreCase)) name += ".gdb";
            string path = Path.Combine(full, name);
            if (Directory.Exists(path))
            {
                if (!gp.OverwriteOutput) throw Geoprocessor.Fail(messages, "ERROR 000258: Output " + path + " already exists");
                IWorkspace existing = FileStore.OpenWorkspace(path);
                foreach (string file in Directory.GetFiles(path, "*.xml")) FileStore.DeleteDataset(existing, Path.GetFileNameWithoutExtension(file));
                foreach (string file in Directory.GetFiles(path)) File.Delete(file);
            }
            FileStore.CreateWorkspace(path);
            out_file_gdb = path;
            return path;
        }
    }

    /// <summary>Creates an empty feature class (OBJECTID and SHAPE) in a workspace of the file store.</summary>
    public class CreateFeatureclass : IGPProcess, ISystemToolRun
    {
        public CreateFeatureclass(object out_path, object out_name)
        {
            this.out_path = out_path;
            this.out_name = out_name;
        }

        public object out_path { get; set; }
        public object out_name { get; set; }
        /// <summary>POINT, MULTIPOINT, POLYLINE or POLYGON (default POLYGON).</summary>
        public object geometry_type { get; set; }
        /// <summary>
        /// template only appears in the argument text. Run adds no fields from it, whereas the real
        /// tool copies the attribute fields of the template feature class into the new one.
        /// </summary>
        public object template { get; set; }
        public object has_m { get; set; }
        public object has_z { get; set; }
        /// <summary>A WKID (int, esriSRProjCS4Type value or its text) or an ISpatialReference.</summary>
        public object spatial_reference { get; set; }
        public object out_feature_class { get; set; }

        public string ToolName { get { return "CreateFeatureclass_management"; } }

        public object[] ParameterInfo
        {
            get { return new[] { out_path, out_name, geometry_type, template, has_m, has_z, spatial_reference, out_feature_class }; }
        }

        object ISystemToolRun.Run(Geoprocessor gp, List<GeoProcessorMessage> messages)
        {
            string folder = Geoprocessor.Text(out_path);
            string name = Geoprocessor.Text(out_name);
            if (folder.Length == 0) throw Geoprocessor.Fail(messages, "ERROR 000735: Feature Class Location: Value is required");
            if (name.Length == 0) throw Geoprocessor.Fail(messages, "ERROR 000735: Feature Class Name: Value is required");
            string full = Path.GetFullPath(folder);
            if (!FileStore.IsWorkspacePath(full) || !Directory.Exists(full))
                throw Geoprocessor.Fail(messages, "ERROR 000732: Feature Class Location: Dataset " + folder + " does not exist or is not supported");

            esriGeometryType shapeType;
            string geometry = Geoprocessor.Text(geometry_type).ToUpperInvariant();
            switch (geometry)
            {
                case "": case "POLYGON": shapeType = esriGeometryType.esriGeometryPolygon; break;
                case "POLYLINE": shapeType = esriGeometryType.esriGeometryPolyline; break;
                case "POINT": shapeType = esriGeometryType.esriGeometryPoint; break;
                case "MULTIPOINT": shapeType = esriGeometryType.esriGeometryMultipoint; break;
                default: throw Geoprocessor.Fail(messages, "ERROR 000800: Geometry Type: The value is not a member of POINT | MULTIPOINT | POLYGON | POLYLINE.");
            }

            ISpatialReference sr = SpatialReference(messages);
            IWorkspace ws = FileStore.OpenWorkspace(full);
            if (FileStore.OpenDataset(Path.Combine(full, name)) != null)
            {
                if (!gp.OverwriteOutput) throw Geoprocessor.Fail(messages, "ERROR 000258: Output " + Path.Combine(full, name) + " already exists");
                FileStore.DeleteDataset(ws, name);
            }

            // Only OBJECTID and SHAPE are created here. A real file geodatabase also adds a
            // Shape_Length field to polyline and polygon feature classes, and a Shape_Area field
            // to polygon feature classes.
            IFieldsEdit fields = new FieldsClass();
            IFieldEdit oid = new FieldClass();
            oid.Name = "OBJECTID";
            oid.AliasName = "OBJECTID";
            oid.Type = esriFieldType.esriFieldTypeOID;
            oid.IsNullable = false;
            fields.AddField(oid);
            IGeometryDefEdit geometryDef = new GeometryDefClass();
            geometryDef.GeometryType = shapeType;
            geometryDef.HasZ = IsTrue(has_z, "HAS_Z");
            geometryDef.HasM = IsTrue(has_m, "HAS_M");
            geometryDef.SpatialReference = sr;
            IFieldEdit shape = new FieldClass();
            shape.Name = "SHAPE";
            shape.AliasName = "SHAPE";
            shape.Type = esriFieldType.esriFieldTypeGeometry;
            shape.GeometryDef = geometryDef;
            fields.AddField(shape);

            FileStore.CreateTable(ws, name, fields, shapeType, sr);
            string output = Path.Combine(full, name);
            out_feature_class = output;
            return output;
        }

        private static bool IsTrue(object o, string keyword)
        {
            if (o is bool) return (bool)o;
            string s = Geoprocessor.Text(o).ToUpperInvariant();
            return s == keyword || s == "ENABLED" || s == "TRUE";
        }

        private ISpatialReference SpatialReference(List<GeoProcessorMessage> messages)
        {
            object o = spatial_reference;
            if (o == null) return null;
            ISpatialReference given = o as ISpatialReference;
            if (given != null) return given;
            // Only a WKID or an ISpatialReference is accepted. Any text that does not parse as an
            // integer fails with 000622, whereas the real tool also accepts a projection file or
            // coordinate system text.
            int wkid;
            if (o is Enum || o is int || o is short || o is long)
            {
                wkid = Convert.ToInt32(o, CultureInfo.InvariantCulture);
            }
            else if (!int.TryParse(Geoprocessor.Text(o), NumberStyles.Integer, CultureInfo.InvariantCulture, out wkid))
            {
                throw Geoprocessor.Fail(messages, "ERROR 000622: Coordinate System: " + Geoprocessor.Text(o) + " is not a known spatial reference");
            }
            return NtsBridge.SpatialReferenceFromCode(wkid);
        }
    }

    /// <summary>Adds a field to a table or feature class of the file store.</summary>
    public class AddField : IGPProcess, ISystemToolRun
    {
        public AddField() { }

        public object in_table { get; set; }
        public object field_name { get; set; }
        /// <summary>TEXT, FLOAT, DOUBLE, SHORT, LONG, DATE, BLOB, RASTER, GUID.</summary>
        public object field_type { get; set; }
        public object field_precision { get; set; }
        public object field_scale { get; set; }
        public object field_length { get; set; }
        public object field_alias { get; set; }
        public object field_is_nullable { get; set; }
        public object field_is_required { get; set; }
        /// <summary>
        /// field_is_required and field_domain appear in the argument text but Run never reads them.
        /// The new field therefore gets no domain and is never marked required, unlike the real
        /// tool, which applies both.
        /// </summary>
        public object field_domain { get; set; }
        public object out_table { get; set; }

        public string ToolName { get { return "AddField_management"; } }

        public object[] ParameterInfo
        {
            get
            {
                return new[] { in_table, field_name, field_type, field_precision, field_scale, field_length, field_alias,
                    field_is_nullable, field_is_required, field_domain, out_table };
            }
        }

        object ISystemToolRun.Run(Geoprocessor gp, List<GeoProcessorMessage> messages)
        {
            string tablePath = Geoprocessor.Text(in_table);
            string name = Geoprocessor.Text(field_name);
            if (tablePath.Length == 0) throw Geoprocessor.Fail(messages, "ERROR 000735: Input Table: Value is required");
            if (name.Length == 0) throw Geoprocessor.Fail(messages, "ERROR 000735: Field Name: Value is required");
            ITable table = FileStore.OpenDataset(Path.GetFullPath(tablePath)) as ITable;
            if (table == null) throw Geoprocessor.Fail(messages, "ERROR 000732: Input Table: Dataset " + tablePath + " does not exist or is not supported");

            esriFieldType type;
            switch (Geoprocessor.Text(field_type).ToUpperInvariant())
            {
                case "TEXT": type = esriFieldType.esriFieldTypeString; break;
                case "FLOAT": type = esriFieldType.esriFieldTypeSingle; break;
                case "DOUBLE": type = esriFieldType.esriFieldTypeDouble; break;
                case "SHORT": type = esriFieldType.esriFieldTypeSmallInteger; break;
                case "LONG": type = esriFieldType.esriFieldTypeInteger; break;
                case "DATE": type = esriFieldType.esriFieldTypeDate; break;
                case "BLOB": type = esriFieldType.esriFieldTypeBlob; break;
                case "RASTER": type = esriFieldType.esriFieldTypeRaster; break;
                case "GUID": type = esriFieldType.esriFieldTypeGUID; break;
                default:
                    throw Geoprocessor.Fail(messages, "ERROR 000800: Field Type: The value is not a member of TEXT | FLOAT | DOUBLE | SHORT | LONG | DATE | BLOB | RASTER | GUID.");
            }

            if (table.FindField(name) >= 0)
            {
                messages.Add(new GeoProcessorMessage(1, "WARNING 000012: " + name + " already exists"));
                out_table = tablePath;
                return tablePath;
            }

            IFieldEdit field = new FieldClass();
            field.Name = name;
            string alias = Geoprocessor.Text(field_alias);
            field.AliasName = alias.Length > 0 ? alias : name;
            field.Type = type;
            field.Length = ToInt(field_length, type == esriFieldType.esriFieldTypeString ? 255 : 0);
            field.Precision = ToInt(field_precision, 0);
            field.Scale = ToInt(field_scale, 0);
            field.IsNullable = !string.Equals(Geoprocessor.Text(field_is_nullable), "NON_NULLABLE", StringComparison.OrdinalIgnoreCase);
            table.AddField(field);
            out_table = tablePath;
            return tablePath;
        }

        private static int ToInt(object o, int fallback)
        {
            int i;
            string s = Geoprocessor.Text(o);
            return int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out i) && i > 0 ? i : fallback;
        }
    }
}
