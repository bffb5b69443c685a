/*
 * Fills a numeric angle field on point features with the direction of the nearest line or polygon
 * segment taken from one or more other layers. ParameterInfo declares the inputs in the same order
 * that Execute reads them: point layer, angle field, optional where clause, optional search buffer
 * and the line or polygon layers, followed by a derived output tied to the point layer. Execute
 * runs inside an edit session and visits either the layer's selected features or the features that
 * pass the filter. For each point, GetFeatureColl collects the shapes of line features that
 * intersect a box around the point, and GetNearestLine picks the closest of them. GetAngle then
 * turns the direction of that shape's closest segment into degrees. Points with no shape found are
 * given DBNull for the field.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Carto;

using GEOToolkitHelperTools.GeoprocessingHelpers;
using GEOToolkitHelperTools.OtherHelpers;

namespace GEOToolkitForArcGIS.Geoprocessing
{
    /// <summary>
    /// Geoprocessing tool that writes into the chosen angle field of the input point features. It
    /// edits those features in place, so its output parameter is only derived from the point layer.
    /// </summary>
    public class PointAngleRotate : GpToolBase
    {
        /// <summary>
        /// Registers the tool with the base class under its internal name and display label. The
        /// function name comes from the shared geoprocessing factory lookup for "PointAngleRotate".
        /// </summary>
        public PointAngleRotate()
            : base("PointAngleRotate", "Calculate point angle by line",
                   GlobalTools.GetGpFactory.GetFunctionName("PointAngleRotate"))
        {
            return;
        }

        #region override properties

        /// <summary>
        /// Builds a new parameter array on every read. The order of the array is a contract:
        /// Execute walks the values by position, so inserting, removing or reordering a parameter
        /// here requires the same change in Execute.
        /// </summary>
        public override IArray ParameterInfo
        {
            get
            {
                IArray parameters = new ESRI.ArcGIS.esriSystem.ArrayClass();

                IGPParameterEdit3 gpParam = new GPParameterClass();
                gpParam.DataType = new GPFeatureLayerTypeClass();
                gpParam.Value = new GPFeatureLayerClass();
                gpParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParam.DisplayName = "Point layer";
                gpParam.Name = "PointFeatures";
                // Only simple point feature classes are accepted, so GetFeatureColl can cast each
                // shape to IPoint.
                IGPFeatureClassDomain fCDomain = new GPFeatureClassDomainClass();
                fCDomain.AddFeatureType(esriFeatureType.esriFTSimple);
                fCDomain.AddType(esriGeometryType.esriGeometryPoint);
                gpParam.Domain = (IGPDomain)fCDomain;
                gpParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(gpParam);

                // pointLayerFieldName
                gpParam = new GPParameterClass();
                gpParam.DataType = new FieldTypeClass();
                gpParam.Value = new FieldClass();
                gpParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParam.DisplayName = "Angle field point layer";
                gpParam.Name = "PointAngleFieldName";
                // The dependency makes the field picker list the fields of the chosen point layer.
                // The domain then limits that list to Double and Single fields, which can hold the
                // fractional degrees that GetAngle produces.
                gpParam.AddDependency("PointFeatures");
                IGPFieldDomain fieldDomain = new GPFieldDomainClass();
                fieldDomain.AddType(esriFieldType.esriFieldTypeDouble);
                fieldDomain.AddType(esriFieldType.esriFieldTypeSingle);
                gpParam.Domain = (IGPDomain)fieldDomain;
                gpParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(gpParam);

                // pointLayerquery
                gpParam = new GPParameterClass();
                gpParam.DataType = new GPSQLExpressionTypeClass();
                gpParam.Value = new GPSQLExpressionClass();
                gpParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParam.DisplayName = "Point layer query";
                gpParam.Name = "PointQuery";
                // Ties the SQL expression builder to the point layer's fields.
                gpParam.AddDependency("PointFeatures");
                gpParam.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(gpParam);

                // buffer distance
                gpParam = new GPParameterClass();
                // Optional half-width of the square search box, in the units of the point layer's
                // coordinate system. When it is left empty, Execute uses 0 and only lines that
                // touch the point's own envelope are found.
                gpParam.DataType = new GPDoubleTypeClass();
                gpParam.Value = new GPDoubleClass();
                gpParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParam.DisplayName = "Buffer";
                gpParam.Name = "Buffer";
                gpParam.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(gpParam);

                // lineLayers
                gpParam = new GPParameterClass();
                // A multivalue parameter, so the user can list several line or polygon layers and
                // all of them are searched for each point.
                IGPMultiValueType mvLayers = new GPMultiValueTypeClass();
                mvLayers.MemberDataType = new GPFeatureLayerTypeClass();
                gpParam.DataType = mvLayers as IGPDataType;
                IGPMultiValue layerValue = new GPMultiValueClass();
                layerValue.MemberDataType = new GPFeatureLayerTypeClass();
                gpParam.Value = (IGPValue)layerValue;
                gpParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParam.DisplayName = "Line or polygon layers";
                gpParam.Name = "LineLayers";
                fCDomain = new GPFeatureClassDomainClass();
                fCDomain.AddFeatureType(esriFeatureType.esriFTSimple);
                fCDomain.AddType(esriGeometryType.esriGeometryPolyline);
                fCDomain.AddType(esriGeometryType.esriGeometryPolygon);
                gpParam.Domain = (IGPDomain)fCDomain;
                gpParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(gpParam);

                // outFeatureclass
                IGPParameterEdit3 paramOut = new GPParameterClass();
                paramOut.DataType = new GPFeatureLayerTypeClass();
                paramOut.Value = new DEFeatureClassClass();
                // With CloneDependency set, the output schema is copied from the parameter it
                // depends on (PointFeatures). The derived output therefore describes the same
                // point data that was edited.
                IGPFeatureSchema results = new GPFeatureSchemaClass();
                IGPSchema schema = (IGPSchema)results;
                schema.CloneDependency = true;

                paramOut.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                paramOut.DisplayName = "Output FeatureClass";
                paramOut.Name = "OutFeatureclass";
                paramOut.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                paramOut.Schema = schema;
                paramOut.AddDependency("PointFeatures");
                parameters.Add(paramOut);

                return parameters;
            }
        }
        #endregion

        /// <param name="paramvalues">Exact order as specified by the ParameterInfo of this tool</param>
        public override void Execute(IArray paramvalues, ESRI.ArcGIS.esriSystem.ITrackCancel trackcancel,
                                     ESRI.ArcGIS.Geoprocessing.IGPEnvironmentManager envMgr, IGPMessages message)
        {
            IGPValue gpValue;
            IFeatureCursor pointFeatureCursor = null;
            IFeature pointFeature;
            IFeatureClass pointFeatureClass;  // Point feature class
            IQueryFilter pointQueryFilter;   // Point query filter
            GEOToolkitHelperTools.GeoprocessingHelpers.GpEditInfo editInfo = null;
            IWorkspaceEdit workspaceEdit = null;

            IEnumGPValue enumGPLinevalue;
            IFeatureClass lineFeatureClass;  // lines feature class
            ArrayList lineFCollection = new ArrayList();
            IFeatureSelection pointFeatureSelection = null;  // Selection
            ISelectionSet pointSelectionSet = null;
            bool boolIsSelectionSet = false;

            string pointAngleFName;
            int intPointAngleFIndex;
            
            double doubleBuffer = 0;
            bool fieldUpdate;  //  Is fild updated?
            int intUpdateCount = 0;
            IEnumIDs enumSelectedIDs = null;

            try
            {
                // Init expected parameters
                ParamEnum parEnum = new ParamEnum(paramvalues);

                // point layer 
                gpValue = GpUtilities.UnpackGPValue(parEnum.EnumeratorCurrent);
                // Yields the point feature class together with any definition query of the layer.
                // The query is merged with the tool's own where clause further down.
                GpUtilities.DecodeFeatureLayer(gpValue, out pointFeatureClass, out pointQueryFilter);

                if (pointFeatureClass == null)
                {
                    message.AddError(2, "Couldn't open point layer...");
                    return;
                }
                // Edits are made through the workspace that owns the point feature class. The cast
                // assumes that workspace supports editing.
                workspaceEdit = (IWorkspaceEdit)((IDataset)pointFeatureClass).Workspace;

                // Point layer have selection set
                if (gpValue.DataType.Name == "GPFeatureLayer")
                {
                    pointFeatureSelection = (IFeatureSelection)GpUtilities.DecodeLayer(gpValue);
                    pointSelectionSet = pointFeatureSelection.SelectionSet;

                    // An empty selection counts as no selection, so every feature that passes the
                    // filter is processed.
                    if ((pointSelectionSet != null) && (pointSelectionSet.Count != 0))
                    {
                        boolIsSelectionSet = true;
                        message.AddMessage("   ... Selection found in point layer. Selection will be used.");
                    }
                }

                // Point Angle field
                pointAngleFName = ((IField)parEnum.NextParameter.Value).Name;
                intPointAngleFIndex = pointFeatureClass.FindField(pointAngleFName);
                if (intPointAngleFIndex < 0)
                {
                    message.AddError(2, "Couldn't find specified field...");
                    return;
                }

                // Point query filter; it narrows the layer's own definition query instead of
                // replacing it.
                string layerQuery = pointQueryFilter?.WhereClause, toolQuery = parEnum.NextParameter.Value.GetAsText();
                pointQueryFilter = new QueryFilterClass();
                pointQueryFilter.WhereClause = GpComonTool.NarrowWhereClause(layerQuery, toolQuery);

                // With a selection, the count and the later loop use the selected IDs only, and
                // the where clause is not applied to them. Without one, the count comes from the
                // filter that the cursor also uses, so the progressor range matches the records
                // visited.
                int intRecords = boolIsSelectionSet ? pointFeatureSelection.SelectionSet.Count :
                                                   pointFeatureClass.FeatureCount(pointQueryFilter);
                // The progressor is the cancel tracker viewed through another interface; a null
                // tracker gives a null progressor, and every use below checks for that.
                IStepProgressor stepProgressor = (IStepProgressor)trackcancel;

                if (stepProgressor != null)
                {
                    stepProgressor.MinRange = 0;
                    stepProgressor.MaxRange = intRecords;
                    stepProgressor.StepValue = 1;
                    stepProgressor.Message = "Progress";
                    stepProgressor.Position = 0;
                }
                message.AddMessage(string.Format("	... {0} records for calculation", intRecords));

                // Buffer
                string buffer = parEnum.NextParameter.Value.GetAsText();
                // Empty text means no buffer was given, and doubleBuffer keeps its default of 0.
                // Any other text is parsed as a number with the current culture.
                if (buffer != string.Empty)
                {
                    doubleBuffer = double.Parse(buffer);
                }

                // lineLayers
                enumGPLinevalue = ((IGPMultiValue)parEnum.NextParameter.Value).Values;
                gpValue = GpUtilities.UnpackGPValue(enumGPLinevalue.Next());

                while (gpValue != null)
                {
                    GpUtilities.DecodeFeatureLayer(gpValue, out lineFeatureClass, out IQueryFilter lineQueryFilter);
                    lineFCollection.Add(lineFeatureClass);
                    gpValue = GpUtilities.UnpackGPValue(enumGPLinevalue.Next());
                }

                //  Check Spatial Reference
                foreach (IFeatureClass checkFC in lineFCollection)
                {
                    IGeometryDef checkLinesGeoDef = checkFC.Fields.get_Field(checkFC.FindField(checkFC.ShapeFieldName)).GeometryDef;
                    IGeometryDef checkPointGeoDef = pointFeatureClass.Fields.get_Field(pointFeatureClass.FindField(pointFeatureClass.ShapeFieldName)).GeometryDef;

                    // Spatial references are compared by name, ignoring case. Geometries are
                    // therefore only compared when both layers report the same coordinate system
                    // name. The first line layer that differs stops the tool before any edit
                    // session is opened.
                    if (checkLinesGeoDef.SpatialReference.Name.ToLower() != checkPointGeoDef.SpatialReference.Name.ToLower())
                    {
                        message.AddError(2, string.Format("Point and Line layer {0} have diferent Spatial Reference...", checkFC.AliasName));
                        return;
                    }

                }

                // Sets up the edit bookkeeping with a default step of 500 records, which
                // CalcRecStep then adjusts from the record count. Editing starts before the first
                // point is read.
                editInfo = new GpEditInfo() { Message = message, RecStep = 500 };
                editInfo.CalcRecStep(intRecords);
                GpSupportTools.GpEditStartEditing(ref workspaceEdit, ref pointFeatureClass, ref editInfo);

                if (stepProgressor != null)
                    stepProgressor.Show();

                // Prepare cursors
                // Start step by step point edit

                if (boolIsSelectionSet)
                {
                    enumSelectedIDs = pointSelectionSet.IDs;
                    int id = enumSelectedIDs.Next();
                    // IEnumIDs signals the end with -1, so an empty ID list leaves pointFeature
                    // null and the loop is skipped.
                    pointFeature = id != -1 ? pointFeatureClass.GetFeature(id) : null;
                }
                else
                {
                    // A non-recycling cursor returns a separate feature object per row. Each
                    // feature is changed, stored and released on its own before the next one is
                    // fetched.
                    pointFeatureCursor = pointFeatureClass.Search(pointQueryFilter, false);
                    pointFeature = pointFeatureCursor.NextFeature();
                }

                IGeometry nearestLine = null;
                while (pointFeature != null)
                {
                    // Cancellation is checked before each point, so a cancel stops the loop
                    // between features and never in the middle of one.
                    if (trackcancel != null)
                        if (!trackcancel.Continue())
                            break;
                    ArrayList lineFeatureColl;

                    // ShapeCopy hands each helper its own copy of the point geometry, so the
                    // geometry of the feature being edited is never passed to them.
                    lineFeatureColl = GetFeatureColl(pointFeature.ShapeCopy, lineFCollection, doubleBuffer);
                    if (lineFeatureColl != null && lineFeatureColl.Count > 0)
                    {
                        nearestLine = GetNearestLine(pointFeature.ShapeCopy, lineFeatureColl);

                        if (nearestLine != null)
                        {
                            // GetAngle returns a nullable double. The helper's result decides
                            // whether the feature is stored and counted in intUpdateCount.
                            fieldUpdate = GpComonTool.UpdatefieldFunc(ref pointFeature, intPointAngleFIndex,
                                  GetAngle(pointFeature.ShapeCopy, nearestLine), ref message);
                            if (fieldUpdate)
                            {
                                //Update feature
                                pointFeature.Store();
                                //Count of edits
                                intUpdateCount += 1;
                            }
                        }
                        else
                        {
                            // A shape was found but none was judged nearest, so the field is set
                            // to DBNull.
                            fieldUpdate = GpComonTool.UpdatefieldFunc(ref pointFeature, intPointAngleFIndex,
                                  DBNull.Value, ref message);
                            if (fieldUpdate)
                            {
                                //Update feature
                                pointFeature.Store();
                                //Count of edits
                                intUpdateCount += 1;
                            }

                        }
                    }
                    else
                    {
                        // No line or polygon lies inside the search box, so the field is cleared
                        // to DBNull.
                        fieldUpdate = GpComonTool.UpdatefieldFunc(ref pointFeature, intPointAngleFIndex,
                              DBNull.Value, ref message);
                        if (fieldUpdate)
                        {
                            //Update feature
                            pointFeature.Store();
                            //Count of edits
                            intUpdateCount += 1;
                        }

                    }

                    // Releases the feature before the next one is read, so COM references do not
                    // pile up over large point sets.
                    if (pointFeature != null)
                        ComReleaser.ReleaseCOMObject(pointFeature);

                    if (boolIsSelectionSet)
                    {
                        int id = enumSelectedIDs.Next();
                        pointFeature = id != -1 ? pointFeatureClass.GetFeature(id) : null;
                    }
                    else
                        pointFeature = pointFeatureCursor.NextFeature();

                    // Reatuart edit and write edit info
                    GpSupportTools.GpEditRestartEditing(ref workspaceEdit, ref editInfo, intUpdateCount);

                    // Cleared after release, so a later point that finds no lines does not
                    // release the same geometry again.
                    if (nearestLine != null)
                        ComReleaser.ReleaseCOMObject(nearestLine);
                    nearestLine = null;

                    if (stepProgressor != null)
                        stepProgressor.Step();
                }

                // Only the warning depends on cancellation. The edit session is stopped and the
                // progressor hidden whether the loop finished or was cancelled.
                if (trackcancel != null)
                    if (!trackcancel.Continue())
                        message.AddWarning("Processing cancelled...");

                    GpSupportTools.GpEditStopEditing(ref workspaceEdit, ref editInfo, intUpdateCount);

                    // Forces a collection and waits for finalizers, so COM wrappers that were not
                    // released explicitly are cleaned up before the tool returns.
                    GC.Collect();
                    GC.WaitForPendingFinalizers();

                    if (stepProgressor != null)
                      stepProgressor.Hide();
                    
            }
            catch (Exception ex)
            {
                // Any exception is reported as a tool error rather than thrown back to the
                // geoprocessing framework.
                message.AddError(2, ex.ToString());

                // Stop edititng if something fail
                if (editInfo != null)
                {
                    message.AddWarning("Try to close edit session after error...");
                    try
                    { GpSupportTools.GpEditStopEditing(ref workspaceEdit, ref editInfo, intUpdateCount); }
                    catch (Exception Closeex)
                    { message.AddWarning(string.Format("Edit session closing failed:\r\n{0}", Closeex)); }
                }
            }
            // Runs after both the normal and the error path. The early returns above happen before
            // the cursor exists, so none of them leaves a cursor behind.
            if (pointFeatureCursor != null)
                ComReleaser.ReleaseCOMObject(pointFeatureCursor);
        }

        #region Comon Methodes

        /// <summary>
        /// Get feature shapes in search buffer
        /// </summary>
        private ArrayList GetFeatureColl(IGeometry searchShape, ArrayList searchFc, double buffer)
        {
            // The point is its own envelope, a box with no width. A positive buffer replaces it
            // with a square of side 2 × buffer; for example, a point at (10, 20) with buffer 5 is
            // searched in the box from (5, 15) to (15, 25).
            IPoint point = (IPoint)searchShape;
            IEnvelope searchEnv = searchShape.Envelope;

            if (buffer > 0)
                searchEnv.PutCoords(point.X - buffer, point.Y - buffer, point.X + buffer, point.Y + buffer);

            ArrayList searchRes = new ArrayList();
            foreach (IFeatureClass searchFClass in searchFc)
            {
                // A new filter is made for each line class, and all of them share the same search
                // box.
                ISpatialFilter sFilter = new SpatialFilterClass();
                sFilter.Geometry = (IGeometry)searchEnv;
                sFilter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
                // A recycling cursor is enough here because only ShapeCopy is kept from each row,
                // and that copy outlives the reused feature object.
                IFeatureCursor pFeatureCursor = searchFClass.Search(sFilter, true);
                IFeature pFeature = pFeatureCursor.NextFeature();
                while (pFeature != null)
                {
                    // The list holds only geometries, so it does not record which layer or feature
                    // each shape came from.
                    searchRes.Add(pFeature.ShapeCopy);
                    pFeature = pFeatureCursor.NextFeature();
                }
                ComReleaser.ReleaseCOMObject(pFeatureCursor);
            }
            // Returns an empty list, never null, when nothing intersects the box.
            return searchRes;

        }

        /// <summary>
        /// Get nearest geometry to search shape
        /// </summary>
        private IGeometry GetNearestLine(IGeometry searchShape, ArrayList searchF)
        {
            IGeometry geoClose = null;
            IProximityOperator proxiOper;
            // -1 marks that no distance has been recorded yet, because a real distance is never
            // negative.
            double distance, dMin = -1;

            foreach (IGeometry geoTest in searchF)
            {
                proxiOper = (IProximityOperator)geoTest;
                distance = proxiOper.ReturnDistance(searchShape);

                // The comparison is strict, so when two shapes are equally close the first one in
                // the list wins. That list order follows the line layers and then each cursor's
                // row order.
                if (dMin == -1 || dMin > distance)
                {
                    dMin = distance;
                    geoClose = geoTest;
                }
                // Not continue if point on line
                if (distance == 0)
                    break;
            }
            // Null only when the list is empty, which the caller already rules out.
            return geoClose;
        }

        private double? GetAngle(IGeometry searchShape, IGeometry lineShape)
        {
            ISegment segmentClose = null;
            ISegment segmentTest;
            IProximityOperator proxiOper;
            double dMin = -1;
            double distance;

            // Polylines and polygons both expose their segments through this interface. For a
            // polygon, the segments of all its rings are searched.
            ISegmentCollection geoTest = (ISegmentCollection)lineShape;

            for (int i = 0; i <= geoTest.SegmentCount -1; i++)
            {
                segmentTest = geoTest.get_Segment(i);
                proxiOper = (IProximityOperator)segmentTest;
                distance = proxiOper.ReturnDistance(searchShape);
                // Uses the same strict comparison and the same -1 start as GetNearestLine, so the
                // first of several equally close segments is used.
                if (dMin == -1 || dMin > distance)
                {
                    dMin = distance;
                    segmentClose = segmentTest;
                }
                // Not continue if point on line
                if (distance == 0)
                    break;
            }

            if (segmentClose != null)
            {
                // Mod: 2016/10/30 Pravilno preračunavanje
                ILine line = (ILine)segmentClose;
                // ILine.Angle is in radians measured from the positive x-axis, and 4·atan(1)
                // equals π. Multiplying by 180/π gives degrees: a segment running due north has
                // angle π/2, which gives 90.
                return (180 * line.Angle / (4 * Math.Atan(1)));
                // End Mod
            }
            else
                return null;
        }


        #endregion
    }
}
