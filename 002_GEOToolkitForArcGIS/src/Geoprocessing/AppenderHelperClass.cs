/*
 * Copies features from an input layer into a target feature class named by a configuration
 * scenario, and works as a geoprocessing tool. ParameterInfo declares the input layer, a
 * configuration choice and a derived output. UpdateParameters fills the configuration choices from
 * the scenarios linked to the layer's browse name, and UpdateMessages raises an error while no
 * configuration is chosen. Execute opens the target class in the input's workspace and maps fields
 * from the scenario's field pairs. It can skip records whose identifier already exists in the
 * target, then creates and stores features inside an edit session that is restarted after each
 * record and stopped at the end or on error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geoprocessing;


using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Carto;

using Microsoft.Win32;

using GEOToolkitHelperTools;
using GEOToolkitHelperTools.OtherHelpers;
using GeoprocessingHelpers = GEOToolkitHelperTools.GeoprocessingHelpers;



namespace GEOToolkitForArcGIS.Geoprocessing
{
    /// <summary>
    /// Geoprocessing tool whose three parameters are read by position: index 0 is the layer and
    /// index 1 is the configuration, in both UpdateParameters and Execute.
    /// </summary>
    public class AppenderHelperClass : GpToolBase
    {

        /// <summary>
        /// Registers the tool as "AppenderHelper" and takes its function name from the shared
        /// factory under that same key.
        /// </summary>
        public AppenderHelperClass()
            : base("AppenderHelper", "Do preconfigured copy task", GlobalTools.GetGpFactory.GetFunctionName("AppenderHelper"))
        {

        }

        /// <summary>
        /// Builds a new parameter array on each read. The order of the array is the contract that
        /// the index lookups in the other methods depend on.
        /// </summary>
        public override IArray ParameterInfo
        {
            get
            {
                IArray result = new ArrayClass();

                IGPParameterEdit3 paramsetL = new GPParameterClass();

                paramsetL.DataType = new GPFeatureLayerTypeClass();
                paramsetL.Value = new GPFeatureLayerClass();
                paramsetL.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramsetL.DisplayName = "Calculate Layer";
                paramsetL.Name = "WorkLayer";
                paramsetL.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;

                result.Add(paramsetL);

                paramsetL = new GPParameterClass();

                // The placeholder "Not selected" starts disabled, and UpdateMessages compares
                // against this exact text to block execution until a scenario is filled in.
                IGPString emptyValL = new GPStringClass();
                emptyValL.Value = "Not selected";
                paramsetL.DataType = new GPStringTypeClass();
                paramsetL.Enabled = false;
                paramsetL.Value = emptyValL;
                paramsetL.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                paramsetL.DisplayName = "Configuration";
                paramsetL.Name = "Configuration";
                paramsetL.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;


                result.Add(paramsetL);






                // The output is derived, so the user never enters it. Its schema clones the
                // dependency, and it depends on "WorkLayer", so it follows the chosen input layer.
                IGPParameterEdit3 outResult = new GPParameterClass();
                outResult.DataType = new GPFeatureLayerTypeClass();
                outResult.Value = new DEFeatureClassClass();
                IGPFeatureSchema fSchema = new GPFeatureSchemaClass();
                IGPSchema autoSchema = fSchema as IGPSchema;
                autoSchema.CloneDependency = true;
                outResult.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                outResult.DisplayName = "Output FeatureClass";
                outResult.Name = "OutFeatureclass";
                outResult.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                outResult.Schema = autoSchema;
                outResult.AddDependency("WorkLayer");


                result.Add(outResult);
                

                return result;
            }
        }

        /// <summary>
        /// Reloads the configuration choices when the layer changes, and resets the configuration
        /// to the disabled placeholder when no scenarios are loaded.
        /// </summary>
        public override void UpdateParameters(IArray paramvalues, IGPEnvironmentManager envMgr)
        {
            List<GEOToolkitForArcGIS.ConfigAndTemplates.SupportClasses.ConfAppenderHelperScenario> scenarios = null;
            IGPParameter paramL = (IGPParameter)paramvalues.get_Element(0);
            // Scenarios are reloaded only when the layer has changed since the last validation; a
            // layer validated already returns early and keeps the chosen configuration. If the layer
            // is unaltered, scenarios stays null and the else branch resets the configuration.
            if (paramL != null && paramL.Altered)
            {
                // A layer that was already validated keeps its current configuration; without this
                // return, every validation pass would reset the user's choice to the first
                // scenario.
                if (paramL.HasBeenValidated) return;
                IFeatureClass refFClass;
                IQueryFilter refFilter;
                GpUtilities.DecodeFeatureLayer(paramL.Value, out refFClass, out refFilter);
                // The dataset's browse name is the key used to look up scenarios, so scenarios are
                // matched by the table name, not by the layer's display name.
                string LayerBrowseName = ((IDataset)refFClass).BrowseName;
                scenarios = GpToolsUtil.AppenderHelperConfig.ScenarioListByLayer(LayerBrowseName);
                
            }

            IGPParameterEdit3 confParm = (IGPParameterEdit3)paramvalues.get_Element(1);
            // Builds a coded-value domain of scenario name to alias. For example, scenarios A and
            // B give the domain {A, B}, and the value defaults to A.
            if (scenarios != null && scenarios.Count > 0)
            {
                confParm.Enabled = true;
                IGPCodedValueDomain gpDomain = new GPCodedValueDomainClass();
                IGPString newvalue = new GPStringClass();
                foreach (GEOToolkitForArcGIS.ConfigAndTemplates.SupportClasses.ConfAppenderHelperScenario scenario in scenarios)
                {
                    gpDomain.AddStringCode(scenario.ScenarioName, scenario.ScenarioAlias);
                    // Only the first scenario whose name fills the empty value sets the default;
                    // once the value is non-empty, later names just join the domain.
                    if (newvalue.Value == string.Empty)
                    { 
                        newvalue.Value = scenario.ScenarioName;
                    }
                }
                confParm.Domain = (IGPDomain)gpDomain;
                confParm.Value = newvalue;
            }
            else
            { 
                // The configuration is disabled again, set back to the placeholder, and its domain
                // is cleared, so an old scenario list cannot stay selected after the layer
                // changes.
                if(confParm != null)
                {
                    confParm.Enabled = false;
                    IGPString newvalue = new GPStringClass();
                    newvalue.Value = "Not selected";
                    confParm.Value = newvalue;
                    confParm.Domain = null;
                }
            }
        }


        /// <summary>
        /// Reads message index 1, which matches the configuration parameter, and marks it as an
        /// error while the placeholder is still the value.
        /// </summary>
        public override void UpdateMessages(IArray paramvalues, IGPEnvironmentManager envMgr, IGPMessages messages)
        {
            IGPMessage message = (IGPMessage)messages.Messages.get_Element(1);

            IGPParameter paramC = (IGPParameter)paramvalues.get_Element(1);
            if (((IGPString)paramC.Value).Value == "Not selected")
            {
                message.Type = esriGPMessageType.esriGPMessageTypeError;
                message.Description = "No Configuration found for this Layer";
            }
        }


        /// <summary>
        /// Runs the copy. It validates inputs and the scenario before any editing, then walks the
        /// features, writes the accepted ones and closes the edit session. COM objects are released
        /// at the end.
        /// </summary>
        public override void Execute(IArray paramvalues, ITrackCancel trackcancel,
                IGPEnvironmentManager envMgr, IGPMessages message)
        {
            IGPValue inValue;
            IFeatureClass inFClass, rezFClass;
            IQueryFilter inFilter;
            IFeatureCursor refCursor = null;
            IFeature inFeature;
            IFeature rezFeature = null;
            IWorkspaceEdit workspaceEdit = null;
            bool SelectionUsing = false;
            IFeatureSelection inSelection = null;
            ISelectionSet inSelSet = null;
            GeoprocessingHelpers.GpEditInfo EditInfo = null;
            IEnumIDs enumIds = null;
            int calculated = 0;
            string queryString = string.Empty;


            try
            {

                // ParamEnum walks the parameters in declared order: EnumeratorCurrent is the
                // layer, and NextParameter later gives the configuration.
                GeoprocessingHelpers.ParamEnum parameters = new GeoprocessingHelpers.ParamEnum(paramvalues);
                inValue = GpUtilities.UnpackGPValue(parameters.EnumeratorCurrent);
                GpUtilities.DecodeFeatureLayer(inValue, out inFClass, out inFilter);
                // The null-conditional gives a null workspace when decoding finds no feature
                // class; that case is reported just below.
                workspaceEdit = (IWorkspaceEdit)((IDataset)inFClass)?.Workspace;


                // Only feature layers can carry a selection. A non-empty selection replaces the
                // layer's filter as the source of records.
                if (inValue.DataType.Name == "GPFeatureLayer")
                {
                    inSelection = (IFeatureSelection)GpUtilities.DecodeLayer(inValue);
                    inSelSet = inSelection.SelectionSet;
                    if (inSelSet != null && inSelSet.Count != 0)
                    {
                        SelectionUsing = true;
                        message.AddMessage("   ... Selection found in Layer. Selection will be used.");
                    }
                }

                if (inFClass == null)
                {
                    message.AddError(2, "Cannot find Calculate Layer...");
                    return;
                }


                int featureCount;

                // The count sets the progressor range and the record step for edits, and it is
                // checked against the scenario's record limit.
                if (SelectionUsing)
                {
                    featureCount = inSelection.SelectionSet.Count;
                }
                else
                {
                    featureCount = inFClass.FeatureCount(inFilter);
                }


                IStepProgressor pStepPro = (IStepProgressor)trackcancel;
                if (pStepPro != null)
                {
                    pStepPro.MinRange = 0;
                    pStepPro.MaxRange = featureCount;
                    pStepPro.StepValue = 1;
                    pStepPro.Message = "Progress";
                    pStepPro.Position = 0;
                }
                message.AddMessage(string.Format("\t... {0} records for calculation", featureCount));



                //load configuration
                string rezConfName = ((IGPString)parameters.NextParameter.Value).Value;

                // Looks up the scenario by the chosen name; a missing name ends the run before the
                // target class is opened.
                GEOToolkitForArcGIS.ConfigAndTemplates.SupportClasses.ConfAppenderHelperScenario selectedScenario = GpToolsUtil.AppenderHelperConfig.ScenarioByName(rezConfName);
                if (selectedScenario == null)
                {
                    message.AddError(2, "Cannot load configuration...");
                    return;
                }


                try
                {
                    // The target is opened from the input class's workspace, so the scenario's
                    // result layer has to live in that same workspace.
                    IFeatureWorkspace rezWorkspace = (IFeatureWorkspace)((IDataset)inFClass).Workspace;
                    rezFClass = rezWorkspace.OpenFeatureClass(selectedScenario.RezultLayerBrowseName);
                }
                catch (Exception e)
                {
                    message.AddError(2, string.Format("Cannot load Source layer {0} ... \r\n{1}", selectedScenario.RezultLayerBrowseName, e));
                    return;
                }


                // Field pairs are resolved against both classes. Pairs that do not resolve are
                // only warned about below, not rejected, and the copy goes on.
                GeoprocessingHelpers.FieldCopyer fieldCopyer = new GeoprocessingHelpers.FieldCopyer(ref inFClass, ref rezFClass);
                foreach (GEOToolkitForArcGIS.ConfigAndTemplates.SupportClasses.ConfFieldPairs fPair in selectedScenario.FieldPairs)
                {
                    fieldCopyer.AddOnePair(fPair.FromField, fPair.ToField);
                }

                // An index of -1 marks a field the source class lacks; the warning names the
                // scenario's source layer, not the input layer's own name.
                foreach (string strAttributeName in (from GeoprocessingHelpers.FieldHash fcopyer in fieldCopyer.Fields where fcopyer.SourceFieldIndex == -1 select fcopyer.SourceFieldName))
                {
                    message.AddWarning(string.Format("\t\t ... field {0} does not exist in calculate layer {1}",strAttributeName, selectedScenario.SourceLayerBrowseName));
                }

                foreach (string strAttributeName in (from GeoprocessingHelpers.FieldHash fcopyer in fieldCopyer.Fields where fcopyer.RezultFieldIndex == -1 select fcopyer.RezultFieldName))
                {
                    message.AddWarning(string.Format("\t\t ... field {0} does not exist in result layer {1}", strAttributeName, selectedScenario.RezultLayerBrowseName));
                }

                //check dublicates
                int inID = -1;
                // Both indices start at -1, so when duplicate checking is on, a missing identifier
                // field on either side stops the run below.
                int rezID = -1;
                bool DublicateCheck = selectedScenario.CheckDublicates;

                if (DublicateCheck)
                {
                    inID = inFClass.FindField(selectedScenario.DublicateFieldPairs.FromField);
                    rezID = rezFClass.FindField(selectedScenario.DublicateFieldPairs.ToField);
                }

                if (DublicateCheck && (inID == -1 | rezID == -1))
                {
                    message.AddError(2, "Dublicate identification fields not found");
                    return;
                }



                //make sure the progress bar is showing
                if (pStepPro != null)
                {
                    pStepPro.Show();
                }

                //prepare info about edits
                EditInfo = new GeoprocessingHelpers.GpEditInfo();
                EditInfo.Message = message;
                // Hands the record count to the edit helper, which uses it to pace the restarts of
                // the edit session inside the loop.
                EditInfo.CalcRecStep(featureCount);



                // A limit of -1 means no cap. With a limit of 100 and 150 records, the run stops
                // here, before the edit session starts.
                if (selectedScenario.MaxReccount != -1 && featureCount > selectedScenario.MaxReccount)
                {
                    message.AddError(2, string.Format("To many features selected. Select maximums of {0} feature!", selectedScenario.MaxReccount));
                    return;
                }


                //start edit session
                GeoprocessingHelpers.GpSupportTools.GpEditStartEditing(ref workspaceEdit, ref inFClass, ref EditInfo);

                // Primes the first feature. A selection enumerator returns -1 when it has no more
                // IDs, and that ends the loop.
                if (SelectionUsing)
                {
                    enumIds = inSelSet.IDs;
                    int nextOID = enumIds.Next();
                    if (nextOID != -1)
                    {
                        inFeature = inFClass.GetFeature(nextOID);
                    }
                    else
                    {
                        inFeature = null;
                    }
                }
                else
                {
                    refCursor = inFClass.Search(inFilter, false);
                    inFeature = refCursor.NextFeature();
                }

                // One reused filter holds each duplicate query, and its where clause is rewritten
                // for every record.
                IQueryFilter dubQFilter = new QueryFilterClass();
                if (DublicateCheck)
                {
                    string fieldStringPattern;
                    //modify string for identify dublicates according to field Type.
                    switch (rezFClass.Fields.get_Field(rezID).Type)
                    {
                        // These field types cannot be compared in a simple where clause. The edit
                        // session is closed with zero writes and the cursor and enumerator are
                        // released before returning, because this return skips the cleanup at the
                        // end.
                        case esriFieldType.esriFieldTypeBlob:
                        case esriFieldType.esriFieldTypeDate:
                        case esriFieldType.esriFieldTypeRaster:
                        case esriFieldType.esriFieldTypeXML:
                        //unsupported type for dublicate field
                            message.AddError(2, "Unsuported dublicate field type");
                            GeoprocessingHelpers.GpSupportTools.GpEditStopEditing(ref workspaceEdit, ref EditInfo, calculated);
                            ComReleaser.ReleaseCOMObject(refCursor);
                            ComReleaser.ReleaseCOMObject(enumIds);
                            return;

                        // Text-like identifiers need quoted literals; numeric types are compared
                        // without quotes.
                        case esriFieldType.esriFieldTypeString:
                        case esriFieldType.esriFieldTypeGUID:
                        case esriFieldType.esriFieldTypeGlobalID:
                            fieldStringPattern = "'";
                            break;

                        default:
                            fieldStringPattern = string.Empty;
                            break;

                    }



                    // Builds a template in which "xxxxx" is replaced per record. For example,
                    // target field CODE of type string gives CODE='xxxxx', and a numeric CODE
                    // gives CODE=xxxxx.
                    queryString = string.Format("{0}={1}xxxxx{1}", selectedScenario.DublicateFieldPairs.ToField, fieldStringPattern);

                }



                // Each pass decides whether to copy the current feature, releases it, fetches the
                // next one and lets the edit helper restart the session.
                while (inFeature != null)
                {
                    //stop the job when trackcancel is stopped.
                    if (trackcancel != null)
                    {
                        // Cancelling leaves the loop, but the edits so far are still closed out
                        // below; the cancel state is checked again after the loop to warn about
                        // it.
                        if (!trackcancel.Continue())
                        {
                            break;
                        }
                    }


                    {
                        bool fine2copy = false;
                        if (DublicateCheck)
                        {
                            if (!Convert.IsDBNull(inFeature.get_Value(inID)))
                            {
                                // Single quotes in the value are doubled so they stay inside the
                                // literal. For example, the value AB'C gives CODE='AB''C'.
                                dubQFilter.WhereClause = queryString.Replace("xxxxx", inFeature.get_Value(inID).ToString().Replace("'", "''"));
                                // The record is copied only if no target feature already matches
                                // the identifier; one or more matches skip it with a warning.
                                if (rezFClass.FeatureCount(dubQFilter) < 1)
                                {
                                    fine2copy = true;
                                }
                                else
                                {
                                    message.AddWarning(string.Format("\t target features already have feature with id {0}", inFeature.get_Value(inID).ToString()));
                                    fine2copy = false;
                                }
                            }
                            else
                            {
                                // A null identifier cannot be matched, so the feature is skipped
                                // rather than copied without a check.
                                message.AddWarning(string.Format("\t Source feature {0} has null in dublicate ID field and will not be procesed.", inFeature.OID));
                                fine2copy = false;
                            }
                        }
                        else
                        {
                            fine2copy = true;
                        }

                        if (fine2copy)
                        {
                            // The new feature gets a copy of the source geometry, then the mapped
                            // attributes. It is stored only if the field copy succeeds; otherwise
                            // the created feature is deleted, so no partial row is kept.
                            rezFeature = rezFClass.CreateFeature();
                            rezFeature.Shape = inFeature.ShapeCopy;

                            IRow tRow = rezFeature;
                            FunctionRezultInfo frez = fieldCopyer.CopyFields(inFeature, ref tRow, ref message);
                            if (frez.Sucess)
                            {
                                rezFeature.Store();
                                calculated++;
                            }
                            else
                            {
                                rezFeature.Delete();
                            }

                        }
                    }

                    // Releases each source feature as soon as it has been handled, so COM
                    // references do not pile up across a long run.
                    if (inFeature != null)
                    {
                        ComReleaser.ReleaseCOMObject(inFeature);
                    }

                    // Moves to the next record in the same way as the priming step, by selection
                    // ID or by cursor.
                    if (SelectionUsing)
                    {
                        int nextOID = enumIds.Next();
                        if (nextOID != -1)
                        {
                            inFeature = inFClass.GetFeature(nextOID);
                        }
                        else
                        {
                            inFeature = null;
                        }
                    }
                    else
                    {
                        inFeature = refCursor.NextFeature();
                    }
                    //restart edit session
                    GeoprocessingHelpers.GpSupportTools.GpEditRestartEditing(ref workspaceEdit, ref EditInfo, calculated);


                    if (rezFeature != null)
                    {
                        ComReleaser.ReleaseCOMObject(rezFeature);
                    }
                }

                
                // Checked again after the loop, so a cancel that ended the loop is reported as a
                // warning, not as an error.
                if (trackcancel != null)
                {
                    if (!trackcancel.Continue())
                    {
                        message.AddWarning("Processing canceled...");
                    }
                }
                


                //close edit
                GeoprocessingHelpers.GpSupportTools.GpEditStopEditing(ref workspaceEdit, ref EditInfo, calculated);

                // Forces collection and finalizers so that COM objects still held by the runtime
                // are freed once editing ends.
                GC.Collect();
                GC.WaitForPendingFinalizers();
                
                //hide progressor
                if (pStepPro != null)
                {
                    pStepPro.Hide();
                }


                
            }
            catch (Exception e)
            {

                // Any failure is reported in full. If editing may have started, closing the
                // session is tried once more, and a failure there is only warned about.
                message.AddError(2, e.ToString());

                if (EditInfo != null)
                {
                    message.AddWarning("Try to close edit session after error...");
                    try
                    {
                        GeoprocessingHelpers.GpSupportTools.GpEditStopEditing(ref workspaceEdit, ref EditInfo, calculated);
                    }
                    catch(Exception ee)
                    {
                        message.AddWarning(string.Format("Edit session closing failed:\r\n{0}", ee));
                    }



                }
            }


            // Returns made before the cursor or enumerator exists skip this step; the
            // unsupported-type branch releases both itself before it returns.
            if (refCursor != null)
            {
                ComReleaser.ReleaseCOMObject(refCursor);
            }

            if (enumIds != null)
            {
                ComReleaser.ReleaseCOMObject(enumIds);
            }
            

            
        }




    }

}
