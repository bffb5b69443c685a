// A stand-in for ArcObjects, not the real library: layer and table selections and standalone tables.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Carto
{
    public enum esriSelectionResultEnum
    {
        esriSelectionResultNew = 0,
        esriSelectionResultAdd = 1,
        esriSelectionResultSubtract = 2,
        esriSelectionResultAnd = 3
    }

    public interface IFeatureSelection
    {
        ISelectionSet SelectionSet { get; set; }
        void SelectFeatures(IQueryFilter filter, esriSelectionResultEnum method, bool justOne);
        void Add(IFeature feature);
        void Clear();
        void SelectionChanged();
    }

    public interface ITableSelection
    {
        ISelectionSet SelectionSet { get; set; }
        void SelectRows(IQueryFilter filter, esriSelectionResultEnum method, bool justOne);
        void AddRow(IRow row);
        void Clear();
        void SelectionChanged();
    }

    public interface IStandaloneTable
    {
        string Name { get; set; }
        ITable Table { get; set; }
        bool Valid { get; }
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

        public bool Valid
        {
            get { return table != null; }
        }

        public ISelectionSet SelectionSet
        {
            get { return selectionSet; }
            set { selectionSet = value; }
        }

        public void SelectRows(IQueryFilter filter, esriSelectionResultEnum method, bool justOne)
        {
            if (table == null) throw new InvalidOperationException("The standalone table has no table to select from.");
            selectionSet = SelectionWork.Select(table, null, filter, method, justOne, selectionSet);
        }

        public void AddRow(IRow row)
        {
            if (table == null) throw new InvalidOperationException("The standalone table has no table to select from.");
            if (selectionSet == null) selectionSet = new SelectionSetClass(table);
            selectionSet.Add(row.OID);
        }

        public void Clear()
        {
            selectionSet = table == null ? null : new SelectionSetClass(table);
        }

        public void SelectionChanged()
        {
        }
    }

    /// <summary>Stand-in internals: builds a new selection set from a query and the current selection.</summary>
    internal static class SelectionWork
    {
        internal static ISelectionSet Select(ITable table, string definitionExpression, IQueryFilter filter,
            esriSelectionResultEnum method, bool justOne, ISelectionSet current)
        {
            List<int> found = Search(table, filter);
            if (!string.IsNullOrEmpty(definitionExpression))
            {
                // Only rows the layer shows can be selected.
                IQueryFilter definition = new QueryFilterClass();
                definition.WhereClause = definitionExpression;
                HashSet<int> shown = new HashSet<int>(Search(table, definition));
                found = found.FindAll(shown.Contains);
            }
            if (justOne && found.Count > 1) found = found.GetRange(0, 1);

            List<int> before = Ids(current);
            List<int> result;
            switch (method)
            {
                case esriSelectionResultEnum.esriSelectionResultNew:
                    result = found;
                    break;
                case esriSelectionResultEnum.esriSelectionResultAdd:
                    result = new List<int>(before);
                    HashSet<int> had = new HashSet<int>(before);
                    foreach (int id in found) if (had.Add(id)) result.Add(id);
                    break;
                case esriSelectionResultEnum.esriSelectionResultSubtract:
                    HashSet<int> removed = new HashSet<int>(found);
                    result = before.FindAll(id => !removed.Contains(id));
                    break;
                case esriSelectionResultEnum.esriSelectionResultAnd:
                    HashSet<int> kept = new HashSet<int>(found);
                    result = before.FindAll(kept.Contains);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("method");
            }

            ISelectionSet set = new SelectionSetClass(table);
            foreach (int id in result) set.Add(id);
            return set;
        }

        private static List<int> Search(ITable table, IQueryFilter filter)
        {
            List<int> ids = new List<int>();
            ICursor cursor = table.Search(filter, false);
            IRow row;
            while ((row = cursor.NextRow()) != null) ids.Add(row.OID);
            return ids;
        }

        private static List<int> Ids(ISelectionSet set)
        {
            List<int> ids = new List<int>();
            if (set == null) return ids;
            IEnumIDs enumIds = set.IDs;
            enumIds.Reset();
            int id;
            while ((id = enumIds.Next()) != -1) ids.Add(id);
            return ids;
        }
    }
}
