// A stand-in for ArcObjects, not the real library: the geodatabase interfaces (workspaces, tables, rows, cursors, filters).
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    public interface IWorkspace
    {
        esriWorkspaceType Type { get; }
        string PathName { get; }
    }

    public interface IFeatureWorkspace
    {
        IFeatureClass OpenFeatureClass(string name);
        ITable OpenTable(string name);
    }

    public interface IWorkspaceEdit
    {
        void StartEditing(bool withUndoRedo);
        void StopEditing(bool saveEdits);
        void StartEditOperation();
        void StopEditOperation();
        bool IsBeingEdited();
    }

    public interface IWorkspaceFactory
    {
        IWorkspace OpenFromFile(string fileName, int hWnd);
    }

    /// <summary>Declared for the code's versioned-workspace check; the folder store is not versioned.</summary>
    public interface IVersion2
    {
        string VersionName { get; }
    }

    /// <summary>Declared for the code's versioned-workspace check; the folder store is not versioned.</summary>
    public interface IVersionEdit4
    {
        bool Reconcile4(string targetVersionName, bool acquireLock, bool abortIfConflicts, bool childWins, bool columnLevel);
    }

    public interface IDataset
    {
        string Name { get; }
        string BrowseName { get; }
        IWorkspace Workspace { get; }
    }

    public interface IFeatureDataset : IDataset
    {
    }

    public interface IDatasetEditInfo
    {
        bool CanUndo { get; }
    }

    public interface IClass
    {
        IFields Fields { get; }
        int FindField(string name);
        void AddField(IField field);
        string OIDFieldName { get; }
    }

    public interface IObjectClass : IClass
    {
        string AliasName { get; }
        int ObjectClassID { get; }
    }

    public interface ITable : IClass
    {
        IRow CreateRow();
        IRow GetRow(int oid);
        ICursor Search(IQueryFilter queryFilter, bool recycling);
        int RowCount(IQueryFilter queryFilter);
    }

    public interface IFeatureClass : IObjectClass
    {
        IFeature CreateFeature();
        IFeature GetFeature(int oid);
        IFeatureCursor Search(IQueryFilter filter, bool recycling);
        int FeatureCount(IQueryFilter queryFilter);
        string ShapeFieldName { get; }
        esriGeometryType ShapeType { get; }
        IFeatureDataset FeatureDataset { get; }
    }

    public interface ISubtypes
    {
        bool HasSubtype { get; }
        int SubtypeFieldIndex { get; }
        int DefaultSubtypeCode { get; }
        IDomain get_Domain(int subtypeCode, string fieldName);
        object get_DefaultValue(int subtypeCode, string fieldName);
    }

    public interface IRowBuffer
    {
        object get_Value(int index);
        void set_Value(int index, object value);
        IndexedView<object> Value { get; }
        IFields Fields { get; }
    }

    public interface IRow : IRowBuffer
    {
        int OID { get; }
        ITable Table { get; }
        void Store();
        void Delete();
    }

    public interface IObject : IRow
    {
        IObjectClass Class { get; }
    }

    public interface IFeature : IObject
    {
        IGeometry Shape { get; set; }
        IGeometry ShapeCopy { get; }
    }

    /// <summary>
    /// Split returns nothing here. In ArcObjects, Split belongs to IFeatureEdit and returns the set
    /// of features it creates.
    /// </summary>
    public interface IFeatureEdit2
    {
        /// <summary>Cuts the feature at the point; the parts become new features and the feature itself is deleted.</summary>
        void Split(IGeometry point);
    }

    public interface IValidate
    {
        bool Validate(out string errorMessage);
    }

    /// <summary>
    /// Only NextRow is declared here. An ArcObjects cursor also has InsertRow, UpdateRow, DeleteRow
    /// and Flush.
    /// </summary>
    public interface ICursor
    {
        IRow NextRow();
    }

    public interface IFeatureCursor
    {
        IFeature NextFeature();
    }

    public interface IQueryFilter
    {
        string WhereClause { get; set; }
    }

    public interface ISpatialFilter : IQueryFilter
    {
        IGeometry Geometry { get; set; }
        /// <summary>
        /// SpatialRel can only be set and GeometryField can only be read here. Both are read-write
        /// in ArcObjects.
        /// </summary>
        esriSpatialRelEnum SpatialRel { set; }
        string GeometryField { get; }
    }

    public interface IEnumIDs
    {
        int Next();
    }

    public interface ISelectionSet
    {
        int Count { get; }
        IEnumIDs IDs { get; }
        void Add(int oid);
    }

    public interface ITableSort
    {
        string Fields { set; }
        void set_Ascending(string field, bool value);
        IQueryFilter QueryFilter { set; }
        ITable Table { set; }
        ISelectionSet SelectionSet { set; }
        void Sort(ITrackCancel trackCancel);
        ICursor Rows { get; }
        IEnumIDs IDs { get; }
    }
}
