/*
 * Binds the ArcGIS runtime and checks out a desktop licence at or above a requested minimum level.
 * The AoInitialize object is kept in a static field so that ReleaseLicence can shut it down later.
 * GetLicence tries Basic, then Standard, then Advanced, and initializes the first level that is
 * available and allowed by the minimum. A level that is already initialized counts as success
 * whatever the minimum is. If no level succeeds, the method throws.
 */
using System;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS;

namespace GEOToolkitHelperTools.OtherHelpers
{
    public static class LicenceGetter
    {
        /// <summary>
        /// Holds the AoInitialize from the latest GetLicence call and stays null until then, so
        /// ReleaseLicence does nothing before the first GetLicence.
        /// </summary>
        private static IAoInitialize arcOInitialize = null;
        public static void ReleaseLicence()
        {
            if (arcOInitialize != null)
                arcOInitialize.Shutdown();
        }
        public static void GetLicence(esriLicenseProductCode minLevelCode = esriLicenseProductCode.esriLicenseProductCodeBasic)
        {
            // The runtime is bound to Desktop only when none is active, so repeated calls keep the
            // existing binding.
            if (RuntimeManager.ActiveRuntime == null)
            {
                RuntimeManager.Bind(ProductCode.Desktop);
            }

            // Each call creates a new object and replaces the stored one, so ReleaseLicence shuts
            // down only the most recent one.
            arcOInitialize = new AoInitializeClass();

            // Only logs the requested minimum; any other product code logs nothing here.
            switch (minLevelCode)
            {
                case esriLicenseProductCode.esriLicenseProductCodeBasic:
                    System.Diagnostics.Debug.WriteLine("LIC: Minimālis pieprasītais licences līmenis ir Basic");
                    break;
                case esriLicenseProductCode.esriLicenseProductCodeStandard:
                    System.Diagnostics.Debug.WriteLine("LIC: Minimālis pieprasītais licences līmenis ir Standart");
                    break;
                case esriLicenseProductCode.esriLicenseProductCodeAdvanced:
                    System.Diagnostics.Debug.WriteLine("LIC: Minimālis pieprasītais licences līmenis ir Advanced");
                    break;
                default:
                    break;
            }
            // All three statuses are read before any Initialize call, so the checks below compare
            // these snapshots and not the state left by an earlier step.
            esriLicenseStatus BasicOKLevel = arcOInitialize.IsProductCodeAvailable(esriLicenseProductCode.esriLicenseProductCodeBasic);
            esriLicenseStatus StandardOKLevel = arcOInitialize.IsProductCodeAvailable(esriLicenseProductCode.esriLicenseProductCodeStandard);
            esriLicenseStatus AdvancedOKLevel = arcOInitialize.IsProductCodeAvailable(esriLicenseProductCode.esriLicenseProductCodeAdvanced);
            bool licenceok = false;
            if (minLevelCode == esriLicenseProductCode.esriLicenseProductCodeBasic
                && BasicOKLevel == esriLicenseStatus.esriLicenseAvailable)
            {
                System.Diagnostics.Debug.WriteLine("LIC: Basic licence pieejama");
                arcOInitialize.Initialize(esriLicenseProductCode.esriLicenseProductCodeBasic);
                System.Diagnostics.Debug.WriteLine("LIC: Basic licence iegūta");
                licenceok = true;
            }
            else if (BasicOKLevel == esriLicenseStatus.esriLicenseAlreadyInitialized)
            {
                System.Diagnostics.Debug.WriteLine("LIC: Basic licence jau ir inicializēta");
                licenceok = true;
            }

            // Example: with minimum Standard, Basic available, Standard unavailable and Advanced
            // available, the Basic step is skipped because the minimum is not Basic. This step
            // finds Standard unavailable, and the Advanced step then initializes Advanced.
            if (licenceok == false && (minLevelCode == esriLicenseProductCode.esriLicenseProductCodeBasic ||
                minLevelCode == esriLicenseProductCode.esriLicenseProductCodeStandard) && StandardOKLevel == esriLicenseStatus.esriLicenseAvailable)
            {
                System.Diagnostics.Debug.WriteLine("LIC: Standart licence pieejama");
                arcOInitialize.Initialize(esriLicenseProductCode.esriLicenseProductCodeStandard);
                System.Diagnostics.Debug.WriteLine("LIC: Standart licence iegūta");
                licenceok = true;
            }
            else if (StandardOKLevel == esriLicenseStatus.esriLicenseAlreadyInitialized)
            {
                System.Diagnostics.Debug.WriteLine("LIC: Standart licence jau ir inicializēta");
                licenceok = true;
            }


            if (licenceok == false && (minLevelCode == esriLicenseProductCode.esriLicenseProductCodeBasic ||
                minLevelCode == esriLicenseProductCode.esriLicenseProductCodeStandard ||
                minLevelCode == esriLicenseProductCode.esriLicenseProductCodeAdvanced) && AdvancedOKLevel == esriLicenseStatus.esriLicenseAvailable)
            {
                System.Diagnostics.Debug.WriteLine("LIC: Advanced licence pieejama");
                arcOInitialize.Initialize(esriLicenseProductCode.esriLicenseProductCodeAdvanced);
                System.Diagnostics.Debug.WriteLine("LIC: Advanced licence iegūta");
                licenceok = true;
            }
            else if (AdvancedOKLevel == esriLicenseStatus.esriLicenseAlreadyInitialized)
            {
                System.Diagnostics.Debug.WriteLine("LIC: Advanced licence jau ir inicializēta");
                licenceok = true;
            }

            // Reached when no level was initialized here or already initialized; a minimum outside
            // the three levels can only succeed through an already initialized level.
            if (licenceok == false)
            {
                System.Diagnostics.Debug.WriteLine("LIC: Licence nav pieejama");
                throw new Exception("Licence nav pieejama");
            }
        }



    }
}
