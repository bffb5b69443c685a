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

    /// <summary>A table shown in a map without geometry: a table and a selection of its rows.</summary>
    public class StandaloneTableClass : IStandaloneTable, ITableSelection
    {
        private ITable table;
        private string name = "";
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

        public ISelectionSet SelectionSet
        {
            get { return selectionSet; }
        }
    }
}
