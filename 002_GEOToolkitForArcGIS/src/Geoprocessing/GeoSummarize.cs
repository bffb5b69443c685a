/*
 * For each feature of a Calculate Layer, sums a numeric field over the Source Layer features whose
 * ids GeometryTools.FindAllIntersectIds returns, and writes that total into a numeric field of the
 * same feature. ParameterInfo declares seven parameters, and Execute reads the first six back in
 * that same order. Execute walks either the layer's current selection or a filtered cursor, and
 * stores each result inside an edit session run by GpSupportTools. It reports progress, warnings
 * and cancellation through the track-cancel and message objects the framework passes in.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using GEOToolkitHelperTools;
using GEOToolkitHelperTools.GeoprocessingHelpers;
using GEOToolkitHelperTools.GeometryHelpers;
using GEOToolkitHelperTools.OtherHelpers;

namespace GEOToolkitForArcGIS.Geoprocessing {
  public class GeoSummarize : GpToolBase {

    /// <summary>
    /// "GeoSummarize" is both the function name looked up in the factory and, in GpToolBase, the
    /// base name of the metadata XML file.
    /// </summary>
    public GeoSummarize() : base("GeoSummarize", "Spatially summarize attribute", (IName)GlobalTools.GetGpFactory.GetFunctionName("GeoSummarize")) { }


    #region parameterInfo
    /// <summary>
    /// Input Layer info
    /// </summary>
    /// <returns></returns>
    public IGPParameterEdit3 PropWorkLayerInfo() {
      // "WorkLayer" is the key that the field, query and output parameters name in AddDependency,
      // so renaming it means changing every one of those calls.
      IGPParameterEdit3 pWorkingParam = new GPParameterClass();
      pWorkingParam.DataType = new GPFeatureLayerTypeClass();
      pWorkingParam.Value = new GPFeatureLayerClass();
      pWorkingParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
      pWorkingParam.DisplayName = "Calculate Layer";
      pWorkingParam.Name = "WorkLayer";
      pWorkingParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
      return pWorkingParam;
    }
    /// <summary>
    /// Input field info
    /// </summary>
    /// <returns></returns>
    private IGPParameterEdit3 PropWorkFieldInfo() {
      // Execute writes the summed value into the field chosen here.
      IGPParameterEdit3 pWorkingParam = new GPParameterClass();
      pWorkingParam.DataType = new FieldTypeClass();
      pWorkingParam.Value = new FieldClass();
      pWorkingParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
      pWorkingParam.DisplayName = "Calculate Field";
      pWorkingParam.Name = "WorkLayerCalcField";
      // The domain limits the field picker to double, single, small-integer and integer fields.
      // The dependency below fills the picker from the chosen Calculate Layer.
      IGPFieldDomain pDom = new GPFieldDomainClass();
      pDom.AddType(esriFieldType.esriFieldTypeDouble);
      pDom.AddType(esriFieldType.esriFieldTypeSingle);
      pDom.AddType(esriFieldType.esriFieldTypeSmallInteger);
      pDom.AddType(esriFieldType.esriFieldTypeInteger);
      pWorkingParam.Domain = (IGPDomain)pDom;
      pWorkingParam.AddDependency("WorkLayer");
      pWorkingParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
      return pWorkingParam;
    }

    private IGPParameterEdit3 PropWorkLayerQueryInfo() {
      // Optional SQL expression tied to the Calculate Layer. Execute merges it with that layer's
      // own definition query.
      IGPParameterEdit3 pWorkingParam = new GPParameterClass();
      pWorkingParam.DataType = new GPSQLExpressionTypeClass();
      pWorkingParam.Value = new GPSQLExpressionClass();
      pWorkingParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
      pWorkingParam.DisplayName = "Query for Calculate Layer";
      pWorkingParam.Name = "WorkLayerQuery";
      pWorkingParam.AddDependency("WorkLayer");
      pWorkingParam.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
      return pWorkingParam;
    }

    private IGPParameterEdit3 PropSourceLayerInfo() {
      // Required and without dependencies. Execute passes this layer's own where clause on to
      // FindAllIntersectIds, so a definition query on it limits which source features are counted.
      IGPParameterEdit3 pWorkingParam = new GPParameterClass();
      pWorkingParam.DataType = new GPFeatureLayerTypeClass();
      pWorkingParam.Value = new GPFeatureLayerClass();
      pWorkingParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
      pWorkingParam.DisplayName = "Source Layer";
      pWorkingParam.Name = "SourceLayer";
      pWorkingParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
      return pWorkingParam;
    }
    /// <summary>
    /// Input field info
    /// </summary>
    /// <returns></returns>
    private IGPParameterEdit3 PropSourceFieldInfo() {
      IGPParameterEdit3 pWorkingParam = new GPParameterClass();
      pWorkingParam.DataType = new FieldTypeClass();
      pWorkingParam.Value = new FieldClass();
      pWorkingParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
      pWorkingParam.DisplayName = "Source Field";
      pWorkingParam.Name = "SourceLayerCalcField";
      // Same four numeric types as Calculate Field; the values of this field are what gets summed.
      IGPFieldDomain pDom = new GPFieldDomainClass();
      pDom.AddType(esriFieldType.esriFieldTypeDouble);
      pDom.AddType(esriFieldType.esriFieldTypeSingle);
      pDom.AddType(esriFieldType.esriFieldTypeSmallInteger);
      pDom.AddType(esriFieldType.esriFieldTypeInteger);
      pWorkingParam.Domain = (IGPDomain)pDom;
      pWorkingParam.AddDependency("SourceLayer");
      pWorkingParam.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
      return pWorkingParam;
    }

    /// <summary>
    /// Min percentage info
    /// </summary>
    /// <returns></returns>
    private IGPParameterEdit3 PropMinPrecInfo() {
      IGPParameterEdit3 pWorkingParam = new GPParameterClass();
      // Defaults to 0. Execute passes it unchanged to FindAllIntersectIds as the minimum
      // percentage.
      IGPDouble pWorkingValue = new GPDoubleClass();
      pWorkingValue.Value = 0;
      pWorkingParam.DataType = new GPDoubleTypeClass();
      pWorkingParam.Value = (IGPValue)pWorkingValue;
      pWorkingParam.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
      pWorkingParam.DisplayName = "Min coverage %";
      pWorkingParam.Name = "MinPerc";      
      pWorkingParam.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
      return pWorkingParam;
    }

    private IGPParameterEdit3 PropOutputInfo() {
      IGPParameterEdit3 pWorkingParam = new GPParameterClass();
      pWorkingParam.DataType = new GPFeatureLayerTypeClass();
      // The output is Derived, with CloneDependency and a dependency on WorkLayer, so it stands
      // for the updated Calculate Layer rather than a new dataset the user names.
      pWorkingParam.Value = new DEFeatureClassClass();
      IGPFeatureSchema pInputSchema = new GPFeatureSchemaClass();
      IGPSchema pBase = (IGPSchema)pInputSchema;
      pBase.CloneDependency = true;
      pWorkingParam.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
      pWorkingParam.DisplayName = "Output FeatureClass";
      pWorkingParam.Name = "OutFeatureclass";
      pWorkingParam.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
      pWorkingParam.Schema = pBase;
      pWorkingParam.AddDependency("WorkLayer");
      return pWorkingParam;
    }
    #endregion
    #region Overridden Class Methods
    /// <summary>
    /// Here we define Parameter of tool
    /// </summary>
    public override IArray ParameterInfo {
      get {
        // Execute reads values positionally in this order (layer, field, query, source layer,
        // source field, MinPerc), so reordering or inserting entries shifts every value it reads.
        IArray pArray = new ArrayClass();
        pArray.Add(PropWorkLayerInfo());
        pArray.Add(PropWorkFieldInfo());
        pArray.Add(PropWorkLayerQueryInfo());
        pArray.Add(PropSourceLayerInfo());
        pArray.Add(PropSourceFieldInfo());
        pArray.Add(PropMinPrecInfo());
        pArray.Add(PropOutputInfo());
        return pArray;
      }
    }
    /// <summary>
    /// Run Tool
    /// </summary>
    /// <param name="paramvalues"></param>
    /// <param name="trackcancel"></param>
    /// <param name="envMgr"></param>
    /// <param name="message"></param>
    public override void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message) {
      IGPValue gpLayerValue;
      IFeatureClass geoFinded;
      int geoFeedId;
      IFeatureCursor geoFindedCursor = null;
      IQueryFilter geoFindedFilter;
      string FieldName;

      IFeature geoFindedFeature;
      IWorkspaceEdit workspace = null;
      GpEditInfo editInfo = null;
      // Running count of features actually stored. It is handed to the edit helpers after each
      // feature and when editing stops.
      int decCount = 0;

      int[] intersectIds;
      double r_value;
      int sourceCalcId;
      double minPerc;
      IFeatureClass SourceFC;
      IQueryFilter SourceFilter;

      FunctionRezultInfo rezult = null;
      IFeatureSelection pFSelection = null;
      ISelectionSet pSelectionSet = null;
      IEnumIDs pEnumIDs = null;

      // When true, the loop walks selected object ids and the query filter is not used.
      bool hasSelection = false;

      try {
        ////Input Layer
        ParamEnum gpParam = new ParamEnum(paramvalues);
        // The first value is read through EnumeratorCurrent; each later one is read through
        // NextParameter.
        gpLayerValue = GpUtilities.UnpackGPValue(gpParam.EnumeratorCurrent);
        // geoFindedFilter receives the layer's own filter, which may be null; hence the
        // null-conditional when its WhereClause is read below.
        GpUtilities.DecodeFeatureLayer(gpLayerValue, out geoFinded, out geoFindedFilter);
        if (geoFinded == null) {
          message.AddError(2, "Cannot find Calculate Layer...");
          return;
        }
        // The edit session is opened on the Calculate Layer's workspace, because that is where
        // results are stored.
        workspace = (IWorkspaceEdit)((IDataset)geoFinded).Workspace;
        // Only a layer value can carry a selection; a value of any other data type always takes
        // the cursor path.
        if (gpLayerValue.DataType.Name == "GPFeatureLayer") {
          pFSelection = (IFeatureSelection)GpUtilities.DecodeLayer(gpLayerValue);
          pSelectionSet = pFSelection.SelectionSet;
          if ((pSelectionSet != null) && (pSelectionSet.Count != 0)) {
            hasSelection = true;
            message.AddMessage("   ... Selection found in Layer. Selection will be used.");
          }
        }
        ////Find Field Input
        FieldName = ((IField)gpParam.NextParameter.Value).Name;
        geoFeedId = geoFinded.FindField(FieldName);
        if (geoFeedId < 0) {
          message.AddError(2, "Cannot find Calculate field in Calculate Layer...");
        }
        ////Query filter Input
        // The query parameter narrows the layer's own definition query; it does not replace it.
        string layerQuery = geoFindedFilter?.WhereClause, toolQuery = gpParam.NextParameter.Value.GetAsText();
        // The decoded filter is replaced, so only the merged clause reaches FeatureCount and
        // Search.
        geoFindedFilter = new QueryFilterClass();
        geoFindedFilter.WhereClause = GpComonTool.NarrowWhereClause(layerQuery, toolQuery);
        int totalFeats;
        if (hasSelection) {
          totalFeats = pFSelection.SelectionSet.Count;
        }
        else {
          totalFeats = geoFinded.FeatureCount(geoFindedFilter);
        }

        // MaxRange is one more than the feature count. For example, 250 features give a range of
        // 0–251 with one Step per processed feature.
        IStepProgressor pProgressor = (IStepProgressor)trackcancel;
        if (pProgressor != null) {
          pProgressor.MinRange = 0;
          pProgressor.MaxRange = totalFeats + 1;
          pProgressor.StepValue = 1;
          pProgressor.Message = @"Progress";
          pProgressor.Position = 0;
        }
        message.AddMessage($"\t... {totalFeats} records for calculation");
        //////Source Layer
        gpLayerValue = GpUtilities.UnpackGPValue(gpParam.NextParameter);
        GpUtilities.DecodeFeatureLayer(gpLayerValue, out SourceFC, out SourceFilter);
        if (SourceFC == null) {
          message.AddError(2, "Cannot find Source Layer...");
          return;
        }
        //////Find Field Input
        FieldName = ((IField)gpParam.NextParameter.Value).Name;
        sourceCalcId = SourceFC.FindField(FieldName);
        if (sourceCalcId < 0) {
          message.AddError(2, "Cannot find Source field in Source Layer ...");
        }
        // MinPerc is the sixth value. The output parameter after it is never read here.
        minPerc = ((IGPDouble)gpParam.NextParameter.Value).Value;
        ////Start editing

        editInfo = new GpEditInfo() {
          Message = message,
          RecStep = 100
        };
        // The edit session must be open before any Store call in the loop. The same workspace and
        // editInfo are later passed to the restart and stop calls.
        GpSupportTools.GpEditStartEditing(ref workspace, ref SourceFC, ref editInfo);
        if (pProgressor != null) {
          pProgressor.Show();
        }
        editInfo.CalcRecStep(totalFeats);
        // The first feature is fetched before the loop and the next one at the end of each pass.
        // This means a feature that fails or is skipped still advances the walk.
        if (hasSelection) {
          pEnumIDs = pSelectionSet.IDs;
          int nextId = pEnumIDs.Next();
          if (nextId != -1) {
            geoFindedFeature = geoFinded.GetFeature(nextId);
            }
          else {
            geoFindedFeature = null;
          }
        }else {
          geoFindedCursor = geoFinded.Search(geoFindedFilter, false);
          geoFindedFeature = geoFindedCursor.NextFeature();
        }
        while (geoFindedFeature != null) {
          // Cancellation is checked before each feature, so a cancelled run leaves already stored
          // features as they are.
          if (trackcancel != null && !trackcancel.Continue()) {
            break;
          }
          // update values
          r_value = 0;
          // rezult is passed by ref and reused across iterations. A null value after the call is
          // treated the same as success.
          intersectIds = GeometryTools.FindAllIntersectIds(ref geoFindedFeature, ref SourceFC, minPerc, ref rezult, SourceFilter?.WhereClause, 1e16);
          if (rezult == null || rezult.Sucess) {
            if (intersectIds != null && intersectIds.Length != 0) {
              foreach (int intersectId in intersectIds) {
                // Null source values are skipped rather than counted as zero. For example, values
                // 3, null and 5 give r_value 8.
                if (!Convert.IsDBNull(SourceFC.GetFeature(intersectId).get_Value(sourceCalcId))) {
                  r_value = r_value + Convert.ToDouble(SourceFC.GetFeature(intersectId).get_Value(sourceCalcId));
                }
              }
              // UpdatefieldFunc takes an IRow by ref. The feature is stored and counted only when
              // that call returns true.
              IRow geoFeedFeature = geoFindedFeature;
              if (GpComonTool.UpdatefieldFunc(ref geoFeedFeature, geoFeedId, r_value, ref message)) {
                geoFindedFeature.Store();
                decCount++;
              }
            }
            else {
              // A feature with no matching source ids gets DBNull rather than 0.
              IRow geoFeedFeature = geoFindedFeature;
              if (GpComonTool.UpdatefieldFunc(ref geoFeedFeature, geoFeedId, DBNull.Value, ref message)) {
                geoFindedFeature.Store();
                decCount++;
              }
            }
          }
          else if (rezult != null && !rezult.Sucess) {
            // On a reported failure, the feature is left unwritten and decCount does not change.
            message.AddWarning("\t" + rezult.Message);
          }
          if (geoFindedFeature != null) {
            // The COM reference for the processed feature is released before the variable is
            // overwritten by the next fetch.
            ComReleaser.ReleaseCOMObject(geoFindedFeature);
          }
          if (hasSelection) {
            int nextId = pEnumIDs.Next();
            if (nextId != -1) {
              geoFindedFeature = geoFinded.GetFeature(nextId);
            } else {
              geoFindedFeature = null;
            }
          }
          else {
            geoFindedFeature = geoFindedCursor.NextFeature();
          }

          // set step
          GpSupportTools.GpEditRestartEditing(ref workspace, ref editInfo, decCount);
          if (pProgressor != null) {
            pProgressor.Step();
          }
        }
        // Continue is checked again only to tell a cancelled run from a completed one in the
        // messages.
        if (trackcancel != null && !trackcancel.Continue()) {
          message.AddWarning("Processing canceled...");
        }
        // The final count goes to the stop call. The forced collection and finalizer wait then let
        // released COM wrappers be finalized.
        GpSupportTools.GpEditStopEditing(ref workspace, ref editInfo, decCount);
        GC.Collect();
        GC.WaitForPendingFinalizers();
        if (pProgressor != null) {
          pProgressor.Hide();
        }
      }
      catch (Exception exc) {
        // The full exception text is reported as an error. If editing had begun, the session is
        // then closed, and a failure while closing is downgraded to a warning.
        message.AddError(2, exc.ToString());
        if (editInfo != null) {
          message.AddWarning("Try to close edit session after error...");
          try {
            GpSupportTools.GpEditStopEditing(ref workspace, ref editInfo, decCount);
          } catch (Exception exc1) {
            message.AddWarning($"Edit session closing failed:\r\n{exc1}");
          }
        }
      }
      // The cursor and id enumerator are released after both the success path and the error path.
      if (geoFindedCursor != null) {
        ComReleaser.ReleaseCOMObject(geoFindedCursor);
      }
      if (pEnumIDs != null) {
        ComReleaser.ReleaseCOMObject(pEnumIDs);
      }
    }
    #endregion
  }
}
