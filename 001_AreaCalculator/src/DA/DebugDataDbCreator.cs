/*
 * Builds a scratch file geodatabase in the system temp folder with one polygon feature class, then
 * writes diagnostic geometries into it, each tagged with an id, a layer name and a step label. The
 * constructor only works out paths. Init runs the geoprocessing tools that create the database,
 * the feature class and its three extra fields, then opens the class into TemFeatureClass.
 * AddRecord uses that property, so Init must run first.
 */
using System;
using System.IO;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using GEOToolkitHelperTools.GeoprocessingHelpers;

namespace AreaCalculator.DA
{
    public class DebugDataDbCreator
    {
        private readonly ITrackCancel trackcancel;
        private readonly IGPMessages message;
        private readonly GPUtilities gpUtilities;

        private readonly string workPath;
        private readonly string workDbName;
        private readonly string workDbPath;
        private readonly string workFcName;
        private readonly string workFc;

        public IFeatureClass TemFeatureClass { get; set; }

        public DebugDataDbCreator(ITrackCancel trackcancel, IGPMessages message, GPUtilities gpUtilities)
        {
            this.trackcancel = trackcancel;
            this.message = message;
            this.gpUtilities = gpUtilities;

            workPath = Path.GetTempPath();
            // The timestamp down to the second gives each run its own database name; two instances
            // created within the same second get the same name.
            workDbName = String.Format("AreaCalcTempDB{0}.gdb", DateTime.Now.ToString("yyyy.MM.dd_HH.mm.ss"));
            workDbPath = Path.Combine(workPath, workDbName);

            workFcName = "TmpAreaCalcResults";
            workFc = Path.Combine(workDbPath, workFcName);
        }
        public void Init()
        {
            /// create geodatabase
            var gp = new Geoprocessor();
            // Outputs are added to the map as temporary layers, and existing outputs with the same
            // name may be overwritten.
            gp.AddOutputsToMap = true;
            gp.OverwriteOutput = true;
            gp.TemporaryMapLayers = true;
            var crateWorkspace = new CreateFileGDB(workPath, workDbName);
            gp.Execute(crateWorkspace, null);

            // The feature class is created with the LKS-92 Latvia TM projected spatial reference.
            var createFc = new CreateFeatureclass(workDbPath, workFcName)
                {
                    geometry_type = "POLYGON",
                    spatial_reference = ESRI.ArcGIS.Geometry.esriSRProjCS4Type.esriSRProjCS_LKS1992_LatviaTM
                };
            gp.Execute(createFc, trackcancel);
            GpComonTool.ReturnMessages(gp, message, false);
            /// add fields
            var addField = new AddField()
            {
                in_table = workFc,
                field_alias = "Calc feature OID",
                field_name = "CalcOID",
                field_type = "LONG"
            };
            gp.Execute(addField, null);
            addField = new AddField()
            {
                in_table = workFc,
                field_alias = "Layer name",
                field_name = "Layer",
                field_type = "TEXT",
                field_length = 250
            };
            gp.Execute(addField, null);
            addField = new AddField()
            {
                in_table = workFc,
                field_alias = "Step",
                field_name = "Step",
                field_type = "TEXT",
                field_length = 50
            };
            gp.Execute(addField, null);
            // The class is opened by its full path inside the new database, so the create steps
            // above must have succeeded.
            TemFeatureClass = gpUtilities.OpenFeatureClassFromString(workFc);
        }
        public void AddRecord(int id, string layer, string step, IGeometry geometry)
        {
            // A null or empty geometry is skipped, so no row is written for it.
            if (geometry != null && !geometry.IsEmpty)
            {
                var newF = TemFeatureClass.CreateFeature();
                newF.Shape = geometry;
                // Field indexes are looked up by name on every call, so these names must match the
                // fields added in Init.
                newF.set_Value(newF.Fields.FindField("CalcOID"), id);
                newF.set_Value(newF.Fields.FindField("Layer"), layer);
                newF.set_Value(newF.Fields.FindField("Step"), step);
                newF.Store();
            }
        }
    }
}
