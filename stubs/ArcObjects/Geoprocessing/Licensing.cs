// A stand-in for ArcObjects, not the real library: runtime binding (RuntimeManager) and the licence initializer, which always refuses.

namespace ESRI.ArcGIS
{
    public enum ProductCode
    {
        Desktop = 2
    }

    public class RuntimeInfo
    {
        public RuntimeInfo(ProductCode product)
        {
            Product = product;
        }

        public ProductCode Product { get; private set; }
    }

    /// <summary>Records which runtime a program bound to; Bind succeeds for any product.</summary>
    public static class RuntimeManager
    {
        private static RuntimeInfo active;

        public static RuntimeInfo ActiveRuntime { get { return active; } }

        public static bool Bind(ProductCode product)
        {
            active = new RuntimeInfo(product);
            return true;
        }
    }
}

namespace ESRI.ArcGIS.esriSystem
{
    public enum esriLicenseProductCode
    {
        esriLicenseProductCodeBasic = 40,
        esriLicenseProductCodeStandard = 50,
        esriLicenseProductCodeAdvanced = 60
    }

    public enum esriLicenseStatus
    {
        esriLicenseAvailable = 10,
        esriLicenseUnavailable = 30,
        esriLicenseFailure = 40,
        esriLicenseAlreadyInitialized = 50
    }

    public interface IAoInitialize
    {
        esriLicenseStatus IsProductCodeAvailable(esriLicenseProductCode productCode);
        esriLicenseStatus Initialize(esriLicenseProductCode productCode);
        void Shutdown();
    }

    /// <summary>
    /// Stands for a licence server that has no licences: no product code is ever available and
    /// Initialize always fails. Shutdown does nothing.
    /// </summary>
    public class AoInitialize : IAoInitialize
    {
        public esriLicenseStatus IsProductCodeAvailable(esriLicenseProductCode productCode)
        {
            return esriLicenseStatus.esriLicenseUnavailable;
        }

        public esriLicenseStatus Initialize(esriLicenseProductCode productCode)
        {
            return esriLicenseStatus.esriLicenseFailure;
        }

        public void Shutdown() { }
    }

    public class AoInitializeClass : AoInitialize { }
}
