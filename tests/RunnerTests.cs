/*
 * Runs the geoprocessing tools end to end through the command-line runner by way of Sample.Run,
 * checking exit codes and printed output. The tests cover the factory's tool list and its order,
 * the runner's listings of tools and parameters, validation that fails on omitted or misspelled
 * inputs, how the Configuration parameter offers and keeps the scenario matching the chosen layer,
 * and MxdValidator warnings. Every test that touches data works on a fresh sample copy, which is
 * deleted when its using block ends.
 */
using System.IO;
using System.Linq;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using AreaCalculator.Entity;
using GEOToolkitForArcGIS;
using GEOToolkitForArcGIS.ConfigAndTemplates.SupportClasses;
using GEOToolkitForArcGIS.Geoprocessing;
using Xunit;

namespace GEOToolkit.Tests
{
    public class RunnerTests
    {
        /// <summary>
        /// The names in the order the factory enumerates them; Assert.Equal compares sequences
        /// element by element, so the order matters.
        /// </summary>
        private static readonly string[] Tools =
        {
            "AddSpatRelatedData", "AddSpatRelDataReverseClass", "AddAtribRelDataClass", "AppenderHelper", "GeoSummarize",
            "MxdValidator", "SplitLineByPoint", "PointAngleRotate", "AreaCalculator", "PointsToNaTurns", "LineFromPoints",
            "ValidateTable", "AddNearestRelDataClass"
        };

        [Fact]
        public void FactoryNamesAndCreatesItsThirteenTools()
        {
            IGPFunctionFactory factory = GlobalTools.GetGpFactory;
            IEnumGPName names = factory.GetFunctionNames();
            var listed = new System.Collections.Generic.List<string>();
            // Next returns null after the last name, and that ends the loop.
            for (IGPName name = names.Next(); name != null; name = names.Next()) listed.Add(name.Name);
            Assert.Equal(Tools, listed);
            foreach (var tool in Tools)
            {
                // Every listed name must resolve both to a function and to a GP name carrying the
                // same name, and each function must expose parameter info.
                Assert.Equal(tool, factory.GetFunction(tool).Name);
                Assert.Equal(tool, factory.GetFunctionName(tool).Name);
                Assert.NotNull(factory.GetFunction(tool).ParameterInfo);
            }
        }

        [Fact]
        public void RunnerListsToolsAndParameters()
        {
            // Run with no arguments prints one tool per line with tab-separated columns; only the
            // first column, the name, is compared.
            var list = Sample.Run();
            Assert.Equal(0, list.Code);
            Assert.Equal(Tools, list.Output.Trim().Split('\n').Select(line => line.Split('\t')[0]));

            // Given only a tool name, the runner prints that tool's parameters one per line in
            // declaration order.
            var parameters = Sample.Run("AreaCalculator");
            Assert.Equal(new[] { "WorkLayer", "Configuration", "OutFeatureclass" },
                parameters.Output.Trim().Split('\n').Select(line => line.Split('\t')[0]));
            Assert.Contains("required\tGPFeatureLayer", parameters.Output);
        }

        [Fact]
        public void RequiredValueLeftOutOrMisspelledFailsValidation()
        {
            // "#" leaves a parameter unset, so the required parameters are empty and validation
            // fails with exit code 1.
            var run = Sample.Run("SplitLineByPoint", "#", "#", "#", "#", "5");
            Assert.Equal(1, run.Code);
            Assert.Contains("ERROR", run.Output);

            using (var sample = new Sample())
            {
                // The table's XML file is read before the run so that the final assert can confirm
                // the failed validation left the data unchanged.
                string parcels = File.ReadAllText(sample.Path_("parcels") + ".xml");
                // The join field is given as PARCELID, which owners does not have, so validation
                // reports error 000728 for it.
                var misspelled = Sample.Run("AddAtribRelDataClass", sample.Path_("parcels"), "PARCEL_ID", "OWNER_NAME", "#",
                    sample.Path_("owners"), "PARCELID", "OWNER");
                Assert.Equal(1, misspelled.Code);
                Assert.Contains("ERROR: ERROR 000728: Field PARCELID does not exist within table", misspelled.Output);
                Assert.Equal(parcels, File.ReadAllText(sample.Path_("parcels") + ".xml"));
            }
        }

        [Theory]
        [InlineData("AppenderHelper", "parcels", "ParcelsToArchive")]
        [InlineData("AreaCalculator", "road_areas", "RoadAreas")]
        public void ConfigurationOffersTheLayersScenariosOrFails(string tool, string layer, string scenario)
        {
            using (var sample = new Sample())
            {
                IGPCodedValueDomain offered = null;
                // The callback runs after validation and captures the coded-value domain of the
                // Configuration parameter, index 1.
                var run = Sample.Run(parameters => offered = (IGPCodedValueDomain)((IGPParameter)parameters.get_Element(1)).Domain,
                    tool, sample.Path_(layer));
                // Only the one scenario whose layer matches is offered, and validation fills it in
                // as the value.
                Assert.Equal(1, offered.CodeCount);
                Assert.Equal(scenario, offered.get_Value(0).GetAsText());
                Assert.Contains("Configuration = " + scenario, run.Output);

                // another scenario for the layer, listed first: the user chooses the layer's own one, the host
                // validates again, and the choice stays
                var appender = GpToolsUtil.AppenderHelperConfig.AppenderScenarios;
                // Both configuration lists are swapped because the test runs for both tools; the
                // originals are kept for the finally block.
                var area = GpToolsUtil.AreaCalculatorConfig.ConfAreaCalculatorScenarios;
                // Prepending "Other" for the same layer makes it the first match, so the automatic
                // pick becomes Other and the callback can test that an explicit choice survives
                // validation.
                GpToolsUtil.AppenderHelperConfig.AppenderScenarios = new[] { new ConfAppenderHelperScenario { ScenarioName = "Other", ScenarioAlias = "Other", SourceLayerBrowseName = layer } }.Concat(appender).ToArray();
                GpToolsUtil.AreaCalculatorConfig.ConfAreaCalculatorScenarios = new[] { new ConfAreaCalculatorScenario { ScenarioName = "Other", ScenarioAlias = "Other", WorkLayerBrowseName = layer } }.Concat(area).ToArray();
                try
                {
                    string chosen = null;
                    var again = Sample.Run(parameters =>
                    {
                        // Acts as the host does after a user edit: it sets the value, marks it
                        // altered and not validated, then calls Validate again.
                        var conf = (IGPParameterEdit3)parameters.get_Element(1);
                        conf.Value = new GPStringClass { Value = scenario };
                        conf.Altered = true;
                        conf.HasBeenValidated = false;
                        GlobalTools.GetGpFactory.GetFunction(tool).Validate(parameters, true, new GPEnvironmentManagerClass());
                        chosen = ((IGPParameter)conf).Value.GetAsText();
                    }, tool, sample.Path_(layer));
                    Assert.Contains("Configuration = Other", again.Output);
                    Assert.Equal(scenario, chosen);
                    // The output is passed as the failure message so that a failing run shows what
                    // the runner printed.
                    Assert.True(again.Code == 0, again.Output);
                }
                finally
                {
                    // The configuration lists are static and shared, so they are restored for
                    // every later test; tests in this assembly run one at a time.
                    GpToolsUtil.AppenderHelperConfig.AppenderScenarios = appender;
                    GpToolsUtil.AreaCalculatorConfig.ConfAreaCalculatorScenarios = area;
                }

                // No scenario names the tracks layer, so Configuration stays unselected and
                // validation fails.
                var none = Sample.Run(tool, sample.Path_("tracks"));
                Assert.Equal(1, none.Code);
                Assert.Contains("Configuration = Not selected", none.Output);
                Assert.Contains("ERROR: No Configuration found for this Layer", none.Output);
            }
        }

        [Fact]
        public void MxdValidatorWarnsForEachFaultyLayer()
        {
            using (var sample = new Sample())
            {
                // The four faulty layers of sample.mxd must each warn exactly once, and a warning
                // line contains ": " followed by the layer name and a space.
                var run = Sample.Run("MxdValidator", System.IO.Path.Combine(sample.Folder, "sample.mxd"));
                Assert.Equal(0, run.Code);
                var warnings = run.Output.Split('\n').Where(line => line.StartsWith("WARNING")).ToList();
                Assert.Equal(4, warnings.Count);
                foreach (var layer in new[] { "Parcels by owner", "Fast roads", "Roads", "Buildings" })
                    Assert.Single(warnings, line => line.Contains(": " + layer + " "));
                // The well-formed layers must produce no warning.
                Assert.DoesNotContain(warnings, line => line.Contains(": Parcels neat") || line.Contains("Orthophoto"));

                // A map document path that does not exist fails with exit code 1 and an error
                // naming the file.
                var missing = Sample.Run("MxdValidator", System.IO.Path.Combine(sample.Folder, "none.mxd"));
                Assert.Equal(1, missing.Code);
                Assert.Contains("none.mxd' does not exist", missing.Output);
            }
        }
    }
}
