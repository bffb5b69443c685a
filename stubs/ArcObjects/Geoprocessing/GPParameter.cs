// A stand-in for ArcObjects, not the real library: geoprocessing parameters.
using System.Collections.Generic;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Geoprocessing
{
    public enum esriGPParameterDirection
    {
        esriGPParameterDirectionInput = 0,
        esriGPParameterDirectionOutput = 1
    }

    public enum esriGPParameterType
    {
        esriGPParameterTypeRequired = 0,
        esriGPParameterTypeOptional = 1,
        esriGPParameterTypeDerived = 2
    }

    /// <summary>Read side of a parameter.</summary>
    public interface IGPParameter
    {
        string Name { get; }
        string DisplayName { get; }
        IGPDataType DataType { get; }
        IGPValue Value { get; }
        esriGPParameterDirection Direction { get; }
        esriGPParameterType ParameterType { get; }
        bool Enabled { get; }
        bool Altered { get; }
        /// <summary>Whether the value is unchanged since the host last validated it.</summary>
        bool HasBeenValidated { get; }
        IGPDomain Domain { get; }
        IGPSchema Schema { get; }
        /// <summary>Names of the parameters this one depends on, as an array of strings.</summary>
        IArray Dependencies { get; }
    }

    public interface IGPParameter3 : IGPParameter
    {
    }

    /// <summary>Write side of a parameter.</summary>
    public interface IGPParameterEdit3
    {
        string Name { set; }
        string DisplayName { set; }
        IGPDataType DataType { set; }
        IGPValue Value { set; }
        esriGPParameterDirection Direction { set; }
        esriGPParameterType ParameterType { set; }
        bool Enabled { set; }
        bool Altered { set; }
        bool HasBeenValidated { set; }
        IGPDomain Domain { set; }
        IGPSchema Schema { set; }
        string Category { set; }
        void AddDependency(string name);
    }

    public class GPParameter : IGPParameter3, IGPParameterEdit3
    {
        private readonly List<string> dependencies = new List<string>();

        public GPParameter()
        {
            Name = string.Empty;
            DisplayName = string.Empty;
            Category = string.Empty;
            Enabled = true;
        }

        public string Name { get; set; }
        public string DisplayName { get; set; }
        public IGPDataType DataType { get; set; }
        public IGPValue Value { get; set; }
        public esriGPParameterDirection Direction { get; set; }
        public esriGPParameterType ParameterType { get; set; }
        public bool Enabled { get; set; }
        public bool Altered { get; set; }
        public bool HasBeenValidated { get; set; }
        public IGPDomain Domain { get; set; }
        public IGPSchema Schema { get; set; }
        public string Category { get; set; }

        public void AddDependency(string name)
        {
            if (!string.IsNullOrEmpty(name) && !dependencies.Contains(name)) dependencies.Add(name);
        }

        public IArray Dependencies
        {
            get
            {
                IArray a = new ESRI.ArcGIS.esriSystem.Array();
                foreach (string d in dependencies) a.Add(d);
                return a;
            }
        }

        public override string ToString() { return Name + " = " + (Value == null ? "" : Value.GetAsText()); }
    }

    public class GPParameterClass : GPParameter { }
}
