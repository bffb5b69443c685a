/*
 * Provides a geoprocessing tool that runs a configured area calculation over every feature, or
 * every selected feature, of an input layer inside an edit session. ParameterInfo declares three
 * parameters in a fixed order: the layer, the configuration and the derived output.
 * UpdateParameters and UpdateMessages read the first two by index, and Execute reads them in
 * sequence. While the dialog is open, UpdateParameters fills the configuration choices from the
 * scenarios found for the layer, and UpdateMessages flags the "Not selected" placeholder as an
 * error. Execute loads the chosen scenario, initialises the calculator with it, then feeds
 * features one at a time to the calculator while the edit session is restarted after each one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.esriSystem;
using System.Runtime.InteropServices;
using System.ComponentModel;
using GEOToolkitHelperTools.GeoprocessingHelpers;
using GEOToolkitHelperTools.OtherHelpers;
using ESRI.ArcGIS.Geometry;
using System.Collections;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Carto;
using GallaDex.Interfaces;

namespace GEOToolkitForArcGIS.Geoprocessing
{
    /// <summary>
    /// Tool class whose name "AreaCalculator" matches the key FunctionFactory uses to create it and
    /// to describe it.
    /// </summary>
    public class AreaCalculatorClass : GpToolBase
    {
        public AreaCalculatorClass ()
          : base("AreaCalculator", "Intersect area calculator", (IName)GlobalTools.GetGpFactory.GetFunctionName("AreaCalculator"))
        { }

        #region Overriden Class Methods

        /// <summary>
        /// Defines the tool parameters: the layer to calculate, the configuration
        /// and the derived output feature class.
        /// </summary>
        public override IArray ParameterInfo
        {
            // Builds a new array on each get, so every call returns fresh parameter objects whose
            // order (0 WorkLayer, 1 Configuration, 2 OutFeatureclass) the other methods depend on.
            get
            {
                IArray parameterArray = new ArrayClass();
                IGPParameterEdit3 parameter;

                // layer to be updated
                parameter = new GPParameterClass();
                // A feature layer type lets Execute later decode the value as a layer and use its
                // current selection.
                parameter.DataType = new GPFeatureLayerTypeClass();
                parameter.Value = new GPFeatureLayerClass();
                parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parameter.DisplayName = "Calculate Layer";
                parameter.Name = "WorkLayer";
                parameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameterArray.Add(parameter);

                // configuration
                parameter = new GPParameterClass();
                IGPString defValChar = new GPStringClass();
                // The placeholder "Not selected" is the value UpdateParameters restores and
                // UpdateMessages compares against, so the three strings must stay identical.
                defValChar .Value = "Not selected";
                parameter.DataType = new GPStringTypeClass();
                // Starts disabled because no layer is chosen yet; UpdateParameters enables it only
                // once scenarios exist for the layer.
                parameter.Enabled = false;
                parameter.Value = (IGPValue)defValChar;
                parameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                parameter.DisplayName = "Configuration";
                parameter.Name = "Configuration";
                parameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameterArray.Add(parameter);

                // output file
                IGPParameterEdit3 outputFeatures = new GPParameterClass();
                outputFeatures.DataType = new GPFeatureLayerTypeClass();
                outputFeatures.Value = new DEFeatureClassClass();
                IGPFeatureSchema outputSchema = new GPFeatureSchemaClass();
                IGPSchema schemaDependencies = (IGPSchema)outputSchema;
                // With CloneDependency set, the output schema is copied from the dependent
                // WorkLayer, so the derived output describes the same feature class the tool
                // edits.
                schemaDependencies.CloneDependency = true;
                outputFeatures.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                outputFeatures.DisplayName = "Output FeatureClass";
                outputFeatures.Name = "OutFeatureclass";
                // Derived, not required, so the user never enters it; it only reports the edited
                // layer as the tool's output.
                outputFeatures.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                outputFeatures.Schema = schemaDependencies;
                // Links the output to the WorkLayer parameter by name, so renaming that parameter
                // breaks the schema copy.
                outputFeatures.AddDependency("WorkLayer");
                parameterArray.Add(outputFeatures);

                return parameterArray;
            }
        }

        /// <summary>
        /// Is called when the dialog is refreshed.
        /// </summary>
        /// <param name="paramvalues"></param>
        /// <param name="envMgr"></param>
        public override void UpdateParameters(IArray paramvalues,
                                    IGPEnvironmentManager envMgr)
        {
            // This stays null unless the layer parameter changed since the last validation, so an
            // unaltered layer falls through to the disabled "Not selected" branch; a layer validated
            // already returns early and keeps the configuration the user chose.
            List<AreaCalculator.Entity.ConfAreaCalculatorScenario> scenarios = null;

            // update configuration field
            IGPParameter paramLayer = (IGPParameter)paramvalues.get_Element(0);
            if (paramLayer != null && paramLayer.Altered)
            {
                // Returning here also skips the else branch below, which would otherwise reset the
                // user's chosen configuration to the placeholder.
                if (paramLayer.HasBeenValidated) return;
                IFeatureClass featureClass;
                IQueryFilter filter;
                // The layer value is decoded into its feature class; the filter is not used here.
                GpUtilities.DecodeFeatureLayer(paramLayer.Value, out featureClass, out filter);
                // The dataset's browse name is the key for the scenario lookup, so scenarios are
                // matched by feature class name, not by layer name.
                string ftrName = ((IDataset)featureClass).BrowseName;

                scenarios = GpToolsUtil.AreaCalculatorConfig.ScenarioListByLayer(ftrName);
            }
            // Index 1 is the Configuration parameter from ParameterInfo.
            IGPParameterEdit3 paramConf = (IGPParameterEdit3)(IGPParameter)paramvalues.get_Element(1);
            if (scenarios != null && scenarios.Count > 0)
            {
                paramConf.Enabled = true;

                // A coded value domain turns the parameter into a drop-down whose codes are
                // scenario names and whose shown labels are their aliases.
                IGPCodedValueDomain domConf = new GPCodedValueDomainClass();
                IGPString defValChar = new GPStringClass();
                foreach (AreaCalculator.Entity.ConfAreaCalculatorScenario item in scenarios)
                {
                    domConf.AddStringCode(item.ScenarioName, item.ScenarioAlias);
                    // Only the first scenario's name becomes the default, because later items find
                    // the value already filled.
                    if (defValChar.Value == string.Empty)
                        defValChar.Value = item.ScenarioName;
                }
                paramConf.Domain = (IGPDomain)domConf;
                // Setting the value after the domain ensures the default is one of the domain's
                // codes.
                paramConf.Value = (IGPValue)defValChar;
            }
            else
            {
                if (paramConf != null)
                {
                    // No scenarios, or no fresh layer change, brings back the disabled placeholder
                    // and removes the old drop-down.
                    paramConf.Enabled = false;
                    IGPString defValChar = new GPStringClass();
                    defValChar.Value = "Not selected";
                    paramConf.Value = (IGPValue)defValChar;
                    paramConf.Domain = null;
                }
            }
        }

        /// <summary>
        /// This procedure is for updating messages.
        /// </summary>
        /// <remarks>
        /// This system procedure is designed for overriding and contains all business rules associated
        /// with object properties. Called for every value every time the tool is opened.
        ///
        /// Using this model, you can determine the validity of input values
        /// (values returned by the GetParameterInfo method) and pass additional messages
        /// to the user.
        /// </remarks>
        /// <param name="paramvalues">Parameter values specified by the user.</param>
        /// <param name="envMgr">Current geoprocessing environment settings.</param>
        /// <param name="message">Simple message array wrapper. You can add additional messages in this
        /// parameter, these will be appended to the internal system messages (generated
        /// by reconciling your parameter null requirements, etc.).</param>
        public override void UpdateMessages(IArray paramvalues,
                        IGPEnvironmentManager envMgr,
                        IGPMessages messages)
        {
            // Message element 1 belongs to the Configuration parameter, matching the parameter
            // index read on the next line.
            IGPMessage conf = (IGPMessage)messages.Messages.get_Element(1);
            IGPParameter paramConf = (IGPParameter)paramvalues.get_Element(1);
            // A layer with no scenarios leaves the placeholder in place, so this error shows
            // whenever no configuration could be offered.
            if (((IGPString)paramConf.Value).Value == "Not selected")
            {
                conf.Type = esriGPMessageType.esriGPMessageTypeError;
                conf.Description = "No Configuration found for this Layer";
            }
        }

        public override void Execute(IArray paramvalues, ITrackCancel trackcancel,
                        IGPEnvironmentManager envMgr, IGPMessages message)
        {
            IGPValue gpvalue;
            IWorkspaceEdit work = null;
            IFeatureClass featureClass;
            IQueryFilter filter;
            IFeatureSelection fSelection = null;
            ISelectionSet selectionSet = null;
            bool selection = false;
            GpEditInfo calcSteps = null;
            IEnumIDs enumIDs = null;
            IFeatureCursor featCur = null;
            // The calculator is created up front; it is given the layer and scenario only through
            // Init below.
            AreaCalculator.LinearObjectsAreaCalculator calculator = new AreaCalculator.LinearObjectsAreaCalculator();
            // Running total of updated records, passed to the edit helpers so they can act on
            // progress; it is also used on the error path.
            int updateCount = 0;
            try
            {
                ParamEnum ParamVal = new ParamEnum(paramvalues);
                // The first parameter is the layer; ParamEnum then yields the configuration as the
                // next parameter.
                gpvalue = this.GpUtilities.UnpackGPValue(ParamVal.EnumeratorCurrent);

                this.GpUtilities.DecodeFeatureLayer(gpvalue, out featureClass, out filter);
                // The workspace is cast to IWorkspaceEdit before the null check below; a null
                // feature class leaves it null, so that check reports the missing layer.
                work = (IWorkspaceEdit)((IDataset)featureClass)?.Workspace;

                // Only a feature layer carries a selection; other inputs fall through and are
                // processed through the filter.
                if (gpvalue.DataType.Name == "GPFeatureLayer")
                {
                    fSelection = (IFeatureSelection)GpUtilities.DecodeLayer(gpvalue);
                    selectionSet = fSelection.SelectionSet;
                    // An empty selection counts as none, so all features matching the filter are
                    // processed instead.
                    if (selectionSet != null && selectionSet.Count != 0)
                    {
                        selection = true;
                        message.AddMessage("   ... Selection found in Layer. Selection will be used.");
                    }
                }

                if (featureClass == null)
                {
                    message.AddError(2, "Cannot find Calculate Layer...");
                    return;
                }

                // The count drives the progress bar range; for example, 250 selected features out
                // of 1000 give MaxRange 250.
                int fcount;
                if (selection)
                    fcount = fSelection.SelectionSet.Count;
                else
                    fcount = featureClass.FeatureCount(filter);
                message.AddMessage(string.Format("\t... {0} records for calculation", fcount));

                // The configuration value is the scenario name chosen in the drop-down, the code
                // side of the domain.
                string confName = ((IGPString)ParamVal.NextParameter.Value).Value;
                var scenario = GpToolsUtil.AreaCalculatorConfig.ScenarioByName(confName);
                if (scenario == null)
                {
                    message.AddError(2, "Cannot load configuration...");
                    return;
                }

                // Once calcSteps is set, the catch block treats the edit session as possibly open
                // and tries to close it.
                calcSteps = new GpEditInfo();
                calcSteps.Message = message;
                calcSteps.CalcRecStep(fcount);
                // Passed by ref so the helper can replace the workspace, feature class and step
                // info it is given.
                GpSupportTools.GpEditStartEditing(ref work, ref featureClass, ref calcSteps);

                IFeature feat;
                if (selection)
                {
                    // With a selection, features are fetched one by one by object ID from the
                    // selection set; -1 from Next marks the end.
                    enumIDs = selectionSet.IDs;
                    int nextID = enumIDs.Next();
                    if (nextID == -1)
                        feat = null;
                    else
                        feat = featureClass.GetFeature(nextID);
                }
                else
                {
                    // A non-recycling cursor returns a separate feature object on each
                    // NextFeature, so each feature stays valid while the calculator edits it.
                    featCur = featureClass.Search(filter, false);
                    feat = featCur.NextFeature();
                }

                // The table passed to Init holds the layer under "layer", the scenario under
                // "configuration" and, only when the scenario asks for it, a debug database
                // creator under "debug".
                Hashtable initDataCont = new Hashtable();
                //
                // process layer from workspace
                initDataCont.Add("layer", featureClass);
                initDataCont.Add("configuration", scenario);

                // create debug database
                if (scenario.CreateDebugDb)
                {
                    var debugDb = new AreaCalculator.DA.DebugDataDbCreator (trackcancel, message, this.GpUtilities);
                    initDataCont.Add("debug", debugDb);
                }

                message.AddMessage("\nUsākam procesa inicializāciju\n-------------------------------------------");
                // Init runs before the progress bar is set up, but its result is checked only
                // after the bar is shown.
                var initRez = calculator.Init(initDataCont);
                message.AddMessage("\n-------------------------------------------\nBeidzam procesa inicializāciju\n");

                // setup step progressor
                IStepProgressor pStepProgessor = (IStepProgressor)trackcancel;
                // Range 0 to fcount with step 1 lets the bar cover one step per feature.
                if (pStepProgessor != null)
                {
                    pStepProgessor.MinRange = 0;
                    pStepProgessor.MaxRange = fcount;
                    pStepProgessor.StepValue = 1;
                    pStepProgessor.Message = "Progress";
                    pStepProgessor.Position = 0;
                }

                // Show the StepProgressor.
                if (pStepProgessor != null) pStepProgessor.Show();

                // A failed Init throws into the catch block, which reports it and closes the edit
                // session that was already started.
                if (initRez.Rezult != RezultStatus.OK)
                    throw new Exception("There was a problem decoding scenario", initRez.Ex);

                while (feat != null)
                {
                    // Each feature is calculated on its own; a failure only adds a warning with
                    // the OID and the loop goes on to the next feature.
                    var rez = calculator.Calc(feat, null);
                    if (rez.Rezult == RezultStatus.OK)
                    {
                        // A feature can update more than one record, so the result's UpdatedCount
                        // is added rather than 1.
                        updateCount += rez.UpdatedCount;
                    }
                    else
                    {
                        message.AddWarning(string.Format(" ...element with OID: {0} has failed to process Area calculation. \n {1}", feat.OID, rez.Ex));
                    }

                    // The next feature is fetched before the restart call, using the same
                    // selection or cursor path chosen above.
                    if (selection)
                    {
                        int nextID = enumIDs.Next();
                        if (nextID == -1)
                            feat = null;
                        else
                            feat = featureClass.GetFeature(nextID);
                    }
                    else
                    {
                        feat = featCur.NextFeature();
                    }
                    // Called after every feature with the running total.
                    GpSupportTools.GpEditRestartEditing(ref work, ref calcSteps, updateCount);

                    // Cancellation is checked after the current feature is done, so a feature is
                    // never left half processed.
                    if (trackcancel != null && !trackcancel.Continue())
                        break;
                }
                if (trackcancel != null && !trackcancel.Continue())
                {
                    message.AddWarning("Processing canceled...");
                }
                // Closes the edit session after both normal completion and cancellation.
                GpSupportTools.GpEditStopEditing(ref work, ref calcSteps, updateCount);

                // wait until processing is done
                GC.Collect();
                GC.WaitForPendingFinalizers();

                if (pStepProgessor != null) pStepProgessor.Hide();
            }
            catch (Exception x)
            {
                // The full exception text is reported as an error.
                message.AddError(2, x.ToString());
                if (calcSteps != null)
                {
                    message.AddWarning("Try to close edit session after error...");
                    try
                    {
                        // Wrapped in its own try so a failure while closing is added as a warning
                        // and does not replace the original error.
                        GpSupportTools.GpEditStopEditing(ref work, ref calcSteps, updateCount);
                    }
                    catch (Exception cEx)
                    {
                        message.AddWarning(string.Format("Edit session closing failed:\r\n{0}", cEx));
                    }
                }
            }
            // These releases run after both the normal and the caught path; the early returns
            // happen before either object exists, so they need none.
            if (featCur != null)
                ComReleaser.ReleaseCOMObject(featCur);
            if (enumIDs != null)
                ComReleaser.ReleaseCOMObject(enumIDs);
        }
        #endregion
    }
}
