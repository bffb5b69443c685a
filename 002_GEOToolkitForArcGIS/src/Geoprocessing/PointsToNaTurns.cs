/*
 * Builds turn features from a point layer: each point names a start road and an end road by ID,
 * and a three-vertex polyline with EDGE1/EDGE2 attributes is written into the turn feature class.
 * ParameterInfo defines seven parameters, and Execute reads them back by position in that same
 * order, so the two must change together. Execute opens an edit session on the turn class's
 * workspace and walks the filtered points with a recycling cursor. For each point it looks up both
 * roads and stores a turn only when the point lies within the search distance of each road.
 * Problems with a single point become warnings; an exception outside the per-point handlers
 * becomes an error and the edit session is closed.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geometry;
using GEOToolkitHelperTools;
using GEOToolkitHelperTools.GeoprocessingHelpers;
using GEOToolkitHelperTools.GeometryHelpers;
using GEOToolkitHelperTools.OtherHelpers;
using GeoprocessingHelpers = GEOToolkitHelperTools.GeoprocessingHelpers;
using OtherHelpers = GEOToolkitHelperTools.OtherHelpers;

namespace GEOToolkitForArcGIS.Geoprocessing
{
    /// <summary>
    /// Geoprocessing tool whose parameter list and execution logic are both defined here; the base
    /// class receives the tool's name, label and function name.
    /// </summary>
    public class PointsToNaTurns : GpToolBase
    {
        /// <summary>
        /// Registers the tool under the name PointsToNaTurns and uses the factory's function name
        /// for that same key.
        /// </summary>
        public PointsToNaTurns()
            : base(
                "PointsToNaTurns", "Generate NA turns from Points",
                GlobalTools.GetGpFactory.GetFunctionName("PointsToNaTurns"))
        {
        }

        #region IGPFunction Members

        /// <summary>
        /// Built anew on every get. The index of each parameter is part of the contract with
        /// Execute, which reads the values positionally rather than by Name.
        /// </summary>
        public override IArray ParameterInfo
        {
            get
            {
                var parameters = new ArrayClass();
                IGPParameterEdit3 prm;
                IGPFeatureClassDomain fcDomain;

                #region WorkLayer

                // The turn layer must be a polyline feature layer; Execute writes new features
                // straight into its feature class.
                fcDomain = new GPFeatureClassDomainClass();
                fcDomain.AddType(esriGeometryType.esriGeometryPolyline);
                prm = new GPParameterClass()
                {
                    DataType = new GPFeatureLayerTypeClass(),
                    Value = new GPFeatureLayerClass(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "NA Turn layer",
                    Domain = (IGPDomain) fcDomain,
                    Name = "WorkLayer",
                    ParameterType = esriGPParameterType.esriGPParameterTypeRequired
                };
                parameters.Add(prm);

                #endregion

                #region TurnPointLayer

                fcDomain = new GPFeatureClassDomainClass();
                fcDomain.AddType(esriGeometryType.esriGeometryPoint);
                prm = new GPParameterClass()
                {
                    DataType = new GPFeatureLayerTypeClass(),
                    Value = new GPFeatureLayerClass(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Turn Point Layer",
                    Domain = (IGPDomain) fcDomain,
                    Name = "TurnPointLayer",
                    ParameterType = esriGPParameterType.esriGPParameterTypeRequired
                };
                parameters.Add(prm);

                #endregion

                #region Turn Point Layer - End Point ID Field

                prm = new GPParameterClass()
                {
                    DataType = new FieldTypeClass(),
                    Value = new FieldClass(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Turn Point Layer - End Point ID Field",
                    Name = "TurnPointLayerEIDFieldName"
                };
                // Only numeric and OID field types are accepted. The chosen field's value is
                // concatenated unquoted into a where clause against the road layer, which needs a
                // numeric value. AddDependency fills the field picker from TurnPointLayer.
                IGPFieldDomain fldD1;
                fldD1 = new GPFieldDomainClass();
                fldD1.AddType(esriFieldType.esriFieldTypeDouble);
                fldD1.AddType(esriFieldType.esriFieldTypeSingle);
                fldD1.AddType(esriFieldType.esriFieldTypeSmallInteger);
                fldD1.AddType(esriFieldType.esriFieldTypeInteger);
                fldD1.AddType(esriFieldType.esriFieldTypeOID);
                prm.Domain = (IGPDomain) fldD1;
                prm.AddDependency("TurnPointLayer");
                prm.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(prm);

                #endregion

                #region Turn Point Layer - Start Point ID Field

                prm = new GPParameterClass()
                {
                    DataType = new FieldTypeClass(),
                    Value = new FieldClass(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Turn Point Layer - Start Point ID Field",
                    Name = "TurnPointLayerSIDFieldName"
                };
                // Same numeric-only domain as the end ID field, also bound to TurnPointLayer.
                IGPFieldDomain fldD2;
                fldD2 = new GPFieldDomainClass();
                fldD2.AddType(esriFieldType.esriFieldTypeDouble);
                fldD2.AddType(esriFieldType.esriFieldTypeSingle);
                fldD2.AddType(esriFieldType.esriFieldTypeSmallInteger);
                fldD2.AddType(esriFieldType.esriFieldTypeInteger);
                fldD2.AddType(esriFieldType.esriFieldTypeOID);
                prm.Domain = (IGPDomain) fldD2;
                prm.AddDependency("TurnPointLayer");
                prm.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(prm);

                #endregion

                #region Road Layer

                fcDomain = new GPFeatureClassDomainClass();
                fcDomain.AddType(esriGeometryType.esriGeometryPolyline);
                prm = new GPParameterClass()
                {
                    DataType = new GPFeatureLayerTypeClass(),
                    Value = new GPFeatureLayerClass(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Road Layer",
                    Domain = (IGPDomain) fcDomain,
                    Name = "RoadLayer",
                    ParameterType = esriGPParameterType.esriGPParameterTypeRequired
                };
                parameters.Add(prm);

                #endregion

                #region Road Layer - RoadID Field

                prm = new GPParameterClass()
                {
                    DataType = new FieldTypeClass(),
                    Value = new FieldClass(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Road Layer - RoadID Field",
                    Name = "RoadLayerRoadIDFieldName"
                };
                // Bound to RoadLayer, so the picker lists road fields; these values are matched
                // against the point ID values in the lookup where clause.
                IGPFieldDomain fldD3;
                fldD3 = new GPFieldDomainClass();
                fldD3.AddType(esriFieldType.esriFieldTypeDouble);
                fldD3.AddType(esriFieldType.esriFieldTypeSingle);
                fldD3.AddType(esriFieldType.esriFieldTypeSmallInteger);
                fldD3.AddType(esriFieldType.esriFieldTypeInteger);
                fldD3.AddType(esriFieldType.esriFieldTypeOID);
                prm.Domain = (IGPDomain) fldD3;
                prm.AddDependency("RoadLayer");
                prm.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(prm);

                #endregion

                #region MaxDist

                // Optional, with a default of 50. Execute compares both point-to-road distances
                // against this value, and a distance exactly equal to it is still accepted.
                prm = new GPParameterClass()
                {
                    DataType = new GPDoubleTypeClass(),
                    Value = new GPDoubleClass {Value = 50},
                    Direction = esriGPParameterDirection.esriGPParameterDirectionInput,
                    DisplayName = "Maximum Search Distance",
                    Name = "MaxDist",
                    ParameterType = esriGPParameterType.esriGPParameterTypeOptional
                };
                parameters.Add(prm);

                #endregion

                #region OutFeatureclass

                // Derived output that depends on WorkLayer, with CloneDependency set so its schema
                // copies the turn layer. Execute never reads this parameter; new turns are stored
                // in WorkLayer's feature class.
                var prm0 = new GPParameterClass()
                {
                    DataType = new GPFeatureLayerTypeClass(),
                    Value = new DEFeatureClassClass(),
                    Direction = esriGPParameterDirection.esriGPParameterDirectionOutput,
                    DisplayName = "Output FeatureClass",
                    Name = "OutFeatureclass",
                    ParameterType = esriGPParameterType.esriGPParameterTypeDerived,
                    Schema = new GPFeatureSchemaClass {CloneDependency = true}
                };
                prm0.AddDependency("WorkLayer");
                parameters.Add(prm0);

                #endregion

                return parameters;
            }
        }

        /// <summary>
        /// Reads the first seven parameters in ParameterInfo order. Early returns only happen
        /// before an edit session exists. Once editing has started, any exception reaching the
        /// outer catch triggers an attempt to stop editing.
        /// </summary>
        public override void Execute(IArray paramvalues, ITrackCancel trackcancel,
                                     IGPEnvironmentManager envMgr, IGPMessages message)
        {
            //edit tools needs
            IWorkspaceEdit wsEdit = null;
            GeoprocessingHelpers.GpEditInfo gpeditinfo = null;
            // Running count of stored turns, passed to the restart and stop helpers.
            var editReClean = 0;
            IFeatureCursor fCurNA = null;
            IFeatureClass turnClass, pointClass, roadClass;
            IFeature turnPoint, startRoad, endRoad, newTurn;

            try
            {
                #region inicialization

                // Maximum allowed distance from the turn point to each road, taken from MaxDist.
                double snap;
                // edgeAfterPoint and edgeBeforePoint receive the ratio positions (0 to 1) along
                // the start and end road that become EDGE1POS and EDGE2POS.
                var edgeAfterPoint = 0.0;
                var edgeBeforePoint = 0.0;
                var distToEdge1 = 0.0;
                var distToEdge2 = 0.0;
                var fromPointDist = 0.0;
                var toPointDist = 0.0;
                // Field names the turn class must carry. Each lookup below only adds an error and
                // does not stop execution when a field is missing.
                const string edge1Fid = "EDGE1FID";
                const string edge1Fcid = "EDGE1FCID";
                const string edge1Pos = "EDGE1POS";
                const string edge2Fid = "EDGE2FID";
                const string edge2Fcid = "EDGE2FCID";
                const string edge2Pos = "EDGE2POS";
                const string edge1End = "EDGE1END";

                IQueryFilter layerQueryFilter = null;
                string eidn, bidn;            
                #endregion

                #region device parameters

                var ParDev = new ParamEnum(paramvalues);
                var gpValue = GpUtilities.UnpackGPValue(ParDev.EnumeratorCurrent);
                // The filter filled here is overwritten by the point layer decode below, so only
                // the point layer's definition query narrows the later search.
                GpUtilities.DecodeFeatureLayer(gpValue, out turnClass, out layerQueryFilter);
                if (turnClass == null)
                {
                    message.AddError(2, "Cannot find Turn Feature Layer ...");
                    return;
                }

                // Edits go to the workspace of the turn class only; the point and road classes are
                // just read.
                wsEdit = (IWorkspaceEdit) ((IDataset) turnClass).Workspace;


                // The turn class's shape geometry definition, passed to every MyMegaNearest call
                // so the computed vertices are built against it.
                var gpeom = turnClass.Fields.Field[turnClass.FindField(turnClass.ShapeFieldName)].GeometryDef;
                var iEdge1End = turnClass.FindField(edge1End);
                if (iEdge1End < 0)
                    message.AddError(2, "Cannot Find EDGE1END Fiel ...");

                var iEdge1Fcid = turnClass.FindField(edge1Fcid);
                if (iEdge1Fcid < 0)
                    message.AddError(2, "Cannot find EDGE1FCID field ...");

                var iEdge1Fid = turnClass.FindField(edge1Fid);
                if (iEdge1Fid < 0)
                    message.AddError(2, "Cannot find EDGE1FID field ...");


                var iEdge2Fcid = turnClass.FindField(edge2Fcid);
                if (iEdge2Fcid < 0)
                    message.AddError(2, "Cannot find EDGE2FCID field ...");

                var iEdge2Fid = turnClass.FindField(edge2Fid);
                if (iEdge2Fid < 0)
                    message.AddError(2, "Cannot find EDGE2FID field ...");

                var iEdge1Pos = turnClass.FindField(edge1Pos);
                if (iEdge1Pos < 0)
                    message.AddError(2, "Cannot find EDGE1POS field ...");

                var iEdge2Pos = turnClass.FindField(edge2Pos);
                if (iEdge2Pos < 0)
                    message.AddError(2, "Cannot find EDGE2POS field ...");

                gpValue = GpUtilities.UnpackGPValue(ParDev.NextParameter);
                // This decode replaces layerQueryFilter with the point layer's filter, which is
                // the one later merged into the point search.
                GpUtilities.DecodeFeatureLayer(gpValue, out pointClass, out layerQueryFilter);
                if (pointClass == null)
                {
                    message.AddError(2, "Cannot find Turn Points Feature Layer ...");
                    return;
                }

                // A field parameter's value is an IField. Only its name is used, and it is
                // resolved again against pointClass to get the column index.
                eidn = ((IField) ParDev.NextParameter.Value).Name;

                var iTP1ID = pointClass.FindField(eidn);
                if (iTP1ID < 0)
                    message.AddError(2, "Cannot find EID field ...");


                bidn = ((IField) ParDev.NextParameter.Value).Name;

                var iTP2ID = pointClass.FindField(bidn);
                if (iTP2ID < 0)
                    message.AddError(2, "Cannot find SID field ...");

                gpValue = GpUtilities.UnpackGPValue(ParDev.NextParameter);
                // The road layer's own filter goes into roadQueryFilter and is not applied to the
                // road lookups.
                GpUtilities.DecodeFeatureLayer(gpValue, out roadClass, out IQueryFilter roadQueryFilter);
                if (roadClass == null)
                {
                    message.AddError(2, "Cannot find Turn Roads Feature Layer ...");
                    return;
                }

                var rlrid = ((IField) ParDev.NextParameter.Value).Name;

                var iR1ID = roadClass.FindField(rlrid);
                if (iR1ID < 0)
                    message.AddError(2, "Cannot find RoadID field ...");



                // Prefix for the lookup where clause; with a road ID field RID and a point value
                // 42, String.Concat yields RID=42.
                var searchColumn = rlrid + "=";

                snap = ((IGPDouble) ParDev.NextParameter.Value).Value;

                #endregion

                // Counted with a null filter, so it includes point rows the where clause below
                // will skip. It sizes both the progressor range and the edit record step.
                int featureCount = pointClass.FeatureCount(null);

                #region wsEdit open

                // With a null trackcancel this yields null, and every progressor call below is
                // skipped.
                var stepPro = (IStepProgressor) trackcancel;
                if (stepPro != null)
                {
                    stepPro.MinRange = 0;
                    stepPro.MaxRange = featureCount;
                    stepPro.StepValue = 1;
                    stepPro.Message = "Progress";
                    stepPro.Position = 0;
                }

                message.AddMessage(string.Format("	... {0} records for calculation", featureCount));

                // Starts with a record step of 500, which CalcRecStep then adjusts for the number
                // of points.
                gpeditinfo = new GeoprocessingHelpers.GpEditInfo {Message = message, RecStep = 500};
                gpeditinfo.CalcRecStep(featureCount);

                // Opens the edit session before the cursor is created. From here on, gpeditinfo
                // being non-null tells the outer catch that a session may need closing.
                GeoprocessingHelpers.GpSupportTools.GpEditStartEditing(ref wsEdit, ref turnClass, ref gpeditinfo);

                if (stepPro != null)
                    stepPro.Show();

                #endregion

                #region Turns copy

                // Points where either ID is null, or that the point layer's definition query leaves
                // out, are filtered out here and never reach the loop.
                var qFilter = new QueryFilterClass {WhereClause = string.Format(@"NOT {0} is null and not {1} is null", eidn, bidn)};
                qFilter.WhereClause = GpComonTool.NarrowWhereClause(layerQueryFilter?.WhereClause, qFilter.WhereClause);
                // The cursor is recycling, so turnPoint is reused on each call. It is released
                // through the ComReleaser inside every iteration.
                fCurNA = pointClass.Search(qFilter, true);
                turnPoint = fCurNA.NextFeature();
                while (turnPoint != null)
                {
                    #region Track cancel...

                    // Breaking here leaves turnPoint set. The check after the loop sees the same
                    // cancel state and reports it.
                    if (trackcancel != null && !trackcancel.Continue())
                    {
                        break;
                    }

                    #endregion

                    // Disposing the releaser at the end of each pass frees the current point and
                    // both road features before the cursor advances.
                    using (var releaser = new OtherHelpers.ComReleaser())
                    {
                        releaser.ManageLifetime(turnPoint);

                        #region fill some inicializations

                        try
                        {
                            // startRoad is the start road, looked up by the start ID field. It
                            // supplies the EDGE1 values.
                            startRoad = (IFeature) GpComonTool.GetOneObject((ITable) roadClass, String.Concat(searchColumn, turnPoint.Value[iTP2ID]));
                            releaser.ManageLifetime(startRoad);
                        }
                        catch (Exception ex)
                        {
                            message.AddWarning(string.Format(
                                "[MSGOUT]		For record with OID: {0} there is no coresponding Road record for ID in field {1}. \n{2}",
                                turnPoint.OID, eidn, ex));
                            startRoad = null;
                        }

                        try
                        {
                            // endRoad is the end road, looked up by the end ID field. It supplies
                            // the EDGE2 values.
                            endRoad = (IFeature) GpComonTool.GetOneObject((ITable) roadClass, String.Concat(searchColumn, turnPoint.Value[iTP1ID]));
                            releaser.ManageLifetime(endRoad);
                        }
                        catch (Exception ex)
                        {
                            message.AddWarning(string.Format(
                                "[MSGOUT]		For record with OID: {0} there is no coresponding Road record for ID in field {1}. \n{2}",
                                turnPoint.OID, bidn, ex));
                            endRoad = null;
                        }

                        #endregion

                        // A turn needs both roads. If either lookup threw, the point is reported
                        // and skipped without touching the turn class.
                        if (startRoad != null && endRoad != null)
                        {
                            #region creation part

                            try
                            {
                                // The polyline gets three vertices: a point on the start road near
                                // the turn point, a junction vertex on the end road, and a point
                                // on the end road near the turn point.
                                var myPointCollection = new PolylineClass();
                                IPointCollection pc = myPointCollection;
                                // distToEdge1 receives the distance from the turn point to the
                                // start road, which is later checked against snap.
                                var ipnt = (IPoint) GeometryTools.MyMegaNearest(turnPoint.Shape, startRoad.Shape, gpeom, out distToEdge1);
                                pc.AddPoint(ipnt);

                                var ipos = 0.0;
                                var flgAr = false;

                                ((IPolycurve) startRoad.Shape).QueryPointAndDistance(esriSegmentExtension.esriExtendTangents, ipnt, true, null, ref edgeAfterPoint,
                                                                                    ref ipos, ref flgAr);

                                // Each end of the start road is measured against the end road. The
                                // closer end decides which side of the start road the turn leaves
                                // from.
                                ipnt = (IPoint) GeometryTools.MyMegaNearest(((IPolyline) startRoad.Shape).FromPoint, endRoad.Shape, gpeom, out fromPointDist);
                                var ipnt2 = (IPoint) GeometryTools.MyMegaNearest(((IPolyline) startRoad.Shape).ToPoint, endRoad.Shape, gpeom, out toPointDist);
                                string stpCalc;

                                // Example: fromPointDist 80 and toPointDist 2 gives Y and keeps
                                // the point found from ToPoint. A tie also goes to ToPoint with Y,
                                // because the comparison is strict.
                                if (fromPointDist < toPointDist)
                                {
                                    stpCalc = "N";
                                }
                                else
                                {
                                    ipnt = ipnt2;
                                    stpCalc = "Y";
                                }

                                pc.AddPoint(ipnt);

                                // ipnt is reused for the third vertex, after the junction vertex
                                // was already added to pc.
                                ipnt = (IPoint) GeometryTools.MyMegaNearest(turnPoint.Shape, endRoad.Shape, gpeom, out distToEdge2);

                                pc.AddPoint(ipnt);
                                ((IPolycurve) endRoad.Shape).QueryPointAndDistance(esriSegmentExtension.esriExtendTangents, ipnt, true, null, ref edgeBeforePoint,
                                                                                    ref ipos, ref flgAr);

                                // Example: with snap 50, distances 12 and 51 skip the point with a
                                // warning, while 12 and 50 create a turn. The positions above were
                                // computed either way.
                                if (distToEdge1 > snap | distToEdge2 > snap)
                                {
                                    message.AddWarning(string.Format("[MSGOUT]		Error in processing record: {0} - Point to far from Road!",
                                                                     turnPoint.OID));
                                }
                                else
                                {
                                    // Both FCID values below come from the same road class,
                                    // because both roads are looked up in roadClass.
                                    newTurn = turnClass.CreateFeature();
                                    // The shape is the polyline built above; no feature is created
                                    // for points that fail the distance check.
                                    newTurn.Shape = myPointCollection;


                                    // EDGE1END receives Y or N from the end comparison above.
                                    GeoprocessingHelpers.GpComonTool.UpdatefieldFunc(ref newTurn, iEdge1End, stpCalc, ref message);
                                    GeoprocessingHelpers.GpComonTool.UpdatefieldFunc(ref newTurn, iEdge1Fcid, roadClass.ObjectClassID, ref message);
                                    // edgeAfterPoint is a ratio because QueryPointAndDistance was
                                    // called with asRatio true; a point 30 along a road of length
                                    // 120 gives 0.25.
                                    GeoprocessingHelpers.GpComonTool.UpdatefieldFunc(ref newTurn, iEdge1Pos, edgeAfterPoint, ref message);
                                    GeoprocessingHelpers.GpComonTool.UpdatefieldFunc(ref newTurn, iEdge1Fid, startRoad.OID, ref message);

                                    GeoprocessingHelpers.GpComonTool.UpdatefieldFunc(ref newTurn, iEdge2Fcid, roadClass.ObjectClassID, ref message);
                                    GeoprocessingHelpers.GpComonTool.UpdatefieldFunc(ref newTurn, iEdge2Fid, endRoad.OID, ref message);
                                    GeoprocessingHelpers.GpComonTool.UpdatefieldFunc(ref newTurn, iEdge2Pos, edgeBeforePoint, ref message);

                                    // editReClean only counts features that reached Store.
                                    newTurn.Store();
                                    editReClean++;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure while building or storing this one turn is reported
                                // as a warning, and the loop moves on to the next point.
                                message.AddWarning(string.Format("[MSGOUT]		Error in processing record: {0}\n{1}", turnPoint.OID, ex));
                            }

                            #endregion
                        }
                        else
                        {
                            message.AddWarning(string.Format("[MSGOUT]		For record with OID: {0} there is no coresponding Road record for ID in field {1} or field {2}",
                                                             turnPoint.OID, eidn, bidn));
                        }
                    }


                    // The next point is fetched after the releaser block has ended, so the
                    // previous point's lifetime is already handed off.
                    turnPoint = fCurNA.NextFeature();
                    if (stepPro != null)
                        stepPro.Step();

                    #region wsEdit Refresh

                    // Called once per point with the count of turns stored so far, between
                    // finishing one point and starting the next.
                    GeoprocessingHelpers.GpSupportTools.GpEditRestartEditing(ref wsEdit,
                                                                             ref gpeditinfo, editReClean);

                    #endregion
                }

                #region Track cancel...

                // The loop can end either because the cursor ran out or through the cancel break.
                // Only the second case is reported here.
                if (trackcancel != null && !trackcancel.Continue())
                {
                    message.AddWarning("Processing canceled...");
                }

                #endregion

                #region wsEdit Close

                // Closes the edit session on the normal path, with the final stored-turn count.
                GeoprocessingHelpers.GpSupportTools.GpEditStopEditing(ref wsEdit,
                                                                      ref gpeditinfo, editReClean);
                // Forces a collection and waits for finalizers, so COM wrappers not released
                // explicitly are finalized before the tool returns.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                #endregion

                if (stepPro != null)
                    stepPro.Hide();
                #endregion
            }
            catch (Exception ex)
            {
                // A failure outside the per-point handlers ends processing. Turns stored before
                // the failure go through the same stop-editing call as on success.
                message.AddError(2, ex.ToString());
                if (gpeditinfo != null)
                {
                    message.AddWarning("Try to close edit session after error...");
                    try
                    {
                        // A second failure while closing is only warned about, so the original
                        // error stays the reported one.
                        GeoprocessingHelpers.GpSupportTools.GpEditStopEditing(ref wsEdit, ref gpeditinfo, editReClean);
                    }
                    catch (Exception edx)
                    {
                        message.AddWarning(string.Format("Edit session closing failed:\r\n{0}", edx));
                    }
                }
            }

            #region Releasing information	(not all, which may be conflict...)

            // Runs after both the normal path and the outer catch. The early returns happen before
            // the cursor is opened, so they leave nothing to release here.
            if (fCurNA != null)
            {
                ComReleaser.ReleaseCOMObject(fCurNA);
            }

            #endregion
        }

        #endregion
    }
}
