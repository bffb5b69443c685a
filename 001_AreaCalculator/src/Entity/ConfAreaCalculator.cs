/*
 * Plain configuration classes describing area scenarios, their priorities and the linear elements
 * that feed each priority, with lookups over a set of scenarios.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace AreaCalculator.Entity
{
    public class ConfAreaCalcPriority
    {
        public string PriorityAreaField { get; set; }
        public List<ConfLinearElement> LinearElements { get; set; }
        /// <summary>
        /// Defaults to 1 when not set; the runtime cut step orders priorities by this number.
        /// </summary>
        public int Priority { get; set; } = 1;
    }

    public class ConfAreaCalculator
    {
        public ConfAreaCalculatorScenario[] ConfAreaCalculatorScenarios { get; set; }

        /// <summary>
        /// Only the last dot-separated part of the given name is compared, upper-cased, against the
        /// whole WorkLayerBrowseName, so configured names must be bare class names. For example,
        /// "db.owner.Parcels" matches "PARCELS". A scenario whose WorkLayerBrowseName is null makes
        /// the query throw.
        /// </summary>
        public List<ConfAreaCalculatorScenario> ScenarioListByLayer(string layerBrowseName)
        {
            var layerName = layerBrowseName.Split('.').Last();
            return ConfAreaCalculatorScenarios.Where(scenario => scenario.WorkLayerBrowseName.ToUpper() == layerName.ToUpper()).ToList();
        }

        public ConfAreaCalculatorScenario ScenarioByName(string scenarioName)
        {
            // Exact, case-sensitive match; returns null when no scenario has the name.
            return ConfAreaCalculatorScenarios.FirstOrDefault(s => s.ScenarioName == scenarioName);
        }
    }
    public class ConfAreaCalculatorScenario
    {
        public string ScenarioAreaField { get; set; }
        public string ScenarioAreaDiferenceField { get; set; }
        public string MeasureType { get; set; }
        public string ScenarioName { get; set; }
        public string ScenarioAlias { get; set; }
        public string WorkLayerBrowseName { get; set; }
        public List<ConfAreaCalcPriority> Priorities { get; set; }
        public bool CreateDebugDb { get; set; } = false;
    }

    public class ConfLinearElement
    {
        public string LayerAreaField { get; set; }
        public string Layer { get; set; }
        public string Query { get; set; }
        public string DisplayName { get; set; }
        public string WidthField { get; set; }
        public double WidthFieldMultiplier { get; set; }
        public double DefaultWidth { get; set; }
    }
}
