/*
 * Defines a geoprocessing tool that copies attribute values from a source table into one or two
 * fields of a feature layer. Each feature is matched to a source row through a pair of join
 * fields. ParameterInfo declares eleven parameters in a fixed order, UpdateParameters enables the
 * second-field pair only while the Two Fields checkbox is set, and Execute reads the parameters
 * back in that same order. Execute walks either the layer's selection or the features that match
 * the combined where clause, and looks up the related row through GetRelData. It writes through
 * Updatefield and Store only when a value differs, and clears the target fields when no row
 * matches. All writes happen inside an edit session whose start, per-feature restart call and stop
 * go through the GpSupportTools helpers, with progress and cancel handled through trackcancel.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ESRI.ArcGIS.ADF.CATIDs;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using GEOToolkitHelperTools.OtherHelpers;

namespace GEOToolkitForArcGIS.Geoprocessing
{
    /// <summary>
    /// Tool class built on GpToolBase. It edits the Calculate Layer in place and reports its result
    /// only through the derived output parameter that depends on that layer.
    /// </summary>
    public class AddAtribRelDataClass : GpToolBase
    {

        /// <summary>
        /// Registers the tool under the internal name AddAtribRelDataClass with the label shown to
        /// users, and takes the third value from the toolkit's GP factory lookup for the same name.
        /// </summary>
        public AddAtribRelDataClass()
            : base("AddAtribRelDataClass", "Copy connected attribute information",
                GlobalTools.GetGpFactory.GetFunctionName("AddAtribRelDataClass"))
        {
           
        }

        /// <summary>
        /// Builds a fresh parameter array on every read. The position of each parameter matters:
        /// UpdateParameters addresses items 7, 8 and 9 by index and Execute consumes them one after
        /// another, so inserting or reordering a parameter here must be mirrored in both.
        /// </summary>
        public override IArray ParameterInfo
        {
            get
            {
                IArray pArrayParams = new ArrayClass();

                // 0 Calculate Layer
                IGPParameterEdit3 pParam = new GPParameterClass();
                // Feature layer input, so a map layer with its selection and definition query can
                // be passed, not only a feature class.
                pParam.DataType = new GPFeatureLayerTypeClass();
                pParam.Value = new GPFeatureLayerClass();
                pParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pParam.DisplayName = "Calculate Layer";
                pParam.Name = "WorkLayer";
                pParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                pArrayParams.Add(pParam);



                // 1 Calculate Layer join field
                pParam = new GPParameterClass();
                pParam.DataType = new FieldTypeClass();
                pParam.Value = new FieldClass();
                pParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pParam.DisplayName = "Calculate Layer join field";
                pParam.Name = "WorkLayerJoinFieldName";

                // Join field types allowed are numeric, string and object ID. Date is left out
                // here, unlike for the primary calculate and source fields.
                IGPFieldDomain pField = new GPFieldDomainClass();
                pField.AddType(esriFieldType.esriFieldTypeDouble);
                pField.AddType(esriFieldType.esriFieldTypeSingle);
                pField.AddType(esriFieldType.esriFieldTypeSmallInteger);
                pField.AddType(esriFieldType.esriFieldTypeInteger);
                pField.AddType(esriFieldType.esriFieldTypeString);
                pField.AddType(esriFieldType.esriFieldTypeOID);
                pParam.Domain = pField as IGPDomain;

                // The dependency on WorkLayer makes the field picker list the fields of the chosen
                // Calculate Layer.
                pParam.AddDependency("WorkLayer");
                pParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                pArrayParams.Add(pParam);



                // 2 Calculate field
                pParam = new GPParameterClass();
                pParam.DataType = new FieldTypeClass();
                pParam.Value = new FieldClass();
                pParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pParam.DisplayName = "Calculate Field";
                pParam.Name = "WorkLayerResultFieldName";

                pField = new GPFieldDomainClass();
                pField.AddType(esriFieldType.esriFieldTypeDouble);
                pField.AddType(esriFieldType.esriFieldTypeSingle);
                pField.AddType(esriFieldType.esriFieldTypeSmallInteger);
                pField.AddType(esriFieldType.esriFieldTypeInteger);
                pField.AddType(esriFieldType.esriFieldTypeString);
                pField.AddType(esriFieldType.esriFieldTypeOID);
                // Date is accepted for the primary target field so a date source can be copied.
                // The second-field pair (parameters 8 and 9) does not accept Date.
                pField.AddType(esriFieldType.esriFieldTypeDate);


                pParam.Domain = pField as IGPDomain;
                pParam.AddDependency("WorkLayer");
                pParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                pArrayParams.Add(pParam);



                // 3 Query for Calculate Layer
                pParam = new GPParameterClass();
                pParam.DataType = new GPSQLExpressionTypeClass();
                pParam.Value = new GPSQLExpressionClass();
                pParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pParam.DisplayName = "Query for Calculate Layer";
                pParam.Name = "WorkLayerQuery";


                // Optional, and tied to WorkLayer so the expression builder offers that layer's
                // fields; Execute reads its text even when empty.
                pParam.AddDependency("WorkLayer");
                pParam.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                pArrayParams.Add(pParam);



                // 4 Source Table
                pParam = new GPParameterClass();
                // Table view input, so the source may be a standalone table or a layer; Execute
                // decodes it to an ITable.
                pParam.DataType = new GPTableViewTypeClass();
                pParam.Value = new GPTableViewClass();
                pParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pParam.DisplayName = "Source Table";
                pParam.Name = "JoinLayer";
                pParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                pArrayParams.Add(pParam);


                // 5 Source Table field
                pParam = new GPParameterClass();
                pParam.DataType = new FieldTypeClass();
                pParam.Value = new FieldClass();
                pParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pParam.DisplayName = "Source Table Join field";
                pParam.Name = "JoinLayerJoinFieldName";

                pField = new GPFieldDomainClass();
                pField.AddType(esriFieldType.esriFieldTypeDouble);
                pField.AddType(esriFieldType.esriFieldTypeSingle);
                pField.AddType(esriFieldType.esriFieldTypeSmallInteger);
                pField.AddType(esriFieldType.esriFieldTypeInteger);
                pField.AddType(esriFieldType.esriFieldTypeString);
                pField.AddType(esriFieldType.esriFieldTypeOID);
                pParam.Domain = pField as IGPDomain;

                // The field list for this join key comes from the Source Table, not from the
                // Calculate Layer.
                pParam.AddDependency("JoinLayer");
                pParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                pArrayParams.Add(pParam);




                // 6 Source Table Source field
                pParam = new GPParameterClass();
                pParam.DataType = new FieldTypeClass();
                pParam.Value = new FieldClass();
                pParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pParam.DisplayName = "Source Table Source Field";
                pParam.Name = "JoinLayerCopyFieldName";

                pField = new GPFieldDomainClass();
                pField.AddType(esriFieldType.esriFieldTypeDouble);
                pField.AddType(esriFieldType.esriFieldTypeSingle);
                pField.AddType(esriFieldType.esriFieldTypeSmallInteger);
                pField.AddType(esriFieldType.esriFieldTypeInteger);
                pField.AddType(esriFieldType.esriFieldTypeString);
                pField.AddType(esriFieldType.esriFieldTypeOID);
                // Date is allowed here to match Calculate Field, which receives the values copied
                // from this field.
                pField.AddType(esriFieldType.esriFieldTypeDate);

                pParam.Domain = pField as IGPDomain;
                pParam.AddDependency("JoinLayer");
                pParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                pArrayParams.Add(pParam);

                

                // 7 Second field option
                pParam = new GPParameterClass();

                // Unchecked by default, which matches parameters 8 and 9 starting disabled below.
                IGPBoolean pBool = new GPBooleanClass();
                pBool.Value = false;

                pParam.DataType = new GPBooleanTypeClass();
                pParam.Value = pBool as IGPValue;
                pParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pParam.DisplayName = "Two Fields";
                pParam.Name = "TwoFields";
                pParam.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                pArrayParams.Add(pParam);


                // 8 Calculate Layer Field #2

                pParam = new GPParameterClass();
                // Category groups both second-field parameters under one heading in the tool
                // dialog.
                pParam.Category = "Second field";
                pParam.DataType = new FieldTypeClass();
                pParam.Value = new FieldClass();
                pParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pParam.DisplayName = "Calculate Field #2";
                pParam.Name = "WorkLayerResultFieldName2";

                pField = new GPFieldDomainClass();
                pField.AddType(esriFieldType.esriFieldTypeDouble);
                pField.AddType(esriFieldType.esriFieldTypeSingle);
                pField.AddType(esriFieldType.esriFieldTypeSmallInteger);
                pField.AddType(esriFieldType.esriFieldTypeInteger);
                pField.AddType(esriFieldType.esriFieldTypeString);
                pField.AddType(esriFieldType.esriFieldTypeOID);
                pParam.Domain = pField as IGPDomain;
                pParam.AddDependency("WorkLayer");
                // Starts disabled; UpdateParameters enables it when parameter 7 is checked.
                pParam.Enabled = false;
                pParam.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                pArrayParams.Add(pParam);



                // 9 Source Table Field #2
                pParam = new GPParameterClass();
                pParam.Category = "Second field";
                pParam.DataType = new FieldTypeClass();
                pParam.Value = new FieldClass();
                pParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                pParam.DisplayName = "Source Table Source Field #2";
                pParam.Name = "JoinLayerCopyFieldName2";

                pField = new GPFieldDomainClass();
                pField.AddType(esriFieldType.esriFieldTypeDouble);
                pField.AddType(esriFieldType.esriFieldTypeSingle);
                pField.AddType(esriFieldType.esriFieldTypeSmallInteger);
                pField.AddType(esriFieldType.esriFieldTypeInteger);
                pField.AddType(esriFieldType.esriFieldTypeString);
                pField.AddType(esriFieldType.esriFieldTypeOID);

                pParam.Domain = pField as IGPDomain;
                pParam.AddDependency("JoinLayer");
                pParam.Enabled = false;
                pParam.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                pArrayParams.Add(pParam);

                
                
                
                
                
            // 10 Output Feature class
                IGPParameterEdit3 pDerivedOutputFeatureclass = new GPParameterClass();
                pDerivedOutputFeatureclass.DataType = new GPFeatureLayerTypeClass();
                pDerivedOutputFeatureclass.Value = new DEFeatureClassClass();

                IGPFeatureSchema pSchema = new GPFeatureSchemaClass();
                IGPSchema pGpschema = (IGPSchema)pSchema;
                // CloneDependency makes the output schema a copy of the dependency's schema, here
                // WorkLayer's.
                pGpschema.CloneDependency = true;

                pDerivedOutputFeatureclass.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                pDerivedOutputFeatureclass.DisplayName = "Output FeatureClass";
                pDerivedOutputFeatureclass.Name = "OutFeatureclass";
                pDerivedOutputFeatureclass.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                pDerivedOutputFeatureclass.Schema = pGpschema;
                pDerivedOutputFeatureclass.AddDependency("WorkLayer");
                pArrayParams.Add(pDerivedOutputFeatureclass);
                return pArrayParams;
            }

      }


        /// <summary>
        /// Called by the framework as values change. It reads the checkbox at index 7 and enables
        /// or disables indices 8 and 9 together; the casts assume the array order built in
        /// ParameterInfo.
        /// </summary>
        public override void UpdateParameters(IArray paramvalues, IGPEnvironmentManager envMgr)
        {
            // чекбок связанный со вторым полем
            IGPParameter parameter = (IGPParameter)paramvalues.get_Element(7); 
            // Value holds an IGPBoolean because parameter 7 was created with one; when unchecked,
            // both second-field inputs are greyed out.
            if (((IGPBoolean)parameter.Value).Value)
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
        /// Validates the inputs, opens an edit session, and for each chosen feature copies the
        /// matching source value or values when they differ, or clears the target field or fields
        /// when no source row matches. Parameters are read through ParamEnum in the order declared
        /// in ParameterInfo, and every validation failure returns before the edit session opens.
        /// </summary>
        public override void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            IGPValue inputLayerValue;
            IFeatureClass inputClass;
            ITable joinTable;
            IQueryFilter workLayerQueryFilter, pQueryFilter;
            // The second-field indices start at 0 because they are assigned only when the checkbox
            // is set, and C# requires definite assignment before they are used in the comparisons
            // below.
            int JoinFieldCalcLayerI, ResultFieldCalcLayerI, ResultFieldCalcLayerI2 = 0, ResultFieldJoinLayerI2 = 0;
            int JoinFieldJoinLayerI, ResultFieldJoinLayerI;
            IFeatureCursor pCursor = null;
            IFeature pFeature;
            IRow pRow = null;
            bool using_second_field;
            bool selection_used = false;
            // Set when GetRelData throws, so that a failed lookup can be told apart from a lookup
            // that simply returned no row.
            bool lookup_failed;

            IWorkspaceEdit ipWorkspaceEdit = null;
            string pFieldName;
            IFeatureSelection pFeatureSelection = null;
            ISelectionSet pSelectionSet = null;
            // Stays null until editing is about to start; the catch block uses that to decide
            // whether an edit session needs closing.
            GEOToolkitHelperTools.GeoprocessingHelpers.GpEditInfo edit_info = null;
            IEnumIDs pEnumIDs = null;
            int oid;
            // Running count of stored features, passed to the restart and stop editing helpers.
            int rec_counter = 0;
            
            // завернем в try для поимки невероятных ошибок
            try
            {
                // первый параметр - слой в котором рассчитываем
                GEOToolkitHelperTools.GeoprocessingHelpers.ParamEnum enumer = new GEOToolkitHelperTools.GeoprocessingHelpers.ParamEnum(paramvalues);
                // EnumeratorCurrent is parameter 0. Each later NextParameter advances one
                // position, so the reads below must follow parameter order.
                inputLayerValue = ((IGPUtilities)GpUtilities).UnpackGPValue(enumer.EnumeratorCurrent);
                ((IGPUtilities)GpUtilities).DecodeFeatureLayer(inputLayerValue, out inputClass, out workLayerQueryFilter);

                // Only a layer value carries a selection. A feature class given directly skips
                // this block and is processed by query.
                if (inputLayerValue.DataType.Name == "GPFeatureLayer")  // графические слои
                {
                    pFeatureSelection = (IFeatureSelection)((IGPUtilities)GpUtilities).DecodeLayer(inputLayerValue);
                    pSelectionSet = pFeatureSelection.SelectionSet;

                    if (pSelectionSet != null)
                    {
                        // An empty selection is treated as no selection, so the whole query result
                        // is processed instead.
                        if (pSelectionSet.Count != 0)
                        {
                            selection_used = true;
                            message.AddMessage("   ... Selection found in Layer. Selection will be used.");
                        }
                    }
                }

                if (inputClass == null)
                {
                    message.AddError(2, "Cannot find Calculate Layer...");
                    return;
                }
                // The workspace of the layer's class is the one edited. The explicit cast throws
                // if that workspace doesn't support editing, and the outer catch reports it.
                ipWorkspaceEdit = (IWorkspaceEdit)((IDataset)inputClass).Workspace;

                // загоняем значения из окон в переменные
                pFieldName = ((IField)enumer.NextParameter.Value).Name;
                // FindField returns -1 for an unknown name, so each lookup is checked right after
                // it.
                JoinFieldCalcLayerI = inputClass.FindField(pFieldName);
                // Stops before editing starts, as the other errors do.
                if (JoinFieldCalcLayerI < 0)
                {
                    message.AddError(2, "Cannot find Join field in Calculate Layer...");
                    return;
                }
                pFieldName = ((IField)enumer.NextParameter.Value).Name;
                ResultFieldCalcLayerI = inputClass.FindField(pFieldName);
                if (ResultFieldCalcLayerI < 0)
                {
                    message.AddError(2, "Cannot find Calculate field in Calculate Layer...");
                    return;
                }
                                

                // The where clause from parameter 3 narrows the layer's own definition query
                // returned by DecodeFeatureLayer. Both empty selects every feature.
                string layerQuery = workLayerQueryFilter?.WhereClause, toolQuery = enumer.NextParameter.Value.GetAsText();
                // A new filter replaces the decoded one, so only the combined where clause is
                // kept.
                workLayerQueryFilter = new QueryFilterClass();
                workLayerQueryFilter.WhereClause = GEOToolkitHelperTools.GeoprocessingHelpers.GpComonTool.NarrowWhereClause(layerQuery, toolQuery);

                int totalfeaturecount;
                // With a selection, the count and the later loop use the selected IDs only, and
                // the where clause built above is not applied to them.
                if (selection_used)
                {
                    totalfeaturecount = pFeatureSelection.SelectionSet.Count;
                }
                else
                {
                    // Counts with the same filter the cursor uses below, so the progress range
                    // matches the features the loop visits.
                    totalfeaturecount = inputClass.FeatureCount(workLayerQueryFilter);
                }

                // A null trackcancel gives a null progressor here, and every use below checks for
                // that.
                IStepProgressor pStepPro = (IStepProgressor)trackcancel;    // интерфейс индикатора прогресса
                if (pStepPro != null)
                {
                    pStepPro.MinRange = 0;
                    pStepPro.MaxRange = totalfeaturecount;
                    pStepPro.StepValue = 1;
                    pStepPro.Message = "Progress";
                    pStepPro.Position = 0;
                }

                message.AddMessage(string.Format ("\t... {0} records for calculation", totalfeaturecount));
                
                
                // второй параметр - табличный вид источника связанных записей
                inputLayerValue = ((IGPUtilities)GpUtilities).UnpackGPValue(enumer.NextParameter);
                ((IGPUtilities)GpUtilities).DecodeTableView(inputLayerValue, out joinTable, out pQueryFilter);
                if (joinTable == null)
                {
                    message.AddError(2, "Cannot find Source Table...");
                    return;
                }

                pFieldName = ((IField)enumer.NextParameter.Value).Name;
                // Index into joinTable, passed to GetRelData as the column that is matched against
                // the feature's join value.
                JoinFieldJoinLayerI = joinTable.FindField(pFieldName);
                if (JoinFieldJoinLayerI < 0)
                {
                    message.AddError(2, "Cannot find Join field in Source Table ...");
                    return;
                }
                
                pFieldName = ((IField)enumer.NextParameter.Value).Name;
                ResultFieldJoinLayerI = joinTable.FindField(pFieldName);
                if (ResultFieldJoinLayerI < 0)
                {
                    message.AddError(2, "Cannot find Source field in Source Layer ...");
                    return;
                }

                
                // чекбокс второго поля
                using_second_field = ((IGPBoolean)enumer.NextParameter.Value).Value;

                // When the box is unchecked, parameters 8 and 9 are never read, so whatever they
                // hold is ignored.
                if (using_second_field)
                {
                    pFieldName = ((IField)enumer.NextParameter.Value).Name;
                    ResultFieldCalcLayerI2 = inputClass.FindField(pFieldName);
                    if (ResultFieldCalcLayerI2 < 0)
                    {
                        message.AddError(2, "Cannot find Calculate field #2 in Calculate Layer ...");
                        return;
                    }

                    pFieldName = ((IField)enumer.NextParameter.Value).Name;
                    ResultFieldJoinLayerI2 = joinTable.FindField(pFieldName);
                    if (ResultFieldJoinLayerI2 < 0)
                    {
                        message.AddError(2, "Cannot find Source field #2 in Source Table ...");
                        return;
                    }
                    
                }

                
                if (pStepPro != null)
                {
                    pStepPro.Show();
                }
                           

                // edit_info is assigned before GpEditStartEditing, so if that call throws, the
                // catch block still tries to stop editing.
                edit_info = new GEOToolkitHelperTools.GeoprocessingHelpers.GpEditInfo();
                edit_info.Message = message;
                edit_info.RecStep = 500;
                // The step is given as 500 and then passed through CalcRecStep with the total
                // feature count; the restart and stop helpers receive it through edit_info.
                edit_info.CalcRecStep(totalfeaturecount);
                GEOToolkitHelperTools.GeoprocessingHelpers.GpSupportTools.GpEditStartEditing(ref ipWorkspaceEdit, ref inputClass, ref edit_info);


                // подстройка на выборку
                if (selection_used)
                {
                    // IDs are read one at a time and each feature is fetched by object ID. Next
                    // returns -1 when the set is exhausted.
                    pEnumIDs = pSelectionSet.IDs;
                    oid = pEnumIDs.Next();
                    if (oid != -1)
                    {
                        pFeature = inputClass.GetFeature(oid);
                    }
                    else
                    {
                        pFeature = null;
                    }
                }
                else
                {
                    // Non-recycling cursor, so each NextFeature returns its own object that can be
                    // stored and released apart from the cursor.
                    pCursor = inputClass.Search(workLayerQueryFilter, false);
                    pFeature = pCursor.NextFeature();
                }
                
          
                // перебор всех записей выборки
                while (pFeature != null)     // запись из выборки
                {
                    //  кооректное прерывание
                    if (trackcancel != null)
                    {
                        // Cancel ends the loop but not the method: the edit session is still
                        // stopped below, and the cancel warning is added after the loop.
                        if (!trackcancel.Continue())
                        {
                            break;
                        }
                    }
             
                    //  отсутствующие геометрии
                    if (pFeature.Shape != null)
                    {
                        // Features with a null or empty shape get no lookup and no write, yet
                        // still advance the cursor and the progress bar.
                        if (!(pFeature.Shape.IsEmpty))
                        {

                            // Reset on every feature so a row from the previous feature is never
                            // reused.
                            pRow = null;
                            lookup_failed = false;
                            // Only the lookup is guarded, so one bad join value doesn't end the
                            // run; errors from Updatefield or Store still reach the outer catch.
                            try
                            {
                                // вызов функции получения связанных атрибутов
                                pRow = GEOToolkitHelperTools.GeoprocessingHelpers.GpComonTool.GetRelData(joinTable, JoinFieldJoinLayerI, pFeature.get_Value(JoinFieldCalcLayerI), message);
                            }
                            catch (Exception ex)
                            {
                                // A lookup failure on one feature only adds a warning; the feature
                                // skips the no-match branch, so its fields are left as they are.
                                message.AddWarning(string.Format("Problem vith record {0} processing: \r\n{1}", pFeature.OID, ex));
                                lookup_failed = true;
                            }
                            
                            
                            // Three outcomes follow: a row is found (compare and copy), no row and
                            // no error (clear the targets), or a failed lookup (leave the feature
                            // unchanged).
                            if (pRow != null)
                            {
                                // Two-field mode writes both pairs whenever either pair differs.
                                // Example: the feature holds 'A' and null, and the source row
                                // holds 'A' and 'X'. Pair 2 differs in nullness, so both fields
                                // are copied and the feature is stored once. If the row held 'A'
                                // and null, nothing would differ and nothing would be written.
                                if (using_second_field)
                                {
                                    // запись в исходном доступна и связана         
                                    // The feature is skipped only if all four values are null.
                                    if ((!Convert.IsDBNull(pFeature.get_Value(ResultFieldCalcLayerI))) | (!Convert.IsDBNull(pRow.get_Value(ResultFieldJoinLayerI))) | (!Convert.IsDBNull(pFeature.get_Value(ResultFieldCalcLayerI2))) | (!Convert.IsDBNull(pRow.get_Value(ResultFieldJoinLayerI2))))  // если нет аттрибутов для записи, то не трогаем
                                    {
                                            // A null on one side of a pair means the two sides differ,
                                            // so both fields are copied without a text comparison; a
                                            // pair null on both sides compares as equal text.
                                            if ((Convert.IsDBNull(pRow.get_Value(ResultFieldJoinLayerI2)) != Convert.IsDBNull(pFeature.get_Value(ResultFieldCalcLayerI2))) | (Convert.IsDBNull(pRow.get_Value(ResultFieldJoinLayerI)) != Convert.IsDBNull(pFeature.get_Value(ResultFieldCalcLayerI))))
                                            {
                                                // Both pairs are copied even if only one differs,
                                                // and a single Store writes the feature, which the
                                                // counter counts once.
                                                GEOToolkitHelperTools.GeoprocessingHelpers.GpComonTool.Updatefield (ref pRow, ref pFeature, ResultFieldJoinLayerI, ResultFieldCalcLayerI, ref message);
                                                GEOToolkitHelperTools.GeoprocessingHelpers.GpComonTool.Updatefield (ref pRow, ref pFeature, ResultFieldJoinLayerI2, ResultFieldCalcLayerI2, ref message);

                                                pFeature.Store();
                                                rec_counter++;
                                            }
                                            else if ((pFeature.get_Value(ResultFieldCalcLayerI).ToString() != pRow.get_Value(ResultFieldJoinLayerI).ToString()) | (pFeature.get_Value(ResultFieldCalcLayerI2).ToString() != pRow.get_Value(ResultFieldJoinLayerI2).ToString()))
                                            {

                                                // The text comparison catches values that differ in
                                                // content, such as 12 against 13. Values whose
                                                // ToString forms match, such as an integer 5 and a
                                                // double 5 that formats as '5', count as equal and
                                                // are not rewritten.
                                                GEOToolkitHelperTools.GeoprocessingHelpers.GpComonTool.Updatefield (ref pRow, ref pFeature, ResultFieldJoinLayerI, ResultFieldCalcLayerI, ref message);
                                                GEOToolkitHelperTools.GeoprocessingHelpers.GpComonTool.Updatefield (ref pRow, ref pFeature, ResultFieldJoinLayerI2, ResultFieldCalcLayerI2, ref message);

                                                pFeature.Store();
                                                rec_counter++;
                                            }
                                    }
                                 }  // using_second_field
                                else
                                {

                                    // если нет аттрибутов для записи, то не трогаем
                                    if ((!Convert.IsDBNull(pFeature.get_Value(ResultFieldCalcLayerI))) | (!Convert.IsDBNull(pRow.get_Value(ResultFieldJoinLayerI))))
                                    {
                                        ///// нет значений в одном из источников
                                        if ((Convert.IsDBNull(pFeature.get_Value(ResultFieldCalcLayerI))) | (Convert.IsDBNull(pRow.get_Value(ResultFieldJoinLayerI)))) 
                                        {
                                            // Exactly one side is null here, because the outer
                                            // check excludes both being null. The value is copied
                                            // without a text comparison; for example, a null
                                            // target with a source of 7 is filled.
                                            GEOToolkitHelperTools.GeoprocessingHelpers.GpComonTool.Updatefield (ref pRow, ref pFeature, ResultFieldJoinLayerI, ResultFieldCalcLayerI, ref message);
                                            pFeature.Store();
                                            rec_counter++;
                                        }
                                        else if (pFeature.get_Value(ResultFieldCalcLayerI).ToString() != pRow.get_Value(ResultFieldJoinLayerI).ToString())
                                        {
                                            // Both sides are non-null here, and a write happens
                                            // only when their text forms differ, for example a
                                            // feature value of '10' against a source value of
                                            // '12'.
                                            GEOToolkitHelperTools.GeoprocessingHelpers.GpComonTool.Updatefield (ref pRow, ref pFeature, ResultFieldJoinLayerI, ResultFieldCalcLayerI, ref message);
                                            pFeature.Store();
                                            rec_counter++;
                                        }
                                    }
                                }
                            }
                            else if (!lookup_failed)
                            // если в таблице нет значения - далее действия для обеих ветвей одни и те же
                            {
                                // No matching row: target fields that hold a value are reset to
                                // DBNull. A feature whose targets are already null is neither
                                // stored nor counted.
                                if (using_second_field)  // второе поле включено
                                {
                                    if ((!Convert.IsDBNull(pFeature.get_Value(ResultFieldCalcLayerI))) | (!Convert.IsDBNull(pFeature.get_Value(ResultFieldCalcLayerI2))))
                                    {

                                        if (!Convert.IsDBNull(pFeature.get_Value(ResultFieldCalcLayerI)))
                                        {
                                            // Passes DBNull for the target field. Each field is
                                            // handled separately, so a field that is already null
                                            // is left untouched.
                                            GEOToolkitHelperTools.GeoprocessingHelpers.GpComonTool.Updatefield(ref pFeature, ResultFieldCalcLayerI, System.DBNull.Value, ref message);
                                        }

                                        if (!Convert.IsDBNull(pFeature.get_Value(ResultFieldCalcLayerI2)))
                                        {
                                          GEOToolkitHelperTools.GeoprocessingHelpers.GpComonTool.Updatefield(ref pFeature, ResultFieldCalcLayerI2, System.DBNull.Value, ref message);
                                        }

                                        // One Store covers both cleared fields.
                                        pFeature.Store();
                                        rec_counter++;
                                    }
                                }
                                else // одиночное поле
                                {

                                    // Single-field mode follows the same rule for its one target
                                    // field; a null target is left alone.
                                    if (!Convert.IsDBNull(pFeature.get_Value(ResultFieldCalcLayerI)))
                                    {
                                        GEOToolkitHelperTools.GeoprocessingHelpers.GpComonTool.Updatefield(ref pFeature, ResultFieldCalcLayerI, System.DBNull.Value, ref message);
                                        pFeature.Store();
                                        rec_counter++;
                                    }
 
                                }  // using_second_field ELSE

                            }  // if pRow доступен ELSE
                      }  // если у записи геометрия доступна и отлична от пустой - конец обработки записи 
                  }  // если у записи геометрия доступна

                    // Each feature is released once handled, skipped ones included, before the
                    // next one is fetched, so per-feature COM objects don't pile up until garbage
                    // collection.
                    if (pFeature != null)
                    {
                        ComReleaser.ReleaseCOMObject(pFeature);
                    }

                    // The advance uses the same source as the first fetch: the selection's ID
                    // enumerator or the cursor.
                    if (selection_used)
                    {
                        oid = pEnumIDs.Next();
                        if (oid != -1)
                        {
                            pFeature = inputClass.GetFeature(oid);
                        }
                        else
                        {
                            pFeature = null;
                        }
                    }
                    else
                    {
                        pFeature = pCursor.NextFeature();
                    }

                    // Called after every feature, skipped ones included, with the running stored
                    // count; the helper receives edit_info with the step set above.
                    GEOToolkitHelperTools.GeoprocessingHelpers.GpSupportTools.GpEditRestartEditing(ref ipWorkspaceEdit, ref edit_info, rec_counter);
                
                    // The row from GetRelData is released here, after the edit helper call, and
                    // nulled so the next iteration starts clean.
                    if (pRow != null)
                    {
                        ComReleaser.ReleaseCOMObject(pRow);
                        pRow = null;
                    }

                    // Steps once per feature visited, so the bar reaches the total set earlier
                    // even when features are skipped.
                    if (pStepPro != null)
                    {
                        pStepPro.Step();
                    }
                }

                // Continue is asked again to tell a cancel apart from a normal end of the loop.
                if ((trackcancel != null) && (!trackcancel.Continue()))
                {
                    message.AddWarning("Processing canceled...");
                }


                // Reached after a normal end or a cancel; rec_counter gives the helper the total
                // number of stored features.
                GEOToolkitHelperTools.GeoprocessingHelpers.GpSupportTools.GpEditStopEditing(ref ipWorkspaceEdit, ref edit_info, rec_counter);

                // Forces a full collection and waits for finalizers, so runtime wrappers for COM
                // objects not released explicitly in the loop are finalized before the method
                // returns.
                GC.Collect();
                GC.WaitForPendingFinalizers();


                if (pStepPro != null)
                {
                    pStepPro.Hide();
                }
                
                
                
            }
            catch (Exception ex)
            {
                // Any failure outside the per-feature lookup lands here and is reported as an
                // error with the full exception text.
                message.AddError(2, ex.ToString());
                
                // A non-null edit_info means editing was started or about to start, so the code
                // tries to close the session. A failure there only adds a warning, so the original
                // error remains the reported one.
                if (edit_info != null)
                {
                    message.AddWarning("Try to close edit session after error...");
                    try
                    {
                        GEOToolkitHelperTools.GeoprocessingHelpers.GpSupportTools.GpEditStopEditing(ref ipWorkspaceEdit, ref edit_info, rec_counter);
                    }
                    catch (Exception ex2)
                    {
                        message.AddWarning(string.Format("Edit session closing failed:\r\n{0}", ex2));
                    }
                }

            }

            // The cursor and the ID enumerator are released on both the normal path and the error
            // path; every early return happens before either is created.
            if (pCursor != null)
            {
                ComReleaser.ReleaseCOMObject(pCursor);
            }

            if (pEnumIDs != null)
            {
                ComReleaser.ReleaseCOMObject(pEnumIDs);
            }
            

        }
    }
}
