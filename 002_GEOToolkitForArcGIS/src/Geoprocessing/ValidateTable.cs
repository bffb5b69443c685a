/*
 * Checks each record of a table view or feature layer against its geodatabase validation rules and
 * reports every invalid row as a warning rather than stopping. ParameterInfo declares the input
 * view, an optional SQL expression bound to it, and a derived output that takes the input's
 * schema. Execute reads those values in the same order, then walks either the IDs of an existing
 * selection or a cursor over rows matching the combined where clause. Each row is validated,
 * reported, released and counted toward progress, and a cancel request ends the loop early. The
 * shown code writes no rows.
 */
using System;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.esriSystem;
using System.Runtime.InteropServices;
using GEOToolkitHelperTools;
using ESRI.ArcGIS.Geometry;
using System.Windows.Forms;
using GEOToolkitHelperTools.OtherHelpers;
using GEOToolkitHelperTools.GeoprocessingHelpers;

namespace GEOToolkitForArcGIS.Geoprocessing
{
    using System;
    using ESRI.ArcGIS.Carto;
    using ESRI.ArcGIS.DataSourcesFile;
    using ESRI.ArcGIS.Geoprocessing;
    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.esriSystem;
    using System.Runtime.InteropServices;
    using GEOToolkitHelperTools;
    using ESRI.ArcGIS.Geometry;
    using System.Windows.Forms;
    using GEOToolkitHelperTools.OtherHelpers;
    using GEOToolkitHelperTools.GeoprocessingHelpers;

    /// <summary>
    /// The tool identifies itself by the function name "ValidateTable" from the shared
    /// geoprocessing factory, with a readable label for tool dialogs.
    /// </summary>
    public class ValidateTable : GpToolBase
    {
        public ValidateTable()
            : base("ValidateTable", "Validate table records",
                (IName)GlobalTools.GetGpFactory.GetFunctionName("ValidateTable"))
        {
        }

        /// <summary>
        /// Entries are added in the order Execute reads them through ParamEnum, so reordering
        /// parameters here needs matching changes there.
        /// </summary>
        public override IArray ParameterInfo
        {
            get
            {
                IArray parameters = new ArrayClass();

                IGPParameterEdit3 Param0 = new GPParameterClass();
                Param0.DataType = new GPTableViewTypeClass();
                Param0.Value = new GPTableViewClass();
                Param0.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                Param0.DisplayName = "Calculate Table";
                Param0.Name = "WorkTable";
                Param0.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(Param0);

                IGPParameterEdit3 Param1 = new GPParameterClass();
                Param1.DataType = new GPSQLExpressionTypeClass();
                Param1.Value = new GPSQLExpressionClass();
                Param1.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                Param1.DisplayName = "Query for Calculate Table";
                Param1.Name = "WorkTableQuery";
                // The dependency lets the SQL expression builder offer the fields of the chosen
                // WorkTable.
                Param1.AddDependency("WorkTable");
                Param1.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(Param1);

                IGPParameterEdit3 Param2 = new GPParameterClass();
                Param2.DataType = new GPTableViewTypeClass();
                Param2.Value = new GPTableViewClass();
                IGPTableSchema Schema0 = new GPTableSchemaClass();
                IGPSchema Schema1 = (IGPSchema)Schema0;
                // CloneDependency makes the derived output take on the schema of the parameter it
                // depends on, WorkTable.
                Schema1.CloneDependency = true;
                Param2.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                Param2.DisplayName = "OutputTable";
                Param2.Name = "out_table";
                // As a derived parameter it gets no value from the user and mirrors the input
                // view.
                Param2.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                Param2.Schema = Schema1;
                Param2.AddDependency("WorkTable");
                parameters.Add(Param2);

                return parameters;
            }
        }

        public override void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
                // The releaser frees the COM objects handed to ManageLifetime, either the ID
                // enumeration or the cursor, when the block exits, including on an exception.
                using (var disposer = new ComReleaser())
                {
                    ITable workTable;
                    IQueryFilter workTableQueryFilter;
                    ICursor rowCursor = null;
                    IRow row;
                    bool isSelection = false;
                    ITableSelection pTableSelection = null;
                    IFeatureSelection pFSelection = null;
                    ISelectionSet pSSet = null;
                    IEnumIDs pSEnumIDs = null;
                    GpEditInfo currentProgress = null;

                    // The enumerator starts on the first parameter, WorkTable, and NextParameter
                    // below moves to WorkTableQuery, so this read order must follow ParameterInfo.
                    var pEnumVarViews = new ParamEnum(paramvalues);
                    IGPValue valueOfTable = GpUtilities.UnpackGPValue(pEnumVarViews.EnumeratorCurrent);
                    // The decoded filter can be null, which the null-conditional read of its where
                    // clause below allows for.
                    GpUtilities.DecodeTableView(valueOfTable, out workTable, out workTableQueryFilter);

                    // Standalone tables and feature layers expose their selections through
                    // different interfaces, so each data type is checked on its own; any other
                    // type leaves isSelection false and rows come from the query.
                    if (valueOfTable.DataType.Name == "GPTableView")
                    {
                        pTableSelection = (ITableSelection)GpUtilities.DecodeStandaloneTable(valueOfTable);
                        pSSet = pTableSelection.SelectionSet;
                        // An empty selection counts as no selection, so the whole filtered view is
                        // processed instead.
                        if (pSSet != null && pSSet.Count != 0)
                        {
                            isSelection = true;
                            message.AddMessage("   ... Selection found in Table. Selection will be used.");
                        }
                    }

                    if (valueOfTable.DataType.Name == "GPFeatureLayer")
                    {
                        pFSelection = (IFeatureSelection)GpUtilities.DecodeLayer(valueOfTable);
                        pSSet = pFSelection.SelectionSet;
                        if (pSSet != null && pSSet.Count != 0)
                        {
                            isSelection = true;
                            message.AddMessage("   ... Selection found in Table. Selection will be used.");
                        }
                    }

                    // Stops with a tool error before any progress setup when the view could not be
                    // resolved to a table.
                    if (workTable == null)
                    {
                        message.AddError(2, "Cannot find Source Table...");
                        return;
                    }

                    // The second parameter narrows the table view's own definition query, and
                    // together they decide which rows are read when there is no selection.
                    string layerQuery = workTableQueryFilter?.WhereClause, toolQuery = pEnumVarViews.NextParameter.Value.GetAsText();
                    workTableQueryFilter = new QueryFilterClass()
                    {
                        WhereClause = GpComonTool.NarrowWhereClause(layerQuery, toolQuery)
                    };

                    // With a selection the where clause is ignored: 3 selected rows give a count
                    // of 3 even if the query would match thousands.
                    int recordcount = isSelection ? pSSet.Count : workTable.RowCount(workTableQueryFilter);

                    // The progressor is set to run from 0 to recordcount in steps of 1.
                    var pStepProgressor = (IStepProgressor)trackcancel;
                    if (pStepProgressor != null)
                    {
                        pStepProgressor.MinRange = 0;
                        pStepProgressor.MaxRange = recordcount;
                        pStepProgressor.StepValue = 1;
                        pStepProgressor.Message = "Progress";
                        pStepProgressor.Position = 0;
                    }

                    message.AddMessage(string.Format("\t... {0} records for calculation", recordcount));
                    pStepProgressor?.Show();

                    // RecStep 500 is only a starting interval; CalcRecStep adjusts it to the
                    // record count, and the same object is passed by reference to
                    // GpCalcRestartCount once per row.
                    currentProgress = new GpEditInfo()
                    {
                        Message = message,
                        RecStep = 500,
                    };
                    currentProgress.CalcRecStep(recordcount);

                    // The first row is fetched before the loop; Next returns -1 after the last ID,
                    // which becomes a null row and ends the loop.
                    if (isSelection)
                    {
                        pSEnumIDs = pSSet.IDs;
                        disposer.ManageLifetime(pSEnumIDs);
                        var pid = pSEnumIDs.Next();
                        row = pid != -1 ? workTable.GetRow(pid) : null;
                    }
                    else
                    {
                        // A recycling cursor may reuse the same row object on each NextRow call,
                        // so a row must not be kept past its own iteration.
                        rowCursor = workTable.Search(workTableQueryFilter, true);
                        disposer.ManageLifetime(rowCursor);
                        row = rowCursor.NextRow();
                    }

                    while (row != null)
                    {
                        // Checking before each row means a cancel leaves the current and later
                        // rows unvalidated.
                        if (trackcancel != null && !trackcancel.Continue())
                        {
                            break;
                        }

                        // A row whose object does not implement IValidate gets a warning instead
                        // of failing the tool.
                        var validate = row as IValidate;
                        try
                        {
                            string validateErrorDescription;
                            if (validate == null)
                            {
                                message.AddWarning(string.Format("\t\t... row with OID: [{0}] cannot be validated. Cannot get validator object.", row.OID));
                            }
                            else if (!validate.Validate(out validateErrorDescription))
                            {
                                message.AddWarning(string.Format("\t\t... row is invalid - OID: [{0}] - error: {1}", row.OID, validateErrorDescription));
                            }

                            if (row != null)
                            {
                                // Releasing each finished row keeps COM references from piling up
                                // over large tables.
                                ComReleaser.ReleaseCOMObject(row);
                            }
                        }
                        catch (Exception e)
                        {
                            // Catching per row lets one failing row be reported while the rest are
                            // still checked; a null subtype code gets a short message, any other
                            // exception is written out in full.
                            if (e.ToString().Contains("The value of the subtype code is NULL."))
                            {
                                message.AddWarning(string.Format("\t\t... row is invalid - OID: [{0}] - error: The value of the subtype code is NULL.", row.OID));
                            }
                            else
                            {
                                message.AddWarning(string.Format("\t\t... row is invalid - OID: [{0}] - error: {1}", row.OID, e));
                            }
                        }

                        // Called for failed rows as well, so progress counts every row visited.
                        GpSupportTools.GpCalcRestartCount(ref currentProgress);

                        // Advancing mirrors the first fetch above so both sources end the loop the
                        // same way.
                        if (isSelection)
                        {
                            var pid = pSEnumIDs.Next();
                            row = pid != -1 ? workTable.GetRow(pid) : null;
                        }
                        else
                        {
                            row = rowCursor.NextRow();
                        }
                    }

                    // Continue is asked again after the loop to tell a cancelled run from one that
                    // reached the last row.
                    if (trackcancel != null && !trackcancel.Continue())
                    {
                        message.AddWarning("Processing canceled...");
                    }

                    // Forcing a collection and waiting for finalizers, here and again after the
                    // releaser is disposed, frees COM wrappers the runtime still holds.
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                    pStepProgressor?.Hide();
                }

                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
            catch (Exception ex)
            {
                // Any failure outside the per-row handler is logged as a tool error and rethrown
                // so the caller also sees it.
                message.AddError(2, ex.ToString());
                throw;
            }
        }
    }
}
