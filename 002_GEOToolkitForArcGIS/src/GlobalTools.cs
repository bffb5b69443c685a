/*
 * Lazily creates one geoprocessing function factory on the first read of GetGpFactory, then
 * returns that cached instance on every later read.
 */
using ESRI.ArcGIS.Geoprocessing;

namespace GEOToolkitForArcGIS
{
    public static class GlobalTools
    {
        private static IGPFunctionFactory localGpFactory;
        public static IGPFunctionFactory GetGpFactory
        {

            get
            {
                if (localGpFactory == null)
                {
                    localGpFactory = new Geoprocessing.FunctionFactory();
                }

                return localGpFactory;
            }
        }
    }
}
