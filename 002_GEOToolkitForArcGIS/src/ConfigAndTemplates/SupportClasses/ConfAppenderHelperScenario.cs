/*
 * Plain data classes for one appender scenario: the source and result layers it links, which field
 * of one feeds which field of the other, and optional duplicate checking with its own field pair
 * and a record limit.
 */
namespace GEOToolkitForArcGIS.ConfigAndTemplates.SupportClasses
{
    public class ConfAppenderHelperScenario
    {
        /// <summary>
        /// These defaults stay in place when the XML omits the elements, because XmlSerializer only
        /// sets the values it finds: duplicate checking off and MaxReccount -1.
        /// </summary>
        public ConfAppenderHelperScenario()
        {
            CheckDublicates = false;
            MaxReccount = -1;

        }
        public string ScenarioName { get; set; }
        public string ScenarioAlias { get; set; }
        public string RezultLayerBrowseName { get; set; }
        public string SourceLayerBrowseName { get; set; }
        public bool CheckDublicates { get; set; }
        public int MaxReccount { get; set; }
        public ConfFieldPairs DublicateFieldPairs { get; set; }
        public ConfFieldPairs[] FieldPairs { get; set; }


    }
    public class ConfFieldPairs
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to create each pair.
        /// </summary>
        public ConfFieldPairs()
        {}

        public ConfFieldPairs(string fromField, string toField)
        {
            FromField = fromField;
            ToField = toField;
        }
        public string FromField { get; set; }
        public string ToField { get; set; }
    }
}
