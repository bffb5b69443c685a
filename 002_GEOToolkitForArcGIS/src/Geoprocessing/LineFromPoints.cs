using System;
using System.Collections.Generic;
using System.Linq;

using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataSourcesFile;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using AreaCalculator;
using GEOToolkitHelperTools;
using GEOToolkitHelperTools.OtherHelpers;
using GeoprocessingHelpers = GEOToolkitHelperTools.GeoprocessingHelpers;

namespace GEOToolkitForArcGIS.Geoprocessing
{

    #region Points To Line Processor
    /// <summary>
    /// Geoprocessing function that turns a sorted point stream into line features; the nested
    /// helpers carry all per-line state, and the members at the end of the class decode parameters
    /// and run the loop.
    /// </summary>
    public class LineFromPoints : GpToolBase
    {

    /// <summary>
    /// Per-run state for building lines. ProcessRow compares each row only with the previous row,
    /// so the rows must arrive sorted with equal identify values next to each other, or one logical
    /// line is split into several.
    /// </summary>
    public class PointsToLineHelper : IDisposable {
        /// <summary>
        /// Must be assigned before AddSummField is called, because the field helper's
        /// SourceFieldName setter looks the field up in this table's Fields.
        /// </summary>
        public IObjectClass SourceTable;
        private IFeatureClass outputFeatureClass;
        /// <summary>
        /// Source field indexes whose combined values identify a line; when any of them changes
        /// from the previous row, the current line is closed and the next one starts empty.
        /// </summary>
        private int[] idxIdentifyFields;
        /// <summary>
        /// Source field indexes for parts within a line; when any of them changes, the current line
        /// is closed and the next one starts at its last vertex, so consecutive parts stay
        /// connected.
        /// </summary>
        private int[] idxIdentifyPartFields;
        /// <summary>
        /// One accumulator per output attribute, in the order they were added. DecodeRezultSchema
        /// adds the identify and part fields with statistic "None", so each stored line also
        /// carries their values under the same field names.
        /// </summary>
        private List<PointsToLineFieldsHelper> summFields;

        /// <summary>
        /// The polyline under construction. It is null until the first row, which is what forces
        /// the first row to start a line.
        /// </summary>
        public IPointCollection PointCollection;
        /// <summary>
        /// Zero or less means no limit. When the collection already holds this many points, the
        /// next row starts a connected part, as traced in ProcessRow.
        /// </summary>
        public int MaxPointCount;
        /// <summary>
        /// Zero or less means no limit. When the gap from the last vertex to the new point is at
        /// least this value, a separate line is started and the gap is not bridged.
        /// </summary>
        public int MaxSegLength;
        public string StatsTypeByName = null;

        public PointsToLineHelper() {
            summFields = new List<PointsToLineFieldsHelper>();
        }

        /// <summary>
        /// The object initializer runs StatsTypeByName first, then SourceFieldName, which resolves
        /// the source index and throws KeyNotFoundException when the field is absent, then
        /// OutputFieldName. The output index is resolved later, when OutputFeatureClass is
        /// assigned. A statistic name such as "None" that isn't Min, Max, Avg or Sum maps to
        /// PointsToLineStatsTypes.None.
        /// </summary>
        public void AddSummField (string inName, string statsType, string outName) {
            summFields.Add(new PointsToLineFieldsHelper(this) { StatsTypeByName = statsType, SourceFieldName = inName, OutputFieldName = outName});
        }

        /// <summary>
        /// Values seen in the previous row, one slot per index. The arrays are created by the
        /// IdxIdentifyFields and IdxIdentifyPartFields setters, so both setters must run before the
        /// first ProcessRow.
        /// </summary>
        private object[] lastIdentify;
        private object[] lastPartIdentify;

        /// <summary>
        /// Builds a new field definition for each accumulator, in add order. UpdateParameters uses
        /// the list as the derived schema's extra fields, and Execute adds any of them that the
        /// output class lacks.
        /// </summary>
        public List<IField> GetAddFields {
            get {
                return summFields.Select(fieldsHelper => fieldsHelper.GetOutFieldDef).ToList();
            }
        }

        /// <summary>
        /// Passing the class to every accumulator resolves each output index at once. Each
        /// assignment throws KeyNotFoundException if an output field is missing, which is why
        /// Execute adds absent fields before assigning this property.
        /// </summary>
        public IFeatureClass OutputFeatureClass {
            get {
                return outputFeatureClass;
            }
            set {
                outputFeatureClass = value;
                foreach (PointsToLineFieldsHelper fHelper in summFields) {
                    fHelper.OutputFc = value;
                }
            }
        }

        /// <summary>
        /// The setter also allocates an empty slot array of the same length. Every slot starts
        /// null, so the first row always counts as a change.
        /// </summary>
        public int[] IdxIdentifyFields {
            get {
                return idxIdentifyFields;
            }
            set {
                idxIdentifyFields = value;
                lastIdentify = new object[value.Length];
            }
        }

        public int[] IdxIdentifyPartFields
        {
            get
            {
                return idxIdentifyPartFields;
            }
            set
            {
                idxIdentifyPartFields = value;
                lastPartIdentify = new object[value.Length];
            }
        }

        private int iterator;
        /// <summary>
        /// Decides from the current row whether to close the current line, closes it if needed,
        /// then appends the point and feeds every accumulator. lineCount and duplicateCount belong
        /// to Execute and are passed by reference so the totals cover the whole run. A line break
        /// takes priority over a part break when both apply.
        /// </summary>
        public void ProcessRow (IFeature pFeature, ref int lineCount, ref int duplicateCount, IGPMessages message) {
             bool newLine = false;
            bool newSegLine = false;
            
            // iterator is a field shared by both loops, so it is reset before each loop.
            iterator = 0;
            // Every index is checked and every changed value is stored; the loop doesn't stop at
            // the first change, so all slots are up to date for the next row. Equals compares the
            // boxed values, and DBNull stored from an earlier row equals a later DBNull, so nulls
            // are compared like any other value.
            while (iterator <= IdxIdentifyFields.Length - 1) {
                if (lastIdentify[iterator] == null ||
                    !lastIdentify[iterator].Equals(pFeature.get_Value(IdxIdentifyFields[iterator]))) {
                    newLine = true;
                    lastIdentify[iterator] = pFeature.get_Value(IdxIdentifyFields[iterator]);
                }
                iterator++;
            }

            iterator = 0;
            // Same comparison for the part fields; here a change only marks a connected part
            // break.
            while (iterator <= IdxIdentifyPartFields.Length - 1) {
                if (lastPartIdentify[iterator] == null ||
                    !lastPartIdentify[iterator].Equals(pFeature.get_Value(IdxIdentifyPartFields[iterator]))) {
                    newSegLine = true;
                    lastPartIdentify[iterator] = pFeature.get_Value(IdxIdentifyPartFields[iterator]);
                }
                iterator++;
            }


            // On the very first row the collection doesn't exist yet. ProcNewLine then has nothing
            // to store and only creates the empty polyline and resets the accumulators.
            if (PointCollection == null) {
                newLine = true;
            }
            else if (MaxPointCount > 0 && PointCollection.PointCount >= MaxPointCount) {
                newSegLine = true;
            }

            // The gap is measured as the length of a temporary two-point polyline from the last
            // vertex to the new point, in coordinate units. With MaxSegLength 50, last vertex
            // (0,0) and new point (30,40) the length is 50, which is not below the limit, so a
            // separate line starts.
            if (MaxSegLength > 0) {
                if (PointCollection != null && PointCollection.PointCount > 0) {
                    IPolyline testSegPoly = new PolylineClass();
                    ((IPointCollection)testSegPoly).AddPoint(PointCollection.get_Point(PointCollection.PointCount - 1));
                    ((IPointCollection)testSegPoly).AddPoint((IPoint)pFeature.Shape);
                    if (testSegPoly.Length >= MaxSegLength) {
                        newLine = true;
                    }
                }
            }

            // Without a break the point simply extends the current line.
            if (newLine) {
                ProcNewLine(ref lineCount, message);
            }
            else if (newSegLine) {
                ProcNewLine(ref lineCount, message, true);
            }

            // After a break the collection may already hold the carried vertex, so the duplicate
            // test also applies to the first new point of a connected part.
            if (PointCollection != null && PointCollection.PointCount > 0) {
                IPoint pPointNew = new PointClass();
                pPointNew.PutCoords(((IPoint) pFeature.Shape).X, ((IPoint) pFeature.Shape).Y);
                // A point counts as a duplicate when X and Y, each rounded to one decimal, both
                // match the last vertex. For last vertex (10.04, 5.0) and new point (10.01, 5.03)
                // both pairs round to 10.0 and 5.0, so the point is dropped and counted. The
                // single & evaluates both comparisons.
                if (!(
                    Math.Abs(
                        Math.Round(pPointNew.X, 1) -
                        Math.Round(PointCollection.get_Point(PointCollection.PointCount - 1).X, 1)) < 0.001 &
                    Math.Abs(
                        Math.Round(pPointNew.Y, 1) -
                        Math.Round(PointCollection.get_Point(PointCollection.PointCount - 1).Y, 1)) < 0.001)) {
                    PointCollection.AddPoint(pPointNew);
                } else {
                    // duplicateCount counts dropped duplicate points across the whole run. Execute
                    // reports it once at the end.
                    duplicateCount++;
                }
                    
            }
            else {
                // An empty collection takes the point without a duplicate check. Only X and Y are
                // copied into a new point; the feature's own shape object is not added to the
                // line.
                IPoint pPointNew = new PointClass();
                pPointNew.PutCoords(((IPoint)pFeature.Shape).X, ((IPoint)pFeature.Shape).Y);
                PointCollection.AddPoint(pPointNew);
            }

            // Accumulators run after any break, so this row's values count toward the new line.
            // Dropped duplicate points are still fed to them.
            foreach (PointsToLineFieldsHelper pFieldHelper in summFields) {
                pFieldHelper.ProcessRow(pFeature);
            }
        }

        /// <summary>
        /// ProcNewLine writes the current polyline as a feature and then starts a new empty one.
        /// lineCount counts stored features. Execute also calls it once after the last row to write
        /// the final line.
        /// </summary>
        public void ProcNewLine(ref int lineCount, IGPMessages message, bool isSegment = false) {
                // pLastPoint stays null unless a line is actually stored, so after an empty or
                // one-point line the next part starts empty even in part mode.
                IPoint pLastPoint = null;
                if (PointCollection != null && PointCollection.PointCount > 0) {
                    // A one-point line is not stored and not counted; the warning names the number
                    // of lines stored so far rather than a row.
                    if (PointCollection.PointCount == 1) {
                        message.AddWarning("Ignored line which consisted of only one point: " + lineCount);
                    } else {
                        //polilīnija tiek papildināta ar pēdējo nolasīto punktu, lai segmentu nerastos robs
                        pLastPoint = PointCollection.get_Point(PointCollection.PointCount - 1);

                        // The feature is created before simplification, so it exists even when
                        // Simplify fails.
                        IFeature pFeatureNew = OutputFeatureClass.CreateFeature();
                        ITopologicalOperator3 pTopoOper = (ITopologicalOperator3) PointCollection;
                        
                        try
                        {
                            // IsKnownSimple is cleared before each Simplify call so the geometry
                            // is treated as not yet simplified each time. If Simplify throws, only
                            // a warning is added and the unsimplified polyline is still stored.
                            pTopoOper.IsKnownSimple = false;
                            pTopoOper.Simplify();
                            pTopoOper.IsKnownSimple = false;
                            pTopoOper.Simplify();
                        }
                        catch (Exception)
                        {
                            message.AddWarning("Problems with simplify process for record: " + lineCount);
                        }
                        // The collection object itself becomes the shape; it is not reused
                        // afterwards because a new polyline is created below.
                        pFeatureNew.Shape = (IGeometry) pTopoOper;
                        // Values go to the indexes resolved when OutputFeatureClass was assigned;
                        // an Avg accumulator divides its total by its row count here.
                        foreach (PointsToLineFieldsHelper pFieldHelper in summFields) {
                            pFeatureNew.set_Value(pFieldHelper.IdxOutput, pFieldHelper.Value);
                        }
                        // lineCount grows only for stored features, and Execute passes it to the
                        // edit helpers.
                        pFeatureNew.Store();
                        lineCount++;
                    }
                }

                // A fresh polyline is created on every call, including the first call and after an
                // ignored one-point line.
                PointCollection = new PolylineClass();

                //uzsākam jaunu līniju un liekam tajā pēdējo punktu no iepriekšējās
                if (isSegment && pLastPoint != null) {
                   PointCollection.AddPoint(pLastPoint);
                }
                // Resetting sets each counter to zero, so the next row is taken as the first value
                // of the new line.
                foreach (PointsToLineFieldsHelper pFieldHelper in summFields) {
                    pFieldHelper.Reset();
                }
            }

            /// <summary>
            /// Releases the polyline under construction, disposes every accumulator and drops the
            /// references. summFields becomes null, so ProcessRow and ProcNewLine must not be
            /// called afterwards; Execute calls this only after the final ProcNewLine.
            /// </summary>
            public void Dispose() 
            {
                if(PointCollection != null) ComReleaser.ReleaseCOMObject(PointCollection);
                foreach (PointsToLineFieldsHelper pFieldHelper in summFields)
                {
                    pFieldHelper.Dispose();
                }
                outputFeatureClass = null;
                SourceTable = null;
                summFields = null;
            }
        }
	
	#region helper_class

        /// <summary>
        /// Accumulates one source field over the rows of one line and exposes the result through
        /// Value. Parent must have SourceTable set before SourceFieldName is assigned.
        /// </summary>
        public class PointsToLineFieldsHelper : IDisposable {
            private string sourceFieldName;
            public PointsToLineHelper Parent;
            private IFeatureClass outputFc;
            

            /// <summary>
            /// Holds the raw value of the first row of a line and afterwards the running result. It
            /// can be DBNull when the source row is null.
            /// </summary>
            private object valueStore = null;
            /// <summary>
            /// DBNull reads as 0.0; other values are parsed from their text form with the current
            /// culture, the same culture ToString used to produce it.
            /// </summary>
            private double valueStoreAsDbl {
                get {
                    return Convert.IsDBNull(valueStore) ? 0.0 : Double.Parse(valueStore.ToString());
                } 
            }
            /// <summary>
            /// DBNull reads as an empty string, which sorts before any other text in the Min and
            /// Max comparisons.
            /// </summary>
            private string valueStoreAsStr {
                get {
                    return Convert.IsDBNull(valueStore) ? string.Empty: valueStore.ToString();
                }
            }

            /// <summary>
            /// DBNull reads as the earliest DateTime, so a null stored date loses every Max
            /// comparison and a null incoming date wins every Min comparison.
            /// </summary>
            private DateTime valueStoreAsDate {
                get {
                    return Convert.IsDBNull(valueStore) ? new DateTime(1, 1, 1) : (DateTime)valueStore;
                }
            }
                
            
            /// <summary>
            /// Rows seen since the last Reset. Zero means the next row initializes the store, and
            /// for Avg it is the divisor.
            /// </summary>
            private long valueCounter = 0;
            private int idxSource;
            /// <summary>
            /// Resolved in the OutFc setter; ProcNewLine writes Value at this index.
            /// </summary>
            public int IdxOutput { get; internal set; }

            public PointsToLineFieldsHelper (PointsToLineHelper sender) {
                this.Parent = sender;
            }

            /// <summary>
            /// The store becomes a boxed integer zero, not DBNull, but the next row overwrites it
            /// because the counter is zero.
            /// </summary>
            public void Reset() {
                valueStore = 0;
                valueCounter = 0;
            }

            /// <summary>
            /// Avg returns the total divided by the row count: values 2, 4 and 9 give a total of 15
            /// over 3 rows, so 5. Every other mode returns the store as it is, which may be DBNull
            /// or the boxed type of the source value.
            /// </summary>
            public object Value {
                    
                get {
                    if (StatsType == PointsToLineStatsTypes.Avg) {
                        return valueStoreAsDbl / valueCounter;
                    }

                    return valueStore;
                }
            }
            /// <summary>
            /// Maps the source field type to a category and updates the store according to
            /// StatsType. Field types outside the six listed end in the default branch below and
            /// throw ArgumentException; any exception leaves the counter unchanged and reaches the
            /// catch in Execute.
            /// </summary>
            public void ProcessRow(IRow pRow) {
                string inFieldType;

                switch (pRow.Fields.get_Field(idxSource).Type) {
                    case esriFieldType.esriFieldTypeDate:
                        inFieldType = "Date";
                        break;
                    case esriFieldType.esriFieldTypeDouble:
                    case esriFieldType.esriFieldTypeInteger:
                    case esriFieldType.esriFieldTypeSingle:
                    case esriFieldType.esriFieldTypeSmallInteger:
                        inFieldType = "number";
                        break;
                    case esriFieldType.esriFieldTypeString:
                        inFieldType = "string";
                        break;
                    default:
                        inFieldType = "unsuported";
                        break;
                }

                switch (inFieldType) {
                    case "number":
                        //numeric fields
                        double fValue = 0.0;
                        

                        // The numeric value is read only when a statistic is set; a null source
                        // value stays 0.0.
                        if (StatsType != PointsToLineStatsTypes.None){
                            if (!Convert.IsDBNull(pRow.get_Value(idxSource)))
                                fValue = Double.Parse(pRow.get_Value(idxSource).ToString());
                        }

                        // The first row of a line stores its raw value in every mode, so Min and
                        // Max start from a real value and Sum and Avg include it. With Max and
                        // values 3, 7, 5 the store becomes 3, then 7, and stays 7.
                        if (valueCounter == 0) {
                            valueStore = pRow.get_Value(idxSource);
                        } else {
                            switch (StatsType) {
                                // With no statistic the store simply follows the rows, so the line
                                // keeps the value of its last point.
                                case PointsToLineStatsTypes.None:
                                    valueStore = pRow.get_Value(idxSource);
                                    break;
                                case PointsToLineStatsTypes.Avg:
                                    valueStore = valueStoreAsDbl + fValue;
                                    break;
                                case PointsToLineStatsTypes.Max:
                                    if (valueStoreAsDbl < fValue) {
                                        valueStore = fValue;
                                    }
                                    break;
                                case PointsToLineStatsTypes.Min:
                                    if (valueStoreAsDbl > fValue) {
                                        valueStore = fValue;
                                    }
                                    break;
                                case PointsToLineStatsTypes.Sum:
                                    valueStore = valueStoreAsDbl + fValue;
                                    break;
                                default:
                                    valueStore = pRow.get_Value(idxSource);
                                    break;
                            }
                        }
                        break;
                    // For text fields Avg and Sum throw, but only from the second row of a line,
                    // because the first row always takes the initialization branch.
                    case "string":
                        // strings 
                        string sValue = string.Empty;

                        if (StatsType != PointsToLineStatsTypes.None)
                        {
                            if (!Convert.IsDBNull(pRow.get_Value(idxSource)))
                                sValue = pRow.get_Value(idxSource).ToString();
                        }

                        if (valueCounter == 0)
                        {
                            valueStore = pRow.get_Value(idxSource);
                        }
                        else
                        {
                            switch (StatsType)
                            {
                                case PointsToLineStatsTypes.None:
                                    valueStore = pRow.get_Value(idxSource);
                                    break;
                                case PointsToLineStatsTypes.Avg:
                                    throw new ArgumentException("String atribute cannot agegate using AVG");
                                case PointsToLineStatsTypes.Max:
                                    // Max and Min use String.Compare, a culture-sensitive
                                    // comparison, and keep whichever text sorts last or first.
                                    if (String.Compare(valueStoreAsStr, sValue) < 0)
                                    {
                                        valueStore = sValue;
                                    }
                                    break;
                                case PointsToLineStatsTypes.Min:
                                    if (String.Compare(valueStoreAsStr, sValue) > 0)
                                    {
                                        valueStore = sValue;
                                    }
                                    break;
                                case PointsToLineStatsTypes.Sum:
                                    throw new ArgumentException("String atribute cannot agegate using SUM");
                                default:
                                    valueStore = pRow.get_Value(idxSource);
                                    break;
                            }
                        }
                        break;
                    // The cast to DateTime assumes the source value is a boxed DateTime whenever
                    // it isn't DBNull. As with text, Avg and Sum throw only from the second row
                    // onward.
                    case "Date":
                        //dates
                        DateTime dValue = new DateTime(1, 1, 1);

                        if (StatsType != PointsToLineStatsTypes.None)
                        {
                            if (!Convert.IsDBNull(pRow.get_Value(idxSource)))
                                dValue = (DateTime)pRow.get_Value(idxSource);
                        }

                        if (valueCounter == 0)
                        {
                            valueStore = pRow.get_Value(idxSource);
                        }
                        else
                        {
                            switch (StatsType)
                            {
                                case PointsToLineStatsTypes.None:
                                    valueStore = pRow.get_Value(idxSource);
                                    break;
                                case PointsToLineStatsTypes.Avg:
                                    throw new ArgumentException("Date atribute cannot agegate using AVG");
                                case PointsToLineStatsTypes.Max:
                                    if (valueStoreAsDate < dValue)
                                    {
                                        valueStore = dValue;
                                    }
                                    break;
                                case PointsToLineStatsTypes.Min:
                                    if (valueStoreAsDate > dValue)
                                    {
                                        valueStore = dValue;
                                    }
                                    break;
                                case PointsToLineStatsTypes.Sum:
                                    throw new ArgumentException("Date atribute cannot agegate using SUM");
                                default:
                                    valueStore = pRow.get_Value(idxSource);
                                    break;
                            }
                        }
                        break;
                    default:
                        throw new ArgumentException("Unsuported Field Type");
                }

                // Counted only after a successful update, so the Avg divisor equals the number of
                // accumulated rows.
                valueCounter++;
            }

            /// <summary>
            /// The setter resolves the index in Parent.SourceTable and throws KeyNotFoundException
            /// when the name is not found, so a misspelled source field stops the run while the
            /// helper is being built.
            /// </summary>
            public string SourceFieldName
            {
                get
                {
                    return sourceFieldName;
                }
                set
                {
                    sourceFieldName = value;
                    idxSource = Parent.SourceTable.Fields.FindField(value);
                    if (idxSource == -1)
                        throw new KeyNotFoundException(string.Format("Field [{0}] hasn't been found in the output layer", value));
                }
            }

            /// <summary>
            /// Matching is case-insensitive, so the coded values Min, Max, Sum and Avg map to their
            /// types; any other text, including "None" and an empty string, selects None. A null
            /// name throws on ToUpper.
            /// </summary>
            public string StatsTypeByName
            {
                set
                {
                    switch (value.ToUpper())
                    {
                        case "MIN":
                            StatsType = PointsToLineStatsTypes.Min;
                            break;
                        case "MAX":
                            StatsType = PointsToLineStatsTypes.Max;
                            break;
                        case "AVG":
                            StatsType = PointsToLineStatsTypes.Avg;
                            break;
                        case "SUM":
                            StatsType = PointsToLineStatsTypes.Sum;
                            break;
                        default:
                            StatsType = PointsToLineStatsTypes.None;
                            break;
                    }
                }
            }
            public PointsToLineStatsTypes StatsType { get; set; }

            public string OutputFieldName
            {
                get; set;
            }

            /// <summary>
            /// Builds a new field on every read, copying alias, length, precision, scale and type
            /// from the source field and taking only the name from OutputFieldName. SourceFieldName
            /// must already be set so idxSource is valid.
            /// </summary>
            public IField GetOutFieldDef
            {
                get
                {
                    IFieldEdit fieldEdit = new FieldClass();
                    IField sourceField = Parent.SourceTable.Fields.get_Field(idxSource);

                    fieldEdit.AliasName = sourceField.AliasName;
                    fieldEdit.Name = OutputFieldName;
                    fieldEdit.Length = sourceField.Length;
                    fieldEdit.Precision = sourceField.Precision;
                    fieldEdit.Scale = sourceField.Scale;
                    fieldEdit.Type = sourceField.Type;

                    return fieldEdit;
                }
            }

            /// <summary>
            /// Resolves the output index by OutputFieldName and throws KeyNotFoundException when
            /// the output class lacks that field.
            /// </summary>
            public IFeatureClass OutputFc{
                get{
                    return outputFc;
                }
                set
                {
                    outputFc = value;
                    IdxOutput = value.Fields.FindField(OutputFieldName);
                    if (IdxOutput == -1)
                        throw new KeyNotFoundException(string.Format("Field [{0}] hasn't been found in the output layer", OutputFieldName));
                }
            }

            /// <summary>
            /// Only the reference to the output class is dropped; the accumulated value stays as it
            /// is.
            /// </summary>
            public void Dispose() 
            {
                outputFc = null;
            }
    }
	#endregion

    #endregion
		
	#region IGPFunction2 Members
        /// <summary>
        /// Passes the tool name, its display label and the function name created by the toolkit's
        /// factory to the base class.
        /// </summary>
        public LineFromPoints()
            : base("LineFromPoints", "Create lines from points", GlobalTools.GetGpFactory.GetFunctionName("LineFromPoints"))
        {

        }

        /// <summary>
        /// Execute and UpdateParameters read parameters by position. Index 5 is the summary table
        /// and index 9, the derived output, gets the result schema, so reordering this list changes
        /// what they read.
        /// </summary>
        public override IArray ParameterInfo
        {
            get { 
                // A new array is built on every read, so callers always get fresh parameter
                // objects with their default values.
                IArray parameters = new ArrayClass();

                //PointLayer
                IGPParameterEdit3 gpParameter = new GPParameterClass();
                gpParameter.DataType = new GPFeatureLayerTypeClass();
                gpParameter.Value = new GPFeatureLayerClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Point layer";
                gpParameter.Name = "WorkLayer";

                // The domain only accepts point layers, which ProcessRow relies on when it casts
                // each feature's Shape to IPoint.
                IGPFeatureClassDomain pointDomain = new GPFeatureClassDomainClass();
                pointDomain.AddType(esriGeometryType.esriGeometryPoint);
                gpParameter.Domain = pointDomain as IGPDomain;
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(gpParameter);

                //QueryLayer for calculation layer
                gpParameter = new GPParameterClass();
                gpParameter.DataType = new GPSQLExpressionTypeClass();
                gpParameter.Value = new GPSQLExpressionClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Query for calculation layer";
                gpParameter.Name = "WorkLayerQuery";
                // The dependency lets the expression builder offer the fields of the chosen point
                // layer.
                gpParameter.AddDependency( "WorkLayer");
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(gpParameter);

                //Line identify fields
                gpParameter = new GPParameterClass();
                IGPMultiValueType multiValueType;
                IFieldType fidldType = new FieldTypeClass();
                multiValueType = new GPMultiValueTypeClass();
                multiValueType.MemberDataType = fidldType as IGPDataType;

                gpParameter.DataType = multiValueType as IGPDataType;
                gpParameter.Value = new GPMultiValueClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Line identification fields";
                gpParameter.Name = "WorkLayerIdentifyFields";

                // Field types accepted as line identifiers. The list is the same for the part,
                // sorting and summarized field parameters.
                IGPFieldDomain fieldDomain = new GPFieldDomainClass();
                fieldDomain.AddType(esriFieldType.esriFieldTypeInteger);
                fieldDomain.AddType(esriFieldType.esriFieldTypeSmallInteger);
                fieldDomain.AddType(esriFieldType.esriFieldTypeDouble);
                fieldDomain.AddType(esriFieldType.esriFieldTypeSingle);
                fieldDomain.AddType(esriFieldType.esriFieldTypeString);
                fieldDomain.AddType(esriFieldType.esriFieldTypeDate);
                fieldDomain.AddType(esriFieldType.esriFieldTypeOID);

                gpParameter.Domain = fieldDomain as IGPDomain;
                // The dependency fills the field list from the chosen point layer.
                gpParameter.AddDependency( "WorkLayer");
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(gpParameter);

                //Line segment identification fields
                gpParameter = new GPParameterClass();
                fidldType = new FieldTypeClass();
                multiValueType = new GPMultiValueTypeClass();
                multiValueType.MemberDataType = fidldType as IGPDataType;

                gpParameter.DataType = multiValueType as IGPDataType;
                gpParameter.Value = new GPMultiValueClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Line segment identification fields";
                // Fields whose change starts a connected part. Unlike the identification and
                // sorting fields, they are not part of the sort key in Execute.
                gpParameter.Name = "WorkLayerPartIdentifyFields";

                fieldDomain = new GPFieldDomainClass();
                fieldDomain.AddType(esriFieldType.esriFieldTypeInteger);
                fieldDomain.AddType(esriFieldType.esriFieldTypeSmallInteger);
                fieldDomain.AddType(esriFieldType.esriFieldTypeDouble);
                fieldDomain.AddType(esriFieldType.esriFieldTypeSingle);
                fieldDomain.AddType(esriFieldType.esriFieldTypeString);
                fieldDomain.AddType(esriFieldType.esriFieldTypeDate);
                fieldDomain.AddType(esriFieldType.esriFieldTypeOID);

                gpParameter.Domain = fieldDomain as IGPDomain;
                gpParameter.AddDependency( "WorkLayer");
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(gpParameter);
                

                //Sorting Fields
                gpParameter = new GPParameterClass();
                fidldType = new FieldTypeClass();
                multiValueType = new GPMultiValueTypeClass();
                multiValueType.MemberDataType = fidldType as IGPDataType;

                gpParameter.DataType = multiValueType as IGPDataType;
                gpParameter.Value = new GPMultiValueClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Sorting fields";
                // Execute sorts by the identification fields followed by these fields, so these
                // set the order of points within each line.
                gpParameter.Name = "WorkLayerSortFields";

                fieldDomain = new GPFieldDomainClass();
                fieldDomain.AddType(esriFieldType.esriFieldTypeInteger);
                fieldDomain.AddType(esriFieldType.esriFieldTypeSmallInteger);
                fieldDomain.AddType(esriFieldType.esriFieldTypeDouble);
                fieldDomain.AddType(esriFieldType.esriFieldTypeSingle);
                fieldDomain.AddType(esriFieldType.esriFieldTypeString);
                fieldDomain.AddType(esriFieldType.esriFieldTypeDate);
                fieldDomain.AddType(esriFieldType.esriFieldTypeOID);

                gpParameter.Domain = fieldDomain as IGPDomain;
                gpParameter.AddDependency( "WorkLayer");
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(gpParameter);

                //Summarized fields
                gpParameter = new GPParameterClass();
                // A three-column table: source field, statistic and output field name. The
                // composite domain holds one domain per column, with null for the free-text name
                // column.
                IGPValueTableType valueTableType = new GPValueTableTypeClass();
                IGPValueTable valueTble = new GPValueTableClass();
                IGPCompositeDomain valueTableDomain = new GPCompositeDomainClass();

                IGPFieldDomain f1Domain = new GPFieldDomainClass();
                f1Domain.AddType(esriFieldType.esriFieldTypeInteger);
                f1Domain.AddType(esriFieldType.esriFieldTypeSmallInteger);
                f1Domain.AddType(esriFieldType.esriFieldTypeDouble);
                f1Domain.AddType(esriFieldType.esriFieldTypeSingle);
                f1Domain.AddType(esriFieldType.esriFieldTypeString);
                f1Domain.AddType(esriFieldType.esriFieldTypeDate);
                f1Domain.AddType(esriFieldType.esriFieldTypeOID);

                fidldType = new FieldTypeClass();
                valueTableType.AddDataType(fidldType as IGPDataType, "Lauks", 100, null);
                valueTble.AddDataType(fidldType as IGPDataType);
                valueTableDomain.AddDomain(f1Domain as IGPDomain);


                IGPCodedValueDomain f2Domain = new GPCodedValueDomainClass();
                // Code and display text match, and StatsTypeByName upper-cases whatever it
                // receives before matching.
                f2Domain.AddStringCode("Min", "Min");
                f2Domain.AddStringCode("Max", "Max");
                f2Domain.AddStringCode("Sum", "Sum");
                f2Domain.AddStringCode("Avg", "Avg");

                IGPStringType stringType= new GPStringTypeClass();
                valueTableType.AddDataType(stringType as IGPDataType, "Statistikas veids", 50, null);
                valueTble.AddDataType(stringType as IGPDataType);
                valueTableDomain.AddDomain(f2Domain as IGPDomain);

                stringType = new GPStringTypeClass();
                valueTableType.AddDataType(stringType as IGPDataType, "Lauka nosaukums", 100, null);
                valueTble.AddDataType(stringType as IGPDataType);
                valueTableDomain.AddDomain(null);

                gpParameter.DataType = valueTableType as IGPDataType;
                gpParameter.Value = valueTble as IGPValue;
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Summarized fields";
                gpParameter.Name = "WorkLayerSumFields";
                gpParameter.Domain = valueTableDomain as IGPDomain;
                gpParameter.AddDependency( "WorkLayer");
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(gpParameter);

                //ResultLine Calc Layer
                gpParameter = new GPParameterClass();
                // The existing polyline layer that receives the new features; Execute adds missing
                // output fields to it and opens an edit session on its workspace.
                gpParameter.DataType = new GPFeatureLayerTypeClass();
                gpParameter.Value = new GPFeatureLayerClass();
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Line layer";
                gpParameter.Name = "ResultLayer";

                IGPFeatureClassDomain lineDomain = new GPFeatureClassDomainClass();
                lineDomain.AddType(esriGeometryType.esriGeometryPolyline);
                gpParameter.Domain = lineDomain as IGPDomain;
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;
                parameters.Add(gpParameter);



                //pārtraukšanas kritērijs
                gpParameter = new GPParameterClass();
                // The default of 0 is read as no limit.
                IGPLong lval = new GPLongClass();
                lval.Value = 0;

                gpParameter.DataType = new GPLongTypeClass();
                gpParameter.Value = lval as IGPValue;
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Max number of points (0 means unlimited)";
                gpParameter.Name = "PointCount";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(gpParameter);

                //max līnijas garums
                gpParameter = new GPParameterClass();
                lval = new GPLongClass();
                lval.Value = 0;

                gpParameter.DataType = new GPLongTypeClass();
                gpParameter.Value = lval as IGPValue;
                gpParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                gpParameter.DisplayName = "Max length of the segment (0 means unlimited)";
                gpParameter.Name = "SegLength";
                gpParameter.ParameterType = esriGPParameterType.esriGPParameterTypeOptional;
                parameters.Add(gpParameter);

                //Output feature class as derived parameter
                IGPParameterEdit3 featureParameter = new GPParameterClass();
                featureParameter.DataType = new GPFeatureLayerTypeClass();
                featureParameter.Value = new DEFeatureClassClass();
                IGPFeatureSchema pGPFeatSchema = new GPFeatureSchemaClass();
                IGPSchema pSchema = pGPFeatSchema as IGPSchema;
                pSchema.CloneDependency = true;

                featureParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                featureParameter.DisplayName = "Output FeatureClass";
                featureParameter.Name = "OutFeatureclass";
                featureParameter.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                featureParameter.Schema = pSchema;
                featureParameter.AddDependency("ResultLayer");
                parameters.Add(featureParameter);




                return parameters; 
            }
        }

        public override void UpdateParameters(IArray paramvalues, IGPEnvironmentManager envMgr)
        {
            try
            {
                if (paramvalues != null)
                {
                    IFeatureClass inFeatureClass;
                    IQueryFilter inQFilter;

                    // The schema is only rebuilt once a point layer has been chosen.
                    if (!((IGPParameter)paramvalues.get_Element(0)).Value.IsEmpty())
                    {
                        (GpUtilities as IGPUtilities).DecodeFeatureLayer((GpUtilities as IGPUtilities).UnpackGPValue(paramvalues.get_Element(0)), out inFeatureClass, out inQFilter);
                        if (inFeatureClass != null)
                        {
                            try
                            {
                                // A throwaway helper used only to collect the output field
                                // definitions. Its field lookups throw for incomplete or invalid
                                // input, and the empty catch below then leaves the derived schema
                                // as it was.
                                PointsToLineHelper createHelper = new PointsToLineHelper();
                                createHelper.SourceTable = inFeatureClass;
                                GeoprocessingHelpers.ParamEnum paramEnum = new GeoprocessingHelpers.ParamEnum(paramvalues);
                                // Steps over the layer and the query, as Execute reads them, to stand right
                                // before the identify fields.
                                paramEnum.MoveNext();
                                paramEnum.MoveNext();

                                // Called without messages, so missing fields are not reported here
                                // and no severity checks run.
                                IFields resultFields = DecodeRezultSchema(paramEnum, paramvalues, inFeatureClass, createHelper);
                                IGPParameter3 resultParam = (IGPParameter3)paramvalues.get_Element(9); 
                                IGPFeatureSchema resultSchema = (IGPFeatureSchema)resultParam.Schema;
                                resultSchema.AdditionalFields = resultFields;
                                

                            }
                            catch
                            {
                            }
                        }
                    }
                    
                    // Proposes a default output name for each summary row whose source field and
                    // statistic are set but whose name is empty, in the form field_statistic; for
                    // example, field SPEED with Avg becomes SPEED_Avg.
                    if (!((IGPParameter)paramvalues.get_Element(5)).Value.IsEmpty())
                    {
                        IGPValueTable valueTable = (IGPValueTable)((IGPParameter)paramvalues.get_Element(5)).Value;
                        int i = 0;
                        while (i <= valueTable.RecordCount - 1)
                        {
                            IArray rsArray = valueTable.GetRecord(i);
                            if (rsArray.get_Element(0) != null && !(rsArray.get_Element(0) as IGPValue).IsEmpty()) {
                                if (rsArray.get_Element(0) != null && !(rsArray.get_Element(1) as IGPValue).IsEmpty())
                                {
                                    if (rsArray.get_Element(2) != null && (rsArray.get_Element(2) as IGPValue).IsEmpty()) {
                                        (rsArray.get_Element(2) as IGPValue).SetAsText((rsArray.get_Element(0) as IGPValue).GetAsText() + "_" + (rsArray.get_Element(1) as IGPValue).GetAsText());
                                    }
                                }
                            }
                            i += 1;
                        }
                    }


                    


                }
            }
            catch (Exception ex)
            {
                // Any other error during validation is shown in a message box instead of being
                // passed back to the host.
                MessageBox.Show(ex.ToString(), "Error in Update Parameters", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Reads four consecutive parameters from paramEnum: identification fields, part fields,
        /// sorting fields and the summary table. It fills the helper's accumulators and index
        /// arrays, adds the sort key to mystrings and every field name to searchFields, and returns
        /// the output field definitions. When message is null, errors go unreported and the
        /// severity checks are skipped.
        /// </summary>
        public IFields DecodeRezultSchema(GeoprocessingHelpers.ParamEnum paramEnum, 
                    IArray paramvalues,  
                    IFeatureClass sourceFeatureClass,
                    PointsToLineHelper createHelper,
                    IGPMessages message = null,
                    List<string> mystrings = null, 
                    List<string> searchFields = null 
                     )
        {
            // Callers that don't need the name lists may pass null, and then local lists are used.
            if (searchFields == null)
            {
                searchFields = new List<string>();
            }
            if (mystrings == null)
            {
                mystrings = new List<string>();
            }

            //step 3 identify fields
            IGPMultiValue fields = (IGPMultiValue)(GpUtilities as IGPUtilities).UnpackGPValue(paramEnum.NextParameter);
            // A missing identification field logs an error and ends the loop, leaving the
            // remaining slots at 0; with messages the severity check below then stops the run.
            int[] identifyFields = new int[fields.Count];
            for (int i = 0; i <= fields.Count - 1; i++)
            {
                identifyFields[i] = sourceFeatureClass.Fields.FindField(fields.get_Value(i).GetAsText());
                if (identifyFields[i] == -1)
                {
                    if (message != null)
                    {
                        message.AddError(-99999, string.Format("In the output layer {0} identification field {1} couldn't be found!", sourceFeatureClass.AliasName, fields.get_Value(i).GetAsText()));
                    }
                    break;
                }
                mystrings.Add(fields.get_Value(i).GetAsText());
                searchFields.Add(fields.get_Value(i).GetAsText());

                // Each identification field also becomes a last-value accumulator under its own
                // name, so every line records the identifier it was built from.
                createHelper.AddSummField(fields.get_Value(i).GetAsText(), "None", fields.get_Value(i).GetAsText());
            }
            // Assigning the array also allocates the comparison slots ProcessRow uses.
            createHelper.IdxIdentifyFields = identifyFields;
            if (message != null)
            {
                // Any warning or error logged so far, not only the ones from this step, aborts
                // decoding.
                if (message.MaxSeverity > esriGPMessageSeverity.esriGPMessageSeverityInformative)
                {
                    throw new Exception("Error while uncoding parameters!");
                }
                message.AddMessage("... identification fields have been found ... ");
            }

            //step 4 part identify fileld
            fields = (IGPMultiValue)(GpUtilities as IGPUtilities).UnpackGPValue(paramEnum.NextParameter);
            // Part fields are not checked here; a missing name makes AddSummField throw
            // KeyNotFoundException through the SourceFieldName lookup.
            identifyFields = new int[fields.Count];
            for (int i = 0; i <= fields.Count - 1; i++)
            {
                identifyFields[i] = sourceFeatureClass.Fields.FindField(fields.get_Value(i).GetAsText());
                searchFields.Add(fields.get_Value(i).GetAsText());
                createHelper.AddSummField(fields.get_Value(i).GetAsText(), "None", fields.get_Value(i).GetAsText());
            }
            createHelper.IdxIdentifyPartFields = identifyFields;
            if (message != null)
            {
                if (message.MaxSeverity > esriGPMessageSeverity.esriGPMessageSeverityInformative)
                {
                    throw new Exception("Error while uncoding parameters!");
                }
                message.AddMessage("... segment identification fields have been found ... ");
            }

            // steps 5 sorting fields
            fields = (IGPMultiValue)(GpUtilities as IGPUtilities).UnpackGPValue(paramEnum.NextParameter);
            // Sorting fields only extend the sort key and the search list; they get no
            // accumulator.
            identifyFields  = new int[fields.Count];
            for (int i = 0; i <= fields.Count - 1; i++)
            {
                identifyFields[i] = sourceFeatureClass.Fields.FindField(fields.get_Value(i).GetAsText());
                mystrings.Add(fields.get_Value(i).GetAsText());
                searchFields.Add(fields.get_Value(i).GetAsText());
            }
            if (message != null)
            {
                if (message.MaxSeverity > esriGPMessageSeverity.esriGPMessageSeverityInformative)
                {
                    throw new Exception("Error while uncoding parameters!");
                }
                message.AddMessage("...Sorting fields found ... ");
            }

            // steps 6 Statsuma fields
            IGPValueTable sumField = (IGPValueTable)(GpUtilities as IGPUtilities).UnpackGPValue(paramEnum.NextParameter);
            // A missing summary field logs an error but the loop continues, and AddSummField then
            // throws KeyNotFoundException for that name.
            identifyFields = new int[sumField.RecordCount];
            for (int i = 0; i <= sumField.RecordCount - 1; i++)
            {
                IArray tableRow = sumField.GetRecord(i);
                identifyFields[i] = sourceFeatureClass.Fields.FindField(((IGPValue)tableRow.get_Element(0)).GetAsText());
                if (identifyFields[i] == -1)
                {
                    if (message != null)
                    {
                        message.AddError(2, "No summar field has been found in the output layer");
                    }
                }
                searchFields.Add(((IGPValue)tableRow.get_Element(0)).GetAsText());
                // The columns are read in table order: source field, statistic name and output
                // field name.
                createHelper.AddSummField(((IGPValue)tableRow.get_Element(0)).GetAsText(), ((IGPValue)tableRow.get_Element(1)).GetAsText(), ((IGPValue)tableRow.get_Element(2)).GetAsText());
            }
            if (message != null)
            {
                if (message.MaxSeverity > esriGPMessageSeverity.esriGPMessageSeverityInformative)
                {
                    throw new Exception("Error while uncoding parameters!");
                }
                message.AddMessage("... Summar fields found ... ");
            }

            // The definitions are copied into a new Fields collection in accumulator order.
            IFieldsEdit resultLineFCFields = new FieldsClass();
            foreach (IField iField in createHelper.GetAddFields)
            {
                resultLineFCFields.AddField(iField);
            }

            return resultLineFCFields;

        }


            /// <summary>
            /// Decodes the parameters, prepares the output layer and an edit session, sorts the
            /// input points, feeds every row to the helper and finally stores the last line. Every
            /// path out of the row loop stops editing: the catch does it before rethrowing, and the
            /// normal path does it after the cleanup.
            /// </summary>
            public override void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
            {/////////////////////////////** GEOtoolkit start **///////////////////////////////////
                 IGPValue gpvalue;

                    IFeatureClass inFeatureClass;
                    IQueryFilter inQFilter;
                    PointsToLineHelper createHelper = new PointsToLineHelper();

                    // Uncoding Parameters
                    List<string> mystrings;
                    List<string> searchFields;

                    IFeatureSelection featureSelection = null;
                    ISelectionSet mySelectionSet = null;

                    IEnumIDs enumIDs = null;
                    bool hasInputSelection = false;

                    // Both counters are passed by reference into the helper, so they hold run-wide
                    // totals.
                    int lineCount = 0;
                    int duplicateCount = 0;

                GeoprocessingHelpers.ParamEnum paramEnum = new GeoprocessingHelpers.ParamEnum(paramvalues);
                // step 1 input feature layer
                gpvalue = (GpUtilities as IGPUtilities).UnpackGPValue(paramEnum.EnumeratorCurrent);
                (GpUtilities as IGPUtilities).DecodeFeatureLayer(gpvalue, out inFeatureClass, out inQFilter);
                if (inFeatureClass == null)
                {
                    message.AddError(2,"Couldn't open calculate layer...");
                }

                // Only a layer can carry a selection; a plain feature class input skips the
                // selection check.
                if (gpvalue.DataType.Name == "GPFeatureLayer")
                {
                    featureSelection = (IFeatureSelection)(GpUtilities as IGPUtilities).DecodeLayer(gpvalue);
                    mySelectionSet = featureSelection.SelectionSet;
                    if (mySelectionSet != null && mySelectionSet.Count != 0)
                    {
                        hasInputSelection = true;
                        message.AddMessage("   ... Selection found in split (point) layer. Selection will be used.");
                    }
                }

                createHelper.SourceTable = inFeatureClass;

                // step 2 queryfifter; it narrows the layer's own definition query
                string layerQuery = inQFilter?.WhereClause, toolQuery = paramEnum.NextParameter.Value.GetAsText();
                inQFilter = new QueryFilterClass();
                inQFilter.WhereClause = GeoprocessingHelpers.GpComonTool.NarrowWhereClause(layerQuery, toolQuery);
                // With a selection the query is not applied, so the count is the selection size;
                // the count drives the progressor and the edit step.
                int numRecords = (hasInputSelection ? featureSelection.SelectionSet.Count : inFeatureClass.FeatureCount(inQFilter));
                // workspace edit: the output layer's, set once that layer is known
                IWorkspaceEdit workspaceEdit;

                // progressor
                IStepProgressor progressor = (trackcancel as IStepProgressor);
                if (progressor != null)
                {
                    progressor.MinRange = 0;
                    progressor.MaxRange = numRecords;
                    progressor.StepValue = 1;
                    progressor.Message = "Progress";
                    progressor.Position = 0;
                }

                message.AddMessage(string.Format("\t... {0} records for calculation", numRecords));

                mystrings = new List<string>();
                searchFields = new List<string>();

            // Decoding must come before the limits and the output class, because it creates the
            // accumulators that OutputFeatureClass later binds to.
            DecodeRezultSchema( paramEnum,  paramvalues,   inFeatureClass, createHelper, message, mystrings, searchFields); 
                
            // Steps over one parameter before the point limit is read.
            paramEnum.MoveNext();
            
            //step 7 Punktu skaits kritērijs
            gpvalue = (GpUtilities as IGPUtilities).UnpackGPValue(paramEnum.NextParameter);
            // If the text doesn't parse, TryParse leaves 0, which means no limit.
            int.TryParse(gpvalue.GetAsText(), out createHelper.MaxPointCount);
            //step 8 max segmenta garums
            gpvalue = (GpUtilities as IGPUtilities).UnpackGPValue(paramEnum.NextParameter);
            int.TryParse(gpvalue.GetAsText(), out createHelper.MaxSegLength);
            //step 9 output fc
            gpvalue = (GpUtilities as IGPUtilities).UnpackGPValue(paramEnum.NextParameter);
            IFeatureClass resultFC;
            IQueryFilter paramFilter;
            (GpUtilities as IGPUtilities).DecodeFeatureLayer(gpvalue, out resultFC, out paramFilter);
            if (resultFC == null)
            {
                message.AddError(2,"Couldn't open output layer...");
            }

            // Missing output fields are added first, because assigning OutputFeatureClass below
            // throws for any accumulator whose field is absent.
            int addedFields = 0;
            foreach (IField addField in createHelper.GetAddFields)
            {
                if (resultFC.Fields.FindField(addField.Name) == -1)
                {
                    resultFC.AddField(addField);
                    addedFields++;
                }
            }
            if (addedFields > 0)
            {
                message.AddMessage(string.Format("\t... {0} Added absent fields to Feature class.", addedFields));
            }
            createHelper.OutputFeatureClass = resultFC;

            //redaktors un tā galotne
            GeoprocessingHelpers.GpEditInfo editInfo = new GeoprocessingHelpers.GpEditInfo()
            {Message = message, RecStep = 500};

            // RecStep starts at 500 and CalcRecStep derives the step used during the run from
            // numRecords.
            editInfo.CalcRecStep(numRecords);
            // The lines are created in the output layer, so its workspace is the one edited.
            workspaceEdit = (IWorkspaceEdit)((IDataset)resultFC).Workspace;
            // Editing is started on the output layer's workspace before any feature is created.
            GeoprocessingHelpers.GpSupportTools.GpEditStartEditing(ref workspaceEdit, ref resultFC, ref editInfo);

            IFeatureCursor inFCursor = null;
            IFeature pFeature = null;

            if (progressor != null)
            {
                progressor.Show();
            }

            //key sort procedure
            ITableSort tableSort = new TableSortClass();

            // Identification fields come first, then sorting fields, with duplicates removed. For
            // identification field ROUTE and sorting field TIME the key is "ROUTE, TIME", so each
            // route's points arrive together and in time order.
            tableSort.Fields = String.Join(", ", mystrings.Distinct().ToArray());
            
            foreach (string x in mystrings)
                tableSort.set_Ascending(x, true);
            

            // With a selection, the selected rows are sorted and the query is ignored, as in numRecords.
            tableSort.QueryFilter = hasInputSelection ? null : inQFilter;
            tableSort.Table = (ITable)inFeatureClass;
            if (hasInputSelection)
                tableSort.SelectionSet = mySelectionSet;
            // Sorting receives trackcancel, so a cancel request can also reach the sort step.
            tableSort.Sort(trackcancel);

            if (tableSort.Rows != null)
            {
                inFCursor = (IFeatureCursor)tableSort.Rows;
            }


            // With a selection, rows are read in the sorted ID order of the selection set through
            // GetFeature. The sorted cursor is used only when there is no selection.
            if (hasInputSelection)
            {
                // With a selection, features are fetched one at a time by the sorted IDs; -1 marks
                // the end of the IDs.
                enumIDs = tableSort.IDs;
                int oid = enumIDs.Next();
                pFeature = (oid != -1) ? inFeatureClass.GetFeature(oid) : null;
            }
            else
            {
                pFeature = inFCursor.NextFeature();
            }

            // Each feature is released at the end of its iteration by the using block, after the
            // next feature has been fetched.
            while (pFeature != null)
            {
                using (GEOToolkitHelperTools.OtherHelpers.ComReleaser comReleaser = new GEOToolkitHelperTools.OtherHelpers.ComReleaser())
                {
                    comReleaser.ManageLifetime(pFeature);
                    try
                    {
                        createHelper.ProcessRow(pFeature, ref lineCount, ref duplicateCount, message);
                    }
                    catch
                    {
                        // A row that fails (for example Avg on a text field) still releases the
                        // cursor and closes the edit session before the error goes to the host.
                        if (inFCursor != null)
                            ComReleaser.ReleaseCOMObject(inFCursor);
                        GeoprocessingHelpers.GpSupportTools.GpEditStopEditing(ref workspaceEdit, ref editInfo, lineCount);
                        throw;
                    }
                    if (hasInputSelection)
                    {
                        int oid = enumIDs.Next();
                        pFeature = (oid != -1) ? inFeatureClass.GetFeature(oid) : null;
                    }
                    else
                    {
                        pFeature = inFCursor.NextFeature();
                    }
                    
                    // Called after every row with the current line count.
                    GeoprocessingHelpers.GpSupportTools.GpEditRestartEditing(ref workspaceEdit, ref editInfo, lineCount);
                    if (progressor != null)
                        progressor.Step();
                    // On cancel the loop stops, but the line built so far is still stored by the
                    // ProcNewLine call after the loop.
                    if (trackcancel != null && !trackcancel.Continue())
                    {
                        // The warning is added once, after the loop.
                        break;
                    }

                }
            }
            // Stores the last line, which no later row could close; a last line of one point is
            // only reported as a warning.
            createHelper.ProcNewLine(ref lineCount, message);
            if (trackcancel != null && !trackcancel.Continue())
            {
                message.AddWarning("Proccess was stopped due to user cancelling it ...");
            }
            // Dispose must follow the final ProcNewLine, since it clears the accumulators that
            // ProcNewLine writes out.
            createHelper.Dispose();

            if (inFCursor != null) {
                ComReleaser.ReleaseCOMObject(inFCursor);
            }
            // Forces collection and finalizers to run so that COM objects from the run are
            // released before editing stops.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            if (progressor != null)
            {
                progressor.Hide();
            }

            // Editing is stopped last, after all features have been stored and the cursor
            // released.
            GeoprocessingHelpers.GpSupportTools.GpEditStopEditing(ref workspaceEdit, ref editInfo, lineCount);
            // Reports the run-wide number of points dropped as duplicates of the preceding vertex.
            message.AddMessage("             ... Ignored " + duplicateCount + " duplicate points");
        }
        /////////////////////////////** GEOtoolkit end **///////////////////////////////////
        #endregion

    }

    }
