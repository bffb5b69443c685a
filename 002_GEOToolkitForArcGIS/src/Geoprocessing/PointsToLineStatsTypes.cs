/*
 * Statistic kinds numbered from None as 0 up to Avg as 4.
 */
namespace GEOToolkitForArcGIS.Geoprocessing
{
    public enum PointsToLineStatsTypes
    {
        None = 0,
        Min,
        Max,
        Sum,
        Avg
    }
}
