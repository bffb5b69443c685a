/*
 * Base class for geoprocessing tools that implements both IGPFunction2 and IGPFunction on top of
 * one set of members. Subclasses override ParameterInfo, Execute and, if they need to, the
 * UpdateParameters and UpdateMessages hooks. Each explicit IGPFunction member forwards to a public
 * member with a "1" suffix, which in turn returns or calls the matching IGPFunction2 member. This
 * way the virtual overrides serve both interfaces.
 */
using System.IO;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;

namespace GEOToolkitForArcGIS.Geoprocessing {

  public class GpToolBase : IGPFunction2, IGPFunction {
    #region GpToolBase Members

    /// <summary>
    /// Display name, factory name, tool name and metadata path are all fixed at construction.
    /// </summary>
    private readonly string localDisplayName;
    private readonly IName localtToolIName;
    private readonly string localToolName;
    private readonly string localMetaDataFile;

    public GpToolBase(string toolName, string displayName, IName toolIName) {
      GpUtilities = new GPUtilitiesClass();
      localToolName = toolName;
      localDisplayName = displayName;
      // The metadata path is GpToolsUtil.ConfigPath joined with the tool name plus ".xml". For
      // example, "GeoSummarize" gives GeoSummarize.xml in that folder.
      localMetaDataFile = Path.Combine(GpToolsUtil.ConfigPath, localToolName + ".xml");
      localtToolIName = toolIName;
    }

    #endregion

    #region IGPFunction2 Members

    public string Name {
      get { return localToolName; }
    }

    public string DisplayName {
      get {
        return localDisplayName;
      }
    }

    /// <summary>
    /// Returns null unless a subclass overrides it; Validate copies whatever this returns into
    /// Parameters.
    /// </summary>
    public virtual IArray ParameterInfo {
      get { return null; }
    }

    public virtual IName FullName {
      get { return localtToolIName; }
    }

    public int HelpContext {
      get { return 0; }
    }

    public string HelpFile {
      get { return string.Empty; }
    }

    public string MetadataFile {
      get { return localMetaDataFile; }
    }

    public UID DialogCLSID {
      get { return null; }
    }

    /// <summary>
    /// Filled from ParameterInfo on the first Validate call and reused afterwards, so later changes
    /// to ParameterInfo are not picked up.
    /// </summary>
    public IArray Parameters {
      get;
      set;
    }

    public GPUtilities GpUtilities {
      get;
      set;
    }

    public virtual IGPMessages Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr) {
      // Parameters is cached first because InternalValidate needs the parameter definitions to
      // check paramvalues against.
      if (Parameters == null)
        Parameters = ParameterInfo; //Set Parameters as array of IGPParameter type
      if (updateValues) {
        //Call an overrideable method to update the dependent parameters using paramvalues
        UpdateParameters(paramvalues, envMgr);
      }
      // Built-in validation runs after UpdateParameters, so it sees the updated values.
      // UpdateMessages then gets the resulting messages so it can add to them.
      IGPMessages message = GpUtilities.InternalValidate(Parameters, paramvalues, updateValues, true, envMgr);
      UpdateMessages(paramvalues, envMgr, message);
      return message;
    }

    //We may want to modify the current tool parameter values and datatypes for the next tool.
    public virtual void UpdateParameters(IArray paramvalues, IGPEnvironmentManager envMgr) {
    }

    //We may need some information from the next tool in the pipeline to validate the current tool
    public virtual void UpdateMessages(IArray paramvalues, IGPEnvironmentManager envMgr, IGPMessages messages) {
    }

    public virtual void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message) {
    }

    public object GetRenderer(IGPParameter param) {
      return null;
    }  
    
    /// <summary>
    /// Always true, so the tool never reports itself as unlicensed.
    /// </summary>
    public bool IsLicensed() {
      return true; //Indicates if the tool is licensed 
    }
    #endregion

    #region IGPFunction Members

    public object GetRenderer1(IGPParameter pParam) {
      return null;
    }

    /// <summary>
    /// Explicit IGPFunction members start here. Each one delegates through a public "1" member to
    /// the IGPFunction2 counterpart, so overriding the virtual member once covers both interfaces.
    /// </summary>
    object IGPFunction.GetRenderer(IGPParameter param) {
      return GetRenderer1(param);
    }

    public IArray ParameterInfo1 {
      get {
        return ParameterInfo;
      }
    }

    IArray IGPFunction.ParameterInfo {
      get {
        return ParameterInfo1;
      }
    }

    public UID DialogCLSID1 {
      get {
        return DialogCLSID;
      }
    }

    UID IGPFunction.DialogCLSID {
      get {
        return DialogCLSID1;
      }
    }

    public string DisplayName1 {
      get {
        return DisplayName;
      }
    }

    string IGPFunction.DisplayName {
      get {
        return DisplayName1;
      }
    }

    public void Execute1(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message) {
      Execute(paramvalues, trackcancel, envMgr, message);
    }

    /// <summary>
    /// Calls through Execute1 to the virtual Execute, which is what lets a subclass override run
    /// for either interface.
    /// </summary>
    void IGPFunction.Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message) {
      Execute1(paramvalues, trackcancel, envMgr, message);
    }

    public IName FullName1 {
      get {
        return FullName;
      }
    }

    IName IGPFunction.FullName {
      get {
        return FullName1;
      }
    }

    public int HelpContext1 {
      get {
        return HelpContext;
      }
    }

    int IGPFunction.HelpContext {
      get {
        return HelpContext1;
      }
    }

    public string HelpFile1 {
      get {
        return HelpFile;
      }
    }

    string IGPFunction.HelpFile {
      get {
        return HelpFile1;
      }
    }

    public bool IsLicensed1() {
      return IsLicensed();
    }

    bool IGPFunction.IsLicensed() {
      return IsLicensed1();
    }

    public string MetadataFile1 {
      get {
        return MetadataFile;
      }
    }

    string IGPFunction.MetadataFile {
      get {
        return MetadataFile1;
      }
    }

    public string Name1 {
      get {
        return Name;
      }
    }

    string IGPFunction.Name {
      get {
        return Name1;
      }
    }

    public IGPMessages Validate1(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr) {
      return Validate(paramvalues, updateValues, envMgr);
    }

    IGPMessages IGPFunction.Validate(IArray paramvalues, bool updateValues, IGPEnvironmentManager envMgr) {
      return Validate1(paramvalues, updateValues, envMgr);
    }

    #endregion
  }
}
