/*
 * Exposes a set of geoprocessing tools to ArcGIS through a COM-registered function factory.
 * GetFunctionNames lists thirteen tool descriptions built by CreateGpFunctionNames.
 * GetFunctionName maps a tool name to the same index, and GetFunction creates the tool instance
 * for that name. The name strings must agree in GetFunction, GetFunctionName and the Name set
 * inside CreateGpFunctionNames, so adding a tool means a case in each of those and an entry in
 * GetFunctionNames.
 */
using System;
using System.Linq;
using ESRI.ArcGIS.ADF;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using System.Runtime.InteropServices;

namespace GEOToolkitForArcGIS.Geoprocessing
{
  /// <summary>
  /// The fixed GUID becomes the CLSID returned below and the key under which COM registers the
  /// factory.
  /// </summary>
  [Guid("0EA8E042-7DFD-4E31-ACD9-8DA60353F091")]
  [ComVisible(true)]
  public class FunctionFactory : IGPFunctionFactory
  {
    #region Member variables
    /// <summary>
    /// The function the last call created; null after a call with an unknown name.
    /// </summary>
    private IGPFunction gpFunction;
    #endregion

    #region IGPFunctionFactory Members
    /// <summary>
    /// function factory name
    /// </summary>
    public string Name
    {
      // Factory name, separate from the individual tool names handled below.
      get { return "GEOToolkitForArcGIS"; }
    }
    /// <summary>
    /// function factory alias
    /// </summary>
    public string Alias
    {
      get { return "GEO Toolkit For ArcGIS"; }
    }
    /// <summary>
    /// function factory unique id, which will serve as its registry key name
    /// </summary>
    public UID CLSID
    {
      get
      {
        UID uid = new UIDClass();
        // The "B" format gives the GUID wrapped in braces.
        uid.Value = this.GetType().GUID.ToString("B");
        return uid;
      }
    }

    /// <summary>
    /// returns a concrete geoprocessing function
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public IGPFunction GetFunction(string name)
    {
      // Each call creates a new tool instance and keeps it in gpFunction.
      switch (name)
      {
        case "AddSpatRelatedData":
          gpFunction = new AddSpatRelDataClass();
          break;
        case "AddSpatRelDataReverseClass":
          gpFunction = new AddSpatRelDataReverseClass();
          break;
        case "AddAtribRelDataClass":
          gpFunction = new AddAtribRelDataClass();
          break;
        case "AppenderHelper":
          gpFunction = new AppenderHelperClass();
          break;
        case "GeoSummarize":
          gpFunction = new GeoSummarize();
          break;
        case "MxdValidator":
          gpFunction = new MxdValidator();
          break;
        case "SplitLineByPoint":
          gpFunction = new SplitLineByPoint();
          break;
        case "PointAngleRotate":
          gpFunction = new PointAngleRotate();
          break;
        // The same key "AreaCalculator" is passed by AreaCalculatorClass to its base constructor.
        case "AreaCalculator":
          gpFunction = new AreaCalculatorClass();
          break;
        case "PointsToNaTurns":
          gpFunction = new PointsToNaTurns();
          break;
        case "LineFromPoints":
          gpFunction = new LineFromPoints();
          break;
        case "ValidateTable":
          gpFunction = new ValidateTable();
          break;
        case "AddNearestRelDataClass":
          gpFunction = new AddNearestRelDataClass();
          break;
        // An unknown name returns null, not the previous instance.
        default:
          gpFunction = null;
          break;
      }
      return gpFunction;
    }

    /// <summary>
    /// returns a specified geoprocessing function's fully qualified name
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public IGPName GetFunctionName(string name)
    {
      // Tool names map to the indexes of CreateGpFunctionNames; for example, "AreaCalculator" maps
      // to 8, whose Name is also "AreaCalculator".
      IGPName ipGPName;
      switch (name)
      {
        case "AddSpatRelatedData":
          ipGPName = (IGPName)CreateGpFunctionNames(0); break;
        case "AddSpatRelDataReverseClass":
          ipGPName = (IGPName)CreateGpFunctionNames(1); break;
        case "AddAtribRelDataClass":
          ipGPName = (IGPName)CreateGpFunctionNames(2); break;
        case "AppenderHelper":
          ipGPName = (IGPName)CreateGpFunctionNames(3); break;
        case "GeoSummarize":
          ipGPName = (IGPName)CreateGpFunctionNames(4); break;
        case "MxdValidator":
          ipGPName = (IGPName)CreateGpFunctionNames(5); break;
        case "SplitLineByPoint":
          ipGPName = (IGPName)CreateGpFunctionNames(6); break;
        case "PointAngleRotate":
          ipGPName = (IGPName)CreateGpFunctionNames(7); break;
        case "AreaCalculator":
          ipGPName = (IGPName)CreateGpFunctionNames(8); break;
        case "PointsToNaTurns":
          ipGPName = (IGPName)CreateGpFunctionNames(9); break;
        case "LineFromPoints":
          ipGPName = (IGPName)CreateGpFunctionNames(10); break;
        case "ValidateTable":
          ipGPName = (IGPName)CreateGpFunctionNames(11); break;
        case "AddNearestRelDataClass":
          ipGPName = (IGPName)CreateGpFunctionNames(12); break;
        default:
          // An unknown name gets a new, empty function name with no description or factory set.
          ipGPName = new GPFunctionNameClass();
          break;
      }
      return ipGPName;
    }

    /// <summary>
    /// returns fully qualified names of all supported geoprocessing functions
    /// </summary>
    /// <returns></returns>
    public IEnumGPName GetFunctionNames()
    {
      // The array object also acts as the name enumeration, which is why it can be cast to
      // IEnumGPName on return.
      IArray ipArr = new EnumGPNameClass();
      // Indexes 0 to 12 cover every case of CreateGpFunctionNames, so every tool the factory can
      // build is listed once.
      ipArr.Add(CreateGpFunctionNames(0));
      ipArr.Add(CreateGpFunctionNames(1));
      ipArr.Add(CreateGpFunctionNames(2));
      ipArr.Add(CreateGpFunctionNames(3));
      ipArr.Add(CreateGpFunctionNames(4));
      ipArr.Add(CreateGpFunctionNames(5));
      ipArr.Add(CreateGpFunctionNames(6));
      ipArr.Add(CreateGpFunctionNames(7));
      ipArr.Add(CreateGpFunctionNames(8));
      ipArr.Add(CreateGpFunctionNames(9));
      ipArr.Add(CreateGpFunctionNames(10));
      ipArr.Add(CreateGpFunctionNames(11));
      ipArr.Add(CreateGpFunctionNames(12));

      return (IEnumGPName)ipArr;
    }

    /// <summary>
    /// returns an enumeration of the geoprocessing environments associated with this factory's functions
    /// </summary>
    /// <returns></returns>
    public IEnumGPEnvironment GetFunctionEnvironments()
    {
      // Returns null, so none of these tools declares its own environments.
      return null;
    }
    #endregion

    #region COM Registration Function
    /// <summary>
    /// Runs during COM registration and adds the class to the geoprocessing function factory
    /// category, which lets ArcGIS find it.
    /// </summary>
    [ComRegisterFunction()]
    private static void Reg(string regKey)
    {
      ESRI.ArcGIS.ADF.CATIDs.GPFunctionFactories.Register(regKey);
    }

    /// <summary>
    /// Runs during COM unregistration and removes the class from that same category.
    /// </summary>
    [ComUnregisterFunction()]
    private static void Unreg(string regKey)
    {
      ESRI.ArcGIS.ADF.CATIDs.GPFunctionFactories.Unregister(regKey);
    }

    #endregion

    /// <summary>
    /// Fills a new function name with the display texts of one tool; an index outside 0 to 12
    /// returns the name unfilled.
    /// </summary>
    private IGPFunctionName CreateGpFunctionNames(long index)
    {
      IGPFunctionName ipGPFunctionName = new GPFunctionNameClass();
      switch (index)
      {
        case 0:
        {
          // The same object is filled through IGPName and returned as IGPFunctionName; Factory is
          // set to this factory so the name can later reach GetFunction.
          IGPName ipGPName = (IGPName)ipGPFunctionName;
          ipGPName.Category = "";
          ipGPName.Description = "Copies attributes from a spatially connected feature";
          ipGPName.DisplayName = "Copy spatially connected attribute";
          // The Name here must equal the key used in GetFunction and GetFunctionName, or the tool
          // cannot be created from its name.
          ipGPName.Name = "AddSpatRelatedData";
          ipGPName.Factory = this;
        }
        break;
        case 1:
        {
          IGPName ipGPName = (IGPName)ipGPFunctionName;
          ipGPName.Category = "";
          ipGPName.Description = "Copies attributes from a spatially connected feature (reverse spatial search)";
          ipGPName.DisplayName = "Copy spatially connected attribute (reverse)";
          ipGPName.Name = "AddSpatRelDataReverseClass";
          ipGPName.Factory = this;
        }
        break;
        case 2:
        {
          IGPName ipGPName = (IGPName)ipGPFunctionName;
          ipGPName.Category = "";
          ipGPName.Description = "Copies attribute information from a related table";
          ipGPName.DisplayName = "Copy connected attribute information";
          ipGPName.Name = "AddAtribRelDataClass";
          ipGPName.Factory = this;
        }
        break;
        case 3:
        {
          IGPName ipGPName = (IGPName)ipGPFunctionName;
          ipGPName.Category = "";
          ipGPName.Description = "Does append operation using preconfigured copy configuration";
          ipGPName.DisplayName = "Do preconfigured copy task";
          ipGPName.Name = "AppenderHelper";
          ipGPName.Factory = this;
        }
        break;
        case 4:
        {
          IGPName ipGPName = (IGPName)ipGPFunctionName;
          ipGPName.Category = "";
          ipGPName.Description = "Spatially summarizes attribute from the source layer to the work layer";
          ipGPName.DisplayName = "Spatially summarize attribute";
          ipGPName.Name = "GeoSummarize";
          ipGPName.Factory = this;
        }
        break;
        case 5:
        {
          IGPName ipGPName = (IGPName)ipGPFunctionName;
          ipGPName.Category = "";
          ipGPName.Description = "Validates MXD for inconsistencies in the document layer configuration";
          ipGPName.DisplayName = "Validate MXD";
          ipGPName.Name = "MxdValidator";
          ipGPName.Factory = this;
        }
        break;
        case 6:
        {
          IGPName ipGPName = (IGPName)ipGPFunctionName;
          ipGPName.Category = "";
          ipGPName.Description = "Splits line features by the nearest point";
          ipGPName.DisplayName = "Split line by point";
          ipGPName.Name = "SplitLineByPoint";
          ipGPName.Factory = this;
        }
        break;
        case 7:
        {
          IGPName ipGPName = (IGPName)ipGPFunctionName;
          ipGPName.Category = "";
          ipGPName.Description = "Calculates point angle by the nearest line feature";
          ipGPName.DisplayName = "Calculate point angle by line";
          ipGPName.Name = "PointAngleRotate";
          ipGPName.Factory = this;
        }
        break;
        case 8:
        {
          IGPName ipGPName = (IGPName)ipGPFunctionName;
          ipGPName.Category = "";
          ipGPName.Description = "Calculates intersecting areas using preconfigured parameters";
          // Matches the display name AreaCalculatorClass passes to its base constructor.
          ipGPName.DisplayName = "Intersect area calculator";
          ipGPName.Name = "AreaCalculator";
          ipGPName.Factory = this;
        }
        break;
        case 9:
         {
          IGPName ipGPName = (IGPName)ipGPFunctionName;
          ipGPName.Category = "";
          ipGPName.Description = "Generates Network Analyst turns from points";
          ipGPName.DisplayName = "Generate NA turns from points";
          ipGPName.Name = "PointsToNaTurns";
          ipGPName.Factory = this;
        }
        break;
        case 10:
        {
          IGPName ipGPName = (IGPName)ipGPFunctionName;
          ipGPName.Category = "";
          ipGPName.Description = "Creates lines from points";
          ipGPName.DisplayName = "Create lines from points";
          ipGPName.Name = "LineFromPoints";
          ipGPName.Factory = this;
        }
        break;
        case 11:
        {
          IGPName ipGPName = (IGPName)ipGPFunctionName;
          ipGPName.Category = "";
          ipGPName.Description = "Validates table records";
          ipGPName.DisplayName = "Validate table records";
          ipGPName.Name = "ValidateTable";
          ipGPName.Factory = this;
        }
        break;
        case 12:
        {
          IGPName ipGPName = (IGPName)ipGPFunctionName;
          ipGPName.Category = "";
          ipGPName.Description = "Copies connected attribute from the nearest element";
          ipGPName.DisplayName = "Copy nearest element connected attribute";
          ipGPName.Name = "AddNearestRelDataClass";
          ipGPName.Factory = this;
        }
        break;
      }
      return (ipGPFunctionName);
    }
  }
}
