/*
 * Keeps the list of appender scenarios read from configuration and finds them either by the layer
 * they read from or by scenario name.
 */
using System.Collections.Generic;
using System.Linq;
using GEOToolkitForArcGIS.ConfigAndTemplates.SupportClasses;
using AreaCalculator.Entity;

namespace GEOToolkitForArcGIS.ConfigAndTemplates
{
    public class ConfAppenderHelper
    {
        public ConfAppenderHelperScenario[] AppenderScenarios { get; set; }

        public List<ConfAppenderHelperScenario> ScenarioListByLayer(string layerBrowseName)
        {
            // Only the text after the last dot is compared, and both sides are upper-cased. So
            // "SDE.OWNER.Roads" matches a scenario whose SourceLayerBrowseName is "ROADS". A name
            // without dots is used whole.
            var layerName = layerBrowseName.Split('.').Last();
            return AppenderScenarios.Where(scenario => scenario.SourceLayerBrowseName.ToUpper() == layerName.ToUpper()).ToList();
            //ASSERT: if collection is empty there is no matching scenario for that layer
        }

        public ConfAppenderHelperScenario ScenarioByName(string scenarioName)
        {
            // Exact, case-sensitive match that returns null when no scenario has this name.
            return AppenderScenarios.FirstOrDefault(s => s.ScenarioName == scenarioName);
        }
    }
}
