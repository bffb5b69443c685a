/*
 * Turns a parameter Hashtable into a ready RuntimeAreaCalcScenario. LoadScenario takes the work
 * table and the configuration object out of the Hashtable. DecodeConfig then copies the configured
 * priorities and linear elements into runtime objects, opens each element's source feature class,
 * sets up the optional debug writer and the area divisor, and resolves configured field names to
 * column indexes. The steps must run in that order: opening layers walks the runtime lists built
 * by the copy, and the width-field lookup needs the opened source layer. Missing keys or unknown
 * field names throw ArgumentException here, before any row is calculated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AreaCalculator.Entity;
using AreaCalculator.Model;
using ESRI.ArcGIS.Geodatabase;
using GEOToolkitHelperTools.GeoprocessingHelpers;

namespace AreaCalculator.DA
{
    public static class AreaCalcConfToRuntimeLoader
    {
        /// <summary>
        /// The "layer" key must hold an ITable and "configuration" must hold a
        /// ConfAreaCalculatorScenario. A missing key throws ArgumentException, and a value of
        /// another type fails the cast. The whole Hashtable is passed on so later steps can read
        /// "debug" and per-layer overrides.
        /// </summary>
        public static RuntimeAreaCalcScenario LoadScenario(Hashtable config)
        {
            var scenario = new RuntimeAreaCalcScenario();
            if (config.ContainsKey("layer"))
            {
                scenario.WorkTable = (ITable)config["layer"];
            }
            else
            {
                throw new ArgumentException("Calculation parametrs does not contain \"layer\" parameter. Calculations cannot continue.");

            }

            ConfAreaCalculatorScenario scenarioConf;
            if (config.ContainsKey("configuration"))
            {
                scenarioConf= (ConfAreaCalculatorScenario)config["configuration"];
            }
            else
            {
                throw new ArgumentException("Calculation parametrs does not contain \"Configuration\" parameter. Calculations cannot continue.");

            }

            DecodeConfig(scenario,scenarioConf, config);
            return scenario;
        }

        private  static void DecodeConfig(RuntimeAreaCalcScenario scenario, ConfAreaCalculatorScenario scenarioConf, Hashtable config)
        {
            //Copy configuration
            CopyConfig(scenario, scenarioConf);
            OpenLayers(scenario, config);

            // When debug output is on, the "debug" entry must hold a DebugDataDbCreator. A missing
            // key gives null from the Hashtable, and the Init call then fails.
            if (scenario.CreateDebugDb)
            {

                scenario.DebugCreator = (DebugDataDbCreator)config["debug"];
                scenario. DebugCreator.Init();

            }

            // Written areas are divided by this constant. With "ha", an area of 25000 square units
            // is stored as 2.5. Any other measure type, including null, writes the raw area.
            switch (scenario.MeasureType)
            {
                    case "ha":
                        scenario.DivideMeasureConstant = 10000;
                        break;
                    default:
                        scenario.DivideMeasureConstant = 1;
                        break;
            }
            // Index lookups come after OpenLayers because the width field is looked up on the
            // source layer it opened. An empty field name gives -1, which later means the value is
            // not written.
            scenario.IdxScenarioAreaField = GetIdxField(scenario.WorkTable, scenario.ScenarioAreaField);
            scenario.IdxScenarioAreaDiferenceField = GetIdxField(scenario.WorkTable, scenario.ScenarioAreaDiferenceField);

            foreach (var acPriority in scenario.RuntimePriorities)
            {
                acPriority.IdxPriorityAreaField = GetIdxField(scenario.WorkTable, acPriority.PriorityAreaField);
                foreach (var element in acPriority.RuntimeLinearElements)
                {
                    element.IdxLayerAreaField = GetIdxField(scenario.WorkTable, element.LayerAreaField);
                    element.IdxWidthField = GetIdxField((ITable)element.SourceLayer, element.WidthField);
                }

            }



        }

        /// <summary>
        /// A null or empty name returns -1, meaning not configured. A name the table lacks throws,
        /// and the message names the table by its alias, so the table must also be an IObjectClass.
        /// </summary>
        private static int GetIdxField(ITable workLayer,string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName))
            {
                return -1;
            }
            var idx = workLayer.FindField(fieldName);
            if (idx > -1)
            {
                return idx;
            }
            throw new ArgumentException($"Work table [{(( IObjectClass)workLayer).AliasName}] does not contain AreaField [{fieldName}]");

        }

        private static void CopyConfig(RuntimeAreaCalcScenario scenario, ConfAreaCalculatorScenario scenarioConf)
        {
            // Besides clearing state, ResetCalculate creates the RuntimePriorities list when it is
            // still null, and the Add below depends on that. The reset at the next level likewise
            // creates each priority's element list.
            scenario.ResetCalculate();

            scenario.ScenarioAreaField = scenarioConf.ScenarioAreaField;
            scenario.ScenarioAreaDiferenceField = scenarioConf.ScenarioAreaDiferenceField;
            scenario.MeasureType = scenarioConf.MeasureType;
            scenario.CreateDebugDb = scenarioConf.CreateDebugDb;

            foreach (var confPriority in scenarioConf.Priorities)
            {
                var rPriority = new RuntimeAreaCalcPriority();
                rPriority.ResetCalculate();

                rPriority.Priority = confPriority.Priority;
                rPriority.PriorityAreaField = confPriority.PriorityAreaField;

                foreach (var linearElement in confPriority.LinearElements)
                {
                    var rLinearElement = new RuntimeLinearElement();


                    rLinearElement.LayerAreaField = linearElement.LayerAreaField;
                    rLinearElement.Layer = linearElement.Layer;
                    rLinearElement.Query = linearElement.Query;
                    rLinearElement.DisplayName = linearElement.DisplayName;
                    rLinearElement.WidthField = linearElement.WidthField;
                    rLinearElement.WidthFieldMultiplier = linearElement.WidthFieldMultiplier;
                    rLinearElement.DefaultWidth = linearElement.DefaultWidth;

                    rPriority.RuntimeLinearElements.Add(rLinearElement);
                }
                scenario.RuntimePriorities.Add(rPriority);
            }

        }


        /// <summary>
        /// Every source layer is opened through the workspace that holds the work table. One list
        /// of opened classes is shared by all elements, so a layer named by several elements is
        /// looked up there first.
        /// </summary>
        private static void OpenLayers(RuntimeAreaCalcScenario scenario, Hashtable config)
        {
            var workspace = (IFeatureWorkspace) ((IDataset)scenario.WorkTable).Workspace;
            var openedLayers = new List<IFeatureClass>();
            foreach (var acPriority in scenario.RuntimePriorities)
            {
                foreach (var element in acPriority.RuntimeLinearElements)
                {
                    element.SourceLayer = OpenLayer(element.Layer, openedLayers, config, workspace);
                }

            }

        }

        /// <summary>
        /// Matching uses only the last dot-separated part of the name, so "db.owner.Roads" matches
        /// an opened class browsed as "Roads", compared without case. A Hashtable entry under that
        /// short name that holds an IFeatureClass overrides the cached match. The workspace opens
        /// the full name only when neither gives a class.
        /// </summary>
        private static IFeatureClass OpenLayer(string browseName, List<IFeatureClass> foundClasses, Hashtable config, IFeatureWorkspace workspace)
        {
            var className = browseName.Split('.').Last();
            IFeatureClass aclass = foundClasses.FirstOrDefault(c =>
                string.Compare(((IDataset)c).BrowseName.Split('.').Last(), className, StringComparison.CurrentCultureIgnoreCase) ==
                0);

            if (config.ContainsKey(className))
            {
                if (config[className] is IFeatureClass)
                {
                    aclass = (IFeatureClass) config[className];
                }
            }

            if (aclass == null)
            {
                aclass = workspace.OpenFeatureClass(browseName);
            }
            foundClasses.Add(aclass);
            return aclass;


        }
    }
}
