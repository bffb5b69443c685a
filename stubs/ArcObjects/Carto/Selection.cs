// A stand-in for ArcObjects, not the real library: layer and table selections and standalone tables.
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Carto
{
    public interface IFeatureSelection
    {
        ISelectionSet SelectionSet { get; }
    }

    public interface ITableSelection
    {
        ISelectionSet SelectionSet { get; }
    }

    public interface IStandaloneTable
    {
    }

    public interface ITableDefinition
    {
        string DefinitionExpression { get; }
    }

    /// <summary>A table shown in a map without geometry: a table seen through a definition query and a selection of its rows.</summary>
    public class StandaloneTableClass : IStandaloneTable, ITableSelection, ITableDefinition
    {
        private ITable table;
        private string name = "";
        private string definitionExpression = "";
        private ISelectionSet selectionSet;

        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        public ITable Table
        {
            get { return table; }
            set
            {
                table = value;
                selectionSet = value == null ? null : new SelectionSetClass(value);
            }
        }

        public string DefinitionExpression
        {
            get { return definitionExpression; }
            set { definitionExpression = value ?? ""; }
        }

        public ISelectionSet SelectionSet
        {
            get { return selectionSet; }
        }
    }
}
