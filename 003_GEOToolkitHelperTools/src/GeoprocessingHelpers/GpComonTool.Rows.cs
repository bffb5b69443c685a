namespace GEOToolkitHelperTools.GeoprocessingHelpers
{
    using ESRI.ArcGIS.Geodatabase;
    using GEOToolkitHelperTools.OtherHelpers;

    public static partial class GpComonTool
    {
        /// <summary>
        /// Returns the first row that the where clause selects, or null when none does.
        /// </summary>
        public static IObject GetOneObject(ITable table, string whereClause)
        {
            ICursor cursor = table.Search(new QueryFilter() { WhereClause = whereClause }, false);
            IObject found = cursor.NextRow() as IObject;
            ComReleaser.ReleaseCOMObject(cursor);
            return found;
        }
    }
}
