/*
 * Geoprocessing tool that, for each feature of a target layer, finds the nearest feature of a
 * source layer within a maximum distance and copies one or, optionally, two field values onto the
 * target. When no neighbour is found, the target field or fields are set to null. ParameterInfo
 * defines ten parameters in a fixed order, and UpdateParameters and Execute both rely on that
 * order: UpdateParameters reads them by index, and Execute walks them in sequence through
 * ParamEnum. Execute uses the layer's selection if it has one, otherwise a combined where clause.
 * It edits inside an edit session that is started once, passed the running change count after
 * every feature, and stopped at the end or after an error.
 */
using System;
using GEOToolkitHelperTools.GeometryHelpers;
using GEOToolkitHelperTools.GeoprocessingHelpers;
using GEOToolkitHelperTools.OtherHelpers;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;

namespace GEOToolkitForArcGIS.Geoprocessing
{
    /// <summary>
    /// Geoprocessing tool for ArcGIS
    /// </summary>
    public class AddNearestRelDataClass : GpToolBase
    {
        /// <summary>
        /// The tool name given to the base and the name looked up in the geoprocessing factory are
        /// the same string, so the function name resolves to this tool.
        /// </summary>
        public AddNearestRelDataClass()
            : base("AddNearestRelDataClass",
                   "Copy nearest element connected attribute",
                   (IName)GlobalTools.GetGpFactory.GetFunctionName("AddNearestRelDataClass"))
        {
        }

        #region  IGpFunction Members
        /// <summary>
        /// Parameters
        /// </summary>
        public override IArray ParameterInfo
        {
            get
            {
                // A new array is built on every read. Index positions matter: UpdateParameters
                // addresses entries 6, 7 and 8 by number, and Execute consumes them in this order.
                var parameters = new ArrayClass();

                ESRI.ArcGIS.Geoprocessing.IGPParameterEdit3 paramVar;
                ESRI.ArcGIS.Geoprocessing.IGPFieldDomain domain1;
                // 0 WorkLayer
                // --------------------->
                paramVar = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
                // A feature layer type accepts map layers, so Execute can find a selection on the
                // input, as well as plain feature classes.
                paramVar.DataType = new ESRI.ArcGIS.Geoprocessing.GPFeatureLayerTypeClass();
                paramVar.Value = new ESRI.ArcGIS.Geoprocessing.GPFeatureLayerClass();
                paramVar.Direction = ESRI.ArcGIS.Geoprocessing.esriGPParameterDirection.esriGPParameterDirectionInput;
                paramVar.DisplayName = "Calculate Layer";
                paramVar.Name = "WorkLayer";
                paramVar.ParameterType = ESRI.ArcGIS.Geoprocessing.esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(paramVar);

                // 1 WorkLayerResultFieldName
                // --------------------->
                paramVar = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
                // Only fields whose type is in the domain below can be picked. The dependency on
                // WorkLayer makes the picker list that layer's fields.
                paramVar.DataType = new ESRI.ArcGIS.Geodatabase.FieldTypeClass();
                paramVar.Value = new ESRI.ArcGIS.Geodatabase.FieldClass();
                paramVar.Direction = ESRI.ArcGIS.Geoprocessing.esriGPParameterDirection.esriGPParameterDirectionInput;
                paramVar.DisplayName = "Calculate Field";
                paramVar.Name = "WorkLayerResultFieldName";
                domain1 = new ESRI.ArcGIS.Geoprocessing.GPFieldDomainClass();
                domain1.AddType(esriFieldType.esriFieldTypeSingle);
                domain1.AddType(esriFieldType.esriFieldTypeDouble);
                domain1.AddType(esriFieldType.esriFieldTypeSmallInteger);
                domain1.AddType(esriFieldType.esriFieldTypeInteger);
                domain1.AddType(esriFieldType.esriFieldTypeString);
                domain1.AddType(esriFieldType.esriFieldTypeDate);
                domain1.AddType(esriFieldType.esriFieldTypeOID);
                paramVar.Domain = (IGPDomain)domain1;
                paramVar.AddDependency("WorkLayer");
                paramVar.ParameterType = ESRI.ArcGIS.Geoprocessing.esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(paramVar);

                // 2 Query
                // --------------------->
                paramVar = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
                // The SQL expression depends on WorkLayer so its builder offers that layer's
                // fields. An empty expression leaves only the layer's own definition query.
                paramVar.DataType = new ESRI.ArcGIS.Geoprocessing.GPSQLExpressionTypeClass();
                paramVar.Value = new ESRI.ArcGIS.Geoprocessing.GPSQLExpressionClass();
                paramVar.Direction = ESRI.ArcGIS.Geoprocessing.esriGPParameterDirection.esriGPParameterDirectionInput;
                paramVar.DisplayName = "Query for Calculate Layer";
                paramVar.Name = "WorkLayerQuery";
                paramVar.AddDependency("WorkLayer");
                paramVar.ParameterType = ESRI.ArcGIS.Geoprocessing.esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(paramVar);

                // 3 JoinLayer
                // --------------------->
                paramVar = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
                // The source layer's own query, if any, limits which source features can be found
                // as nearest.
                paramVar.DataType = new ESRI.ArcGIS.Geoprocessing.GPFeatureLayerTypeClass();
                paramVar.Value = new ESRI.ArcGIS.Geoprocessing.GPFeatureLayerClass();
                paramVar.Direction = ESRI.ArcGIS.Geoprocessing.esriGPParameterDirection.esriGPParameterDirectionInput;
                paramVar.DisplayName = "Source Layer";
                paramVar.Name = "JoinLayer";
                paramVar.ParameterType = ESRI.ArcGIS.Geoprocessing.esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(paramVar);

                // 4 JoinLayerCopyField
                // --------------------->
                paramVar = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
                // Bound to JoinLayer, so the list shows source fields. Execute only checks that
                // the chosen name exists in the source class, not that its type matches the target
                // field.
                paramVar.DataType = new ESRI.ArcGIS.Geodatabase.FieldTypeClass();
                paramVar.Value = new ESRI.ArcGIS.Geodatabase.FieldClass();
                paramVar.Direction = ESRI.ArcGIS.Geoprocessing.esriGPParameterDirection.esriGPParameterDirectionInput;
                paramVar.DisplayName = "Source Field";
                paramVar.Name = "JoinLayerCopyFieldName";
                domain1 = new ESRI.ArcGIS.Geoprocessing.GPFieldDomainClass();
                domain1.AddType(esriFieldType.esriFieldTypeSingle);
                domain1.AddType(esriFieldType.esriFieldTypeDouble);
                domain1.AddType(esriFieldType.esriFieldTypeSmallInteger);
                domain1.AddType(esriFieldType.esriFieldTypeInteger);
                domain1.AddType(esriFieldType.esriFieldTypeString);
                domain1.AddType(esriFieldType.esriFieldTypeDate);
                domain1.AddType(esriFieldType.esriFieldTypeOID);
                paramVar.Domain = (IGPDomain)domain1;
                paramVar.AddDependency("JoinLayer");

                paramVar.ParameterType = ESRI.ArcGIS.Geoprocessing.esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(paramVar);

                // 5 MaxDist
                // --------------------->
                paramVar = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
                // Passed unchanged to the nearest-feature search as its distance limit.
                paramVar.DataType = new ESRI.ArcGIS.Geoprocessing.GPDoubleTypeClass();
                paramVar.Value = new ESRI.ArcGIS.Geoprocessing.GPDoubleClass();
                paramVar.Direction = ESRI.ArcGIS.Geoprocessing.esriGPParameterDirection.esriGPParameterDirectionInput;
                paramVar.DisplayName = "Maximum search distance";
                paramVar.Name = "MaxDistance";
                paramVar.ParameterType = ESRI.ArcGIS.Geoprocessing.esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(paramVar);

                // 6 TwoFields 
                // --------------------->
                paramVar = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();

                // Defaults to false, matching the disabled state of parameters 7 and 8 below.
                ESRI.ArcGIS.Geoprocessing.IGPBoolean bool1 = new ESRI.ArcGIS.Geoprocessing.GPBooleanClass();
                bool1.Value = false;

                paramVar.DataType = new ESRI.ArcGIS.Geoprocessing.GPBooleanTypeClass();
                paramVar.Value = bool1 as ESRI.ArcGIS.Geodatabase.IGPValue;
                paramVar.Direction = ESRI.ArcGIS.Geoprocessing.esriGPParameterDirection.esriGPParameterDirectionInput;
                paramVar.DisplayName = "Two Fields";
                paramVar.Name = "TwoFields";
                paramVar.ParameterType = ESRI.ArcGIS.Geoprocessing.esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(paramVar);

                // 7 WorkLayerResultFieldName2
                // --------------------->
                paramVar = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
                // Both second-field parameters share this category and start disabled.
                // UpdateParameters enables them only while TwoFields is checked.
                paramVar.Category = "Second field";
                paramVar.DataType = new ESRI.ArcGIS.Geodatabase.FieldTypeClass();
                paramVar.Value = new ESRI.ArcGIS.Geodatabase.FieldClass();
                paramVar.Direction = ESRI.ArcGIS.Geoprocessing.esriGPParameterDirection.esriGPParameterDirectionInput;
                paramVar.DisplayName = "Calculate Field #2";
                paramVar.Name = "WorkLayerResultFieldName2";
                // Same accepted types as the first target field except Date.
                domain1 = new ESRI.ArcGIS.Geoprocessing.GPFieldDomainClass();
                domain1.AddType(esriFieldType.esriFieldTypeSingle);
                domain1.AddType(esriFieldType.esriFieldTypeDouble);
                domain1.AddType(esriFieldType.esriFieldTypeSmallInteger);
                domain1.AddType(esriFieldType.esriFieldTypeInteger);
                domain1.AddType(esriFieldType.esriFieldTypeString);
                domain1.AddType(esriFieldType.esriFieldTypeOID);
                paramVar.Domain = (IGPDomain)domain1;
                paramVar.AddDependency("WorkLayer");
                paramVar.Enabled = false;
                paramVar.ParameterType = ESRI.ArcGIS.Geoprocessing.esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(paramVar);

                // 8 JoinLayerCopyField2
                // --------------------->
                paramVar = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
                paramVar.Category = "Second field";
                paramVar.DataType = new ESRI.ArcGIS.Geodatabase.FieldTypeClass();
                paramVar.Value = new ESRI.ArcGIS.Geodatabase.FieldClass();
                paramVar.Direction = ESRI.ArcGIS.Geoprocessing.esriGPParameterDirection.esriGPParameterDirectionInput;
                paramVar.DisplayName = "Source Field #2";
                paramVar.Name = "JoinLayerCopyFieldName2";
                // Same accepted types as the first source field except Date.
                domain1 = new ESRI.ArcGIS.Geoprocessing.GPFieldDomainClass();
                domain1.AddType(esriFieldType.esriFieldTypeSingle);
                domain1.AddType(esriFieldType.esriFieldTypeDouble);
                domain1.AddType(esriFieldType.esriFieldTypeSmallInteger);
                domain1.AddType(esriFieldType.esriFieldTypeInteger);
                domain1.AddType(esriFieldType.esriFieldTypeString);
                domain1.AddType(esriFieldType.esriFieldTypeOID);
                paramVar.Domain = (IGPDomain)domain1;
                paramVar.AddDependency("JoinLayer");
                paramVar.Enabled = false;
                paramVar.ParameterType = ESRI.ArcGIS.Geoprocessing.esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(paramVar);

                // 9 WorkLayerOut
                // --------------------->

                paramVar = new ESRI.ArcGIS.Geoprocessing.GPParameterClass();
                paramVar.DataType = new ESRI.ArcGIS.Geoprocessing.GPFeatureLayerTypeClass();
                // A derived output tied to WorkLayer. With CloneDependency set, its schema is
                // cloned from the input layer rather than described separately.
                paramVar.Value = new ESRI.ArcGIS.Geodatabase.DEFeatureClassClass();

                ESRI.ArcGIS.Geoprocessing.IGPFeatureSchema featureSchema = new ESRI.ArcGIS.Geoprocessing.GPFeatureSchemaClass();

                var schema = (ESRI.ArcGIS.Geoprocessing.IGPSchema)featureSchema;
                schema.CloneDependency = true;

                paramVar.Direction = ESRI.ArcGIS.Geoprocessing.esriGPParameterDirection.esriGPParameterDirectionOutput;
                paramVar.DisplayName = "Output FeatureClass";
                paramVar.Name = "OutFeatureclass";
                paramVar.ParameterType = ESRI.ArcGIS.Geoprocessing.esriGPParameterType.esriGPParameterTypeDerived;

                paramVar.Schema = schema;
                paramVar.AddDependency("WorkLayer");

                parameters.Add(paramVar);

                return parameters;
            }
        }

        /// <summary>
        /// UpdateParameters
        /// </summary>
        public override void UpdateParameters(IArray paramvalues, IGPEnvironmentManager envMgr)
        {
            // Index 6 is the TwoFields boolean. Reordering ParameterInfo would silently change
            // which parameter is read here.
            ESRI.ArcGIS.Geoprocessing.IGPParameter pGPParam = (ESRI.ArcGIS.Geoprocessing.IGPParameter)paramvalues.Element[6];

            // Enabling 7 and 8 only while the box is checked matches Execute, which reads those
            // two values only when TwoFields is true.
            if (((ESRI.ArcGIS.Geoprocessing.IGPBoolean)pGPParam.Value).Value == true)
            {
                ((ESRI.ArcGIS.Geoprocessing.IGPParameterEdit3)paramvalues.Element[7]).Enabled = true;
                ((ESRI.ArcGIS.Geoprocessing.IGPParameterEdit3)paramvalues.Element[8]).Enabled = true;
            }
            else
            {
                ((ESRI.ArcGIS.Geoprocessing.IGPParameterEdit3)paramvalues.Element[7]).Enabled = false;
                ((ESRI.ArcGIS.Geoprocessing.IGPParameterEdit3)paramvalues.Element[8]).Enabled =  false;
            }
        }

        /// <summary>
        /// Execute
        /// </summary>
        /// <param name="paramvalues">paramvalues</param>
        /// <param name="trackcancel">trackcancel</param>
        /// <param name="envMgr">envMgr</param>
        /// <param name="message">message</param>
        public override void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            
            // Index variables start at 0 but are overwritten by FindField before use. The second
            // pair stays 0 when TwoFields is false and is then never read.
            IGPValue gpvalue;

            IFeatureClass workLayerFC;
            IFeatureClass joinLayerFC;

            IQueryFilter workLayerquery;
            IQueryFilter joinLayerquery;

            int joinLayerCopyIndex = 0;
            int workLayerCopyIndex = 0;
            int joinLayerCopyIndex2 = 0;
            int workLayerCopyIndex2 = 0;

            IFeatureCursor workLayerCursor = null;
            IFeature workLayerfeature;

            IFeature nearestJoinLayerfeature = null;

            IWorkspaceEdit workspace = null;

            string fldName;
            double maxDist; 
            bool twoFields;
            bool qSelectionLayer = false;

            IFeatureSelection featureSele = null;
            ISelectionSet selection = null;

            GpEditInfo editInfo = null;
           
            IEnumIDs enumIds = null;
            int Id;
            int changed = 0;

            ParamEnum paraE;
            int count;
            IStepProgressor progressor; 
            IPoint nearpoint = null;
      

            try
            {
                // ParamEnum is consumed strictly in sequence: the current element is WorkLayer,
                // and each NextParameter call advances by one. The read order below must match the
                // ParameterInfo order.
                paraE = new ParamEnum(paramvalues);

                // Layers
                gpvalue = GpUtilities.UnpackGPValue(paraE.EnumeratorCurrent);

                // The layer's own query filter is returned here and is narrowed further down by
                // the tool's Query parameter.
                GpUtilities.DecodeFeatureLayer(gpvalue, out workLayerFC, out workLayerquery);

                // Only a layer value carries a selection. A feature class given by path skips this
                // block and is processed through the where clause.
                if (gpvalue.DataType.Name == "GPFeatureLayer")
                {
                    featureSele = (IFeatureSelection)GpUtilities.DecodeLayer(gpvalue);
                    selection = featureSele.SelectionSet;
                    // An empty or missing selection falls back to the query path, so a layer with
                    // nothing selected is processed as a whole.
                    if (selection != null && selection.Count > 0)
                    {
                        qSelectionLayer = true;
                        message.AddMessage("   ... Selection found in Layer. Selection will be used.");
                    }
                }

                if (workLayerFC == null)
                {
                    message.AddError(2, "Cannot find Calculate Layer...");
                    return;
                }

                // Edits go through the workspace of the target class only. The source class is
                // read but never edited.
                workspace = (IWorkspaceEdit)((IDataset)workLayerFC).Workspace;

                // result field
                fldName = ((IField)paraE.NextParameter.Value).Name;
                workLayerCopyIndex = workLayerFC.FindField(fldName);
                if (workLayerCopyIndex < 0)
                {
                    message.AddError(2, "Cannot find Calculate field in Calculate Layer...");
                    return;
                }

                // The where clause used for the cursor and the count is the Query parameter
                // narrowing the layer's own definition query. Both empty selects every feature.
                string layerQuery = workLayerquery?.WhereClause, toolQuery = paraE.NextParameter.Value.GetAsText();
                workLayerquery = new QueryFilterClass();
                // query
                workLayerquery.WhereClause = GpComonTool.NarrowWhereClause(layerQuery, toolQuery);

                // The count drives the progressor range and the edit step calculation. On the
                // selection path it is the selection size, and the where clause built above is not
                // applied to those features.
                if (qSelectionLayer == true)
                {
                    count = featureSele.SelectionSet.Count;
                }
                else
                {
                    count = workLayerFC.FeatureCount(workLayerquery);
                }

                // A null trackcancel yields a null progressor, and every later use is guarded by a
                // null check.
                progressor = (IStepProgressor)trackcancel;
                if (progressor != null)
                {
                    progressor.MinRange = 0;
                    progressor.MaxRange = count;
                    progressor.StepValue = 1;
                    progressor.Message = "Progress";
                    progressor.Position = 0;
                }

                message.AddMessage(string.Format("\t... {0} records for calculation", count));

                // Joins
                gpvalue = GpUtilities.UnpackGPValue(paraE.NextParameter);

                // The source layer's query is passed to the nearest search below.
                GpUtilities.DecodeFeatureLayer(gpvalue, out joinLayerFC, out joinLayerquery);

                if (joinLayerFC == null)
                {
                    message.AddError(2, "Cannot find Source Layer...");
                    return;
                }

                fldName = ((IField)paraE.NextParameter.Value).Name;
                joinLayerCopyIndex = joinLayerFC.FindField(fldName);
                if (joinLayerCopyIndex < 0)
                {
                    message.AddError(2, "Cannot find Source field in Source Layer ...");
                    return;
                }

                // Parameters 5 and 6 are read unconditionally. Parameters 7 and 8 are read only
                // when TwoFields is true, so their disabled values are never touched otherwise.
                maxDist = ((IGPDouble)paraE.NextParameter.Value).Value;

                twoFields = ((IGPBoolean)paraE.NextParameter.Value).Value;

                if (twoFields == true)
                {
                    fldName = ((IField)paraE.NextParameter.Value).Name;
                    workLayerCopyIndex2 = workLayerFC.FindField(fldName);
                    if (workLayerCopyIndex2 < 0)
                    {
                        message.AddError(2, "Cannot find Calculate field #2 in Calculate Layer ...");
                        return;
                    }

                    fldName = ((IField)paraE.NextParameter.Value).Name;
                    joinLayerCopyIndex2 = joinLayerFC.FindField(fldName);
                    if (joinLayerCopyIndex2 < 0)
                    {
                        message.AddError(2, "Cannot find Source field #2 in Source Layer ...");
                        return;
                    }
                }

                if (progressor != null)
                {
                    progressor.Show();
                }

                // The default record step is set and then recalculated from the feature count
                // before the session starts, so restarts during the loop use the adjusted step.
                editInfo = new GpEditInfo { Message = message, RecStep = 500 };

                editInfo.CalcRecStep(count);

                // The session must be open before any Store call in the loop. It is passed by
                // reference, so the workspace, class and edit info may be replaced by it.
                GpSupportTools.GpEditStartEditing(ref workspace, ref workLayerFC, ref editInfo);
                //   *****************  EDIT START  ********************



                if (qSelectionLayer == true)
                {
                    // On the selection path, features are fetched one by one by object ID. Next
                    // returns -1 once the IDs are exhausted, which ends the loop.
                    enumIds = selection.IDs;

                    Id = enumIds.Next();

                    workLayerfeature = (Id == -1) ? null : workLayerFC.GetFeature(Id);
                }
                else
                {
                    // A non-recycling cursor gives each row its own feature object. Each feature
                    // is edited, stored and then released explicitly below.
                    workLayerCursor = workLayerFC.Search(workLayerquery, false);
                    workLayerfeature = workLayerCursor.NextFeature();
                }
                while (workLayerfeature != null)
                {
                    // Cancelling breaks out immediately. The edits already stored are still handed
                    // to GpEditStopEditing after the loop.
                    if ((trackcancel != null) && (!trackcancel.Continue()))
                    {
                        break;
                    }

                    // Features with a null or empty shape are left untouched, are not counted as
                    // changed, and still advance the progressor.
                    if (workLayerfeature.Shape != null)
                    {

                        if (workLayerfeature.Shape.IsEmpty == false)
                        {
                            // Reset for each feature, so a failed search cannot reuse the previous
                            // feature's match.
                            nearestJoinLayerfeature = null;

                            try
                            {
                                // The source layer's where clause is passed along, so only source
                                // features satisfying it can be returned. A null return means
                                // nothing was found within maxDist.
                                nearestJoinLayerfeature = GeometryTools.FindFeatureNearest(workLayerfeature,
                                    joinLayerFC, maxDist, message, joinLayerquery?.WhereClause, out nearpoint);
                            }
                            catch (Exception e2)
                            {
                                // A search failure only warns. The feature then takes the
                                // no-neighbour branch below, and its target field or fields are
                                // cleared.
                                message.AddWarning(string.Format("Problem vith record {0} processing: \r\n{1}",
                                                       workLayerfeature.OID, e2));
                            }

                            // find join find
                            if (nearestJoinLayerfeature != null)
                            {
                                // Two-field rule: if the target and source values are null in
                                // both pairs, nothing is written. If a pair is null on one side
                                // only, both pairs are copied unconditionally. Otherwise both are
                                // copied only when at least one pair differs (a pair null on both
                                // sides is equal). For example, target (5, "A") and source (5,
                                // "B") differ in the second pair, so both fields are rewritten and
                                // stored once.
                                if (twoFields == true)
                                {
                                    if (!(Convert.IsDBNull(workLayerfeature.get_Value(workLayerCopyIndex)) &&
                                        Convert.IsDBNull(nearestJoinLayerfeature.get_Value(joinLayerCopyIndex)) &&
                                        Convert.IsDBNull(workLayerfeature.get_Value(workLayerCopyIndex2)) &&
                                        Convert.IsDBNull(nearestJoinLayerfeature.get_Value(joinLayerCopyIndex2))))
                                    {

                                            if (!(Convert.IsDBNull(workLayerfeature.get_Value(workLayerCopyIndex2)) != Convert.IsDBNull(nearestJoinLayerfeature.get_Value(joinLayerCopyIndex2)) ||
                                                Convert.IsDBNull(workLayerfeature.get_Value(workLayerCopyIndex)) != Convert.IsDBNull(nearestJoinLayerfeature.get_Value(joinLayerCopyIndex))))
                                            {
                                                if (!Equals(nearestJoinLayerfeature.get_Value(joinLayerCopyIndex), workLayerfeature.get_Value(workLayerCopyIndex)) ||
                                                    !Equals(nearestJoinLayerfeature.get_Value(joinLayerCopyIndex2), workLayerfeature.get_Value(workLayerCopyIndex2)))
                                                {
                                                    GpComonTool.Updatefield(ref nearestJoinLayerfeature, ref workLayerfeature, joinLayerCopyIndex, workLayerCopyIndex, ref message);
                                                    GpComonTool.Updatefield(ref nearestJoinLayerfeature, ref workLayerfeature, joinLayerCopyIndex2, workLayerCopyIndex2, ref message);
                                                    workLayerfeature.Store();
                                                    changed++;
                                                }
                                                
                                            }
                                            else
                                            {
                                                GpComonTool.Updatefield(ref nearestJoinLayerfeature, ref workLayerfeature,joinLayerCopyIndex, workLayerCopyIndex, ref message);
                                                GpComonTool.Updatefield(ref nearestJoinLayerfeature, ref workLayerfeature,joinLayerCopyIndex2, workLayerCopyIndex2, ref message);
                                                workLayerfeature.Store();
                                                changed++;
                                            }

                                    }
                                }
                                else
                                {
                                    // Single-field rule: when both values are null, nothing
                                    // happens. When exactly one side is null, the value is copied.
                                    // When both are set, it is copied only if they differ. For
                                    // example, target null with source "X" goes to the else branch
                                    // and copies "X".
                                    if (!(Convert.IsDBNull(workLayerfeature.get_Value(workLayerCopyIndex)) &&
                                        Convert.IsDBNull(nearestJoinLayerfeature.get_Value(joinLayerCopyIndex))))
                                    {
                                        if (!(Convert.IsDBNull(workLayerfeature.get_Value(workLayerCopyIndex)) ||
                                            Convert.IsDBNull(nearestJoinLayerfeature.get_Value(joinLayerCopyIndex))))
                                        {

                                            // The object-level Equals compares boxed values, so
                                            // values of different boxed types, such as a short and
                                            // an int holding 7, count as different and are
                                            // rewritten.
                                            if (!Equals(nearestJoinLayerfeature.get_Value(joinLayerCopyIndex), workLayerfeature.get_Value(workLayerCopyIndex)))
                                            {
                                                GpComonTool.Updatefield(ref nearestJoinLayerfeature, ref workLayerfeature,joinLayerCopyIndex, workLayerCopyIndex, ref message);
                                                workLayerfeature.Store();
                                                changed++;
                                            }

                                        }
                                        else
                                        {
                                            // Reached when exactly one side is null, so the copy
                                            // either fills an empty target or writes null over it.
                                            GpComonTool.Updatefield(ref nearestJoinLayerfeature, ref workLayerfeature, joinLayerCopyIndex, workLayerCopyIndex, ref message);
                                            workLayerfeature.Store();
                                            changed++;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // No neighbour within range: target values are cleared to null. A
                                // feature whose value or values are already all null is not stored
                                // or counted.
                                if (twoFields == true)
                                {
                                    if (!(Convert.IsDBNull(workLayerfeature.get_Value(workLayerCopyIndex)) &&
                                        Convert.IsDBNull(workLayerfeature.get_Value(workLayerCopyIndex2))))
                                    {
                                        // Only non-null fields are written. If one of the two is
                                        // already null, only the other is cleared, and the feature
                                        // is still stored once.
                                        if (!(Convert.IsDBNull(workLayerfeature.get_Value(workLayerCopyIndex))))
                                        {
                                            GpComonTool.Updatefield(ref workLayerfeature, workLayerCopyIndex, DBNull.Value, ref message);
                                        }

                                        if (!(Convert.IsDBNull(workLayerfeature.get_Value(workLayerCopyIndex2))))
                                        {
                                            GpComonTool.Updatefield(ref workLayerfeature, workLayerCopyIndex2, DBNull.Value, ref message);
                                        }
                                        workLayerfeature.Store();
                                        changed++;
                                    }
                                }
                                else
                                {
                                    // Single-field form of the clearing rule. For example, a
                                    // target holding 12 with no neighbour becomes null and counts
                                    // as one change.
                                    if (!Convert.IsDBNull(workLayerfeature.get_Value(workLayerCopyIndex))) 
                                    {
                                        GpComonTool.Updatefield(ref workLayerfeature, workLayerCopyIndex, DBNull.Value, ref message);
                                        workLayerfeature.Store();
                                        changed++;
                                    }
                                        
                                }
                            }
                        }
                    }

                    // Released before the next feature is fetched into the same variable. Once the
                    // loop ends, this reference is always null.
                    if (workLayerfeature != null)
                        ComReleaser.ReleaseCOMObject(workLayerfeature);

                    if (qSelectionLayer == true)
                    {
                        Id = enumIds.Next();
                        workLayerfeature = (Id == -1) ? null : workLayerFC.GetFeature(Id);
                    }
                    else
                    {
                        workLayerfeature = workLayerCursor.NextFeature();
                    }


                    // Called after every feature with the running total of changed features, so
                    // the helper can act according to the record step calculated earlier.
                    GpSupportTools.GpEditRestartEditing(ref workspace, ref editInfo, changed);
                    // The matched source feature is released once per iteration, after the target
                    // has been stored.
                    if (nearestJoinLayerfeature != null)
                    {
                        ComReleaser.ReleaseCOMObject(nearestJoinLayerfeature);
                        nearestJoinLayerfeature = null;
                    }

                    if (progressor != null)
                        progressor.Step();
                }

                // Checks Continue again after the loop so the cancellation warning is reported. A
                // run that finishes normally does not produce it.
                if ((trackcancel != null) && (!trackcancel.Continue()))
                {
                    message.AddWarning("Processing canceled...");
                }

                // Stops the session with the final change count. This is reached both after a full
                // pass and after a cancel.
                GpSupportTools.GpEditStopEditing(ref workspace, ref editInfo, changed);

                // Forces collection and finalization so COM wrappers left over from the loop are
                // cleaned up before the tool returns.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                if (progressor != null)
                {
                    progressor.Hide();
                }

            }
            catch (Exception exc)
            {
                // Any failure inside the try becomes a severity-2 error with the full exception
                // text.
                message.AddError(2, exc.ToString());
                // editInfo is set just before the session starts, so a non-null value means a
                // start was at least attempted and a stop is tried.
                if (editInfo != null)
                {
                    message.AddWarning("Try to close edit session after error...");
                    
                    try
                    {
                        // A failure while stopping is turned into a warning so it does not replace
                        // the original error.
                        GpSupportTools.GpEditStopEditing(ref workspace, ref editInfo, changed);
                    }
                    catch (Exception exp) { message.AddWarning(string.Format("Edit session closing failed:\r\n{0}", exp)); }
                }
            }
            // Runs after both success and error. At every early return above, the cursor and ID
            // enumerator are still null, so nothing is left open there.
            if (workLayerCursor != null) 
                ComReleaser.ReleaseCOMObject(workLayerCursor);
            if (enumIds != null) 
                ComReleaser.ReleaseCOMObject(enumIds);
        }
        #endregion
    }
}
