using System;
using System.IO;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using GpToolRunner;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GEOToolkit.Tests
{
    /// <summary>
    /// A fresh copy of examples/data in a temporary folder, and the runner's code to start tools on it.
    /// </summary>
    public sealed class Sample : IDisposable
    {
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "geotk-" + Guid.NewGuid().ToString("N"));

        public Sample()
        {
            Copy(Path.Combine(Root, "examples", "data"), Folder);
        }

        public static string Root
        {
            get
            {
                var dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(dir, "GEOToolkit.slnx"))) dir = Path.GetDirectoryName(dir);
                return dir;
            }
        }

        /// <summary>Catalog path of a dataset of the copied sample.gdb.</summary>
        public string Path_(string name) { return Path.Combine(Folder, "sample.gdb", name); }

        public ITable Table(string name) { return (ITable)FileStore.OpenDataset(Path_(name)); }

        /// <summary>Runs the runner with these arguments; returns its exit code and what it printed.</summary>
        public static (int Code, string Output) Run(params string[] args)
        {
            return Run(null, args);
        }

        /// <summary>Runs the runner; beforeExecute sees the validated parameters before Execute.</summary>
        public static (int Code, string Output) Run(Action<IArray> beforeExecute, params string[] args)
        {
            var output = new StringWriter();
            int code = ToolRunner.Run(args, output, beforeExecute);
            return (code, output.ToString());
        }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            foreach (var dir in Directory.GetDirectories(from)) Copy(dir, Path.Combine(to, Path.GetFileName(dir)));
        }

        public void Dispose()
        {
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
