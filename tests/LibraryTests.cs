/*
 * Calls helper libraries directly rather than through a tool: licence checkout, registry keys
 * under the current user, COM category registration of the function factory, the installer's error
 * logging, folder copying, DBNull mapping, ComReleaser disposal, the desktop object creator and
 * the linear-objects area calculator. Registry keys and temp folders get fresh GUID names so that
 * runs cannot collide or reuse leftovers, and every folder is deleted in a finally block. The
 * area-calculator test builds a small file geodatabase with Fields and Add, configures one
 * scenario, runs Calc twice and reads the stored area fields back from disk.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using AreaCalculator;
using AreaCalculator.Entity;
using ESRI.ArcGIS;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using GallaDex.Interfaces;
using GallaDex.SupportClasses;
using GEOToolkitForArcGIS.Geoprocessing;
using GEOToolkitHelperTools.OtherHelpers;
using Xunit;

namespace GEOToolkit.Tests
{
    /// <summary>The helper libraries' public calls that no tool makes, and the toolbox's COM registration.</summary>
    public class LibraryTests
    {
        // --- Licensing: the stand-in stands for a licence server that always refuses ---

        [Theory]
        [InlineData(esriLicenseProductCode.esriLicenseProductCodeBasic)]
        [InlineData(esriLicenseProductCode.esriLicenseProductCodeStandard)]
        [InlineData(esriLicenseProductCode.esriLicenseProductCodeAdvanced)]
        public void LicenceIsRefusedAtEveryLevel(esriLicenseProductCode level)
        {
            // Assert.Throws matches the exact type, so GetLicence must throw a plain Exception and
            // not a subclass; its message is compared verbatim.
            var ex = Assert.Throws<Exception>(() => LicenceGetter.GetLicence(level));
            Assert.Equal("Licence nav pieejama", ex.Message);
            // The runtime binding is checked after the refused checkout, so a refusal must not
            // leave the runtime unbound or switched to another product.
            Assert.Equal(ProductCode.Desktop, RuntimeManager.ActiveRuntime.Product);
            // Release is called although nothing was checked out, and it must not throw in that
            // state.
            LicenceGetter.ReleaseLicence();
        }

        // --- Current user's registry (Mono keeps it in a file) ---

        [Fact]
        public void RegistryKeysAreWrittenReadAndDeleted()
        {
            // The "N" format gives 32 hex digits without dashes, so the key is new on every run
            // and no earlier run can satisfy the first assertions.
            string path = @"Software\GEOToolkitTests-" + Guid.NewGuid().ToString("N");
            Assert.False(RegistryHelper.CheckRegistry(path));
            // Reading from a key that does not exist returns the supplied default instead of
            // throwing.
            Assert.Equal("dflt", RegistryHelper.ReadRegistry(path, "Name", "dflt"));

            // Writing to path\Sub also creates path itself, which is why path later has a subkey
            // and its first delete fails.
            Assert.True(RegistryHelper.WriteRegistry(path + @"\Sub", "Name", "value"));
            Assert.True(RegistryHelper.WriteRegistry(path, "Empty", ""));
            Assert.True(RegistryHelper.CheckRegistry(path + @"\Sub"));
            Assert.Equal("value", RegistryHelper.ReadRegistry(path + @"\Sub", "Name", "dflt"));
            Assert.Equal("dflt", RegistryHelper.ReadRegistry(path + @"\Sub", "Missing", "dflt"));
            // A value stored as the empty string reads back as the default, so empty is treated
            // like absent.
            Assert.Equal("dflt", RegistryHelper.ReadRegistry(path, "Empty", "dflt"));

            Assert.False(RegistryHelper.DeleteRegistry(path)); // it has a subkey
            // Deleting bottom-up succeeds, and a second delete of a key that is already gone
            // reports false instead of throwing.
            Assert.True(RegistryHelper.DeleteRegistry(path + @"\Sub"));
            Assert.True(RegistryHelper.DeleteRegistry(path));
            Assert.False(RegistryHelper.DeleteRegistry(path));
            Assert.False(RegistryHelper.CheckRegistry(path));
        }

        /// <summary>
        /// Invokes the factory's private register and unregister methods by reflection and checks
        /// that the category subkey named after the class GUID appears and then disappears.
        /// </summary>
        [Fact]
        public void FactoryRegistersInItsComponentCategory()
        {
            // As the registration machinery does: find the attributed private static methods and pass the class key.
            Type type = typeof(FunctionFactory);
            // Single throws unless exactly one static non-public method carries the attribute, so
            // the test also requires one method of each kind.
            Func<Type, MethodInfo> find = attribute => type.GetMethods(BindingFlags.Static | BindingFlags.NonPublic)
                .Single(m => m.IsDefined(attribute, false));
            // Braced and upper-cased, because that is the form a CLSID key takes under the
            // category key.
            string clsid = "{" + type.GUID.ToString().ToUpperInvariant() + "}";
            string recorded = ESRI.ArcGIS.ADF.CATIDs.GPFunctionFactories.CategoryKey + @"\" + clsid;
            // Invoke takes the arguments as an array; the one argument is the class's key path
            // under HKEY_CLASSES_ROOT\CLSID.
            object[] regKey = { @"HKEY_CLASSES_ROOT\CLSID\" + clsid };

            // Registering before unregistering leaves the registry as the test found it.
            find(typeof(ComRegisterFunctionAttribute)).Invoke(null, regKey);
            Assert.True(RegistryHelper.CheckRegistry(recorded));
            find(typeof(ComUnregisterFunctionAttribute)).Invoke(null, regKey);
            Assert.False(RegistryHelper.CheckRegistry(recorded));
        }

        [Fact]
        public void InstallerLogsRegistrationErrorsAndFailsTheInstall()
        {
            // Mono has no COM registration (RegistrationServices throws NotImplementedException): both steps log it,
            // and the install fails with it.
            string log = Path.Combine(Path.GetTempPath(), "GEOToolkitForArcGISInstallerError.Log");
            var installer = new GEOToolkitForArcGIS.Installer();
            // Install gets an empty state dictionary, and the exception escapes Install after it
            // has been logged.
            Assert.Throws<NotImplementedException>(() => installer.Install(new Hashtable()));
            // The log is read after each step; the second check passes only if Uninstall writes
            // the log from its start and does not append.
            Assert.StartsWith("Install ", File.ReadAllText(log));
            // Uninstall is not wrapped in Assert.Throws, so it must log the same error without
            // rethrowing it.
            installer.Uninstall(new Hashtable());
            Assert.StartsWith("Uninstall ", File.ReadAllText(log));
        }

        // --- Other helpers ---

        [Fact]
        public void CopyFolderCopiesSubfoldersAndOverwrites()
        {
            string root = Path.Combine(Path.GetTempPath(), "geotk-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The target's parent folder "to" does not exist beforehand, so CopyFolder must
                // create the whole path.
                string from = Path.Combine(root, "from"), to = Path.Combine(root, "to", "copy");
                Directory.CreateDirectory(Path.Combine(from, "sub"));
                File.WriteAllText(Path.Combine(from, "a.txt"), "1");
                File.WriteAllText(Path.Combine(from, "sub", "b.txt"), "b");

                OtherTools.CopyFolder(from, to);
                // Changing a.txt between two copies checks that the second copy overwrites the
                // existing file instead of failing or skipping it.
                File.WriteAllText(Path.Combine(from, "a.txt"), "2");
                OtherTools.CopyFolder(from, to);

                Assert.Equal("2", File.ReadAllText(Path.Combine(to, "a.txt")));
                Assert.Equal("b", File.ReadAllText(Path.Combine(to, "sub", "b.txt")));
            }
            finally
            {
                // The delete is recursive and runs even when an assertion has failed.
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void DbValueHelperMapsDbNullToDefault()
        {
            // DBNull becomes default(T), which is 0 for int and null for string; ToString of a
            // null value gives "".
            Assert.Equal(0, new DbValueHelper<int>(DBNull.Value).Value);
            Assert.Null(new DbValueHelper<string>(DBNull.Value).Value);
            Assert.Equal(7, new DbValueHelper<int>(7).Value);
            Assert.Equal("x", new DbValueHelper<string>("x").ToString());
            Assert.Equal("", new DbValueHelper<string>(DBNull.Value).ToString());
            // A boxed short is not converted to int, so reading Value throws InvalidCastException,
            // as an unboxing cast to a different type does.
            Assert.Throws<InvalidCastException>(() => new DbValueHelper<int>((short)7).Value);
        }

        /// <summary>
        /// Counts its Dispose calls, so the test can tell whether ComReleaser disposed it and how
        /// many times.
        /// </summary>
        private sealed class Disposable : IDisposable
        {
            public int Count;
            public void Dispose() { Count++; }
        }

        [Fact]
        public void ComReleaserDisposesWhatIsNotCom()
        {
            var held = new Disposable();
            // ManageLifetime accepts null and plain objects, and when the releaser is disposed
            // only the IDisposable one is disposed, exactly once.
            using (var releaser = new ComReleaser())
            {
                releaser.ManageLifetime(held);
                releaser.ManageLifetime(null);
                releaser.ManageLifetime(new object());
            }
            Assert.Equal(1, held.Count);
            // The static release must neither throw on a non-COM object or on null nor dispose the
            // object again, so the count stays 1.
            ComReleaser.ReleaseCOMObject(held);
            ComReleaser.ReleaseCOMObject(null);
            Assert.Equal(1, held.Count);
        }

        // --- GallaDex: object creator and the per-feature area calculator ---

        [Fact]
        public void DesktopObjectCreatorHandsOutNewObjects()
        {
            // Each New* call must return a separate instance, so filters set up by one caller
            // never share state with another's.
            IObjectCreator creator = new DesktopObjectCreator();
            Assert.NotSame(creator.NewQueryFilter(), creator.NewQueryFilter());
            ISpatialFilter filter = creator.NewSpatialFilter();
            Assert.NotSame(filter, creator.NewSpatialFilter());
            // The projected system built from a code must report that same code as its
            // FactoryCode.
            Assert.Equal(3059, creator.NewSpatialReferenceEnvironment().CreateProjectedCoordinateSystem(3059).FactoryCode);
        }

        [Fact]
        public void LinearObjectsAreaCalculatorInitNeedsLayerAndConfiguration()
        {
            using (var calc = new LinearObjectsAreaCalculator())
            {
                // Init reports bad arguments through its result, with Rezult Error and an
                // ArgumentException in Ex, and does not throw.
                ICalcResult noLayer = calc.Init(new Hashtable { { "configuration", new ConfAreaCalculatorScenario() } });
                Assert.Equal(RezultStatus.Error, noLayer.Rezult);
                Assert.IsType<ArgumentException>(noLayer.Ex);
                // The "layer" key is present but null and the configuration is absent, and this
                // case must fail too.
                ICalcResult noConf = calc.Init(new Hashtable { { "layer", null } });
                Assert.Equal(RezultStatus.Error, noConf.Rezult);
                Assert.IsType<ArgumentException>(noConf.Ex);
            }
        }

        [Fact]
        public void LinearObjectsAreaCalculatorUpdatesParcelAreas()
        {
            string folder = Path.Combine(Path.GetTempPath(), "geotk-" + Guid.NewGuid().ToString("N"));
            try
            {
                // The workspace and both feature classes share one spatial reference, so the
                // parcel and the line overlay without reprojection.
                IWorkspace ws = FileStore.CreateWorkspace(Path.Combine(folder, "calc.gdb"));
                ISpatialReference sr = NtsBridge.SpatialReferenceFromCode(3059);
                var work = (IFeatureClass)FileStore.CreateTable(ws, "work",
                    Fields("ROAD_HA", "FREE_HA", "PRIO_HA", "LINE_HA"), esriGeometryType.esriGeometryPolygon, sr);
                var lines = (IFeatureClass)FileStore.CreateTable(ws, "lines", Fields("WIDTH"), esriGeometryType.esriGeometryPolyline, sr);
                // A 100 m by 100 m square, which is 10 000 m² or 1 ha.
                IFeature parcel = Add(work, "POLYGON ((500000 300000, 500100 300000, 500100 300100, 500000 300100, 500000 300000))");
                Add(lines, "LINESTRING (499950 300050, 500150 300050)"); // 100 m long inside the parcel

                // Maps the work layer's fields into the scenario: the scenario total goes to
                // ROAD_HA, the remainder to FREE_HA, the priority sum to PRIO_HA and each line
                // layer's share to LINE_HA; areas are measured in hectares.
                var conf = new ConfAreaCalculatorScenario
                {
                    ScenarioName = "Roads", WorkLayerBrowseName = "work", MeasureType = "ha",
                    ScenarioAreaField = "ROAD_HA", ScenarioAreaDiferenceField = "FREE_HA",
                    Priorities = new System.Collections.Generic.List<ConfAreaCalcPriority>
                    {
                        new ConfAreaCalcPriority
                        {
                            PriorityAreaField = "PRIO_HA",
                            LinearElements = new System.Collections.Generic.List<ConfLinearElement>
                            {
                                new ConfLinearElement { Layer = "lines", LayerAreaField = "LINE_HA", DefaultWidth = 10 }
                            }
                        }
                    }
                };
                using (var calc = new LinearObjectsAreaCalculator())
                {
                    // Init needs both keys, the layer and the configuration, before Calc can be
                    // used.
                    Assert.Equal(RezultStatus.OK, calc.Init(new Hashtable { { "layer", work }, { "configuration", conf } }).Rezult);
                    ICalcResult first = calc.Calc(parcel);
                    Assert.Equal(RezultStatus.OK, first.Rezult);
                    // UpdatedCount counts rows actually written, so the second run on unchanged
                    // data gives 0.
                    Assert.Equal(1, first.UpdatedCount);
                    ICalcResult again = calc.Calc(parcel); // nothing changes: no row is written
                    Assert.Equal(RezultStatus.OK, again.Rezult);
                    Assert.Equal(0, again.UpdatedCount);
                }

                // Reopening the dataset from disk makes the asserted values the stored ones and
                // not the in-memory feature's.
                IFeature stored = ((IFeatureClass)FileStore.OpenDataset(Path.Combine(folder, "calc.gdb", "work"))).GetFeature(parcel.OID);
                // FREE_HA is the parcel's 1 ha minus the scenario's 0.2 ha, that is 0.8, while
                // PRIO_HA and LINE_HA each receive the single line's 0.2 ha; rounding to four
                // decimals absorbs floating-point error from the buffer geometry.
                double[] areas = new[] { "ROAD_HA", "FREE_HA", "PRIO_HA", "LINE_HA" }
                    .Select(f => Convert.ToDouble(stored.get_Value(stored.Fields.FindField(f)))).ToArray();
                // The width is buffered on each side: a 20 m strip over the 100 m parcel, 0.2 ha of its 1 ha.
                Assert.Equal(new[] { 0.2, 0.8, 0.2, 0.2 }, areas.Select(a => Math.Round(a, 4)));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Builds a field set holding only double fields with the given names.
        /// </summary>
        private static IFields Fields(params string[] doubles)
        {
            var fields = new FieldsClass();
            foreach (string name in doubles) fields.AddField(new FieldClass { Name = name, Type = esriFieldType.esriFieldTypeDouble });
            return fields;
        }

        /// <summary>
        /// Creates, shapes and stores a feature in one step; the returned feature keeps its OID for
        /// the later lookup.
        /// </summary>
        private static IFeature Add(IFeatureClass fc, string wkt)
        {
            IFeature feature = fc.CreateFeature();
            // The WKT is parsed with the class's own shape type and the same spatial-reference
            // code the tables use.
            feature.Shape = NtsBridge.FromWkt(wkt, fc.ShapeType, NtsBridge.SpatialReferenceFromCode(3059));
            feature.Store();
            return feature;
        }
    }
}
