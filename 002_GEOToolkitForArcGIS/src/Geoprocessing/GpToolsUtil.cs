/*
 * Finds the ConfigAndTemplates folder beside the running assembly and loads two XML configuration
 * objects from it on demand. Each property reads its file on first access, deserializes it with
 * XmlSerializer and keeps the result in a static field. Later calls return that field without
 * touching the file.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using GEOToolkitForArcGIS.ConfigAndTemplates;
using AreaCalculator.Entity;

namespace GEOToolkitForArcGIS.Geoprocessing
{
    public static class GpToolsUtil
    {
        /// <summary>
        /// The config folder sits beside the executing assembly.
        /// </summary>
        public static string ConfigPath { get; } = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "ConfigAndTemplates");

        /// <summary>
        /// Caches for the two configurations, where null means the file has not been loaded yet.
        /// </summary>
        private static ConfAppenderHelper appenderHelperConfig;
        private static ConfAreaCalculator areaCalculatorConfig;

        public static ConfAppenderHelper AppenderHelperConfig
        {
                get
                {
                    // Once a value is cached the file is never read again, so changes to the XML
                    // take effect only in a new process.
                    if (appenderHelperConfig != null) return appenderHelperConfig;
                    var serializer = new XmlSerializer(typeof(ConfAppenderHelper));
                    using FileStream fs = new System.IO.FileStream(LocalConfigFilePath("ConfAppenderHelper"), System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    var retval = (ConfAppenderHelper)serializer.Deserialize(fs);
                    // The using declaration closes the stream also when deserialization throws.
                    fs.Close();
                    // The cache is set only after deserialization succeeds. A missing or malformed
                    // file throws on every access and leaves the field null, so the next access
                    // tries the file again.
                    appenderHelperConfig = retval;
                    return appenderHelperConfig;
                }
        }
        public static ConfAreaCalculator AreaCalculatorConfig
        {
                get
                {
                    // Same lazy load-and-cache pattern as AppenderHelperConfig, applied to
                    // ConfAreaCalculator.xml.
                    if (areaCalculatorConfig != null) return areaCalculatorConfig;
                    var serializer = new XmlSerializer(typeof(ConfAreaCalculator));
                    using FileStream fs = new System.IO.FileStream(LocalConfigFilePath("ConfAreaCalculator"), System.IO.FileMode.Open, System.IO.FileAccess.Read);
                    var retval = (ConfAreaCalculator)serializer.Deserialize(fs);
                    fs.Close();
                    areaCalculatorConfig = retval;
                    return areaCalculatorConfig;
                }
        }

        /// <summary>
        /// Takes a file name without extension, so "ConfAreaCalculator" becomes
        /// ConfigAndTemplates/ConfAreaCalculator.xml.
        /// </summary>
        public static string LocalConfigFilePath(string fileName)
        {
            return Path.Combine(ConfigPath, fileName + ".xml");
        }
    }
}
