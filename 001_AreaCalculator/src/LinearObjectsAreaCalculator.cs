/*
 * Runs the configured area scenario on one feature at a time and writes the resulting areas back
 * into that feature's row. Init must succeed first, because it builds the scenario from the
 * environment Hashtable. Calc then has the scenario compute all geometries and stores the row only
 * when at least one field value changed. Both Init and Calc report failures as Error results
 * carrying the exception instead of throwing.
 */
using System;
using System.Collections;
using AreaCalculator.DA;
using AreaCalculator.Model;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using GEOToolkitHelperTools.GeoprocessingHelpers;
using GallaDex.Entity;
using GallaDex.Interfaces;

namespace AreaCalculator
{
    public class LinearObjectsAreaCalculator : ISingleFeatureCalc, IDisposable
    {
        private RuntimeAreaCalcScenario scenario;
        private bool disposedValue;

        /// <summary>
        /// The work table must be a feature class and the object a feature. The geometry definition
        /// of the shape field is handed down to every union, difference and intersection the
        /// scenario performs.
        /// </summary>
        public ICalcResult Calc(object calcObject, IObjectCreator objectCreator = null)
        {
            var fields = scenario.WorkTable.Fields;
            var geometryDef = fields.get_Field(fields.FindField(((IFeatureClass)scenario.WorkTable).ShapeFieldName)).GeometryDef;
            return DoCalculate((IRow)calcObject, ((IFeature)calcObject).ShapeCopy, geometryDef);
        }

        public ICalcResult DoCalculate(IRow caclRow, IGeometry calcGeometry, IGeometryDef geometryDef)
        {
            try
            {
                scenario.DoCalculate(caclRow, calcGeometry, geometryDef);

                // Each area is divided by DivideMeasureConstant before writing. The change flags
                // are OR-ed, so Store runs once if any field was updated, and the result count is
                // 1 for a stored row and 0 otherwise.
                var changed = SetField(scenario.IdxScenarioAreaDiferenceField, caclRow, scenario.GetArea(scenario.DiferenceGeometry) / scenario.DivideMeasureConstant);
                changed |= SetField(scenario.IdxScenarioAreaField, caclRow, scenario.GetArea(scenario.CuttedGeometry) / scenario.DivideMeasureConstant);

                foreach (var priority in scenario.RuntimePriorities)
                {
                    changed |= SetField(priority.IdxPriorityAreaField, caclRow, scenario.GetArea(priority.CuttedGeometry) / scenario.DivideMeasureConstant);
                    foreach (var element in priority.RuntimeLinearElements)
                    {
                        changed |= SetField(element.IdxLayerAreaField, caclRow, scenario.GetArea(element.CuttedGeometry) / scenario.DivideMeasureConstant);
                    }
                }

                if (changed)
                {
                    caclRow.Store();
                    return new CalcResultBase(RezultStatus.OK, 1, null);
                }
                return new CalcResultBase(RezultStatus.OK, 0, null);
            }
            catch (Exception ex)
            {
                return new CalcResultBase(RezultStatus.Error, 0, ex);
            }
        }

        public bool SetField(int idx, IRow calcObject, double value)
        {
            // A negative index means the field is not configured, so nothing is written and no
            // change is reported.
            if (idx < 0)
            {
                return false;
            }
            return GpComonTool.UpdatefieldFunc(calcObject, idx, value);
        }

        public ICalcResult Init(Hashtable envHashtable)
        {
            try
            {
                scenario = AreaCalcConfToRuntimeLoader.LoadScenario(envHashtable);
                return new CalcResultBase(RezultStatus.OK, 0, null);
            }
            catch (Exception ex)
            {
                return new CalcResultBase(RezultStatus.Error, 0, ex);
            }
        }

        /// <summary>
        /// Disposing releases the geometries the scenario still holds; the finalizer path only
        /// marks the object as disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    scenario?.ResetCalculate();
                }
            }
            disposedValue = true;
        }

        ~LinearObjectsAreaCalculator()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
