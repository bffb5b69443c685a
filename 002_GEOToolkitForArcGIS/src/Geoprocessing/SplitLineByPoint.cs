/*
 * A geoprocessing tool that splits line features in place at points taken from a second layer.
 * Execute reads five values in ParameterInfo order: line layer, optional line query, point layer,
 * optional point query and search distance. It then walks the points, using the point layer's
 * selection when there is one and otherwise the records that match the combined point query. For
 * each point it finds a nearby line and splits that line at the returned location, unless the
 * location is one of the line's end points. All edits run in one edit session that GpSupportTools
 * starts, may restart inside the loop and stops at the end or after an error.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.DataSourcesFile;
using GEOToolkitHelperTools;
using GEOToolkitHelperTools.GeoprocessingHelpers;
using GEOToolkitHelperTools.OtherHelpers;
using GEOToolkitHelperTools.GeometryHelpers;

namespace GEOToolkitForArcGIS.Geoprocessing
{
    //online help at:
    //http://edndoc.esri.com/arcobjects/9.1/default.htm?url=Finding_help/Find_an_interface_and_member/IGPFunction.htm
    public class SplitLineByPoint : GpToolBase
    {
        /// <summary>
        /// Registers the tool as "SplitLineByPoint" with the display name "Split line by point".
        /// </summary>
        public SplitLineByPoint()
            : base(
                "SplitLineByPoint", "Split line by point", (IName)GlobalTools.GetGpFactory.GetFunctionName("SplitLineByPoint"))
        {
        }
        #region override properties

        public override IArray ParameterInfo
        {
            get
            {
                // Execute depends on this order: LineFeatures, LineQuery, PointFeatures,
                // PointQuery, SearchDistance. The output comes last and Execute does not read it.
                IArray parameters = new ArrayClass();

                // line layer to split
                IGPParameterEdit3 gpParam = new GPParameterClass();
                gpParam.DataType = new GPFeatureLayerTypeClass();
                gpParam.Value = new GPFeatureLayerClass();
                gpParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParam.DisplayName = "Line layer";
                gpParam.Name = "LineFeatures";
                gpParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(gpParam);

                // line layer query
                gpParam = new GPParameterClass();
                gpParam.DataType = new GPSQLExpressionTypeClass();
                gpParam.Value = new GPSQLExpressionClass();
                gpParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParam.DisplayName = "Line layer query";
                gpParam.Name = "LineQuery";
                // Tied to LineFeatures, so the expression is written against the line layer.
                gpParam.AddDependency("LineFeatures");
                gpParam.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(gpParam);

                // point layer
                gpParam = new GPParameterClass();
                gpParam.DataType = new GPFeatureLayerTypeClass();
                gpParam.Value = new GPFeatureLayerClass();
                gpParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParam.DisplayName = "Point layer";
                gpParam.Name = "PointFeatures";
                gpParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(gpParam);

                // point layer query
                gpParam = new GPParameterClass();
                gpParam.DataType = new GPSQLExpressionTypeClass();
                gpParam.Value = new GPSQLExpressionClass();
                gpParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParam.DisplayName = "Point layer query";
                gpParam.Name = "PointQuery";
                gpParam.AddDependency("PointFeatures");
                gpParam.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(gpParam);

                // search distance
                gpParam = new GPParameterClass();
                // Execute reads this value as text and parses it with double.Parse. Text that does
                // not parse throws and is reported by the outer catch as an error.
                gpParam.DataType = new GPDoubleTypeClass();
                gpParam.Value = new GPDoubleClass();
                gpParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParam.DisplayName = "Search distance";
                gpParam.Name = "SearchDistance";
                gpParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(gpParam);

                // outFeatureclass
                IGPParameterEdit3 paramOut = new GPParameterClass();
                paramOut.DataType = new GPFeatureLayerTypeClass();
                paramOut.Value = new DEFeatureClassClass();
                IGPSchema schema = new GPFeatureSchemaClass();
                // The output is derived from LineFeatures and uses a cloned schema. Execute edits
                // the line features in place and writes no separate output.
                schema.CloneDependency = true;
                paramOut.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                paramOut.DisplayName = "Output FeatureClass";
                paramOut.Name = "OutFeatureclass";
                paramOut.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                paramOut.Schema = schema;
                paramOut.AddDependency("LineFeatures");
                parameters.Add(paramOut);

                return parameters;
            }
        }
        #endregion

        #region Executes
        /// <summary>
        /// This method performs the analysis required for this tool
        /// </summary>
        /// <param name="paramvalues">Values for each paramater that have been defined within the <code>GetParameterInfo</code> method</param>
        /// <param name="trackcancel">Object implementing ITrackCancel to handle user cancelling execution of the tool.</param>
        /// <param name="envMgr">Object of environment settings for the tool execution.</param>
        /// <param name="message">Object for the tool to use to pass messages back to the hosting application.</param>
        public override void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr,
                                     IGPMessages message)
        {
            // These are declared outside the try so that the catch can still stop the edit session
            // and the cursor can be released after both paths.
            IWorkspaceEdit ewSrc = null;
            GpEditInfo gpEditHelper = null;
            // Counts only splits that were carried out, and is passed to the edit-session helpers.
            int editedCount = 0;
            IFeatureCursor pointCursor = null;
            try
            {
                var paramEnum = new ParamEnum(paramvalues);

                //Featureclass to be split
                var inputVal = GpUtilities.UnpackGPValue(paramEnum.EnumeratorCurrent);
                IFeatureClass srcLayer;
                IQueryFilter qf;
                // Returns the feature class together with the layer's own filter. qf is null when
                // the input carries no filter.
                GpUtilities.DecodeFeatureLayer(inputVal, out srcLayer, out qf);
                // A layer that could not be opened is reported by the null check below.
                ewSrc = (IWorkspaceEdit)((IDataset)srcLayer)?.Workspace;
                if (srcLayer == null)
                {
                    message.AddError(2, "Couldn't open calculate layer...");
                    return;
                }
                // Only the where clause of this filter is used; it is handed to the
                // nearest-feature search as text. It narrows the layer's own definition query.
                string layerQuery = qf?.WhereClause, toolQuery = paramEnum.NextParameter.Value.GetAsText();
                var queryFilterSource = new QueryFilterClass();
                queryFilterSource.WhereClause = GpComonTool.NarrowWhereClause(layerQuery, toolQuery);

                //Featureclass point source
                inputVal = GpUtilities.UnpackGPValue(paramEnum.NextParameter);
                IFeatureClass pointLayer;
                GpUtilities.DecodeFeatureLayer(inputVal, out pointLayer, out qf);
                //test for selection
                bool pointSelexists = false;
                ISelectionSet selectionSet = null;
                IFeatureSelection layerSelection = null;
                // Only layer input can carry a selection. A non-empty selection replaces the point
                // query and the layer's own filter entirely, because the loop then reads the
                // selected IDs and never uses queryFilterSplit.
                if (inputVal.DataType.Name == "GPFeatureLayer")
                {
                    layerSelection = (IFeatureSelection) GpUtilities.DecodeLayer(inputVal);
                    selectionSet = layerSelection.SelectionSet;
                    if (selectionSet != null && selectionSet.Count != 0)
                    {
                        pointSelexists = true;
                        message.AddMessage("   ... Selection found in split (point) layer. Selection will be used.");
                    }
                }

                if (pointLayer == null)
                {
                    message.AddError(2, "Couldn't open split layer...");
                    return;
                }
                layerQuery = qf?.WhereClause;
                toolQuery = paramEnum.NextParameter.Value.GetAsText();
                var queryFilterSplit = new QueryFilterClass();
                queryFilterSplit.WhereClause = GpComonTool.NarrowWhereClause(layerQuery, toolQuery);

                // The total drives both the progress range and the edit helper. It is the
                // selection size or the number of points matching the combined query; line records
                // are never counted here.
                int featureCount = pointSelexists
                                       ? layerSelection.SelectionSet.Count
                                       : pointLayer.FeatureCount(
                                           queryFilterSplit);
                //ProgressBar
                IStepProgressor loStepProgressor = (IStepProgressor) trackcancel;
                if (loStepProgressor != null)
                {
                    // One step per point, and Step is called once on each pass of the loop.
                    loStepProgressor.MinRange = 0;
                    loStepProgressor.MaxRange = featureCount;
                    loStepProgressor.StepValue = 1;

                    loStepProgressor.Message = "Progress";
                    loStepProgressor.Position = 0;
                }
                message.AddMessage(string.Format("	... {0} line records for calculation", featureCount));
				// maximum distance for searching point from line
                double maxdistance = double.Parse(paramEnum.NextParameter.Value.GetAsText());

                //Edit session start
                gpEditHelper = new GpEditInfo {Message = message, RecStep = 500};
                // RecStep starts at 500 and is handed to CalcRecStep with the point total. The
                // restart helper in the loop receives this same object.
                gpEditHelper.CalcRecStep(featureCount);
                // Starts editing on the line layer's workspace. The arguments are passed by ref,
                // so the helper may replace ewSrc, srcLayer and gpEditHelper.
                GpSupportTools.GpEditStartEditing(ref ewSrc, ref srcLayer, ref gpEditHelper);

                if (loStepProgressor != null)
                {
                    loStepProgressor.Show();
                }

                IFeature pointFeature;
                IEnumIDs enumIDs = null;
                int gdbID;
                // The outer loop walks the point records, either by selected IDs or by the
                // filtered cursor.
                if (pointSelexists)
                {
                    // IEnumIDs.Next returns -1 once the IDs run out. That leaves pointFeature null
                    // and ends the loop.
                    enumIDs = selectionSet.IDs;
                    gdbID = enumIDs.Next();

                    pointFeature = gdbID != -1 ? pointLayer.GetFeature(gdbID) : null;

                }
                else
                {
                    // A non-recycling cursor returns a separate feature object for each row, which
                    // is released by hand at the end of every pass.
                    pointCursor = pointLayer.Search(queryFilterSplit, false);
                    pointFeature = pointCursor.NextFeature();
                }

                IFeature snapObject = null;
                IPoint inPoint = null;
                while (pointFeature != null)
                {
                    // Cancelling is checked before each point. Breaking still falls through to the
                    // cancel warning and GpEditStopEditing below.
                    if (trackcancel != null && !trackcancel.Continue())
                    {
                        break;
                    }
                    //calculation operations here
                    if (pointFeature.Shape != null)
                    {
                        // A point with no shape or an empty shape is skipped, but it still moves
                        // the loop forward, runs the restart helper and steps the progress bar.
                        if (!pointFeature.Shape.IsEmpty)
                        {
                            // Reset here so the release at the end of this pass never targets the
                            // line found for an earlier point.
                            snapObject = null;
                            try
                            {
                                // The returned feature is the line to split, and inPoint is the
                                // split location. A null result means this point splits nothing.
                                snapObject = GeometryTools.FindFeatureNearest(ref pointFeature, ref srcLayer, maxdistance,
                                                                              message, queryFilterSource.WhereClause,
                                                                              ref inPoint);
                                if (pointFeature != null)
                                {
                                    // The cast comes before the null check. A null snapObject
                                    // casts to null without error and is then skipped by the check
                                    // below.
                                    IFeatureEdit2 featureEdit = (IFeatureEdit2) snapObject;
                                    if (snapObject != null && snapObject.ShapeCopy != null)
                                    {
                                        // ShapeCopy is used, so reading the end points leaves the
                                        // stored geometry untouched.
                                        var snapPoliline = (IPolyline)snapObject.ShapeCopy;
                                        // A point at the start or end of the line must not split it.
                                        var fromPointIsStop = 
                                        snapPoliline.FromPoint.X == inPoint.X &&
                                        snapPoliline.FromPoint.Y == inPoint.Y;
                                        var toPointIsStop = 
                                        snapPoliline.ToPoint.X == inPoint.X &&
                                        snapPoliline.ToPoint.Y == inPoint.Y;
                                        // The comparison is exact. If the line starts at (10, 5),
                                        // a split point of (10, 5) is skipped, but (10.0001, 5)
                                        // still splits the line very close to its start.
                                        if (!(fromPointIsStop || toPointIsStop))
                                        {
                                            // Splits the stored line feature at inPoint, and only
                                            // this step raises editedCount.
                                            featureEdit.Split(inPoint);
                                            editedCount++;
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure on one point becomes a warning with that point's OID,
                                // and the loop moves on to the next point.
                                message.AddWarning(string.Format("Problems with record {0} \n Kïûda:\n{1}", pointFeature.OID, e));
                            }
                        }
                    }

                    if (pointFeature != null)
                    {
                        // Released before the next point is fetched, since each non-recycled
                        // feature is its own COM object.
                        ComReleaser.ReleaseCOMObject(pointFeature);
                    }

                    // Moves to the next point the same way the first one was fetched.
                    if (pointSelexists)
                    {
                        gdbID = enumIDs.Next();

                        pointFeature = gdbID != -1 ? pointLayer.GetFeature(gdbID) : null;
                    }
                    else
                    {
                        pointFeature = pointCursor.NextFeature();
                    }

                    //Edit session  restart every x record
                    GpSupportTools.GpEditRestartEditing(ref ewSrc, ref gpEditHelper, editedCount);
                    // The restart helper runs once per point with the running split count, and
                    // each pass takes one progress step to match MaxRange.
                    if (loStepProgressor != null)
                        loStepProgressor.Step();

                    // The line is released only after the next point has been read. Because
                    // snapObject was reset earlier, a skipped point releases nothing here.
                    if (snapObject != null)
                    {
                        ComReleaser.ReleaseCOMObject(snapObject);
                    }
                }

                // Checked again after the loop so that a cancel is reported. The edit session is
                // still stopped on the next line either way.
                if (trackcancel != null && !trackcancel.Continue())
                {
                    message.AddWarning("Processing cancelled...");
                }

                GpSupportTools.GpEditStopEditing(ref ewSrc, ref gpEditHelper, editedCount);
                // A forced collection followed by a wait for pending finalizers, so COM wrappers
                // left over from the loop are finalized before the tool returns.
                GC.Collect();
                GC.WaitForPendingFinalizers();

                if (loStepProgressor != null)
                {
                    loStepProgressor.Hide();
                }
            }
            catch (Exception ex)
            {
                // Error code 2 with the full exception text.
                message.AddError(2, ex.ToString());
                // gpEditHelper is set only just before editing starts. Failures while reading
                // parameters therefore skip this stop attempt, and a failure to stop is reported
                // only as a warning.
                if (gpEditHelper != null)
                {
                    try
                    {
                        message.AddWarning("Try to close edit session after error...");
                        GpSupportTools.GpEditStopEditing(ref ewSrc, ref gpEditHelper, editedCount);
                    }
                    catch (Exception ex2)
                    {
                        message.AddWarning(string.Format("Edit session closing failed:\r\n{0}", ex2));
                    }
                }
            }
            // Outside the try, so the cursor is released on both success and error.
            if (pointCursor != null)
                ComReleaser.ReleaseCOMObject(pointCursor);
        }
        #endregion
    }
}
