// A stand-in for ArcObjects, not the real library: runtime binding (RuntimeManager) and the licence initializer, which always refuses.
using System.Collections.Generic;

namespace ESRI.ArcGIS
{
    public enum ProductCode
    {
        Engine = 1,
        Desktop = 2,
        Server = 3
    }

    public class RuntimeInfo
    {
        public RuntimeInfo(ProductCode product, string version)
        {
            Product = product;
            Version = version;
        }

        public ProductCode Product { get; private set; }
        public string Version { get; private set; }
        public string Path { get { return string.Empty; } }
    }

    /// <summary>Records which runtime a program bound to; Bind succeeds for any product.</summary>
    public static class RuntimeManager
    {
        private static RuntimeInfo active;

        public static RuntimeInfo ActiveRuntime { get { return active; } }

        public static IEnumerable<RuntimeInfo> InstalledRuntimes
        {
            get { return new[] { new RuntimeInfo(ProductCode.Desktop, "10.8") }; }
        }

        public static bool Bind(ProductCode product)
        {
            active = new RuntimeInfo(product, "10.8");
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
        esriLicenseNotLicensed = 20,
        esriLicenseUnavailable = 30,
        esriLicenseFailure = 40,
        esriLicenseAlreadyInitialized = 50,
        esriLicenseNotInitialized = 60,
        esriLicenseCheckedOut = 70,
        esriLicenseCheckedIn = 80
    }

    public interface IAoInitialize
    {
        esriLicenseStatus IsProductCodeAvailable(esriLicenseProductCode productCode);
        esriLicenseStatus Initialize(esriLicenseProductCode productCode);
        esriLicenseProductCode InitializedProduct();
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

        /// <summary>Nothing was initialized; throws as the host does in that state.</summary>
        public esriLicenseProductCode InitializedProduct()
        {
            throw new System.Runtime.InteropServices.COMException("No product is initialized.");
        }

        public void Shutdown() { }
    }

    public class AoInitializeClass : AoInitialize { }
}
