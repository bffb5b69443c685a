/*
 * A geoprocessing tool that opens a map document and reports warnings about its layers; the shown
 * code never saves the document. Execute unpacks the document path, opens the document under a
 * ComReleaser and passes it to Validate. Validate walks the top-level layers of the focus map, and
 * Validatelayer goes down into composite layers and sends feature layers to ValidateFeatureLayer.
 * That method runs four checks on each feature layer: subtype default values, display field,
 * definition query and label-class where clauses. Each failed check becomes a warning, while an
 * exception that reaches Execute ends the run with one error.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.DataSourcesFile;
using GEOToolkitForArcGIS;
using GEOToolkitHelperTools;
using GEOToolkitHelperTools.GeoprocessingHelpers;
using GEOToolkitHelperTools.OtherHelpers;
using GEOToolkitHelperTools.GeometryHelpers;
using System.Reflection;

namespace GEOToolkitForArcGIS.Geoprocessing
{
    //online help at:
    //http://edndoc.esri.com/arcobjects/9.1/default.htm?url=Finding_help/Find_an_interface_and_member/IGPFunction.htm

    public class MxdValidator : GpToolBase
    {
        /// <summary>
        /// Registers the tool as "MxdValidator" with the display name "Validate MXD". Its function
        /// name object comes from the toolkit's GP factory.
        /// </summary>
        public MxdValidator()
            : base(
            "MxdValidator", "Validate MXD", (IName)GlobalTools.GetGpFactory.GetFunctionName("MxdValidator"))
        {
        }
        #region GetParameterInfo override

        public override IArray ParameterInfo
        {
            get
            {
                // The order of the parameters matters, because Execute reads the input map
                // document as the first value.
                IArray parameterArray = new ArrayClass();


                //Input MXD
                IGPParameterEdit3 inpGPPatameter = new GPParameterClass();
                inpGPPatameter.DataType = new DEMapDocumentTypeClass();
                inpGPPatameter.Direction = esriGPParameterDirection.esriGPParameterDirectionInput;
                inpGPPatameter.DisplayName = "Input MXD file";
                inpGPPatameter.Name = "InputMXD";
                inpGPPatameter.ParameterType = esriGPParameterType.esriGPParameterTypeRequired;

                parameterArray.Add(inpGPPatameter);

                //Output - mxd  file name para
                IGPParameterEdit3 outMxdGPParameter = new GPParameterClass();
                outMxdGPParameter.DataType = new DEFileTypeClass();
                outMxdGPParameter.Direction = esriGPParameterDirection.esriGPParameterDirectionOutput;
                outMxdGPParameter.DisplayName = "Output MXD file";
                outMxdGPParameter.Name = "out_MXD";
                // This is a derived output that depends on InputMXD, so the tool dialog does not
                // ask the user for it.
                outMxdGPParameter.ParameterType = esriGPParameterType.esriGPParameterTypeDerived;
                outMxdGPParameter.AddDependency("InputMXD");

                parameterArray.Add(outMxdGPParameter);

                return parameterArray;
            }
        }

        #endregion
        #region Executes
        public override void Execute(IArray paramvalues, ITrackCancel trackcancel, IGPEnvironmentManager envMgr, IGPMessages message)
        {
            try
            {
                var paramvar = new ParamEnum(paramvalues);

                // The first value, InputMXD, holds the path of the map document.
                var value = GpUtilities.UnpackGPValue(paramvar.EnumeratorCurrent);
                using (var comReleaser = new ComReleaser())
                {
                    IMapDocument dox = new MapDocumentClass();
                    // The ComReleaser releases the document COM object when the using block ends,
                    // also when Validate throws.
                    comReleaser.ManageLifetime(dox);
                    // GetAsText gives the document path, and the document is opened with an empty
                    // password.
                    dox.Open(value.GetAsText(), String.Empty);

                    Validate(dox, message);

                }
            }
            catch (Exception ex)
            {
                // Any failure ends the tool with error code 2 and the full exception text,
                // including a document that cannot be opened or an unexpected COM error in a
                // check.
                message.AddError(2, ex.ToString());
            }
        }

        private static void Validate(IMapDocument mapDocument, IGPMessages messages)
        {

            // Only layers of the focus map are visited, and the layer count is read again on every
            // pass.
            for (int layerNo = 0; layerNo < GetLayersCountFromMxdDocument(mapDocument); layerNo++)
            {
                ILayer layer = mapDocument.ActiveView.FocusMap.get_Layer(layerNo);
                Validatelayer(messages, layer);

            }
        }

        private static void Validatelayer(IGPMessages messages, ILayer layer)
        {
            // Feature layers are checked directly, and composite layers are searched recursively,
            // so nested groups at any depth are covered. Any other layer type, such as raster or
            // graphics, is skipped without a message.
            if(layer is IGeoFeatureLayer)
            {
                ValidateFeatureLayer(messages, layer);
            }
            else
            {
                if(layer is ICompositeLayer)
                {
                    var compositeLayer = layer as ICompositeLayer;
                    for(int i = 0; i < compositeLayer.Count; i++)
                    {
                        Validatelayer(messages , compositeLayer.get_Layer(i));
                    }
                }
            }
        }

        private static void ValidateFeatureLayer(IGPMessages messages, ILayer layer)
        {
            var featureLayer = layer as IGeoFeatureLayer;
            // Layers that do not expose ITableFields are skipped without a message.
            if (layer is ITableFields)
            {
                if(featureLayer != null) 
                {
                    // An invalid layer, for example one with a broken data source, gets a single
                    // warning and none of the checks below, since they all need its feature class.
                    if(featureLayer.Valid)
                    {
                        var tableFields = (ITableFields)layer;

                        var queryFilter = new QueryFilterClass();

                        //test sub-types without exceptions
                        if (featureLayer.FeatureClass is ISubtypes)
                        {
                            // For each field the code asks for its default value in the default
                            // subtype and discards the value. Only the exception matters: it
                            // produces a warning that names the layer and the field alias.
                            for (int i = 0; i < tableFields.FieldCount; i++)
                            {
                                try
                                {
                                    var defaultVal = ((ISubtypes) featureLayer.FeatureClass).get_DefaultValue(((ISubtypes) featureLayer.FeatureClass).DefaultSubtypeCode, tableFields.get_Field(i).Name);
                                }
                                catch (Exception)
                                {
                                    messages.AddWarning( layer.Name+" - "+tableFields.get_Field(i).AliasName+" - laukam ir problēmas ar defaulto vērtību!");
                                }
                            }
                        }

                        //test display field
                        if (featureLayer.FeatureClass.FindField(featureLayer.DisplayField)==-1)
                        {
                            // Reached when FindField returned -1, meaning the display field name
                            // is not a field of the feature class.
                            messages.AddWarning("Slānim: " + layer.Name+" neatbilstošs DisplayField: "+featureLayer.DisplayField);
                        }

                        //test definitonexpression
                        if (featureLayer is IFeatureLayerDefinition && !string.IsNullOrEmpty(((IFeatureLayerDefinition)featureLayer).DefinitionExpression))
                        {
                            // The definition query is tested by running it. FeatureCount with it
                            // as the where clause throws when the SQL does not fit this feature
                            // class, and the count itself is unused.
                            queryFilter.WhereClause = ((IFeatureLayerDefinition) featureLayer).DefinitionExpression;
                            try
                            {
                                var count = featureLayer.FeatureClass.FeatureCount(queryFilter);
                            }
                            catch (Exception)
                            {
                                messages.AddWarning("Slānim: " + layer.Name + " neatbilstošs DefinitionQuery: " + ((IFeatureLayerDefinition)featureLayer).DefinitionExpression);
                            }
                        }

                        //test labelClasses
                        IAnnotateLayerProperties lyrAnno;
                        IElementCollection placedElmts;
                        IElementCollection unplacedElmts;

                        // Each annotation class with a non-empty where clause is tested in the
                        // same way. A fresh filter is made for each class so that no earlier
                        // clause carries over, and classes without a clause are skipped.
                        for (int i = 0; i <= featureLayer.AnnotationProperties.Count - 1; i++)
                        {
                            featureLayer.AnnotationProperties.QueryItem(i, out lyrAnno, out placedElmts, out unplacedElmts);
                            if (!string.IsNullOrEmpty(lyrAnno.WhereClause))
                            {
                                queryFilter = new QueryFilterClass();
                                queryFilter.WhereClause = lyrAnno.WhereClause;
                                try
                                {
                                    var count = featureLayer.FeatureClass.FeatureCount(queryFilter);
                                }
                                catch (Exception)
                                {
                                    messages.AddWarning("Slānim: " + layer.Name + " neatbilstošs Annotācijas: " + lyrAnno.Class + " vaicājums: "+ lyrAnno.WhereClause);
                                }
                            }
                        }
                    }
                    else
                    {
                        messages.AddWarning("Slānim: " + layer.Name + " ArcMap konstatējis problēmas");
                    }
                }
                else
                {
                    messages.AddWarning("Slānis: " + layer.Name + " ir neatbalstīta tipa un netisk pārbaudīts");
                }
            }
        }
        #endregion
        /// <summary>
        /// Counts only top-level layers, so a group layer counts once however many layers it holds.
        /// </summary>
        private static int GetLayersCountFromMxdDocument(IMapDocument mxdDocument)
        {
            return mxdDocument.ActiveView.FocusMap.LayerCount;
        }
    }
}
