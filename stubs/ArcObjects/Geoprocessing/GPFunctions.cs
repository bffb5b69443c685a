// A stand-in for ArcObjects, not the real library: geoprocessing functions, function factories, function names and environments.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;

namespace ESRI.ArcGIS.Geodatabase
{
    using ESRI.ArcGIS.Geoprocessing;

    /// <summary>The name of a geoprocessing function; also an IName whose Open gives the function.</summary>
    public interface IGPName : IName
    {
        string Name { get; set; }
        string DisplayName { get; set; }
        string Category { get; set; }
        string Description { get; set; }
        IGPFunctionFactory Factory { get; set; }
    }

    public interface IEnumGPName
    {
        /// <summary>The next name, or null after the last.</summary>
        IGPName Next();
        void Reset();
    }

}

namespace ESRI.ArcGIS.Geoprocessing
{
    using ESRI.ArcGIS.Geodatabase;

    public interface IGPEnvironment
    {
        string Name { get; }
        IGPValue Value { get; set; }
    }

    public interface IEnumGPEnvironment
    {
        IGPEnvironment Next();
        void Reset();
    }

    public interface IGPEnvironmentManager
    {
        IEnumGPEnvironment GetEnvironments();
        IGPEnvironment FindEnvironment(string name);
    }

    /// <summary>An environment manager holding no environments (the tools read none).</summary>
    public class GPEnvironmentManager : IGPEnvironmentManager
    {
        private readonly System.Collections.Generic.List<IGPEnvironment> environments = new System.Collections.Generic.List<IGPEnvironment>();

        public IEnumGPEnvironment GetEnvironments() { return new EnumGPEnvironment(environments); }

        public IGPEnvironment FindEnvironment(string name)
        {
            return environments.Find(e => string.Equals(e.Name, name, System.StringComparison.OrdinalIgnoreCase));
        }

        private class EnumGPEnvironment : IEnumGPEnvironment
        {
            private readonly System.Collections.Generic.List<IGPEnvironment> list;
            private int next;
            public EnumGPEnvironment(System.Collections.Generic.List<IGPEnvironment> list) { this.list = list; }
            public IGPEnvironment Next() { return next < list.Count ? list[next++] : null; }
            public void Reset() { next = 0; }
        }
    }

    public class GPEnvironmentManagerClass : GPEnvironmentManager { }

    public interface IGPFunction
    {
        string Name { get; }
        string DisplayName { get; }
        IArray ParameterInfo { get; }
        IName FullName { get; }
        int HelpContext { get; }
        string HelpFile { get; }
        string MetadataFile { get; }
        UID DialogCLSID { get; }
        bool IsLicensed();
        IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr);
        void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message);
        object GetRenderer(IGPParameter param);
    }

    public interface IGPFunction2 : IGPFunction
    {
        void UpdateParameters(IArray paramvalues, IGPEnvironmentManager envMgr);
        void UpdateMessages(IArray paramvalues, IGPEnvironmentManager envMgr, IGPMessages messages);
    }

    public interface IGPFunctionFactory
    {
        string Name { get; }
        string Alias { get; }
        UID CLSID { get; }
        IGPFunction GetFunction(string name);
        IGPName GetFunctionName(string name);
        IEnumGPName GetFunctionNames();
        IEnumGPEnvironment GetFunctionEnvironments();
    }

    public interface IGPFunctionName
    {
        /// <summary>The function this name stands for, made by its factory.</summary>
        IGPFunction Function { get; }
    }

    public class GPFunctionName : IGPFunctionName, IGPName
    {
        public GPFunctionName()
        {
            Name = string.Empty;
            DisplayName = string.Empty;
            Category = string.Empty;
            Description = string.Empty;
        }

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public IGPFunctionFactory Factory { get; set; }

        /// <summary>The name string is the factory's name and the function's name, "factory/function".</summary>
        public string NameString
        {
            get { return (Factory != null ? Factory.Name + "/" : string.Empty) + Name; }
            set
            {
                string v = value ?? string.Empty;
                int slash = v.LastIndexOf('/');
                Name = slash >= 0 ? v.Substring(slash + 1) : v;
            }
        }

        public IGPFunction Function
        {
            get { return Factory == null ? null : Factory.GetFunction(Name); }
        }

        public object Open() { return Function; }
    }

    public class GPFunctionNameClass : GPFunctionName { }

    /// <summary>An array of function names that can also be walked as an IEnumGPName.</summary>
    public class EnumGPName : ESRI.ArcGIS.esriSystem.Array, IEnumGPName
    {
        private int next;

        public IGPName Next()
        {
            while (next < Count)
            {
                IGPName name = get_Element(next++) as IGPName;
                if (name != null) return name;
            }
            return null;
        }

        public void Reset() { next = 0; }
    }

    public class EnumGPNameClass : EnumGPName { }
}
