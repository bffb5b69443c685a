/*
 * Defines a geoprocessing tool that, for each feature of a Calculate Layer, looks up a spatially
 * matching feature in a Source Layer and copies one or two of its field values into the Calculate
 * Layer's own fields. ParameterInfo builds ten parameters in a fixed order. UpdateParameters
 * enables the two second-field parameters only while the Two Fields flag is set, and Execute reads
 * the parameters back in that same order. Execute walks either the layer's selection or a query
 * cursor and edits features in place inside an edit session, handing the running change count to a
 * restart helper after every feature. When no source feature matches, Execute clears the target
 * fields.
 */
using System;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Carto;
using GEOToolkitHelperTools.GeoprocessingHelpers;
using GEOToolkitHelperTools.GeometryHelpers;
using GEOToolkitHelperTools.OtherHelpers;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.DataSourcesFile;
/// <summary>
/// Class add other feature class/shapefile/geodatabase feature class attributes to input feature class in case of spatial relation (in/overlay)
/// </summary>
namespace GEOToolkitForArcGIS.Geoprocessing
{
    /// <summary>
    /// The constructor registers the tool's name, display name and function name with the base
    /// class. The three overrides supply the parameter list, react to parameter edits, and perform
    /// the copy.
    /// </summary>
    public class AddSpatRelDataClass : GpToolBase
    {

        /// <summary>
        /// Passes the tool name, the display name shown to users, and a function name object
        /// fetched from the shared GP factory; the same string serves as the tool name and as the
        /// factory lookup key.
        /// </summary>
        public AddSpatRelDataClass()
            : base
            // Name, Name for display, Template
            ("AddSpatRelatedData", "Copy spatially connected attribute", (IName)GlobalTools.GetGpFactory.GetFunctionName("AddSpatRelatedData"))
        { }


        // GP Paremeters
        public override IArray ParameterInfo
        {
            // Builds a fresh array on every read. Each parameter's position matters:
            // UpdateParameters addresses elements 6, 7 and 8 by index, and Execute reads them one
            // after another. Inserting or reordering parameters here therefore needs matching
            // changes in both methods.
            get
            {
                /*
                 
                 | Calculate Layer             |  Feature Layer     (CALCULATE) 
                 | Calculate Field             |  Field
                 | Query Calculate             |  SQL Exp (OPTIONAL)
                 |
                 | Source Layer                |  Feature Layer
                 | Layer Field                 |  Field             (Select Layer)
                 | Minimum Intersection %      |  Double           
                 | Set more fields as a source | Boolean
                 | Calc field #2               | Field        Disabled
                 | Source field #2             | Field        Disabled
                 |
                 | Output Feature              | Feature Layer     (Derived)
                 |
                 
                 
                 
                 */
                IArray parameters = new ESRI.ArcGIS.esriSystem.Array();

                /*
                 *  0 
                 */
                IGPParameterEdit3 paramInputTable = new GPParameterClass();
                // Parameter 0 is the layer whose features are edited. Several later parameters
                // declare a dependency on its name "WorkLayer", so that name ties them together.
                paramInputTable.DataType = new GPFeatureLayerTypeClass();
                paramInputTable.Name = "WorkLayer";
                paramInputTable.Value = new GPFeatureLayerClass();
                paramInputTable.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramInputTable.DisplayName = "Calculate Layer";
                paramInputTable.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(paramInputTable);
                /*
                 * 1 
                 */
                IGPParameterEdit3 paramWorkLayerResultFieldName = new GPParameterClass();
                paramWorkLayerResultFieldName.DataType = new FieldTypeClass();
                paramWorkLayerResultFieldName.Value = new FieldClass();
                paramWorkLayerResultFieldName.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramWorkLayerResultFieldName.Name = "WorkLayerResultFieldName";
                paramWorkLayerResultFieldName.DisplayName = "Calculate Field";

                // Restricts the selectable target field to numeric, string, date and object-ID
                // types, so fields of other types such as geometry or blob are not offered.
                IGPFieldDomain fieldDommainWorkLayerResultFieldName = new GPFieldDomainClass();
                // field domains - use domain type to check for the field 
                fieldDommainWorkLayerResultFieldName.AddType(esriFieldType.esriFieldTypeInteger);
                fieldDommainWorkLayerResultFieldName.AddType(esriFieldType.esriFieldTypeDouble);
                fieldDommainWorkLayerResultFieldName.AddType(esriFieldType.esriFieldTypeString);
                fieldDommainWorkLayerResultFieldName.AddType(esriFieldType.esriFieldTypeSmallInteger);
                fieldDommainWorkLayerResultFieldName.AddType(esriFieldType.esriFieldTypeSingle);
                fieldDommainWorkLayerResultFieldName.AddType(esriFieldType.esriFieldTypeDate);
                fieldDommainWorkLayerResultFieldName.AddType(esriFieldType.esriFieldTypeOID);
                paramWorkLayerResultFieldName.Domain = fieldDommainWorkLayerResultFieldName;
                // The dependency on WorkLayer makes the field list come from the Calculate Layer
                // chosen in parameter 0.
                paramWorkLayerResultFieldName.AddDependency("WorkLayer");
                paramWorkLayerResultFieldName.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(paramWorkLayerResultFieldName);
                /*
                 * 2
                 */
                IGPParameterEdit3 paramWorkLayerQuery = new GPParameterClass();
                // Parameter 2 is an optional SQL expression tied to the Calculate Layer; Execute
                // combines it with any where clause the layer already carries.
                paramWorkLayerQuery.DataType = new GPSQLExpressionTypeClass();
                paramWorkLayerQuery.Name = "WorkLayerQuery";
                paramWorkLayerQuery.Value = new GPSQLExpressionClass();
                paramWorkLayerQuery.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramWorkLayerQuery.DisplayName = "Query for Calculate Layer";
                paramWorkLayerQuery.AddDependency("WorkLayer");
                paramWorkLayerQuery.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(paramWorkLayerQuery);
                /*
                 * 3
                 */
                IGPParameterEdit3 paramJoinLayer = new GPParameterClass();
                // Parameter 3 is the layer searched for spatially related features that supply the
                // copied values.
                paramJoinLayer.DataType = new GPFeatureLayerTypeClass();
                paramJoinLayer.Name = "JoinLayer";
                paramJoinLayer.Value = new GPFeatureLayerClass();
                paramJoinLayer.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramJoinLayer.DisplayName = "Source Layer";
                paramJoinLayer.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(paramJoinLayer);

                /*
                 * 4
                 */
                IGPParameterEdit3 paramLayerField = new GPParameterClass();
                paramLayerField.DataType = new FieldTypeClass();
                paramLayerField.Value = new FieldClass();
                paramLayerField.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramLayerField.DisplayName = "Source Field";
                paramLayerField.Name = "JoinLayerCopyFieldName";
                IGPFieldDomain fieldDommainLayerField = new GPFieldDomainClass();
                // field domains - use domain type to check for the field 
                fieldDommainLayerField.AddType(esriFieldType.esriFieldTypeInteger);
                fieldDommainLayerField.AddType(esriFieldType.esriFieldTypeDouble);
                fieldDommainLayerField.AddType(esriFieldType.esriFieldTypeString);
                fieldDommainLayerField.AddType(esriFieldType.esriFieldTypeSmallInteger);
                fieldDommainLayerField.AddType(esriFieldType.esriFieldTypeSingle);
                fieldDommainLayerField.AddType(esriFieldType.esriFieldTypeDate);
                fieldDommainLayerField.AddType(esriFieldType.esriFieldTypeOID);
                paramLayerField.Domain = fieldDommainLayerField;
                // The source field list follows the layer chosen in parameter 3, not the Calculate
                // Layer.
                paramLayerField.AddDependency("JoinLayer");
                paramLayerField.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(paramLayerField);
                /*
                 * 5
                 */
                IGPParameterEdit3 paramMinArea = new GPParameterClass();
                IGPDouble vMinArea = new GPDoubleClass();
                // The minimum coverage defaults to 0. Execute passes this value unchanged to the
                // intersection search, so how it is interpreted is decided there.
                vMinArea.Value = 0;
                paramMinArea.DataType = new GPDoubleType();
                paramMinArea.Value = vMinArea;
                paramMinArea.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramMinArea.DisplayName = "Min coverage %";
                paramMinArea.Name = "MinArea";
                paramMinArea.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(paramMinArea);

                /*
                 * 6
                 */
                IGPParameterEdit3 paramSecondField = new GPParameterClass();
                IGPBoolean vparamSecondField = new GPBooleanClass();
                // Defaults to false, which is why parameters 7 and 8 are created disabled.
                vparamSecondField.Value = false;
                paramSecondField.DataType = new GPBooleanType();
                paramSecondField.Value = vparamSecondField;
                paramSecondField.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramSecondField.DisplayName = "Two Fields";
                paramSecondField.Name = "TwoFields";
                paramSecondField.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(paramSecondField);


                /*
                 * 7
                 */
                IGPParameterEdit3 paramWorkLayerResultFieldName2 = new GPParameterClass();
                // Groups parameters 7 and 8 under a shared category in the tool dialog.
                paramWorkLayerResultFieldName2.Category = "Second field";

                paramWorkLayerResultFieldName2.DataType = new FieldTypeClass();
                paramWorkLayerResultFieldName2.Value = new FieldClass();
                paramWorkLayerResultFieldName2.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramWorkLayerResultFieldName2.Name = "WorkLayerResultFieldName2";
                paramWorkLayerResultFieldName2.DisplayName = "Calculate Field #2";

                IGPFieldDomain fieldDommainWorkLayerResultFieldName2 = new GPFieldDomainClass();
                // field domains - use domain type to check for the field 
                fieldDommainWorkLayerResultFieldName2.AddType(esriFieldType.esriFieldTypeInteger);
                fieldDommainWorkLayerResultFieldName2.AddType(esriFieldType.esriFieldTypeDouble);
                fieldDommainWorkLayerResultFieldName2.AddType(esriFieldType.esriFieldTypeString);
                fieldDommainWorkLayerResultFieldName2.AddType(esriFieldType.esriFieldTypeSmallInteger);
                fieldDommainWorkLayerResultFieldName2.AddType(esriFieldType.esriFieldTypeSingle);
                // Unlike the domains of parameters 1 and 4, this list omits the date type, so a
                // date field cannot be picked as the second target.
                fieldDommainWorkLayerResultFieldName2.AddType(esriFieldType.esriFieldTypeOID);
                paramWorkLayerResultFieldName2.Domain = fieldDommainWorkLayerResultFieldName2;
                paramWorkLayerResultFieldName2.AddDependency("WorkLayer");
                // Starts disabled; UpdateParameters switches it on when parameter 6 is true.
                paramWorkLayerResultFieldName2.Enabled = false;
                paramWorkLayerResultFieldName2.ParameterType = esriGPParameterType
                .esriGPParameterTypeOptional;
                parameters.Add(paramWorkLayerResultFieldName2);
                /*
                 * 8
                 */

                IGPParameterEdit3 paramLayerField2 = new GPParameterClass();
                paramLayerField2.Category = "Second field";
                paramLayerField2.DataType = new FieldTypeClass();
                paramLayerField2.Value = new FieldClass();
                paramLayerField2.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramLayerField2.DisplayName = "Source Field #2";
                paramLayerField2.Name = "JoinLayerCopyFieldName2";
                IGPFieldDomain fieldDommainLayerField2 = new GPFieldDomainClass();
                // field domains - use domain type to check for the field 
                fieldDommainLayerField2.AddType(esriFieldType.esriFieldTypeInteger);
                fieldDommainLayerField2.AddType(esriFieldType.esriFieldTypeDouble);
                fieldDommainLayerField2.AddType(esriFieldType.esriFieldTypeString);
                fieldDommainLayerField2.AddType(esriFieldType.esriFieldTypeSmallInteger);
                fieldDommainLayerField2.AddType(esriFieldType.esriFieldTypeSingle);
                // Same type list as parameter 7, again without dates, so the second source field
                // cannot be a date either.
                fieldDommainLayerField2.AddType(esriFieldType.esriFieldTypeOID);
                paramLayerField2.Domain = fieldDommainLayerField2;
                paramLayerField2.AddDependency("JoinLayer");
                paramLayerField2.Enabled = false;
                paramLayerField2.ParameterType = esriGPParameterType
                .esriGPParameterTypeOptional;
                parameters.Add(paramLayerField2);

                /*
                 * 9
                 */
                IGPParameterEdit3 paramOutputTable = new GPParameterClass();
                paramOutputTable.DataType = new GPFeatureLayerTypeClass();
                // Parameter 9 is a derived output that depends on WorkLayer and uses a cloned
                // schema. Execute never reads it; it edits the Calculate Layer's feature class in
                // place.
                paramOutputTable.Value = new DEFeatureClassClass();
                IGPFeatureSchema paramOutputTableSchema = new GPFeatureSchemaClass();
                IGPSchema paramOutputTableIGPSchema = (IGPSchema) paramOutputTableSchema;
                paramOutputTableIGPSchema.CloneDependency = true;
                paramOutputTable.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                paramOutputTable.DisplayName = "Output FeatureClass";
                paramOutputTable.Name = "OutFeatureclass";
                paramOutputTable.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                paramOutputTable.Schema = paramOutputTableIGPSchema;
                paramOutputTable.AddDependency("WorkLayer");
                parameters.Add(paramOutputTable);


                return parameters; // Return array of parameters
            }
        }

        public override void UpdateParameters(IArray paramvalues, IGPEnvironmentManager envMgr)
        {

            // Element indexes match the build order in ParameterInfo: 6 is the Two Fields flag,
            // while 7 and 8 are the second target and source fields.
            IGPParameter paramSecondField = (IGPParameter)paramvalues.get_Element(6);
            // Both second-field parameters are switched together, so they are never half enabled.
            // When the flag is false, Execute does not read them.
            if (((IGPBoolean)paramSecondField.Value).Value)
            {
                ((IGPParameterEdit3)paramvalues.get_Element(7)).Enabled = true;
                ((IGPParameterEdit3)paramvalues.get_Element(8)).Enabled = true;
            }
            else
            {
                ((IGPParameterEdit3)paramvalues.get_Element(7)).Enabled = false;
                ((IGPParameterEdit3)paramvalues.get_Element(8)).Enabled = false;
            }
        }

        /// <summary>
        /// Reads the parameters in order, resolves field positions, opens an edit session, then
        /// visits each candidate feature once. Source values are written into target fields only
        /// when they differ or their nullness differs. Any exception ends the run, and the method
        /// then tries to close the edit session.
        /// </summary>
        public override void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            
            IGPValue gpvalue;
            IFeatureClass filterFeatureClass, joinFeatureClass; 
            IQueryFilter filterquery;
            IQueryFilter joinquery;
            int sourceFieldPosition, targetFieldPosition;
            // Second-field positions start at 0 and are set only when the Two Fields flag is true;
            // only the two-field branches use them.
            int joinFieldPosition2 =0;
            int targetFieldPosition2 = 0;
            IFeatureCursor filterFeaturecursor = null;
            IFeature filterFeature;
            IFeature joinFeature=null;
            IWorkspaceEdit workspaceEdit = null;
            string fieldname;
            double minArea;
            bool TwoFieldFlag;
            bool selectionsetflag=false;
            IFeatureSelection selectedLayerSelection = null;
            ISelectionSet selection = null;
            GpEditInfo editinfo = null;
            IEnumIDs enumSelection = null;
            int oid;
            // Running count of stored features, passed to the edit-session helpers and never reset
            // during a run.
            int ChangeCnt = 0;
            // Get the parameters
            try
            {

                // The enumerator must be consumed in the parameter order defined in ParameterInfo.
                // EnumeratorCurrent yields parameter 0, and each NextParameter call advances by
                // one.
                ParamEnum paramEnum = new ParamEnum(paramvalues);

                // Get the Calculate Layer
                gpvalue = GpUtilities.UnpackGPValue(paramEnum.EnumeratorCurrent);
                // Decoding yields both the feature class and any query filter the layer carries.
                // That filter's where clause later becomes the layer part of the combined query.
                GpUtilities.DecodeFeatureLayer(gpvalue, out filterFeatureClass, out filterquery);
                // check if we use Layer Selection
                if (gpvalue.DataType.Name == "GPFeatureLayer")
                {
                    // Only a feature layer value can hold a selection; other inputs skip this
                    // block and use the query path.
                    selectedLayerSelection = (IFeatureSelection)GpUtilities.DecodeLayer(gpvalue);
                    selection = selectedLayerSelection.SelectionSet;

                    if (selection != null)
                    {
                        // An empty selection counts as no selection, so the query result is
                        // processed instead of nothing.
                        if (selection.Count != 0)
                        {
                            selectionsetflag = true;
                            message.AddMessage("   ... Selection found in Layer. Selection will be used.");
                        }
                    }
                }




                // Check the Value of Filter Layer

                if (filterFeatureClass == null)
                {
                    // Returning here with a severity-2 error leaves no edit session open, because
                    // editing has not started yet.
                    message.AddError(2, "Cannot find Calculate Layer...");
                    return;
                }                
                // get the workspace for editing
                workspaceEdit = (IWorkspaceEdit)((IDataset)filterFeatureClass).Workspace;
                // Advances to parameter 1. Only the field's name is kept; FindField resolves it to
                // a column index and returns a negative number when the name is absent.
                fieldname = ((IField)paramEnum.NextParameter.Value).Name;
                
                
                // Find Field in Calculate Layer
                 targetFieldPosition = filterFeatureClass.FindField(fieldname);
                if (targetFieldPosition < 0) 
                    { message.AddError(2, "Cannot find Calculate field in Calculate Layer..."); return; } 
                    

                
                // Query 
                string layerQuery = filterquery?.WhereClause, toolQuery = paramEnum.NextParameter.Value.GetAsText();
                // layerQuery was read on the line above, before the decoded filter is replaced
                // here. Swapping these steps would lose the layer's own where clause.
                filterquery = new QueryFilterClass();
                // The where clause from parameter 2 narrows the query decoded from the layer.
                filterquery.WhereClause = GpComonTool.NarrowWhereClause(layerQuery, toolQuery);
                // Get The Number of Records
                int TotalCount;
                // With a selection, the total is the selection size and the where clause is not
                // applied to the iteration. Otherwise the total is the number of features matching
                // the combined clause. For example, 120 selected features give a progress range of
                // 0 to 120, whatever the query says.
                if (selectionsetflag == true)
                {TotalCount = selectedLayerSelection.SelectionSet.Count;}
                else
                {TotalCount = filterFeatureClass.FeatureCount(filterquery);}
                // A null trackcancel gives a null progressor, so every progressor use below is
                // guarded.
                IStepProgressor prog = (IStepProgressor)trackcancel;
                if (prog != null)
                {
                    prog.MinRange = 0;
                    // One step is taken per visited feature, including features skipped because
                    // their geometry is empty.
                    prog.MaxRange = TotalCount;
                    prog.StepValue = 1;
                    prog.Message = "Progress";
                    prog.Position = 0;
                }
                message.AddMessage(string.Format("\t... {0} records for calculation", TotalCount));


                // Get Join Layer
                gpvalue = GpUtilities.UnpackGPValue(paramEnum.NextParameter);
                // Advances to parameter 3, the Source Layer, which is decoded the same way as the
                // Calculate Layer.
                GpUtilities.DecodeFeatureLayer(gpvalue, out joinFeatureClass, out joinquery);

                // Check the Value of Source Layer
                if (joinFeatureClass == null)
                {
                    message.AddError(2, "Cannot find Source Layer...");
                    return;
                }

                // JoinField ("Join Layer Field")
                fieldname = ((IField)paramEnum.NextParameter.Value).Name;

                // Find Field in Source Layer
                sourceFieldPosition = joinFeatureClass.FindField(fieldname);
                // A negative index means the chosen name is not a column of the source feature
                // class.
                if (sourceFieldPosition < 0)
                { message.AddError(2, "Cannot find Source field in Source Layer ..."); return; } 

                // Get Coverage %

                minArea = ((IGPDouble)paramEnum.NextParameter.Value).Value;

                // Advances to parameter 6; minArea above came from parameter 5.
                TwoFieldFlag = ((IGPBoolean)paramEnum.NextParameter.Value).Value;
                // Parameters 7 and 8 are read only in this branch. When the flag is false, the
                // enumerator stops at parameter 6 and never reaches the output parameter.
                if (TwoFieldFlag)
                {
                    fieldname = ((IField)paramEnum.NextParameter.Value).Name;
                    // Resolved against the Calculate Layer, like the first target field.
                    targetFieldPosition2 = filterFeatureClass.FindField(fieldname);
                    if (targetFieldPosition2 < 0)
                    { message.AddError(2, "Cannot find Calculate field #2 in Calculate Layer ..."); return; } 

                    fieldname = ((IField)paramEnum.NextParameter.Value).Name;
                    // Find Field in Source Layer
                    joinFieldPosition2 = joinFeatureClass.FindField(fieldname);
                    if (joinFieldPosition2 < 0)
                    { message.AddError(2, "Cannot find Source field #2 in Source Layer ..."); return; } 
                }

                if (prog != null)
                {
                    // The progressor is shown only after every parameter check passes, so an early
                    // return never shows it.
                    prog.Show();
                }

                editinfo = new GpEditInfo();
                editinfo.Message = message;
                // RecStep 500 is set before CalcRecStep receives the total. The start, restart and
                // stop helpers all receive this shared object together with ChangeCnt.
                editinfo.RecStep = 500;
                editinfo.CalcRecStep(TotalCount);
                // Everything is passed by reference, so the helper may replace the workspace edit,
                // feature class or edit info objects that the loop then uses.
                GpSupportTools.GpEditStartEditing(ref workspaceEdit, ref filterFeatureClass, ref editinfo);

                if (selectionsetflag == true)
                {
                    // The selection path reads object IDs and fetches each feature with
                    // GetFeature. Next returns -1 once the IDs run out, which becomes a null
                    // feature, so an empty enumeration ends the loop at once.
                    enumSelection = selection.IDs;
                    oid = enumSelection.Next();
                    if (oid != -1) { filterFeature = filterFeatureClass.GetFeature(oid); } else { filterFeature = null; }
                }
                else
                {
                    // A non-recycling cursor returns a distinct feature object per call, and the
                    // loop releases each one after processing.
                    filterFeaturecursor = filterFeatureClass.Search(filterquery, false);
                    filterFeature = filterFeaturecursor.NextFeature();

                }

                while (filterFeature != null)
                {
                    // Cancellation leaves the loop before the current feature is touched. The edit
                    // session is stopped after the loop either way.
                    if (trackcancel != null && !trackcancel.Continue())
                    {
                        break;
                    }
                    // Features with a null or empty shape are left unchanged but still advance the
                    // loop and the progressor.
                    if (filterFeature.Shape != null)
                    {
                        if (!filterFeature.Shape.IsEmpty)
                        {
                            joinFeature = null;
                            // An exception from the search is reported as a warning and leaves
                            // joinFeature null. The feature then falls into the no-match branch
                            // below, and its target fields are cleared.
                            try
                            {
                                joinFeature = GeometryTools.FindFeatureInterect(ref filterFeature, ref joinFeatureClass, minArea, message);
                            }
                            catch (Exception ex)
                            {
                                message.AddWarning(string.Format("Problem vith record {0} processing: \r\n{1}", filterFeature.OID, ex));
                            }
                            if (joinFeature != null)
                            {
                                    // With two fields, both pairs are written together and the
                                    // feature is stored once, counting as a single change.
                                    if (TwoFieldFlag)
                                    {
                                            // If the target and the source value are null in
                                            // both pairs there is nothing to change, so the
                                            // record is skipped.
                                            if (!(Convert.IsDBNull(filterFeature.get_Value(targetFieldPosition)) & Convert.IsDBNull(joinFeature.get_Value(sourceFieldPosition)) & Convert.IsDBNull(filterFeature.get_Value(targetFieldPosition2)) & Convert.IsDBNull(joinFeature.get_Value(joinFieldPosition2))))
                                            {
                                                    // When no pair has a null on one side only, the
                                                    // values are compared before writing (a pair null
                                                    // on both sides is equal). Otherwise the else
                                                    // branch writes both pairs without comparing.
                                                    if (!((Convert.IsDBNull(filterFeature.get_Value(targetFieldPosition2)) != Convert.IsDBNull(joinFeature.get_Value(joinFieldPosition2))) | (Convert.IsDBNull(filterFeature.get_Value(targetFieldPosition)) != Convert.IsDBNull(joinFeature.get_Value(sourceFieldPosition)))))
                                                    { 
                                                        // Here both pairs have matching nullness. Example:
                                                        // targets (7, "A") against sources (7, "B") differ
                                                        // in the second pair, so both pairs are written and
                                                        // ChangeCnt grows by one. Equals also compares the
                                                        // boxed types, so 7 stored as a double against 7
                                                        // stored as an integer counts as different.
                                                        if (!Equals(filterFeature.get_Value(targetFieldPosition), joinFeature.get_Value(sourceFieldPosition)) | !Equals(filterFeature.get_Value(targetFieldPosition2), joinFeature.get_Value(joinFieldPosition2)))
                                                        {
                                                            GpComonTool.Updatefield(ref joinFeature, ref filterFeature, sourceFieldPosition, targetFieldPosition, ref message);
                                                            GpComonTool.Updatefield(ref joinFeature, ref filterFeature, joinFieldPosition2, targetFieldPosition2, ref message);
                                                            filterFeature.Store();
                                                            ChangeCnt = ChangeCnt + 1;
                                                        }
                               
                                                    }
                                                        else
                                                        {
                                                            // Reached when at least one pair has a null on
                                                            // exactly one side. Example: targets (null, 3)
                                                            // against sources (5, 3) write both pairs, including
                                                            // the unchanged second one, and add one to
                                                            // ChangeCnt.
                                                            GpComonTool.Updatefield(ref joinFeature, ref filterFeature, sourceFieldPosition, targetFieldPosition, ref message);
                                                            GpComonTool.Updatefield(ref joinFeature, ref filterFeature, joinFieldPosition2, targetFieldPosition2, ref message);
                                                            filterFeature.Store();
                                                            ChangeCnt = ChangeCnt + 1;
                                                        }
                                            }
                                        
                                        
                                    }
                                    else
                                    {
                                        
                                            // Single-field path; a feature is skipped only when
                                            // target and source are both null.
                                            if (!(Convert.IsDBNull(filterFeature.get_Value(targetFieldPosition)) & Convert.IsDBNull(joinFeature.get_Value(sourceFieldPosition))))
                                            {
                                                // When neither value is null, the values are
                                                // compared and written only if they differ. Example:
                                                // target 12 and source 12 leave the feature
                                                // untouched, while target 12 and source 15 call
                                                // Updatefield, store, and count one change.
                                                if (!(Convert.IsDBNull(filterFeature.get_Value(targetFieldPosition)) | Convert.IsDBNull(joinFeature.get_Value(sourceFieldPosition))))
                                                { 
                                                    if (!Equals(filterFeature.get_Value(targetFieldPosition), joinFeature.get_Value(sourceFieldPosition)))
                                                    {
                                                        GpComonTool.Updatefield(ref joinFeature, ref filterFeature, sourceFieldPosition, targetFieldPosition, ref message);
                                                        filterFeature.Store();
                                                        ChangeCnt = ChangeCnt + 1;
                                                    }

                                                }

                                                else
                                                {
                                                    // Exactly one side is null here, e.g. target null
                                                    // with source 15, or target 12 with source null, so
                                                    // the write happens without a comparison.
                                                    GpComonTool.Updatefield(ref joinFeature, ref filterFeature, sourceFieldPosition, targetFieldPosition, ref message);
                                                    filterFeature.Store();
                                                    ChangeCnt = ChangeCnt + 1;
                                                }
                                            }
                                        
                                    }
                                


                            }
                            else
                            {
                                // No source feature matched, or the search threw, so the target
                                // fields are set to DBNull.
                                if (TwoFieldFlag)
                                {
                                    // Skipped when both targets are already null. Otherwise only
                                    // the non-null targets are cleared and the feature is stored
                                    // once. Example: targets (4, null) clear only the first and
                                    // add one to ChangeCnt.
                                    if (!(Convert.IsDBNull(filterFeature.get_Value(targetFieldPosition)) & Convert.IsDBNull(filterFeature.get_Value(targetFieldPosition2))))
                                    {


                                        if (!(Convert.IsDBNull(filterFeature.get_Value(targetFieldPosition))))
                                        {
                                            GpComonTool.Updatefield(ref filterFeature, targetFieldPosition, DBNull.Value, ref message);

                                        }
                                        
                                        if (!(Convert.IsDBNull(filterFeature.get_Value(targetFieldPosition2))))
                                        {
                                            GpComonTool.Updatefield(ref filterFeature, targetFieldPosition2, DBNull.Value, ref message);

                                        }
                                        filterFeature.Store();
                                        ChangeCnt = ChangeCnt + 1;
                                    }
                                }
                                else
                                {
                                    // In the single-field case, an already null target needs no
                                    // write, so there is no Store and no count.
                                    if (!(Convert.IsDBNull(filterFeature.get_Value(targetFieldPosition))))
                                    {
                                        GpComonTool.Updatefield(ref filterFeature, targetFieldPosition, DBNull.Value, ref message);
                                        filterFeature.Store();
                                        ChangeCnt = ChangeCnt + 1;
                                    }

                                }
                            }



                        }

                    }
                    // The current feature is released before the next one is fetched, on every
                    // iteration, including skipped ones.
                    if (filterFeature != null) { ComReleaser.ReleaseCOMObject(filterFeature); }
                    if (selectionsetflag == true)
                    {
                        oid = enumSelection.Next();
                        // Uses the same -1 end marker as the fetch before the loop.
                        if (oid != -1) { filterFeature = filterFeatureClass.GetFeature(oid); } else { filterFeature = null; }
                    }
                    else
                    {
                        filterFeature = filterFeaturecursor.NextFeature();

                    }
                    // Called after every feature with the cumulative ChangeCnt; the helper and the
                    // editinfo settings decide what happens to the session at this point.
                    GpSupportTools.GpEditRestartEditing(ref workspaceEdit, ref editinfo, ChangeCnt);
                    // The match is released and reset after each feature, so the next iteration
                    // starts without a match object.
                    if (joinFeature != null) { ComReleaser.ReleaseCOMObject(joinFeature); joinFeature = null; }
                    // One step per visited feature, matching the range set from TotalCount.
                    if (prog != null) { prog.Step(); }
                }

                // A second Continue check after the loop tells a cancelled run apart from a
                // completed one. The stop call that follows runs in both cases.
                if (trackcancel != null && !trackcancel.Continue()) { message.AddWarning("Processing canceled..."); }
                GpSupportTools.GpEditStopEditing(ref workspaceEdit, ref editinfo, ChangeCnt);



                // The forced collection happens after the edit session is stopped, and only when
                // no exception occurred.
                System.GC.Collect();
                // Also recommended that you wait for finalizers, since the Marshal.ReleaseComObject method requires it.
                System.GC.WaitForPendingFinalizers();

                if (prog != null)
                {
                    prog.Hide();
                }
            }//Try
            catch (Exception ex)
            {
                // Any exception inside the try block, including one thrown by the edit helpers, is
                // reported as an error with its full text.
                message.AddError(2, ex.ToString());
                // A non-null editinfo means the run got as far as starting the edit session, so an
                // attempt is made to stop it. A failure there is reported only as a warning, so
                // the original error stays the reported error.
                if (editinfo != null)
                {

                    message.AddWarning("Try to close edit session after error...");
                    try
                    {
                        GpSupportTools.GpEditStopEditing(ref workspaceEdit, ref editinfo, ChangeCnt);
                    }
                    catch (Exception ex2)
                    {
                        message.AddWarning(string.Format("Edit session closing failed:\r\n{0}", ex2));
                    }
                }
            }     //Catch


            // Release resources
            if (filterFeaturecursor != null) { ComReleaser.ReleaseCOMObject(filterFeaturecursor); }
            // This cleanup sits after the try/catch, so it runs after normal completion and after
            // a caught error. Each reference is still null when its path was not taken.
            if (enumSelection != null) { ComReleaser.ReleaseCOMObject(enumSelection); }
           


        }
    }

}
