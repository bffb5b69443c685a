/*
 * Searches geodatabase feature classes for features that intersect or lie near a source geometry,
 * and wraps the ArcObjects union, intersect, difference, clip, buffer and proximity operators. The
 * search methods build a SpatialFilter from the source shape, which is optionally buffered by
 * GetSearchGeometry. They walk a non-recycling cursor and measure each candidate through
 * MyMegaIntersect or MyMegaNearest, using the shape field's GeometryDef of the searched class.
 * Most wrappers first prepare geometry1 in place. They fall back to the Latvia TM projected system
 * when its spatial reference is missing or named Unknown, project geometry2 onto geometry1's
 * reference when the names differ, and align Z and M awareness with geoDef. They then choose
 * ITopologicalOperator, ITopologicalOperator4 or ITopologicalOperator3 by geometry type. COM
 * objects created on the way are registered with a ComReleaser, while features and result
 * geometries handed back to callers are left unreleased.
 */
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using GEOToolkitHelperTools.OtherHelpers;

namespace GEOToolkitHelperTools.GeometryHelpers
{
    /// <summary>
    /// Tools for operating with geometry variables
    /// </summary>
    public static class GeometryTools
    {
        // LKS-92 / Latvia TM
        private const int LatviaTmCoordinateSystemCode = 3059;

        /// <summary>
        /// Method for finding feature with intersect geometry to given feature.
        /// Founded feature must be from same feature class as given feature.
        /// </summary>
        /// <param name="sourceFeature">SourceFeature</param>
        /// <param name="sourceFeatureClass">Source feature class.</param>
        /// <param name="sourceMinPrec">Minimal intersection feature persentage to be included in result.</param>
        /// <param name="message">GPMessages.</param>
        /// <returns></returns>
        public static IFeature FindFeatureInterect(ref IFeature sourceFeature, ref IFeatureClass sourceFeatureClass, double sourceMinPrec, IGPMessages message)
        {
            // The releaser frees the shape copy when the delegated search returns. The feature
            // that search returns is not registered with it, so it stays usable by the caller.
            using (var releaser = new ComReleaser())
            {
                // ShapeCopy yields a separate geometry, so the in-place projection and Z/M changes
                // applied downstream do not alter the stored shape of sourceFeature.
                var sourceGeometry = sourceFeature.ShapeCopy;
                releaser.ManageLifetime(sourceGeometry);
                // The OID is passed only so a failure message can name the record. The class is
                // searched for anything intersecting the copy, which can include sourceFeature
                // itself.
                return FindFeatureInterect(sourceGeometry, sourceFeature.OID, sourceFeatureClass, sourceMinPrec, message);
            }
        }

        /// <summary>
        /// Method for finding feature with intersect geometry to given geometry.
        /// Founded feature can be from any feature class unless geometries are in same coordinate system.
        /// </summary>
        /// <param name="sourceGeometry">SourceGeometry</param>
        /// <param name="oid">SourceReference ID, used if error will ocure</param>
        /// <param name="sourceFeatureClass">Source feature class.</param>
        /// <param name="sourceMinPrec">Minimal intersection feature persentage to be included in result.</param>
        /// <param name="message">GPMessages.</param>
        /// <returns></returns>
        public static IFeature FindFeatureInterect(IGeometry sourceGeometry, int oid, IFeatureClass sourceFeatureClass, double sourceMinPrec, IGPMessages message)
        {
            // The COM objects registered with this releaser are the filter, cursor, shape copies
            // and intersection results, and they are released when the using block ends, on every
            // return path. Candidate features are not registered, so the returned feature remains
            // valid.
            using (var releaser = new ComReleaser())
            {
                // Setup search filter
                var spatialFilter = new SpatialFilter();
                releaser.ManageLifetime(spatialFilter);
                // Assigning the geometry to the filter is the step that can reject the source
                // geometry, so only these two assignments are guarded.
                try
                {
                    spatialFilter.Geometry = sourceGeometry;
                    spatialFilter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
                }
                catch (Exception e)
                {
                    // what else can we do ...
                    if (message != null)
                    {
                        // With a messages object, the failure is reported as a warning carrying
                        // the OID and exception text, and the caller simply gets null, as if
                        // nothing intersected.
                        message.AddWarning($"\t Neizdevās noteikt meklējamo ģeometriju ierakstam ar OID:{oid}\r\n{e}");
                        return null;
                    }
                    // Without a messages object, the same text is thrown as an ArgumentException
                    // wrapping the original, so callers passing null must be ready to catch it.
                    throw new ArgumentException($"\t Neizdevās noteikt meklējamo ģeometriju ierakstam ar OID:{oid}\r\n{e}", e);
                }
                // A non-recycling cursor (false) gives each NextFeature call its own feature
                // object. This is needed because a candidate is kept as the current best while the
                // cursor moves on.
                var searchCursor = sourceFeatureClass.Search(spatialFilter, false);
                releaser.ManageLifetime(searchCursor);
                // Get Cursors first feature
                var feature = searchCursor.NextFeature();
                IGeometry fc;
                // An empty cursor skips all measuring and ends at the final return of null.
                if (feature != null)
                {
                    // The geometry definition of the searched class's shape field tells
                    // MyMegaIntersect which Z and M awareness each candidate gets before
                    // intersecting.
                    var geoDef = sourceFeatureClass.Fields.Field[sourceFeatureClass.FindField(sourceFeatureClass.ShapeFieldName)].GeometryDef;
                    // All input could be there as inverted because intersect tool is more focused on feature classes then single geometry
                    // Need to check for weird input and if enough intersection is found
                    switch (sourceGeometry.GeometryType)
                    {
                        // point - its intersection from polyline, polygon or multi point
                        case esriGeometryType.esriGeometryPoint:
                            // For a point source, the first candidate with a non-empty
                            // intersection is returned at once. sourceMinPrec is not used, since a
                            // point has no length or area to compare.
                            while (feature != null)
                            {
                                fc = feature.ShapeCopy;
                                // The candidate is passed as geometry1, so it is the operand that
                                // gets projected and Z/M-adjusted. The source is only reprojected
                                // onto the candidate's reference when their names differ. A null
                                // result means no overlap.
                                fc = MyMegaIntersect(ref fc, ref sourceGeometry, ref geoDef);
                                releaser.ManageLifetime(fc);
                                if (fc != null)
                                { return feature; }
                                feature = searchCursor.NextFeature();
                            }
                            break;
                        // multi point - its intersection from polyline, polygon or multi point
                        case esriGeometryType.esriGeometryMultipoint:
                            // Multipoints follow the same first-match rule as points: the first
                            // feature whose intersection with the multipoint is non-empty wins,
                            // with no percentage check.
                            while (feature != null)
                            {
                                fc = feature.ShapeCopy;
                                fc = MyMegaIntersect(ref fc, ref sourceGeometry, ref geoDef);
                                releaser.ManageLifetime(fc);
                                if (fc != null)
                                { return feature; }
                                feature = searchCursor.NextFeature();
                            }
                            break;
                        // polygone - its intersection from polyline, polygon or multi point
                        case esriGeometryType.esriGeometryPolygon:
                            {
                                // UniFeature holds the current best candidate and maxLength its
                                // measure. The one variable stores a length for line overlaps and
                                // an area for area overlaps, so both kinds are compared against
                                // the same running maximum.
                                IFeature UniFeature = null;
                                double maxLength = 0;
                                while (feature != null)
                                {
                                    fc = feature.ShapeCopy;
                                    releaser.ManageLifetime(fc);
                                    if (fc.GeometryType == esriGeometryType.esriGeometryPoint ||
                                        fc.GeometryType == esriGeometryType.esriGeometryMultipoint)
                                    {
                                        // Point and multipoint candidates replace the current pick
                                        // without measurement and without updating maxLength, so
                                        // the outcome depends on cursor order. A later point
                                        // candidate overrides an earlier area winner, and any
                                        // later overlap above maxLength can override the point.
                                        UniFeature = feature;
                                    }
                                    else if (fc.GeometryType == esriGeometryType.esriGeometryPolyline)
                                    {
                                        // A line candidate intersected with the polygon source
                                        // yields a polyline under MyMegaIntersect's dimension
                                        // rule, and its length is the measure.
                                        fc = MyMegaIntersect(ref fc, ref sourceGeometry, ref geoDef);
                                        releaser.ManageLifetime(fc);
                                        if (fc != null)
                                        {
                                            // The percentage floor applies only when the source is
                                            // an IPolyline whose type reports polyline. Otherwise
                                            // the else branch keeps whichever line overlap is
                                            // longest, with no floor.
                                            if (sourceGeometry is IPolyline)
                                            {
                                                if (sourceGeometry.GeometryType == esriGeometryType.esriGeometryPolyline)
                                                {
                                                    // Example: source length 200 and sourceMinPrec 25
                                                    // need at least 50 of overlap. Overlaps of 40, 80
                                                    // and 60 leave the 80 candidate selected, since 60
                                                    // does not beat 80.
                                                    if ((((IPolyline)fc).Length > maxLength)
                                                        && (((IPolyline)fc).Length >= ((IPolyline)sourceGeometry).Length * sourceMinPrec / 100))
                                                    {
                                                        UniFeature = feature;
                                                        maxLength = ((IPolyline)fc).Length;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                if (((IPolyline)fc).Length > maxLength)
                                                {
                                                    UniFeature = feature;
                                                    maxLength = ((IPolyline)fc).Length;
                                                }
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // All remaining candidate types are intersected with the
                                        // source and measured by intersected area.
                                        fc = MyMegaIntersect(ref fc, ref sourceGeometry, ref geoDef);
                                        releaser.ManageLifetime(fc);
                                        // The IArea test guards the casts below. An intersection
                                        // that does not expose area is skipped.
                                        if (fc != null && (fc is IArea))
                                        {
                                            // A candidate wins if its overlap area beats the best
                                            // so far and is at least sourceMinPrec percent of the
                                            // source area. Example: source area 1000 and
                                            // sourceMinPrec 30 give a floor of 300, and overlaps
                                            // of 250, 400 and 350 select the 400 candidate. With
                                            // sourceMinPrec 0, the largest overlap wins.
                                            if ((((IArea)fc).Area > maxLength)
                                                && (((IArea)fc).Area >= ((IArea)sourceGeometry).Area * sourceMinPrec / 100))
                                            {
                                                UniFeature = feature;
                                                maxLength = ((IArea)fc).Area;
                                            }
                                        }
                                    }
                                    // The cursor is advanced on every path through the loop body;
                                    // without it the loop would test the same feature forever.
                                    feature = searchCursor.NextFeature();
                                }
                                // Returns null when no candidate met the rules, even though the
                                // cursor was not empty.
                                return UniFeature;
                            }
                        // all other
                        default:
                            {
                                // Polyline sources and any other remaining types land here. Point
                                // and multipoint candidates again override without measurement,
                                // and other candidates compete on intersected length.
                                IFeature UniFeature = null;
                                double maxLength = 0;
                                while (feature != null)
                                {
                                    fc = feature.ShapeCopy;
                                    releaser.ManageLifetime(fc);
                                    if (fc.GeometryType == esriGeometryType.esriGeometryPoint
                                        || fc.GeometryType == esriGeometryType.esriGeometryMultipoint)
                                    {
                                        UniFeature = feature;
                                    }
                                    else
                                    {
                                        // For a polyline source, the dimension rule yields a
                                        // polyline whether the candidate is a line or a polygon,
                                        // which is why the result is read as IPolyline below.
                                        fc = MyMegaIntersect(ref fc, ref sourceGeometry, ref geoDef);
                                        releaser.ManageLifetime(fc);
                                        if (fc != null)
                                        {
                                            if (sourceGeometry is IPolyline)
                                            {
                                                if (sourceGeometry.GeometryType == esriGeometryType.esriGeometryPolyline)
                                                {
                                                    // Example: a source line of 500 with sourceMinPrec
                                                    // 10 sets a floor of 50. The longest qualifying
                                                    // overlap is kept, and ties keep the earlier feature
                                                    // because the comparison is strict.
                                                    if ((((IPolyline)fc).Length > maxLength)
                                                        && (((IPolyline)fc).Length >= ((IPolyline)sourceGeometry).Length * sourceMinPrec / 100))
                                                    {
                                                        UniFeature = feature;
                                                        maxLength = ((IPolyline)fc).Length;
                                                    }
                                                }
                                            }
                                            else
                                            {
                                                // A source that is not an IPolyline takes the
                                                // longest overlap with no percentage floor.
                                                if (((IPolyline)fc).Length > maxLength)
                                                {
                                                    UniFeature = feature;
                                                    maxLength = ((IPolyline)fc).Length;
                                                }
                                            }
                                        }
                                    }
                                    feature = searchCursor.NextFeature();
                                }
                                return UniFeature;
                            }
                    }
                }
                // Reached only when the cursor returns no feature at all.
                return null;
            }
        }

        /// <summary>
        /// Find Feature Nearest to given geometry
        /// </summary>
        /// <param name="sourceFeature">Feature to find nearest to</param>
        /// <param name="sourceFeatureClass">Source feature class.</param>
        /// <param name="buffer">Search buffer</param>
        /// <param name="message">GPMessages.</param>
        /// <param name="whereClause">SQL query for filtering</param>
        /// <param name="splitPoint">Point where geometry is nearests</param>
        /// <returns> IFeature</returns>
        public static IFeature FindFeatureNearest(IFeature sourceFeature, IFeatureClass sourceFeatureClass, double buffer, IGPMessages message, string whereClause, out IPoint splitPoint)
        {
            // The out overload copies its arguments into locals because the ref overload needs
            // assignable variables. The point created here is overwritten by the ref call, so
            // splitPoint ends up null when no feature is within range.
            IFeature sourceFetatureReference = sourceFeature;
            IFeatureClass sourceFeatureClassReference = sourceFeatureClass;
            IPoint splitReferencePoint = new PointClass();
            IFeature returnFeature = FindFeatureNearest(ref sourceFetatureReference, ref sourceFeatureClassReference, buffer, message, whereClause, ref splitReferencePoint);
            splitPoint = splitReferencePoint;
            return returnFeature;
        }


        /// <summary>
        /// Find Feature Nearest to given geometry
        /// </summary>
        /// <param name="sourceFeature">Feature to find nearest to</param>
        /// <param name="sourceFeatureClass">Source feature class.</param>
        /// <param name="buffer">Search buffer</param>
        /// <param name="message">GPMessages.</param>
        /// <param name="whereClause">SQL query for filtering</param>
        /// <param name="splitPoint">Point where geometry is nearests</param>
        /// <returns> IFeature</returns>
        public static IFeature FindFeatureNearest(ref IFeature sourceFeature, ref IFeatureClass sourceFeatureClass, double buffer, IGPMessages message, string whereClause, ref IPoint splitPoint)
        {
            // The releaser frees the filter, cursor and shape copies. Losing features are released
            // one by one inside the loop, and the winning feature is left unreleased for the
            // caller.
            using (var releaser = new ComReleaser())
            {
                // Candidates must come strictly closer than twice the buffer. With buffer 10 the
                // first accepted distance must be below 20, and each later one must beat the best
                // so far.
                double searchDist = buffer * 2;
                IFeature featureNear = null;
                IPoint point = null;
                // Setup search filter
                var spatialFilter = new SpatialFilter();
                releaser.ManageLifetime(spatialFilter);
                try
                {
                    // The filter uses the source shape buffered by buffer with buferAll true, so
                    // points and polygons are buffered as well as lines. The optional whereClause
                    // narrows the candidates further.
                    spatialFilter.Geometry = GetSearchGeometry(sourceFeature.ShapeCopy, buffer, true);
                    spatialFilter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
                    spatialFilter.WhereClause = whereClause;
                }
                catch (Exception e)
                {
                    // what else can we do ...
                    message.AddWarning($"\t Neizdevās noteikt meklējamo ģeometriju ierakstam ar OID:{sourceFeature.OID} \r\n {e}");
                    // On failure a warning naming the OID is added and null is returned. This path
                    // dereferences message, so it needs a messages object.
                    return null;
                }

                // The cursor is non-recycling, so the kept best feature stays a distinct object
                // from the next one fetched.
                var searchCursor = sourceFeatureClass.Search(spatialFilter, false);
                releaser.ManageLifetime(searchCursor);
                // Get Cursors first feature
                var feature = searchCursor.NextFeature();
                // A second, unbuffered shape copy is used for measuring, because the first copy
                // went into the buffered search geometry.
                var sourceGeometry = sourceFeature.ShapeCopy;
                releaser.ManageLifetime(sourceGeometry);
                while (feature != null)
                {
                    var fc = feature.ShapeCopy;
                    releaser.ManageLifetime(fc);
                    // The shape field's geometry definition is read on each pass. MyMegaNearest
                    // projects the source copy into its spatial reference and aligns Z/M, so
                    // distances are in that class's units.
                    var geoDef = sourceFeatureClass.Fields.Field[sourceFeatureClass.FindField(sourceFeatureClass.ShapeFieldName)].GeometryDef;
                    releaser.ManageLifetime(geoDef);
                    // The source is geometry1 and the candidate geometry2, so the returned point
                    // lies on the candidate and distance is measured from the source to the
                    // candidate.
                    var searchPoint = (IPoint)MyMegaNearest(ref sourceGeometry, ref fc, ref geoDef, out double distance);
                    // The strict comparison keeps the earlier feature on ties. Example: buffer 5
                    // gives a limit of 10, and distances 7, 3, 3 select the first 3 candidate. The
                    // 7 candidate is released when replaced, and the second 3 candidate is
                    // released at once.
                    if (distance < searchDist)
                    {
                        if (featureNear != null)
                        {
                            // The previous best is released only when it is superseded, so at most
                            // one candidate feature is held between iterations.
                            ComReleaser.ReleaseCOMObject(featureNear);
                        }
                        featureNear = feature;
                        searchDist = distance;
                        point = searchPoint;
                    }
                    else
                    {
                        if (feature != null)
                        {
                            ComReleaser.ReleaseCOMObject(feature);
                        }
                    }
                    feature = searchCursor.NextFeature();
                }
                // splitPoint receives the nearest point on the chosen feature, or null when no
                // candidate came closer than twice the buffer.
                splitPoint = point;
                return featureNear;
            }
        }

        /// <summary>
        /// Find All Feature with iteresection geometry to given geometry.
        /// </summary>
        /// <param name="sourceFeature">Source feature.</param>
        /// <param name="sourceFeatureClass">Source feature class.</param>
        /// <param name="minPrec">Minimum intersect value in persentage.</param>
        /// <param name="rezults">Rezults from function including errors / list of id</param>
        /// <param name="whereClause">SQL query for filtering</param>
        /// <param name="minVal">Minimum area value when intersect persentage could be switched to intersect value. Default value is sqr(1e+16)[sys.max_value]</param>
        /// <returns> int[] </returns>
        public static int[] FindAllIntersectIds(ref IFeature sourceFeature, ref IFeatureClass sourceFeatureClass, double minPrec, ref FunctionRezultInfo rezults, string whereClause,
            double minVal = (1e+16))
        {
            // Calling without ref selects the by-value overload, so its defaults apply:
            // useSearchbuffer false and searchbuffer 10.
            return FindAllIntersectIds(sourceFeature, sourceFeatureClass, minPrec, ref rezults, whereClause, minVal);
        }

        /// <summary>
        /// Find All Feature with iteresection geometry to given geometries.
        /// </summary>
        /// <param name="sourceFeature">Source feature.</param>
        /// <param name="sourceFeatureClass">Source feature class.</param>
        /// <param name="minPrec">Minimum intersect value in persentage.</param>
        /// <param name="rezults">Rezults from function including errors / list of id</param>
        /// <param name="whereClause">SQL query for filtering</param>
        /// <param name="minVal">Minimum area value when intersect persentage could be switched to intersect value. Default value is sqr(1e+16)[sys.max_value]</param>
        /// <param name="useSearchbuffer">Change search method and use buffer on spatial filter</param>
        /// <param name="searchbuffer">Buffer size in meters if geometry is not by default</param>
        /// <returns> IFeature </returns>
        public static int[] FindAllIntersectIds(IFeature sourceFeature, IFeatureClass sourceFeatureClass, double minPrec, ref FunctionRezultInfo rezults, string whereClause,
            double minVal = (1e+16), bool useSearchbuffer = false, double searchbuffer = 10)
        {
            // ShapeCopy gives a separate geometry, so the ZAware change and possible
            // simplification done by GetSearchGeometry do not touch the feature's stored shape.
            var sourceGeometry = sourceFeature.ShapeCopy;
            var id = sourceFeature.OID;
            // The target overload takes whereClause before minPrec and minVal, so the arguments
            // are reordered here.
            return FindAllIntersectIds(sourceGeometry, id, sourceFeatureClass, ref rezults, whereClause, minPrec, minVal, useSearchbuffer, searchbuffer);
        }

        /// <summary>
        /// Find All Feature with iteresection geometry to given geometries.
        /// </summary>
        /// <param name="sourceGeometry">Source geometry.</param>
        /// <param name="sourceReferenceId">Source reference id.</param>
        /// <param name="sourceFeatureClass">Source spatial feature class.</param>
        /// <param name="rezults">Rezults of function</param>
        /// <param name="whereClause">SQL query for filtering</param>
        /// <param name="minPrec">Minimum intersection value in persentage. [0 = anny matches]</param>
        /// <param name="minVal">Minimum area value when intersect persentage could be switched to intersect value. Default value is sqr(1e+16)[sys.max_value]</param>
        /// <param name="useSearchbuffer">Change search method and use buffer on spatial filter</param>
        /// <param name="searchbuffer">Buffer size in meters if geometry is not by default</param>
        /// <returns>int[] Feature objectIDs or null</returns>
        public static int[] FindAllIntersectIds(IGeometry sourceGeometry, int sourceReferenceId, IFeatureClass sourceFeatureClass, ref FunctionRezultInfo rezults,
            string whereClause = "", double minPrec = 0.0, double minVal = (1e+16), bool useSearchbuffer = false, double searchbuffer = 10)
        {
            // The releaser frees the filter, cursor and geometries created during measuring. Only
            // the collected OIDs leave the method.
            using (var releaser = new ComReleaser())
            {
                // Using list becuase of unknowed array size.
                List<int> featureIdList = new List<int>();
                // Setup search filter
                SpatialFilter spatialFilter = new SpatialFilter();
                // rezults is replaced by a new object marked successful, so anything in the
                // caller's instance is discarded. RecCount is set later only when at least one ID
                // is found.
                rezults = new FunctionRezultInfo();
                rezults.Sucess = true;
                releaser.ManageLifetime(spatialFilter);
                // An empty source returns null while Sucess stays true, the same outcome as a
                // search with no hits.
                if (sourceGeometry.IsEmpty)
                {
                    return null;
                }
                IGeometry constraintGeometry;
                try
                {
                    // With useSearchbuffer, the source is buffered by searchbuffer whatever its
                    // shape. Otherwise GetSearchGeometry runs with buffer 10 and buferAll false,
                    // which leaves geometries on its polygon branches unbuffered and buffers the
                    // rest by 10. In both cases sourceGeometry's Z awareness is switched off in
                    // place.
                    constraintGeometry = useSearchbuffer ? (GetSearchGeometry(sourceGeometry, searchbuffer, true)) : GetSearchGeometry(sourceGeometry);
                    spatialFilter.Geometry = constraintGeometry;
                    spatialFilter.SpatialRel = esriSpatialRelEnum.esriSpatialRelIntersects;
                    spatialFilter.WhereClause = whereClause;
                }
                catch (Exception e)
                {
                    // what else can we do ...
                    rezults.Sucess = false;
                    // The failure text and exception are handed back through rezults instead of
                    // being thrown, and Sucess is cleared.
                    rezults.Message = $"Neizdevās noteikt meklējamo ģeometriju ierakstam ar OID:[{sourceReferenceId}]\r\n{e}";
                    rezults.Exception = e;
                    return null;
                }
                // The cursor is non-recycling, so each feature's OID and shape are read from a
                // distinct object.
                var searchCursor = sourceFeatureClass.Search(spatialFilter, false);
                releaser.ManageLifetime(searchCursor);
                // Get Cursors first feature
                var feature = searchCursor.NextFeature();
                // The first feature's shape is fetched here for the point and multipoint case. The
                // other cases re-read it inside their loops.
                if (feature != null)
                {
                    var fc = feature.ShapeCopy;
                    releaser.ManageLifetime(fc);
                    // The switch below reads the search geometry's type, not the source's. A
                    // buffer result is a polygon, so buffered points and lines are measured in the
                    // polygon case.
                    var geoDef = sourceFeatureClass.Fields.Field[sourceFeatureClass.FindField(sourceFeatureClass.ShapeFieldName)].GeometryDef;

                    // All input could be there as inverted because intersect tool is more focused on feature classes then single geometry
                    // Need to check for weird input and if enough intersection is found
                    switch (constraintGeometry.GeometryType)
                    {
                        // point - its intersection from polyline, polygon or multi point
                        case esriGeometryType.esriGeometryPoint:
                        // multi point - its intersection from polyline, polygon or multi point
                        case esriGeometryType.esriGeometryMultipoint:
                            // Only the first cursor feature is tested in this case, so at most one
                            // ID is added.
                            fc = MyMegaIntersect(ref fc, ref constraintGeometry, ref geoDef);
                            releaser.ManageLifetime(fc);
                            if (fc != null)
                            { featureIdList.Add(feature.OID); }
                            break;
                        // polygone - its intersection from polyline, polygon or multi point
                        case esriGeometryType.esriGeometryPolygon:
                            // Each candidate is judged against the polygon search geometry. The
                            // search area then decides, via minVal, between a percentage rule and
                            // an absolute rule.
                            while (feature != null)
                            {
                                fc = feature.ShapeCopy;
                                releaser.ManageLifetime(fc);
                                if (fc.GeometryType == esriGeometryType.esriGeometryPoint ||
                                    fc.GeometryType == esriGeometryType.esriGeometryMultipoint)
                                {
                                    // Point and multipoint candidates are accepted without
                                    // measuring, because the spatial filter already found them
                                    // intersecting the search geometry.
                                    featureIdList.Add(feature.OID);
                                }
                                else if (fc.GeometryType == esriGeometryType.esriGeometryPolyline)
                                {
                                    // A line crossing a polygon intersects to a polyline, which
                                    // the IPolyline test below relies on before reading its
                                    // length.
                                    fc = MyMegaIntersect(ref fc, ref constraintGeometry, ref geoDef);
                                    releaser.ManageLifetime(fc);
                                    if (fc != null && (fc is IPolyline))
                                    {
                                        // While the search area is below minVal (default 1e16),
                                        // the percentage rule applies. At or above it, an absolute
                                        // length threshold takes over.
                                        if (((IArea)constraintGeometry).Area < minVal)
                                        {
                                            if (sourceGeometry is IPolyline)
                                            {
                                                // The percentage is of the source line's length, not
                                                // of the buffered polygon. Example: source length
                                                // 120 and minPrec 50 require at least 60 of the
                                                // candidate inside the search area. A source that is
                                                // not an IPolyline accepts any line overlap.
                                                if (((IPolyline)fc).Length >= (((IPolyline)sourceGeometry).Length * minPrec / 100))
                                                {
                                                    featureIdList.Add(feature.OID);
                                                }
                                            }
                                            else
                                            { featureIdList.Add(feature.OID); }
                                        }
                                        else
                                        {
                                            // The absolute rule compares length with the square
                                            // root of minVal, treating minVal as an area. Example:
                                            // minVal 10000 requires at least 100 of overlapping
                                            // length.
                                            if (((IPolyline)fc).Length >= Math.Sqrt(minVal))
                                            {
                                                featureIdList.Add(feature.OID);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Remaining candidates are intersected as areas, and the IArea
                                    // test guards the casts.
                                    fc = MyMegaIntersect(ref fc, ref constraintGeometry, ref geoDef);
                                    releaser.ManageLifetime(fc);
                                    if (fc != null && (fc is IArea))
                                    {
                                        if (((IArea)constraintGeometry).Area < minVal)
                                        {
                                            // The percentage here is of the search geometry's
                                            // area, which includes any buffer. Example: search
                                            // area 400 and minPrec 25 require an overlap of at
                                            // least 100, while minPrec 0 accepts any non-empty
                                            // overlap.
                                            if (((IArea)fc).Area >= (((IArea)constraintGeometry).Area * minPrec / 100))
                                            {
                                                featureIdList.Add(feature.OID);
                                            }
                                        }
                                        else
                                        {
                                            // Once the search area reaches minVal, the overlap
                                            // itself must be at least minVal. Example: minVal 5000
                                            // with a search area of 20000 accepts an overlap of
                                            // 6000 but not 4000.
                                            if (((IArea)fc).Area >= minVal)
                                            {
                                                featureIdList.Add(feature.OID);
                                            }
                                        }
                                    }
                                }
                                // The cursor is advanced after every branch, so the loop ends when
                                // the cursor is exhausted.
                                feature = searchCursor.NextFeature();
                            }
                            break;
                        // all other
                        default:
                            // Non-polygon search geometries land here. Point candidates are again
                            // accepted outright, and other candidates are measured only when the
                            // search geometry is a polyline.
                            while (feature != null)
                            {
                                fc = feature.ShapeCopy;
                                releaser.ManageLifetime(fc);
                                if (fc.GeometryType == esriGeometryType.esriGeometryPoint ||
                                    fc.GeometryType == esriGeometryType.esriGeometryMultipoint)
                                {
                                    featureIdList.Add(feature.OID);
                                }
                                else
                                {
                                    fc = MyMegaIntersect(ref fc, ref constraintGeometry, ref geoDef);
                                    releaser.ManageLifetime(fc);
                                    if (fc != null)
                                    {
                                        // Intersections with a search geometry of any other type
                                        // add nothing in this case.
                                        if (constraintGeometry.GeometryType == esriGeometryType.esriGeometryPolyline)
                                        {
                                            // Unlike the polygon case, minVal is compared with
                                            // length directly here, with no square root. Example:
                                            // search length 300 and minPrec 10 require 30 of
                                            // overlap; with minVal 200, that 300 line instead
                                            // requires an overlap of 200.
                                            if (((IPolyline)constraintGeometry).Length < minVal)
                                            {
                                                if (((IPolyline)fc).Length >= (((IPolyline)constraintGeometry).Length * minPrec / 100))
                                                {
                                                    featureIdList.Add(feature.OID);
                                                }
                                            }
                                            else
                                            {
                                                if (((IPolyline)fc).Length >= minVal)
                                                {
                                                    featureIdList.Add(feature.OID);
                                                }
                                            }
                                        }
                                    }
                                }
                                feature = searchCursor.NextFeature();
                            }
                            break;
                    }
                }
                else
                {
                    // No feature in the search area gives null, with Sucess still true.
                    return null;
                }
                // RecCount is filled only for a non-empty result. A null return with Sucess true
                // means nothing qualified; Sucess false means the search geometry could not be
                // built.
                if (featureIdList.Count >= 1)
                {
                    rezults.RecCount = featureIdList.Count;
                    return featureIdList.ToArray();
                }
                return null;
            }
        }

        /// <summary>
        /// Union IGeometry wrapper
        /// </summary>
        /// <param name="geometry1">Irginal IGeometry</param>
        /// <param name="geometry2">IGeometry whitch will be added to irginal one.</param>
        /// <param name="geoDef">Expected GeometryDef used for reciving new geometry from new IGeometry</param>
        /// <returns></returns>
        public static IGeometry MyMegaUnion(IGeometry geometry1, IGeometry geometry2, IGeometryDef geoDef)
        {
            // The releaser frees only the reference factory and the created spatial reference, so
            // the union result is returned live. Both inputs may be changed in place by the
            // projection and Z/M steps below.
            using (var releaser = new ComReleaser())
            {
                // Projection object we'll use (for x, y, z, and m, with default tolerances and resolutions).
                var spatRefFactory = new SpatialReferenceEnvironmentClass();
                releaser.ManageLifetime(spatRefFactory);
                // The projected system built from LatviaTmCoordinateSystemCode is the fallback for
                // a geometry lacking a usable spatial reference.
                var inSpatRef = spatRefFactory.CreateProjectedCoordinateSystem(LatviaTmCoordinateSystemCode);
                releaser.ManageLifetime(inSpatRef);
                // geometry1 is projected in place to the fallback when its reference is missing or
                // named Unknown. The two branches differ only in how they detect the missing case.
                if (geometry1.SpatialReference != null && geometry1.SpatialReference.Name == "Unknown")
                {
                    geometry1.Project(inSpatRef);
                }
                else if (geometry1.SpatialReference == null)
                {
                    geometry1.Project(inSpatRef);
                }

                // An Unknown reference on geoDef also forces geometry1 into the fallback system,
                // whatever its own reference. geoDef's reference Name is read directly, so geoDef
                // must carry one.
                if (geoDef.SpatialReference.Name == "Unknown")
                {
                    geometry1.Project(inSpatRef);
                }
                // geometry2 is brought into geometry1's system when the names differ, so the union
                // runs in one coordinate space. A geometry2 with no reference is left as it is.
                if (geometry2.SpatialReference != null && geometry2.SpatialReference.Name != geometry1.SpatialReference.Name)
                {
                    geometry2.Project(geometry1.SpatialReference);
                }
                // Z awareness follows geoDef so the result matches the target class. When Z is
                // switched on, the values are set to a constant 0 so every vertex has a defined Z.
                if ((geoDef.HasZ) != ((IZAware)geometry1).ZAware)
                {
                    ((IZAware)geometry1).ZAware = geoDef.HasZ;
                    if (((IZAware)geometry1).ZAware)
                    {
                        if (geometry1 is IPoint)
                        {
                            ((IPoint)geometry1).Z = 0.0; // set z to zero for points so that they are properly intersected
                        }
                        else
                        {
                            ((IZ)geometry1).SetConstantZ(0.0);
                        }
                    }
                }
                // M awareness is aligned the same way, without assigning any M values.
                if ((geoDef.HasM) != ((IMAware)geometry1).MAware)
                {
                    ((IMAware)geometry1).MAware = geoDef.HasM;
                }
                // The operator interface is chosen by type. Points use ITopologicalOperator,
                // polygons ITopologicalOperator4, and every other type ITopologicalOperator3, so
                // those types must support that interface.
                ITopologicalOperator3 topoOperator3 = null;
                ITopologicalOperator topoOperator = null;
                ITopologicalOperator4 topoOperator4 = null;
                switch (geometry1.GeometryType)
                {
                    case esriGeometryType.esriGeometryPoint:
                        topoOperator = (ITopologicalOperator)geometry1;
                        break;
                    case esriGeometryType.esriGeometryPolygon:
                        topoOperator4 = (ITopologicalOperator4)geometry1;
                        break;
                    default:
                        topoOperator3 = (ITopologicalOperator3)geometry1;
                        break;
                }
                IGeometry reslut;
                switch (geometry1.GeometryType)
                {
                    case esriGeometryType.esriGeometryPoint:
                        reslut = topoOperator.Union(geometry2);
                        break;
                    case esriGeometryType.esriGeometryPolygon:
                        reslut = topoOperator4.Union(geometry2);
                        break;
                    default:
                        reslut = topoOperator3.Union(geometry2);
                        break;
                }
                // An empty union becomes null rather than an empty geometry.
                if (!reslut.IsEmpty)
                {
                    return reslut;
                }
                return null;
            }
        }

        /// <summary>
        /// Union list of IGeometries
        /// </summary>
        /// <param name="geometriesList">List of IGeometry wich has to be added together.</param>
        /// <param name="geoDef">Expected GeometryDef used for reciving new geometry from IGeometry</param>
        /// <returns></returns>
        public static IGeometry MyMegaUnion(List<IGeometry> geometriesList, IGeometryDef geoDef)
        {
            // A null list throws ArgumentNullException and an empty one throws ArgumentException.
            // A single element is returned as it is, with no projection or Z/M alignment.
            if (geometriesList == null)
            {
                throw new ArgumentNullException("geometriesList", "geometriesList cannot be null");
            }
            //check count
            if (geometriesList.Count < 2)
            {
                if (geometriesList.Count == 1)
                {
                    return geometriesList[0];
                }

                throw new ArgumentException("geometriesList must consist of more than one element", "geometriesList");
            }
            // The fold runs left to right. For A, B, C, the first pass takes A, the second yields
            // the union of A and B, and the third unites that result with C, each step through the
            // pairwise overload with the same geoDef.
            bool reslutCreationNeeded = true;
            IGeometry reslutGeometry = geometriesList[0];
            foreach (var geom in geometriesList)
            {
                if (reslutCreationNeeded)
                {
                    reslutGeometry = geom;
                    reslutCreationNeeded = false;
                }
                else
                {
                    // Each intermediate result becomes geometry1 of the next call, so later list
                    // items are projected into its spatial reference.
                    reslutGeometry = MyMegaUnion(reslutGeometry, geom, geoDef);
                }
            }
            return reslutGeometry;
        }

        /// <summary>
        /// Intersect IGeometry wrapper
        /// </summary>
        /// <param name="geometry1">Irginal IGeometry</param>
        /// <param name="geometry2">IGeometry whitch will be intersected to irginal one.</param>
        /// <param name="geoDef">Expected GeometryDef used for reciving new geometry from IGeometry</param>
        public static IGeometry MyMegaIntersect(ref IGeometry geometry1, ref IGeometry geometry2, ref IGeometryDef geoDef)
        {
            // The ref overload only forwards its values. Nothing is reassigned back to the
            // caller's variables, though the geometries are still changed in place.
            return MyMegaIntersect(geometry1, geometry2, geoDef);
        }

        /// <summary>
        /// Intersect IGeometry wrapper
        /// </summary>
        /// <param name="geometry1">Irginal IGeometry</param>
        /// <param name="geometry2">IGeometry whitch will be intersected to irginal one.</param>
        /// <param name="geoDef">Expected GeometryDef used for reciving new geometry from IGeometry</param>
        public static IGeometry MyMegaIntersect(IGeometry geometry1, IGeometry geometry2, IGeometryDef geoDef)
        {
            // The preparation matches the pairwise union. geometry1 falls back to the Latvia TM
            // system when its reference is missing or Unknown, or when geoDef's is Unknown, and
            // takes geoDef's Z/M awareness; geometry2 is projected onto geometry1's reference. The
            // intersection result is not released, so callers get a live object.
            using (var releaser = new ComReleaser())
            {
                // Projection object we'll use (for x, y, z, and m, with default tolerances and resolutions).
                var spatRefFactory = new SpatialReferenceEnvironmentClass();
                releaser.ManageLifetime(spatRefFactory);
                var inSpatRef = spatRefFactory.CreateProjectedCoordinateSystem(LatviaTmCoordinateSystemCode);
                releaser.ManageLifetime(inSpatRef);
                if (geometry1.SpatialReference != null && geometry1.SpatialReference.Name == "Unknown")
                {
                    geometry1.Project(inSpatRef);
                }
                else if (geometry1.SpatialReference == null)
                {
                    geometry1.Project(inSpatRef);
                }

                // geoDef must carry a spatial reference, since its Name is read directly.
                if (geoDef.SpatialReference.Name == "Unknown")
                {
                    geometry1.Project(inSpatRef);
                }
                if (geometry2.SpatialReference != null && geometry2.SpatialReference.Name != geometry1.SpatialReference.Name)
                {
                    // Projecting geometry2 into geometry1's system puts both operands of Intersect
                    // in one coordinate space.
                    geometry2.Project(geometry1.SpatialReference);
                }
                if ((geoDef.HasZ) != ((IZAware)geometry1).ZAware)
                {
                    ((IZAware)geometry1).ZAware = geoDef.HasZ;
                    if (((IZAware)geometry1).ZAware)
                    {
                        if (geometry1 is IPoint)
                        {
                            ((IPoint)geometry1).Z = 0.0; // set z to zero for points so that they are properly intersected
                        }
                        else
                        {
                            ((IZ)geometry1).SetConstantZ(0.0);
                        }
                    }
                }
                if ((geoDef.HasM) != ((IMAware)geometry1).MAware)
                {
                    ((IMAware)geometry1).MAware = geoDef.HasM;
                }
                ITopologicalOperator3 topoOperator3 = null;
                ITopologicalOperator topoOperator = null;
                ITopologicalOperator4 topoOperator4 = null;
                switch (geometry1.GeometryType)
                {
                    case esriGeometryType.esriGeometryPoint:
                        topoOperator = (ITopologicalOperator)geometry1;
                        break;
                    case esriGeometryType.esriGeometryPolygon:
                        topoOperator4 = (ITopologicalOperator4)geometry1;
                        break;
                    default:
                        topoOperator3 = (ITopologicalOperator3)geometry1;
                        break;
                }
                IGeometry reslut;
                esriGeometryDimension returnDimension;
                // The result has the lower dimension of the two: a point input gives a point
                // result, a 1-dimension input a line result even when the other input is a polygon,
                // and only two polygons give an area result. Otherwise the dimension of geometry2
                // is used.
                if (geometry1.Dimension == esriGeometryDimension.esriGeometry0Dimension ||
                    geometry2.Dimension == esriGeometryDimension.esriGeometry0Dimension)
                {
                    returnDimension = esriGeometryDimension.esriGeometry0Dimension;
                }
                else if (geometry1.Dimension == esriGeometryDimension.esriGeometry1Dimension ||
                    geometry2.Dimension == esriGeometryDimension.esriGeometry1Dimension)
                {
                    returnDimension = esriGeometryDimension.esriGeometry1Dimension;
                }
                else if (geometry1.Dimension == esriGeometryDimension.esriGeometry2Dimension ||
                    geometry2.Dimension == esriGeometryDimension.esriGeometry2Dimension)
                {
                    returnDimension = esriGeometryDimension.esriGeometry2Dimension;
                }
                else
                {
                    // Reached only when neither input reports dimension 0, 1 or 2, and then
                    // geometry2's dimension is passed through.
                    returnDimension = geometry2.Dimension;
                }
                switch (geometry1.GeometryType)
                {
                    case esriGeometryType.esriGeometryPoint:
                        reslut = topoOperator.Intersect(geometry2, returnDimension);
                        break;
                    case esriGeometryType.esriGeometryPolygon:
                        reslut = topoOperator4.Intersect(geometry2, returnDimension);
                        break;
                    default:
                        reslut = topoOperator3.Intersect(geometry2, returnDimension);
                        break;
                }
                // An empty intersection returns null. The search methods read null as no overlap
                // and any non-null result as an intersecting candidate.
                if (!reslut.IsEmpty)
                {
                    return reslut;
                }
                return null;
            }
        }

        /// <summary>
        /// ReturnNearestPoint IGeometry wrapper
        /// </summary>
        /// <param name="geometry1">Irginal IGeometry</param>
        /// <param name="geometry2">IGeometry whitch will be intersected to irginal one.</param>
        /// <param name="geoDef">Expected GeometryDef used for reciving new geometry from IGeometry</param>
        /// <param name="distance"></param>
        public static IGeometry MyMegaNearest(IGeometry geometry1, IGeometry geometry2, IGeometryDef geoDef, out double distance)
        {
            // The by-value overload forwards to the ref one. geometry1 is still changed in place,
            // since it is the same object.
            return MyMegaNearest(ref geometry1, ref geometry2, ref geoDef, out distance);
        }

        /// <summary>
        /// ReturnNearestPoint IGeometry wrapper
        /// </summary>
        /// <param name="geometry1">Irginal IGeometry</param>
        /// <param name="geometry2">IGeometry whitch will be intersected to irginal one.</param>
        /// <param name="geoDef">Expected GeometryDef used for reciving new geometry from IGeometry</param>
        /// <param name="distance"></param>
        public static IGeometry MyMegaNearest(ref IGeometry geometry1, ref IGeometry geometry2, ref IGeometryDef geoDef, out double distance)
        {
            // Unlike the union and intersect wrappers, geometry1's spatial reference is read here
            // without a null check, so it must have one.
            using (var releaser = new ComReleaser())
            {
                var spatRefFactory = new SpatialReferenceEnvironmentClass();
                releaser.ManageLifetime(spatRefFactory);
                var inSpatRef = spatRefFactory.CreateProjectedCoordinateSystem(LatviaTmCoordinateSystemCode);
                releaser.ManageLifetime(inSpatRef);
                if (geometry1.SpatialReference.Name == "Unknown")
                {
                    geometry1.Project(inSpatRef);
                }
                // geometry1 is always projected into geoDef's spatial reference, so distances are
                // measured in that system. geometry2 is not projected and is taken as already
                // being in it.
                geometry1.Project(geoDef.SpatialReference);
                if ((geoDef.HasZ) != ((IZAware)geometry1).ZAware)
                {
                    ((IZAware)geometry1).ZAware = geoDef.HasZ;
                    if (((IZAware)geometry1).ZAware)
                    {
                        if (geometry1 is IPoint)
                        {
                            ((IPoint)geometry1).Z = 0.0; // set z to zero for points so that they are properly intersected
                        }
                        else
                        {
                            ((IZ)geometry1).SetConstantZ(0.0);
                        }
                    }
                }
                if ((geoDef.HasM) != ((IMAware)geometry1).MAware)
                {
                    ((IMAware)geometry1).MAware = geoDef.HasM;
                }
                //Cast to IProximityOperator so we can compute the nearest point
                var proximity = (IProximityOperator)geometry2;
                //Query the nearest point on the sourcepolyline
                IGeometry geometry;
                IPoint nearestPoint;
                // A point geometry1 is used directly as the query point, with no vertex scan.
                if (geometry1 is IPoint)
                {
                    // For svf compatibility problems
                    nearestPoint = (IPoint)geometry1;
                }
                else
                {
                    // 1e18 is the starting minimum, so the first vertex with a smaller distance
                    // becomes the current nearest.
                    double minimum_distance = 1e+18;
                    nearestPoint = null;
                    // A non-point geometry1 must support IGeometryCollection. Each part is scanned
                    // vertex by vertex for the one closest to geometry2.
                    IGeometryCollection tempGeom = (IGeometryCollection)geometry1;
                    for (int i = 0; i < tempGeom.GeometryCount; i++)
                    {
                        IGeometry geom = tempGeom.Geometry[i];
                        // The parts of a multipoint are single points, without a point
                        // collection: such a part is its own only vertex.
                        IPointCollection pntColl = geom as IPointCollection;
                        for (int j = 0; j < (pntColl == null ? 1 : pntColl.PointCount); j++)
                        {
                            IPoint vertex = pntColl == null ? (IPoint)geom : pntColl.Point[j];
                            // Ties keep the first vertex found because the comparison is strict.
                            // Example: vertices at distances 5, 2 and 2 from geometry2 select the
                            // first vertex at 2.
                            double temp_distance = proximity.ReturnDistance(vertex);
                            if (minimum_distance > temp_distance)
                            {
                                minimum_distance = temp_distance;
                                nearestPoint = vertex;
                            }
                        }
                    }
                }
                //Query the closest point on the source polyline to the target point.
                geometry = proximity.ReturnNearestPoint(nearestPoint, esriSegmentExtension.esriNoExtension);
                // The returned distance is measured between the whole geometries, while the point
                // is the spot on geometry2 nearest to the chosen vertex. The two describe the same
                // place when geometry1 comes closest at a vertex rather than partway along a
                // segment.
                distance = proximity.ReturnDistance(geometry1);
                // An empty result gives null, and FindFeatureNearest then records a null split
                // point for that candidate.
                if (!(geometry.IsEmpty))
                {
                    return geometry;
                }
                return null;
            }
        }

        /// <summary>
        /// Simplyfed method for buffering the IGeometry input
        /// </summary>
        /// <param name="sourceGeometry">geometry wich is buffered.</param>
        /// <param name="buffer">Buffer distance.(Meters)</param>
        /// <param name="buferAll">if true buffers all geometries no matter what shape[for example - a are part of conture outlines]. if false only polyline and polygon features will be buffered/></param>
        /// <returns></returns>
        public static IGeometry GetSearchGeometry(IGeometry sourceGeometry, double buffer = 10, bool buferAll = false)
        {
            // Z awareness is switched off on the input itself, so the buffer is computed in 2D and
            // the caller's geometry keeps that change.
            IGeometry buffergeom;
            IZAware zaw = (IZAware)sourceGeometry;
            zaw.ZAware = false;
            //Guard for poly's as points
            if (sourceGeometry is Polygon && (!(sourceGeometry is Polyline)))
            {
                // A geometry on this branch is returned unbuffered when buferAll is false, so its
                // own outline is the search area. With buferAll true it is buffered by the given
                // distance.
                if (!buferAll)
                { buffergeom = sourceGeometry; }
                else
                {
                    ITopologicalOperator3 topoOper = (ITopologicalOperator3)sourceGeometry;
                    buffergeom = topoOper.Buffer(buffer);
                }
            }
            else if (sourceGeometry is Polyline && sourceGeometry is Polygon)
            {
                // Here the geometry type decides: a polygon type follows the buferAll rule, and
                // any other type is buffered.
                if (sourceGeometry.GeometryType == esriGeometryType.esriGeometryPolygon)
                {
                    if (!buferAll)
                    { buffergeom = sourceGeometry; }
                    else
                    {
                        ITopologicalOperator3 topoOper = (ITopologicalOperator3)sourceGeometry;
                        buffergeom = topoOper.Buffer(buffer);
                    }
                }
                else
                {
                    ITopologicalOperator3 topoOper = (ITopologicalOperator3)sourceGeometry;
                    buffergeom = topoOper.Buffer(buffer);
                }
            }
            else if (sourceGeometry is Polyline || sourceGeometry is Polygon)
            {
                // Geometries on this branch are buffered whatever buferAll says. With the default
                // distance of 10, a line becomes a corridor reaching 10 units on each side.
                ITopologicalOperator4 topoOper = (ITopologicalOperator4)sourceGeometry;
                buffergeom = topoOper.Buffer(buffer);
            }
            else
            {
                // All other geometries, points among them, are buffered through the base operator.
                // A point with distance 10 becomes a disc of radius 10.
                ITopologicalOperator topoOper = (ITopologicalOperator)sourceGeometry;
                buffergeom = topoOper.Buffer(buffer);
            }
            // Non-point results are simplified. Clearing IsKnownSimple makes Simplify actually
            // re-check the geometry instead of trusting the cached flag.
            if (!(buffergeom is Point))
            {
                if ((buffergeom.GeometryType) == esriGeometryType.esriGeometryPolygon)
                {
                    ITopologicalOperator4 topoOper = (ITopologicalOperator4)buffergeom;
                    try
                    {
                        // Simplify changes the geometry in place, so the returned object is
                        // buffergeom itself. When no buffer was made, that is the caller's source
                        // geometry.
                        topoOper.IsKnownSimple = false;
                        topoOper.Simplify();
                        return (IGeometry)topoOper;
                    }
                    catch
                    {
                        // If simplification throws, the unsimplified geometry is returned instead
                        // of failing the search.
                        return buffergeom;
                    }
                }
                else
                {
                    ITopologicalOperator3 topoOper = (ITopologicalOperator3)buffergeom;
                    try
                    {
                        topoOper.IsKnownSimple = false;
                        topoOper.Simplify();
                        return (IGeometry)topoOper;
                    }
                    catch
                    {
                        return buffergeom;
                    }
                }
            }
            // A point result skips simplification and is returned as it is.
            return buffergeom;
        }

        /// <summary>
        /// Method for buffering IGeometry, with distance.
        /// </summary>
        /// <param name="sourceGeometry">Geometry to buffer.</param>
        /// <param name="distance">Distance to buffer.</param>
        /// <returns>IGeometry Buffered geometry</returns>
        public static IGeometry Buffer(IGeometry sourceGeometry, double distance)
        {
            // Only the factory and the fallback spatial reference are released, so the buffer
            // result is returned live.
            using (var releaser = new ComReleaser())
            {
                var spatRefFactory = new SpatialReferenceEnvironmentClass();
                releaser.ManageLifetime(spatRefFactory);
                var inSpatRef = spatRefFactory.CreateProjectedCoordinateSystem(LatviaTmCoordinateSystemCode);
                releaser.ManageLifetime(inSpatRef);
                // The source is projected in place to the fallback system when its reference is
                // missing or Unknown. Otherwise it keeps its own reference, and distance is in
                // that system's units.
                if (sourceGeometry.SpatialReference != null && sourceGeometry.SpatialReference.Name == "Unknown")
                {
                    sourceGeometry.Project(inSpatRef);
                }
                else if (sourceGeometry.SpatialReference == null)
                {
                    sourceGeometry.Project(inSpatRef);
                }
                ITopologicalOperator topoOperator;
                ITopologicalOperator3 topoOperator3;
                ITopologicalOperator4 topoOperator4;
                IGeometry reslut;
                // The operator is chosen by type as in the other wrappers. Unlike
                // GetSearchGeometry, the buffer is not simplified here.
                switch (sourceGeometry.GeometryType)
                {
                    case esriGeometryType.esriGeometryPoint:
                        topoOperator = (ITopologicalOperator)sourceGeometry;
                        reslut = topoOperator.Buffer(distance);
                        break;
                    case esriGeometryType.esriGeometryPolygon:
                        topoOperator4 = (ITopologicalOperator4)sourceGeometry;
                        reslut = topoOperator4.Buffer(distance);
                        break;
                    default:
                        topoOperator3 = (ITopologicalOperator3)sourceGeometry;
                        reslut = topoOperator3.Buffer(distance);
                        break;
                }
                // An empty buffer returns null rather than an empty geometry.
                if (!(reslut.IsEmpty))
                {
                    return reslut;
                }
                return null;
            }
        }

        /// <summary>
        /// Creates union from multible IGeometry object
        /// </summary>
        /// <param name="layerBufferedGeometries">IGeometry array from wich union should be created.</param>
        /// <param name="geoDef">Expected GeometryDef used for reciving new geometry from IGeometry</param>
        /// <returns>IGeometry - Union or null</returns>
        public static IGeometry ConstructUnion(IGeometry[] layerBufferedGeometries, IGeometryDef geoDef)
        {
            // Zero inputs give null, and one input is returned unchanged, skipping projection and
            // Z/M alignment.
            if (layerBufferedGeometries.Length < 1) { return null; }
            else if (layerBufferedGeometries.Length == 1) { return layerBufferedGeometries[0]; }
            using (var releaser = new ComReleaser())
            {
                ITopologicalOperator topoOperator = null;
                ITopologicalOperator3 topoOperator3 = null;
                ITopologicalOperator4 topoOperator4 = null;
                IGeometry outputGeometry;
                // The bag collects the prepared inputs so the union is built in one ConstructUnion
                // call instead of a chain of pairwise unions.
                IGeometryCollection geoColl = new GeometryBagClass();

                // Projection object we'll use (for x, y, z, and m, with default tolerances and resolutions).
                var spatRefFactory = new SpatialReferenceEnvironmentClass();
                releaser.ManageLifetime(spatRefFactory);
                var inSpatRef = spatRefFactory.CreateProjectedCoordinateSystem(LatviaTmCoordinateSystemCode);
                releaser.ManageLifetime(inSpatRef);
                // Each input is projected and Z/M-aligned in place, following the same rules as
                // the pairwise wrappers, before it is added.
                foreach (var buffer in layerBufferedGeometries)
                {
                    if (buffer.SpatialReference != null && buffer.SpatialReference.Name == "Unknown")
                    {
                        buffer.Project(inSpatRef);
                    }
                    else if (buffer.SpatialReference == null)
                    {
                        buffer.Project(inSpatRef);
                    }

                    if (geoDef.SpatialReference.Name == "Unknown")
                    {
                        buffer.Project(inSpatRef);
                    }

                    if ((geoDef.HasZ) != ((IZAware)buffer).ZAware)
                    {
                        ((IZAware)buffer).ZAware = geoDef.HasZ;
                        if (((IZAware)buffer).ZAware)
                        {
                            if (buffer is IPoint)
                            {
                                ((IPoint)buffer).Z = 0.0; // set z to zero for points so that they are properly intersected
                            }
                            else
                            {
                                ((IZ)buffer).SetConstantZ(0.0);
                            }
                        }
                    }
                    if ((geoDef.HasM) != ((IMAware)buffer).MAware)
                    {
                        ((IMAware)buffer).MAware = geoDef.HasM;
                    }
                    // Points go into the bag as they are. Polygons and other types are simplified
                    // first, with IsKnownSimple cleared so Simplify really runs.
                    switch (buffer.GeometryType)
                    {
                        case esriGeometryType.esriGeometryPoint:
                            outputGeometry = buffer;
                            break;
                        case esriGeometryType.esriGeometryPolygon:
                            topoOperator4 = (ITopologicalOperator4)buffer;
                            topoOperator4.IsKnownSimple = false;
                            topoOperator4.Simplify();
                            outputGeometry = (IGeometry)topoOperator4;
                            break;
                        default:
                            topoOperator3 = (ITopologicalOperator3)buffer;
                            topoOperator3.IsKnownSimple = false;
                            topoOperator3.Simplify();
                            outputGeometry = (IGeometry)topoOperator3;
                            break;
                    }
                    geoColl.AddGeometry(outputGeometry);
                }
                // The GeometryBag is read through IEnumGeometry, which is the form ConstructUnion
                // consumes.
                var geometryEnumAttribute = geoColl as IEnumGeometry;
                // The output type follows the first input only: points build a multipoint,
                // polygons a polygon, and anything else a polyline. Example: three overlapping
                // polygons yield one new polygon covering all three.
                switch (layerBufferedGeometries[0].GeometryType)
                {
                    case esriGeometryType.esriGeometryPoint:
                        // Several distinct points only fit in a multipoint.
                        topoOperator = new MultipointClass();
                        topoOperator.ConstructUnion(geometryEnumAttribute);
                        outputGeometry = (IGeometry)topoOperator;
                        break;
                    case esriGeometryType.esriGeometryPolygon:
                        topoOperator4 = new PolygonClass();
                        topoOperator4.ConstructUnion(geometryEnumAttribute);
                        outputGeometry = (IGeometry)topoOperator4;
                        break;
                    default:
                        topoOperator3 = new PolylineClass();
                        topoOperator3.ConstructUnion(geometryEnumAttribute);
                        outputGeometry = (IGeometry)topoOperator3;
                        break;
                }
                // An empty union returns null.
                if (!(outputGeometry.IsEmpty))
                {
                    return outputGeometry;
                }
                return null;
            }
        }

        /// <summary>
        /// IGeometry object difference method wrapper
        /// </summary>
        /// <param name="geometry1">Geometry</param>
        /// <param name="geometry2">Removed geomerty</param>
        /// <param name="geoDef">Expected GeometryDef used for reciving new geometry from IGeometry</param>
        /// <returns>IGeometry - Differnet</returns>
        public static IGeometry Diference(IGeometry geometry1, IGeometry geometry2, IGeometryDef geoDef)
        {
            // The preparation matches the union and intersect wrappers. The result is geometry1
            // with the part shared with geometry2 removed.
            using (var releaser = new ComReleaser())
            {
                ITopologicalOperator topoOperator = null;
                ITopologicalOperator3 topoOperator3 = null;
                ITopologicalOperator4 topoOperator4 = null;
                IGeometry result;
                var spatRefFactory = new SpatialReferenceEnvironmentClass();
                releaser.ManageLifetime(spatRefFactory);
                var inSpatRef = spatRefFactory.CreateProjectedCoordinateSystem(LatviaTmCoordinateSystemCode);
                releaser.ManageLifetime(inSpatRef);
                if (geometry1.SpatialReference != null && geometry1.SpatialReference.Name == "Unknown")
                {
                    geometry1.Project(inSpatRef);
                }
                else if (geometry1.SpatialReference == null)
                {
                    geometry1.Project(inSpatRef);
                }

                if (geoDef.SpatialReference.Name == "Unknown")
                {
                    geometry1.Project(inSpatRef);
                }

                // This puts both operands in geometry1's system before the difference is computed.
                if (geometry2.SpatialReference != null && geometry2.SpatialReference.Name != geometry1.SpatialReference.Name)
                {
                    geometry2.Project(geometry1.SpatialReference);
                }
                if (((IZAware)geometry1).ZAware != (geoDef.HasZ))
                {
                    ((IZAware)geometry1).ZAware = geoDef.HasZ;
                    if (((IZAware)geometry1).ZAware)
                    {
                        if (geometry1 is IPoint)
                        {
                            ((IPoint)geometry1).Z = 0.0;
                        }
                        else
                        {
                            ((IZ)geometry1).SetConstantZ(0.0);
                        }
                    }
                }
                if (((IMAware)geometry1).MAware != (geoDef.HasM))
                {
                    ((IMAware)geometry1).MAware = geoDef.HasM;
                }
                // The operator is chosen by geometry1's type, as in the other wrappers.
                switch (geometry1.GeometryType)
                {
                    case esriGeometryType.esriGeometryPoint:
                        topoOperator = (ITopologicalOperator)geometry1;
                        result = topoOperator.Difference(geometry2);
                        break;
                    case esriGeometryType.esriGeometryPolygon:
                        topoOperator4 = (ITopologicalOperator4)geometry1;
                        result = topoOperator4.Difference(geometry2);
                        break;
                    default:
                        topoOperator3 = (ITopologicalOperator3)geometry1;
                        result = topoOperator3.Difference(geometry2);
                        break;
                }
                // An empty difference returns null, for example when geometry2 fully covers
                // geometry1.
                if (!(result.IsEmpty))
                {
                    return result;
                }
                return null;
            }
        }

        /// <summary>
        /// IGeometry object cliping method by the envelope.
        /// </summary>
        /// <param name="geometry">Geometry to clip</param>
        /// <param name="envelope">Envelope in wich geometry has to be clipped</param>
        /// <param name="geoDef">Expected GeometryDef used for reciving new geometry from IGeometry</param>
        /// <returns>IGeometry - Clipped</returns>
        public static IGeometry Clip(IGeometry geometry, IEnvelope envelope, IGeometryDef geoDef)
        {
            // Clip works on the input geometry itself, so the caller's object is cut to the
            // envelope and is also the return value.
            using (var releaser = new ComReleaser())
            {
                ITopologicalOperator topoOperator = null;
                ITopologicalOperator3 topoOperator3 = null;
                ITopologicalOperator4 topoOperator4 = null;
                var spatRefFactory = new SpatialReferenceEnvironmentClass();
                releaser.ManageLifetime(spatRefFactory);
                var inSpatRef = spatRefFactory.CreateProjectedCoordinateSystem(LatviaTmCoordinateSystemCode);
                releaser.ManageLifetime(inSpatRef);
                // The envelope is not projected, so it must already be in the system the geometry
                // ends up in after this step.
                if (geometry.SpatialReference != null && geometry.SpatialReference.Name == "Unknown")
                {
                    geometry.Project(inSpatRef);
                }
                else if (geometry.SpatialReference == null)
                {
                    geometry.Project(inSpatRef);
                }

                if (geoDef.SpatialReference.Name == "Unknown")
                {
                    geometry.Project(inSpatRef);
                }
                if ((geoDef.HasZ)
                    != ((IZAware)geometry).ZAware)
                {
                    ((IZAware)geometry).ZAware = geoDef.HasZ;
                    if (((IZAware)geometry).ZAware)
                    {
                        if (geometry is IPoint)
                        {
                            ((IPoint)geometry).Z = 0.0; // Set z to zero for points so that they are properly clipped
                        }
                        else
                        {
                            ((IZ)geometry).SetConstantZ(0.0);
                        }
                    }
                }
                if ((geoDef.HasM)
                    != ((IMAware)geometry).MAware)
                {
                    ((IMAware)geometry).MAware = geoDef.HasM;
                }
                switch (geometry.GeometryType)
                {
                    case esriGeometryType.esriGeometryPoint:
                        topoOperator = (ITopologicalOperator)geometry;
                        topoOperator.Clip(envelope);
                        break;
                    case esriGeometryType.esriGeometryPolygon:
                        topoOperator4 = (ITopologicalOperator4)geometry;
                        topoOperator4.Clip(envelope);
                        break;
                    default:
                        topoOperator3 = (ITopologicalOperator3)geometry;
                        topoOperator3.Clip(envelope);
                        break;
                }
                // A geometry lying wholly outside the envelope clips to empty, and null is
                // returned while the caller's object is left empty.
                if (!(geometry.IsEmpty))
                {
                    return geometry;
                }
                return null;
            }
        }
    }
}
