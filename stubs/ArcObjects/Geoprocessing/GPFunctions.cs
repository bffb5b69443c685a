// A stand-in for ArcObjects, not the real library: geoprocessing functions, function factories, function names and environments.
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;

namespace ESRI.ArcGIS.Geodatabase
{
    using ESRI.ArcGIS.Geoprocessing;

    /// <summary>The name of a geoprocessing function; also an IName.</summary>
    public interface IGPName : IName
    {
        string Name { get; set; }
        string DisplayName { get; set; }
        string Category { set; }
        string Description { set; }
        IGPFunctionFactory Factory { set; }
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

    /// <summary>
    /// No members are declared here, unlike ArcObjects, where this enumerator has Next and Reset.
    /// </summary>
    public interface IEnumGPEnvironment
    {
    }

    /// <summary>
    /// No members are declared here either, so nothing can be looked up through it, unlike the
    /// ArcObjects environment manager, which offers lookups such as FindEnvironment.
    /// </summary>
    public interface IGPEnvironmentManager
    {
    }

    /// <summary>An environment manager holding no environments (the tools read none).</summary>
    public class GPEnvironmentManager : IGPEnvironmentManager
    {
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
