// A stand-in for ArcObjects, not the real library: selection sets, ID enumerators and table sorting.
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Geodatabase
{
    /// <summary>A set of ObjectIDs of one table, enumerated in OID order.</summary>
    public class SelectionSetClass : ISelectionSet
    {
        private readonly SortedSet<int> ids = new SortedSet<int>();

        public SelectionSetClass(ITable table)
        {
        }

        public int Count { get { return ids.Count; } }

        public IEnumIDs IDs { get { return new EnumIDs(ids.ToList()); } }

        public void Add(int oid) { ids.Add(oid); }
    }

    /// <summary>Enumerates IDs; Next gives -1 after the last one.</summary>
    public class EnumIDs : IEnumIDs
    {
        private readonly IList<int> ids;
        private int position;

        public EnumIDs(IList<int> ids)
        {
            this.ids = ids;
        }

        public int Next()
        {
            return position < ids.Count ? ids[position++] : -1;
        }
    }

    /// <summary>Sorts the rows of a table (or of a selection set of it) that a query filter selects, by DataView.Sort.</summary>
    public class TableSort : ITableSort
    {
        private readonly Dictionary<string, bool> ascending = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private List<int> sorted;

        /// <summary>Comma-separated field names.</summary>
        public string Fields { get; set; }

        public bool get_Ascending(string field)
        {
            bool value;
            return !ascending.TryGetValue(field.Trim(), out value) || value;
        }

        public void set_Ascending(string field, bool value) { ascending[field.Trim()] = value; }

        public IQueryFilter QueryFilter { get; set; }

        public ITable Table { get; set; }

        /// <summary>When set, only its rows are sorted.</summary>
        public ISelectionSet SelectionSet { get; set; }

        public void Sort(ITrackCancel trackCancel)
        {
            var store = Table as StoreTable;
            if (store == null) throw new InvalidOperationException("TableSort needs a table of the folder store.");
            var keys = (Fields ?? string.Empty).Split(',').Select(f => f.Trim()).Where(f => f.Length > 0).ToList();
            foreach (var key in keys)
            {
                if (store.FindField(key) == -1) throw new ArgumentException(string.Format("Sort field [{0}] is not in [{1}].", key, store.Name));
            }
            var sort = string.Join(", ", keys.Select(k => "[" + k + "] " + (get_Ascending(k) ? "ASC" : "DESC"))
                .Concat(new[] { "[" + store.OIDFieldName + "] ASC" }));
            sorted = store.QueryOids(QueryFilter, sort);
            if (SelectionSet != null)
            {
                var selected = new HashSet<int>();
                IEnumIDs ids = SelectionSet.IDs;
                for (int id = ids.Next(); id != -1; id = ids.Next()) selected.Add(id);
                sorted = sorted.Where(selected.Contains).ToList();
            }
        }

        /// <summary>A cursor over the sorted rows (also a feature cursor for a feature class); null before Sort.</summary>
        public ICursor Rows
        {
            get { return sorted == null ? null : new StoreCursor((StoreTable)Table, sorted); }
        }

        /// <summary>The ObjectIDs of the sorted rows in their order; null before Sort.</summary>
        public IEnumIDs IDs
        {
            get { return sorted == null ? null : new EnumIDs(sorted); }
        }
    }

    public class TableSortClass : TableSort { }
}
