/*
 * Copies field values from each source-layer feature into the calculate-layer features that
 * GeometryTools.FindAllIntersectIds returns for it, and runs as an ArcGIS geoprocessing tool.
 * ParameterInfo declares eleven parameters in a fixed order, and Execute reads them one after
 * another. UpdateParameters enables or disables the optional second field pair to follow the Two
 * Fields flag. Execute checks layers and fields, narrows each layer's definition query with the
 * tool's query, and walks the source selection or the filtered source features inside an edit
 * session. Targets are written only when a value is null on one side or differs as text.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using GEOToolkitHelperTools;
using GEOToolkitHelperTools.GeoprocessingHelpers;
using GEOToolkitHelperTools.GeometryHelpers;
using GEOToolkitHelperTools.OtherHelpers;

namespace GEOToolkitForArcGIS.Geoprocessing
{
    /// <summary>
    /// A geoprocessing tool that supplies its parameter list, enabling logic and execution by
    /// overriding GpToolBase members; it keeps no state of its own between calls.
    /// </summary>
    public class AddSpatRelDataReverseClass : GpToolBase
    {
        /// <summary>
        /// Passes the base class the tool name, its display title, and the function name that the
        /// shared geoprocessing factory returns for that same tool name.
        /// </summary>
        public AddSpatRelDataReverseClass() : base("AddSpatRelDataReverseClass", "Copy spatially connected attribute (reverse)", GlobalTools.GetGpFactory.GetFunctionName("AddSpatRelDataReverseClass")) { }

        /// <summary>
        /// Builds a new array on every read. Each parameter's position matters, because
        /// UpdateParameters addresses items 7, 8 and 9 by index and Execute reads them in sequence,
        /// so inserting or reordering a parameter shifts both.
        /// </summary>
        public override IArray ParameterInfo
        {
            get
            {
                IArray parameterArray = new ESRI.ArcGIS.esriSystem.Array();
                {
                    // Item 0, the layer whose features receive values; Execute opens its workspace
                    // for editing.
                    IGPParameterEdit3 workingLayer = new GPParameterClass();
                    workingLayer.DataType = new GPFeatureLayerType();
                    workingLayer.Value = new GPFeatureLayer();
                    workingLayer.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                    workingLayer.DisplayName = "Calculate Layer";
                    workingLayer.Name = "WorkLayer";
                    workingLayer.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                    parameterArray.Add(workingLayer);
                }
                {
                    // Item 1. The domain limits the choice to numeric, text, object-id and date
                    // fields, and the dependency on WorkLayer fills the list from the chosen
                    // layer's fields.
                    IGPFieldDomain gpFieldName = new GPFieldDomain();
                    gpFieldName.AddType(esriFieldType.esriFieldTypeDouble);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeSingle);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeSmallInteger);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeInteger);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeString);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeOID);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeDate);
                    IGPParameterEdit3 workingLayerResultFieldName = new GPParameterClass();
                    workingLayerResultFieldName.DataType = new FieldType();
                    workingLayerResultFieldName.Value = new Field();
                    workingLayerResultFieldName.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                    workingLayerResultFieldName.DisplayName = "Calculate Field";
                    workingLayerResultFieldName.Name = "WorkLayerResultFieldName";
                    workingLayerResultFieldName.Domain = gpFieldName;
                    workingLayerResultFieldName.AddDependency("WorkLayer");
                    workingLayerResultFieldName.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                    parameterArray.Add(workingLayerResultFieldName);
                }
                {
                    // Item 2. Execute combines this SQL text with the layer's own definition query
                    // and passes the result as the where clause used when looking up target
                    // features.
                    IGPParameterEdit3 workingLayerQuery = new GPParameterClass();
                    workingLayerQuery.DataType = new GPSQLExpressionType();
                    workingLayerQuery.Value = new GPSQLExpression();
                    workingLayerQuery.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                    workingLayerQuery.DisplayName = "Query for Calculate Layer";
                    workingLayerQuery.Name = "WorkLayerQuery";
                    workingLayerQuery.AddDependency("WorkLayer");
                    workingLayerQuery.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                    parameterArray.Add(workingLayerQuery);
                }
                {
                    // Item 3, the layer that values are read from; if it is a feature layer with a
                    // non-empty selection, Execute walks only the selected features.
                    IGPParameterEdit3 joinLayer = new GPParameterClass();
                    joinLayer.DataType = new GPFeatureLayerType();
                    joinLayer.Value = new GPFeatureLayer();
                    joinLayer.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                    joinLayer.DisplayName = "Source Layer";
                    joinLayer.Name = "JoinLayer";
                    joinLayer.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                    parameterArray.Add(joinLayer);
                }
                {
                    // Item 4, the field copied into the calculate field; it allows the same field
                    // types as item 1.
                    IGPFieldDomain gpFieldName = new GPFieldDomain();
                    gpFieldName.AddType(esriFieldType.esriFieldTypeDouble);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeSingle);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeSmallInteger);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeInteger);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeString);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeOID);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeDate);
                    IGPParameterEdit3 joinLayerCopyFieldName = new GPParameterClass();
                    joinLayerCopyFieldName.DataType = new FieldType();
                    joinLayerCopyFieldName.Value = new Field();
                    joinLayerCopyFieldName.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                    joinLayerCopyFieldName.DisplayName = "Source Field";
                    joinLayerCopyFieldName.Name = "JoinLayerCopyFieldName";
                    joinLayerCopyFieldName.Domain = gpFieldName;
                    joinLayerCopyFieldName.AddDependency("JoinLayer");
                    joinLayerCopyFieldName.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                    parameterArray.Add(joinLayerCopyFieldName);
                }
                {
                    // Item 5. It is applied together with the source layer's definition query when
                    // counting and searching source features, but not when a selection is walked
                    // instead.
                    IGPParameterEdit3 sourceLayerQuery = new GPParameterClass();
                    sourceLayerQuery.DataType = new GPSQLExpressionType();
                    sourceLayerQuery.Value = new GPSQLExpression();
                    sourceLayerQuery.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                    sourceLayerQuery.DisplayName = "Query for Source Layer";
                    sourceLayerQuery.Name = "SourceLayerQuery";
                    sourceLayerQuery.AddDependency("JoinLayer");
                    sourceLayerQuery.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                    parameterArray.Add(sourceLayerQuery);
                }
                {
                    // Item 6, default 0.0; Execute forwards the number unchanged to
                    // GeometryTools.FindAllIntersectIds, together with a fixed 100.0.
                    IGPParameterEdit3 minArea = new GPParameterClass();
                    IGPDouble gpDouble = new GPDoubleClass();
                    gpDouble.Value = 0.0;
                    minArea.DataType = new GPDoubleType();
                    minArea.Value = gpDouble;
                    minArea.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                    minArea.DisplayName = "Min coverage %";
                    minArea.Name = "MinArea";
                    minArea.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                    parameterArray.Add(minArea);
                }
                {
                    // Item 7, default false. Its value decides whether UpdateParameters enables
                    // items 8 and 9 and whether Execute reads those two at all.
                    IGPParameterEdit3 twoFields = new GPParameterClass();
                    IGPBoolean gpBoolean = new GPBooleanClass();
                    gpBoolean.Value = false;
                    twoFields.DataType = new GPBooleanType();
                    twoFields.Value = gpBoolean;
                    twoFields.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                    twoFields.DisplayName = "Two Fields";
                    twoFields.Name = "TwoFields";
                    twoFields.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                    parameterArray.Add(twoFields);
                }
                {
                    // Item 8. Unlike items 1 and 4, this domain and the domain of item 9 leave out
                    // date fields; the parameter starts disabled until Two Fields is set.
                    IGPFieldDomain gpFieldName = new GPFieldDomain();
                    gpFieldName.AddType(esriFieldType.esriFieldTypeDouble);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeSingle);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeSmallInteger);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeInteger);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeString);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeOID);
                    IGPParameterEdit3 workingLayerResultFieldName2 = new GPParameterClass();
                    workingLayerResultFieldName2.Category = "Second field";
                    workingLayerResultFieldName2.DataType = new FieldType();
                    workingLayerResultFieldName2.Value = new Field();
                    workingLayerResultFieldName2.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                    workingLayerResultFieldName2.DisplayName = "Calculate Field #2";
                    workingLayerResultFieldName2.Name = "WorkLayerResultFieldName2";
                    workingLayerResultFieldName2.Domain = gpFieldName;
                    workingLayerResultFieldName2.AddDependency("WorkLayer");
                    workingLayerResultFieldName2.Enabled = false;
                    workingLayerResultFieldName2.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                    parameterArray.Add(workingLayerResultFieldName2);
                }
                {
                    // Item 9, paired with item 8 and placed in the same category so that both show
                    // together.
                    IGPFieldDomain gpFieldName = new GPFieldDomain();
                    gpFieldName.AddType(esriFieldType.esriFieldTypeDouble);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeSingle);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeSmallInteger);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeInteger);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeString);
                    gpFieldName.AddType(esriFieldType.esriFieldTypeOID);
                    IGPParameterEdit3 joinLayerCopyFieldName2 = new GPParameterClass();
                    joinLayerCopyFieldName2.Category = "Second field";
                    joinLayerCopyFieldName2.DataType = new FieldType();
                    joinLayerCopyFieldName2.Value = new Field();
                    joinLayerCopyFieldName2.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                    joinLayerCopyFieldName2.DisplayName = "Source Field #2";
                    joinLayerCopyFieldName2.Name = "JoinLayerCopyFieldName2";
                    joinLayerCopyFieldName2.Domain = gpFieldName;
                    joinLayerCopyFieldName2.AddDependency("JoinLayer");
                    joinLayerCopyFieldName2.Enabled = false;
                    joinLayerCopyFieldName2.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                    parameterArray.Add(joinLayerCopyFieldName2);
                }
                {
                    // Item 10, a derived output. Because CloneDependency is set on its schema, it
                    // takes its description from the WorkLayer it depends on.
                    IGPParameterEdit3 outputFeaturesClass = new GPParameterClass();
                    outputFeaturesClass.DataType = new GPFeatureLayerType();
                    outputFeaturesClass.Value = new DEFeatureClass();
                    IGPFeatureSchema gpFeatureSchema = new GPFeatureSchemaClass();
                    IGPSchema gpDEStandardSchema = gpFeatureSchema;
                    gpDEStandardSchema.CloneDependency = true;
                    outputFeaturesClass.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                    outputFeaturesClass.DisplayName = "Output FeatureClass";
                    outputFeaturesClass.Name = "OutFeatureclass";
                    outputFeaturesClass.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                    outputFeaturesClass.Schema = gpDEStandardSchema;
                    outputFeaturesClass.AddDependency("WorkLayer");
                    parameterArray.Add(outputFeaturesClass);
                }
                return parameterArray;
            }
        }

        /// <summary>
        /// Runs as parameter values change. Items 8 and 9 are set on every call, so clearing Two
        /// Fields disables the pair again; the fixed indices must match the order built in
        /// ParameterInfo.
        /// </summary>
        public override void UpdateParameters(IArray paramvalues, IGPEnvironmentManager envMgr)
        {
            var twoFields = (IGPParameter)paramvalues.get_Element(7);
            if (((IGPBoolean)twoFields.Value).Value)
            {
                ((IGPParameterEdit3)paramvalues.get_Element(8)).Enabled = true;
                ((IGPParameterEdit3)paramvalues.get_Element(9)).Enabled = true;
            }
            else
            {
                ((IGPParameterEdit3)paramvalues.get_Element(8)).Enabled = false;
                ((IGPParameterEdit3)paramvalues.get_Element(9)).Enabled = false;
            }
        }

        /// <summary>
        /// Reads the parameters in declaration order and validates them. Then, for each source
        /// feature, it finds target features and writes changed values inside an edit session. A
        /// validation failure adds an error and returns before editing starts; an exception is
        /// reported as an error, and the session is closed if it was opened.
        /// </summary>
        public override void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            IGPValue gpDJoinValue;
            IFeatureClass sourceFc;
            IFeatureClass calcFc;
            IQueryFilter sourceFilter;
            IQueryFilter calcFilter;
            ISpatialFilter spatialFilter;
            int calcFieldPosition;
            int sourceFieldPosition;
            int calcFieldPositionFld2 = 0;
            int sourceFieldPositionFld2 = 0;
            // The cursor and the id enumerator both start null and are released after the try
            // block only if they were assigned.
            IFeatureCursor gotFeaturesCur = null;
            IFeature sourceFeature;
            IWorkspaceEdit workspaceEdit = null;
            string calcLayerResultsFieldName;
            double minArea;
            bool useTwoFields;
            // Set when the source layer has a non-empty selection; it switches counting and
            // iteration from the filtered search to the selection's ids.
            bool useSelActive = false;
            IFeatureSelection sourceFeatureSelection = null;
            ISelectionSet selectionSet = null;
            // Stays null until just before editing starts, so the catch block uses it to tell
            // whether an edit session needs closing.
            GpEditInfo gpEditInfo = null;
            IEnumIDs enumIds = null;
            int oid;
            // Running count of stored target features, passed to every restart and stop call of
            // the edit session.
            int recIsEdited = 0;
            try
            {
                // ParamEnum walks the parameter array in order: EnumeratorCurrent is item 0 and
                // each NextParameter advances by one. Every read below must therefore follow the
                // same order as ParameterInfo.
                var paramEnum = new ParamEnum(paramvalues);
                // First parameter
                gpDJoinValue = GpUtilities.UnpackGPValue(paramEnum.EnumeratorCurrent);
                // DecodeFeatureLayer yields the feature class and the layer's own filter; a null
                // class means the input could not be resolved.
                GpUtilities.DecodeFeatureLayer(gpDJoinValue, out calcFc, out calcFilter);
                if (calcFc == null)
                {
                    message.AddError(2, "Cannot find Calculate Layer...");
                    return;
                }
                // Edits go to the workspace that holds the calculate class, so the session opened
                // later covers every target feature written.
                workspaceEdit = (IWorkspaceEdit)((IDataset)calcFc).Workspace;
                // NextParameter here is item 1.
                calcLayerResultsFieldName = ((IField)paramEnum.NextParameter.Value).Name;
                calcFieldPosition = calcFc.FindField(calcLayerResultsFieldName);
                // A missing field stops the run before editing starts, as the other errors do.
                if (calcFieldPosition < 0)
                {
                    message.AddError(2, "Cannot find Calculate field in Calculate Layer...");
                    return;
                }
                spatialFilter = new SpatialFilterClass();
                spatialFilter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
                // The Calculate Layer query narrows the layer's own definition query.
                string layerQuery = calcFilter?.WhereClause, toolQuery = paramEnum.NextParameter.Value.GetAsText();
                // Only this where clause is read from spatialFilter later, when it is passed to
                // FindAllIntersectIds for each source feature.
                spatialFilter.WhereClause = GpComonTool.NarrowWhereClause(layerQuery, toolQuery);
                // Item 3. gpDJoinValue now holds the source layer and is checked below for a
                // selection.
                gpDJoinValue = GpUtilities.UnpackGPValue(paramEnum.NextParameter);
                GpUtilities.DecodeFeatureLayer(gpDJoinValue, out sourceFc, out sourceFilter);
                if (sourceFc == null)
                {
                    message.AddError(2, "Cannot find Source Layer...");
                    return;
                }

                // Only a feature layer carries a selection; any other input type leaves
                // useSelActive false, and the filtered search is used.
                if (gpDJoinValue.DataType.Name == "GPFeatureLayer")
                {
                    sourceFeatureSelection = (IFeatureSelection)GpUtilities.DecodeLayer(gpDJoinValue);
                    // A selection with zero records is treated as no selection, so the whole
                    // filtered source is processed.
                    selectionSet = sourceFeatureSelection.SelectionSet;
                    if (selectionSet != null)
                        if (selectionSet.Count != 0)
                        {
                            useSelActive = true;
                            message.AddMessage("   ... Selection found in Layer. Selection will be used.");
                        }
                }
                // Item 4. The variable named for the calculate field is reused here to hold the
                // source field name.
                calcLayerResultsFieldName = ((IField)paramEnum.NextParameter.Value).Name;
                sourceFieldPosition = sourceFc.FindField(calcLayerResultsFieldName);
                if (sourceFieldPosition < 0)
                {
                    message.AddError(2, "Cannot find Source field in Source Layer ...");
                    return;
                }

                // The Source Layer Query text narrows the layer's definition query returned by
                // DecodeFeatureLayer, and together they filter the source features.
                layerQuery = sourceFilter?.WhereClause;
                toolQuery = paramEnum.NextParameter.Value.GetAsText();
                // A fresh QueryFilter carries only the combined where clause; nothing else from
                // the decoded filter is kept.
                sourceFilter = new QueryFilterClass();
                sourceFilter.WhereClause = GpComonTool.NarrowWhereClause(layerQuery, toolQuery);

                // Sets the progress range. With a selection, the count is the selection size and
                // the source query is not applied. For example, 12 selected features, 5 of which
                // fail the query, still give 12 steps and 12 processed features.
                int pFcontMax;
                if (useSelActive)
                    pFcontMax = sourceFeatureSelection.SelectionSet.Count;
                else
                    pFcontMax = sourceFc.FeatureCount(sourceFilter);
                // A null trackcancel casts to null and leaves the progressor unused; every later
                // use goes through the null-conditional operator.
                var pStepPro = (IStepProgressor)trackcancel;
                if (pStepPro != null)
                {
                    pStepPro.MinRange = 0;
                    pStepPro.MaxRange = pFcontMax;
                    pStepPro.StepValue = 1;
                    pStepPro.Message = "Progress";
                    pStepPro.Position = 0;
                }
                message.AddMessage($"	... {pFcontMax} records for calculation");

                // Item 6, forwarded unchanged to FindAllIntersectIds for every source feature.
                minArea = ((IGPDouble)paramEnum.NextParameter.Value).Value;

                // Item 7. Items 8 and 9 are read only when this is true, so when it is false the
                // enumerator stops at item 7 and both second positions stay 0.
                useTwoFields = ((IGPBoolean)paramEnum.NextParameter.Value).Value;
                if (useTwoFields)
                {
                    // Second Value
                    calcLayerResultsFieldName = ((IField)paramEnum.NextParameter.Value).Name;
                    // Item 8, the second calculate field; like the first, it must exist in the
                    // calculate class.
                    calcFieldPositionFld2 = calcFc.FindField(calcLayerResultsFieldName);
                    if (calcFieldPositionFld2 < 0)
                    {
                        message.AddError(2, "Cannot find Calculate field #2 in Calculate Layer ...");
                        return;
                    }

                    calcLayerResultsFieldName = ((IField)paramEnum.NextParameter.Value).Name;
                    // Item 9, the second source field, looked up in the source class.
                    sourceFieldPositionFld2 = sourceFc.FindField(calcLayerResultsFieldName);
                    if (sourceFieldPositionFld2 < 0)
                    {
                        message.AddError(2, "Cannot find Source field #2 in Source Layer ...");
                        return;
                    }
                }
                // The progressor is shown only after every validation return, so a run that fails
                // validation never displays it.
                pStepPro?.Show();

                // Set Up Edit Operation
                gpEditInfo = new GpEditInfo
                {
                    Message = message,
                    RecStep = 500
                };
                // RecStep starts at 500, and CalcRecStep receives the total record count; the same
                // object carries the message sink into the editing helpers.
                gpEditInfo.CalcRecStep(pFcontMax);
                // From here on gpEditInfo is non-null, so any exception is followed by an attempt
                // to stop editing. The workspace and class are passed by reference, and the helper
                // may replace them.
                GpSupportTools.GpEditStartEditing(ref workspaceEdit, ref calcFc, ref gpEditInfo);

                // Select all features from active Join
                if (useSelActive)
                {
                    // Next returns -1 once the ids are exhausted, which ends the loop through a
                    // null sourceFeature.
                    enumIds = selectionSet.IDs;
                    oid = enumIds.Next();
                    sourceFeature = oid != -1 ? sourceFc.GetFeature(oid) : null;
                }
                else
                {
                    // A non-recycling cursor returns a separate feature object for each row. Each
                    // one can therefore be held while targets are fetched and then released on its
                    // own.
                    gotFeaturesCur = sourceFc.Search(sourceFilter, false);
                    sourceFeature = gotFeaturesCur.NextFeature();
                }
                while (sourceFeature != null)
                {
                    // Cancellation is checked once per source feature; a break leaves the edits
                    // already stored in place and falls through to the stop call below.
                    if (trackcancel != null)
                        if (!trackcancel.Continue())
                            break;

                    // Starts as success, so only FindAllIntersectIds can mark a problem.
                    var funcRez = new FunctionRezultInfo { Sucess = true };
                    // Returns ids of calculate features for this source feature, filtered by the
                    // narrowed calculate where clause; minArea and a fixed 100.0 are passed
                    // through unchanged.
                    var gotIds = GeometryTools.FindAllIntersectIds(ref sourceFeature, ref calcFc, minArea, ref funcRez, spatialFilter.WhereClause, 100.0);

                    // A reported problem only adds a warning; any ids returned are still
                    // processed.
                    if (!funcRez.Sucess)
                        message.AddWarning($"Problem vith record {sourceFeature.OID} processing: \r\n{funcRez.Message}");

                    if (gotIds != null)
                    {
                        foreach (var selId in gotIds)
                        {
                            // A target feature from the Calculate Layer; values flow from
                            // sourceFeature, the Source Layer feature, into it.
                            IFeature calcFeature = calcFc.GetFeature(selId);
                            // An id whose feature comes back null is skipped, but the restart call
                            // below still runs for it.
                            if (calcFeature != null)
                            {
                                if (useTwoFields)
                                {
                                    // The target is skipped only when both pairs are null on
                                    // both sides; any other combination falls through to the
                                    // null or difference checks below.
                                    if (!(Convert.IsDBNull(calcFeature.Value[calcFieldPosition]) & Convert.IsDBNull(sourceFeature.Value[sourceFieldPosition]) & Convert.IsDBNull(calcFeature.Value[calcFieldPositionFld2]) & Convert.IsDBNull(sourceFeature.Value[sourceFieldPositionFld2])))
                                        {
                                            // If a pair is null on one side only the texts cannot
                                            // be compared, so the target is written
                                            // unconditionally; otherwise the write is limited to
                                            // pairs whose text differs (a pair null on both sides
                                            // compares as equal).
                                            if (!((Convert.IsDBNull(calcFeature.Value[calcFieldPositionFld2]) != Convert.IsDBNull(sourceFeature.Value[sourceFieldPositionFld2])) | (Convert.IsDBNull(calcFeature.Value[calcFieldPosition]) != Convert.IsDBNull(sourceFeature.Value[sourceFieldPosition]))))
                                            {
                                                // Texts are compared through ToString, and DBNull
                                                // gives an empty string. If the first pair is 5 and
                                                // 5 and the second pair is null on both sides, both
                                                // comparisons are equal and nothing is written; 5
                                                // against 7 writes both pairs.
                                                if (calcFeature.Value[calcFieldPosition].ToString() != sourceFeature.Value[sourceFieldPosition].ToString() | calcFeature.Value[calcFieldPositionFld2].ToString() != sourceFeature.Value[sourceFieldPositionFld2].ToString())
                                                {
                                                    // Both pairs are copied whenever either one differs;
                                                    // the target is then stored once and counted once.
                                                    GpComonTool.Updatefield(ref sourceFeature, ref calcFeature, sourceFieldPosition, calcFieldPosition, ref message);
                                                    GpComonTool.Updatefield(ref sourceFeature, ref calcFeature, sourceFieldPositionFld2, calcFieldPositionFld2, ref message);
                                                    calcFeature.Store();
                                                    recIsEdited++;
                                                }
                                            }
                                            else
                                            {
                                                // Example: a null first target field with source 3
                                                // copies both pairs, even if the second pair already
                                                // matches.
                                                GpComonTool.Updatefield(ref sourceFeature, ref calcFeature, sourceFieldPosition, calcFieldPosition, ref message);
                                                GpComonTool.Updatefield(ref sourceFeature, ref calcFeature, sourceFieldPositionFld2, calcFieldPositionFld2, ref message);
                                                calcFeature.Store();
                                                recIsEdited++;
                                            }
                                        }
                                }
                                else
                                {
                                    // Single-field case, with the same rules as the pair case:
                                    // null on both sides skips, null on one side writes without
                                    // comparing, and values on both sides write only when their
                                    // texts differ.
                                    if (!(Convert.IsDBNull(calcFeature.Value[calcFieldPosition]) & Convert.IsDBNull(sourceFeature.Value[sourceFieldPosition])))
                                        if (!(Convert.IsDBNull(calcFeature.Value[calcFieldPosition]) | Convert.IsDBNull(sourceFeature.Value[sourceFieldPosition])))
                                        {
                                            // Example: target A and source A compare equal and are
                                            // skipped, while A and B are copied.
                                            if (calcFeature.Value[calcFieldPosition].ToString() != sourceFeature.Value[sourceFieldPosition].ToString())
                                            {
                                                GpComonTool.Updatefield(ref sourceFeature, ref calcFeature, sourceFieldPosition, calcFieldPosition, ref message);
                                                calcFeature.Store();
                                                recIsEdited++;
                                            }
                                        }
                                        else
                                        {
                                            // Reached when exactly one side is null, such as an
                                            // empty target and source 4, so the copy happens
                                            // without any text comparison.
                                            GpComonTool.Updatefield(ref sourceFeature, ref calcFeature, sourceFieldPosition, calcFieldPosition, ref message);
                                            calcFeature.Store();
                                            recIsEdited++;
                                        }
                                }
                            }
                            // Called once per returned id with the running edit count, whether or
                            // not this target was written.
                            GpSupportTools.GpEditRestartEditing(ref workspaceEdit, ref gpEditInfo, recIsEdited);
                        }
                    }
                    // Each source feature is released before the next one is fetched, in both
                    // iteration modes.
                    if (sourceFeature != null)
                        ComReleaser.ReleaseCOMObject(sourceFeature);
                    if (useSelActive)
                    {
                        oid = enumIds.Next();
                        sourceFeature = oid != -1 ? sourceFc.GetFeature(oid) : null;
                    }
                    else
                        sourceFeature = gotFeaturesCur.NextFeature();
                    // One step per source feature, matching the range set from the count above.
                    pStepPro?.Step();
                }
                // Continue is called again after the loop so that a cancel can be reported as a
                // warning; the edit session is stopped either way.
                if (trackcancel != null)
                    if (!trackcancel.Continue())
                        message.AddWarning("Processing canceled...");

                // Stops the session with the final count on the normal path, including after a
                // cancel.
                GpSupportTools.GpEditStopEditing(ref workspaceEdit, ref gpEditInfo, recIsEdited);
                //  END Set Up Edit Operation

                GC.Collect();
                // Forces a full collection and waits for finalizers before the progressor is
                // hidden.
                GC.WaitForPendingFinalizers();
                //closing ...
                pStepPro?.Hide();
            }
            catch (Exception ex)
            {
                // The exception text, including its stack trace, becomes the tool's error; the
                // validation returns above never pass through here.
                message.AddError(2, ex.ToString());
                if (gpEditInfo != null)
                {
                    message.AddWarning("Try to close edit session after error...");
                    try
                    {
                        // Closes the session with the count reached before the failure; a second
                        // failure is only added as a warning, so the original error remains the
                        // reported one.
                        GpSupportTools.GpEditStopEditing(ref workspaceEdit, ref gpEditInfo, recIsEdited);
                    }
                    catch (Exception ex2)
                    {
                        message.AddWarning($"Edit session closing failed:\r\n{ex2}");
                    }
                }
            }

            // Clean the rubbish

            if (gotFeaturesCur != null)
                ComReleaser.ReleaseCOMObject(gotFeaturesCur);

            // Reached after both the normal path and the catch block. The validation returns leave
            // earlier, but at that point neither the cursor nor the enumerator has been created.
            if (enumIds != null)
                ComReleaser.ReleaseCOMObject(enumIds);
        }

    }
}
