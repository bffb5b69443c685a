/*
 * Holds the runtime tree of scenario, priorities and linear elements, and computes the geometries
 * whose areas are written for each feature. Each element finds intersecting features in its source
 * layer, buffers them by width and unions them. Each priority unions its elements, and the
 * scenario unions its priorities and keeps the part of the feature outside that union. Cutting
 * then intersects every level with the feature and removes lower-numbered priorities from
 * higher-numbered ones. Results from one feature are kept until ResetCalculate releases them,
 * which every DoCalculate calls first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AreaCalculator.Entity;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geodatabase;
using GEOToolkitHelperTools.GeometryHelpers;
using GEOToolkitHelperTools;
using GEOToolkitHelperTools.OtherHelpers;
using AreaCalculator.DA;
using GEOToolkitHelperTools.GeoprocessingHelpers;

namespace AreaCalculator.Model
{
    /// <summary>
    /// Runtime form of one priority, adding the area column index, the element list and the
    /// dissolved and cut geometries of the current feature.
    /// </summary>
    public class RuntimeAreaCalcPriority: ConfAreaCalcPriority
    {
        public int IdxPriorityAreaField { get; set; }
        public List<RuntimeLinearElement> RuntimeLinearElements { get; set; }

        public IGeometry CuttedGeometry { get; set; }
        public IGeometry DisolvedGeometry { get; set; }

        public void DoCalculate(IRow calcObject, IGeometry calcGeometry, IGeometryDef geometryDef)
        {
            ResetCalculate();
            foreach (var element in RuntimeLinearElements)
            {
                element.DoCalculate(calcObject, calcGeometry, geometryDef);
            }

            // Only non-null, non-empty element results go into the union.
            var geometries = RuntimeLinearElements.
                Where(elements => elements.DisolvedGeometry != null && !elements.DisolvedGeometry.IsEmpty).
                Select(elements => elements.DisolvedGeometry).ToArray();


            DisolvedGeometry = GeometryTools.ConstructUnion(geometries, geometryDef);

        }

        /// <summary>
        /// A null geometry gives 0; a non-null geometry that is not an IArea fails the cast.
        /// </summary>
        public double GetArea(IGeometry geometry)
        {
            var area = (IArea)geometry;
            return area?.Area ?? 0;            
        }

        /// <summary>
        /// CuttedGeometry is set only when a dissolved geometry exists; otherwise it stays null
        /// from the reset and reads as zero area. Each element is cut against the same feature
        /// geometry.
        /// </summary>
        public void CutGeometry(IGeometry originalGeometry, IGeometryDef geometryDef)
        {
            if (DisolvedGeometry != null && !DisolvedGeometry.IsEmpty)
            {
                CuttedGeometry = GeometryTools.MyMegaIntersect(DisolvedGeometry, originalGeometry, geometryDef);
            }

            foreach (var element in RuntimeLinearElements)
            {
                element.CutGeometry(originalGeometry, geometryDef);
            }
        }

        /// <summary>
        /// The first call creates the element list that the loader adds to. ComReleaser releases
        /// the held geometries when the using block ends, and the properties are nulled afterwards
        /// so no released object is read again.
        /// </summary>
        public void ResetCalculate()
        {
            if (RuntimeLinearElements != null)
            {
                foreach (var element in RuntimeLinearElements)
                {
                    element.ResetCalculate();
                }
            }
            else
            {
                RuntimeLinearElements = new List<RuntimeLinearElement>();
            }
            using (var comRelease = new ComReleaser())
            {
                comRelease.ManageLifetime(DisolvedGeometry);
                comRelease.ManageLifetime(CuttedGeometry);
            }

            DisolvedGeometry = null;
            CuttedGeometry = null;
        }

    }

    /// <summary>
    /// Root of the calculation. The loader fills the column indexes, WorkTable and
    /// DivideMeasureConstant, and DoCalculate fills the three geometries for each feature.
    /// </summary>
    public class RuntimeAreaCalcScenario : ConfAreaCalculatorScenario
    {
        public List<RuntimeAreaCalcPriority> RuntimePriorities { get; set; }

        /// <summary>
        /// These are -1 when the field name is not configured, and then that value is not written.
        /// </summary>
        public int IdxScenarioAreaField { get; set; }
        public int IdxScenarioAreaDiferenceField { get; set; }
        public double DivideMeasureConstant { get; set; }

        public ITable WorkTable { get; set; }

        public IGeometry CuttedGeometry { get; set; }
        public IGeometry DiferenceGeometry { get; set; }
        public IGeometry DisolvedGeometry { get; set; }

        public DebugDataDbCreator DebugCreator { get; set; }

        /// <summary>
        /// Resetting first keeps results from a previous feature from mixing with the current one.
        /// </summary>
        public void DoCalculate(IRow calcObject, IGeometry calcGeometry, IGeometryDef geometryDef)
        {
            ResetCalculate();
            //Calculate Subnodes
            foreach (var priority in RuntimePriorities)
            {
                priority.DoCalculate(calcObject, calcGeometry, geometryDef);
            }

            //Sumarize geometries - disolve
            var geometries = RuntimePriorities.Where(priorities => priorities.DisolvedGeometry != null && !priorities.DisolvedGeometry.IsEmpty).Select(priorities => priorities.DisolvedGeometry).ToArray();

            DisolvedGeometry = GeometryTools.ConstructUnion(geometries, geometryDef);

            //Dorezat od summary geometrie
            if(DisolvedGeometry != null && !DisolvedGeometry.IsEmpty)
            {
                // This is the part of the feature covered by no priority. When nothing was found
                // it is the feature geometry itself, so its area is the whole feature.
                DiferenceGeometry = GeometryTools.Diference(calcGeometry,DisolvedGeometry, geometryDef);
            }
            else
            {
                DiferenceGeometry = calcGeometry;
            }

            // Cutting needs the dissolved priority geometries, and debug output comes last so that
            // it records the final cut results.
            CutPriorities(geometryDef, calcGeometry);
            GatherDebugData(calcObject.OID);
        }

        public void CutPriorities(IGeometryDef geometryDef, IGeometry originalGeometry) {   

            if (DisolvedGeometry != null && !DisolvedGeometry.IsEmpty)
            {
                CuttedGeometry = GeometryTools.MyMegaIntersect(DisolvedGeometry, originalGeometry, geometryDef);
            }
            //Priorities cut. Higher Priority erase from lover priorities
            foreach (var priority in RuntimePriorities.OrderByDescending(priorities => priorities.Priority))
            {
                // Priorities are handled from the highest number down. Each cut loses the uncut
                // dissolved geometry of every priority with a smaller number. If priorities 3 and
                // 1 overlap, the overlap stays in priority 1 and is removed from priority 3.
                // Element cuts are not reduced here, and subtraction stops once a cut is null or
                // empty.
                priority.CutGeometry(originalGeometry, geometryDef);
                foreach (var prioritieToDelete in RuntimePriorities.Where(priorities => priorities.Priority < priority.Priority).OrderByDescending(priorities => priorities.Priority).Select(priorities => priorities.DisolvedGeometry))
                {
                    if (prioritieToDelete != null && !prioritieToDelete.IsEmpty && priority.CuttedGeometry != null && !priority.CuttedGeometry.IsEmpty)
                    {
                        priority.CuttedGeometry = GeometryTools.Diference(priority.CuttedGeometry, prioritieToDelete, geometryDef);
                    }
                }
            }

        }

        /// <summary>
        /// Records the scenario, priority and element geometries of one feature under its OID.
        /// DebugCreator must be set whenever CreateDebugDb is true, which the loader does.
        /// </summary>
        public void GatherDebugData(int oid)
        {
            if (CreateDebugDb)
            {
                DebugCreator.AddRecord(oid, "DisolvedGeometry", "Scenario", DisolvedGeometry);
                DebugCreator.AddRecord(oid, "CuttedGeometry", "Scenario", CuttedGeometry);
                DebugCreator.AddRecord(oid, "DiferenceGeometry", "Scenario", DiferenceGeometry);
                foreach (var priority in RuntimePriorities)
                {
                    DebugCreator.AddRecord(oid, $"Priority {priority.Priority}", "Prioirity", priority.CuttedGeometry);
                    foreach (var element in priority.RuntimeLinearElements)
                    {
                        DebugCreator.AddRecord(oid, element.DisplayName, "Element", element.CuttedGeometry);
                    }
                }
            }
        }

        /// <summary>
        /// Null or empty geometries count as zero area.
        /// </summary>
        public double GetArea(IGeometry geometry)
        {
            if (geometry != null && !geometry.IsEmpty)
            {
                return ((IArea)geometry).Area;
            }
            else return 0;

        }

        /// <summary>
        /// The reset cascades through every priority down to every element, and the first call also
        /// creates the priority list.
        /// </summary>
        public void ResetCalculate()
        {
            if (RuntimePriorities != null)
            {
                foreach (var acPriority in RuntimePriorities)
                {
                    acPriority.ResetCalculate();
                }
            }
            else
            {
                RuntimePriorities = new List<RuntimeAreaCalcPriority>();
            }

            using (var comRelease = new ComReleaser())
            {
                comRelease.ManageLifetime(DisolvedGeometry);
                comRelease.ManageLifetime(CuttedGeometry);
                comRelease.ManageLifetime(DiferenceGeometry);

            }
            


            DisolvedGeometry = null;
            CuttedGeometry = null;
            DiferenceGeometry = null;

        }
    }

    /// <summary>
    /// Runtime form of one linear element, adding column indexes, the opened source layer and the
    /// collected, dissolved and cut geometries of the current feature.
    /// </summary>
    public class RuntimeLinearElement : ConfLinearElement
    {
        public int IdxLayerAreaField { get; set; }
        public int IdxWidthField { get; set; }
        public IFeatureClass SourceLayer { get; set; }

        public List<IGeometry> CalculateGeometrys { get; set; }
        public IGeometry DisolvedGeometry { get; set; }
        public IGeometry CuttedGeometry { get; set; }

        /// <summary>
        /// The value is parsed as text. Null, DBNull, unparsable or zero values fall back to
        /// DefaultWidth, and a nonzero multiplier then scales the result. With DefaultWidth 3 and
        /// multiplier 0.5, a value of "4" gives 2 and null gives 1.5.
        /// </summary>
        public double BuferDistance(object fieldValue)
        {
            var result = 0.0;
            if (!Convert.IsDBNull(fieldValue) && fieldValue != null)
            {
                if (double.TryParse(fieldValue.ToString(), out var tryresult))
                {
                    result = tryresult;
                }
            }

            if (result == 0)
            {
                result = DefaultWidth;
            }
            if (WidthFieldMultiplier != 0)
            {
                result *= WidthFieldMultiplier;
            }
            return result;
        }

        public void DoCalculate(IRow calcObject, IGeometry calcGeometry, IGeometryDef geometryDef)
        {
            // The reset also creates the empty CalculateGeometrys list that the search below adds
            // to.
            ResetCalculate();
            GetWorkGeometries(calcGeometry, calcObject);
            CalculateSummaryGeometry(geometryDef);
        }

        /// <summary>
        /// Returns the area of the dissolved, uncut geometry, or 0 when it is null.
        /// </summary>
        public double GetArea()
        {
            var area = (IArea)DisolvedGeometry;
            return area?.Area ?? 0;
        }

        //buferDistance is value from default width
        public void GetWorkGeometries( IGeometry calcGeometry, IRow calcObject)
        {
            // Zero always falls back to the default, so DefaultWidth 3 with multiplier 2 gives 6
            // here.
            var buferDistance = BuferDistance(0);
            //Now, we can find all right elements..
            int[] ids;
            var rezultInfo = new FunctionRezultInfo();
            // A nonzero default distance is passed to the intersect search. With zero, the search
            // is called with the flag false and a fixed value of 10.
            if (buferDistance != 0)
            {

                ids = GeometryTools.FindAllIntersectIds(calcGeometry, calcObject.OID, SourceLayer,
                    ref rezultInfo,
                    Query, 
                    0,
                    0,
                    true,
                    buferDistance);
            }
            else
            {
                ids = GeometryTools.FindAllIntersectIds(calcGeometry, calcObject.OID, SourceLayer,
                    ref rezultInfo,
                    Query,
                    0,
                    0,
                    false,
                    10);

            }

            // A failed search throws with the work table's alias and the feature's OID, wrapping
            // the search's own exception.
            if (!rezultInfo.Sucess) throw new Exception($"Error processing {((IObjectClass) calcObject.Table).AliasName} oid {calcObject.OID}.", rezultInfo.Exception);
            if (ids != null)
            {
                foreach (var id in ids)
                {
                    var element = SourceLayer.GetFeature(id);
                    // With a width field configured, each feature is buffered by its own value;
                    // otherwise every feature uses the default distance.
                    var elementBuffer = IdxWidthField != -1 ? BuferDistance(element.get_Value(IdxWidthField)): buferDistance;
                    var elementGeometry = element.ShapeCopy;
                    // A zero buffer keeps the shape unchanged, which only polygon layers allow.
                    // Line or point features with no width cannot form an area, so they throw.
                    if (elementBuffer != 0)
                    {
                        elementGeometry = GeometryTools.Buffer(elementGeometry, elementBuffer);
                    }
                    else
                    {
                        if (elementBuffer == 0 && SourceLayer.ShapeType != esriGeometryType.esriGeometryPolygon)
                        {
                            throw new Exception($"Error processing {element.Class.AliasName} oid {element.OID}." +
                                                $" Cannot produce Polygon element from feature with buffer of zero.");
                        }
                    }

                    CalculateGeometrys.Add(elementGeometry);
                }
            }
        }  

        public void CalculateSummaryGeometry(IGeometryDef geometryDef)
        {
            // Overlapping element shapes merge into one geometry here, so shared area is counted
            // once.
            DisolvedGeometry = GeometryTools.ConstructUnion(CalculateGeometrys.ToArray(), geometryDef);
        }

        public void CutGeometry(IGeometry originalGeometry, IGeometryDef geometryDef)
        {
            // Without a dissolved geometry the cut stays null from the reset and counts as zero
            // area.
            if (DisolvedGeometry != null && !DisolvedGeometry.IsEmpty)
            {
                CuttedGeometry = GeometryTools.MyMegaIntersect(DisolvedGeometry, originalGeometry, geometryDef);
            }
        }

        public void ResetCalculate()
        {
            // Every collected geometry and both results are released together when the using block
            // ends. The references are cleared and a new list is created afterwards.
            using (var comRelease = new ComReleaser())
            {
                if (CalculateGeometrys != null)
                {
                    foreach (var calcGeom in CalculateGeometrys)
                    {
                        comRelease.ManageLifetime(calcGeom);
                    }
                }

                comRelease.ManageLifetime(DisolvedGeometry);
                comRelease.ManageLifetime(CuttedGeometry);
            }
            DisolvedGeometry = null;
            CuttedGeometry = null;
            CalculateGeometrys = new List<IGeometry>();
        }
    }
}
