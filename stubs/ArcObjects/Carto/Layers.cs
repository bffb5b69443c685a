// A stand-in for ArcObjects, not the real library: Carto layers (feature, group and raster layers) and their interfaces.
using System;
using System.Collections.Generic;
using System.IO;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Carto
{
    public interface ILayer
    {
        string Name { get; }
        bool Valid { get; }
    }

    public interface IFeatureLayer : ILayer
    {
        IFeatureClass FeatureClass { get; }
        string DisplayField { get; }
    }

    public interface IGeoFeatureLayer : IFeatureLayer
    {
        IAnnotateLayerPropertiesCollection AnnotationProperties { get; }
    }

    public interface IFeatureLayerDefinition
    {
        string DefinitionExpression { get; }
    }

    public interface ITableFields
    {
        int FieldCount { get; }
        IField get_Field(int index);
    }

    public interface ICompositeLayer
    {
        int Count { get; }
        ILayer get_Layer(int index);
    }

    public interface IGroupLayer : ILayer
    {
    }

    /// <summary>
    /// A feature layer: a feature class seen through a definition query, with a display field,
    /// label classes and a selection. It is valid while it has a feature class and was not marked broken.
    /// </summary>
    public class FeatureLayerClass : IGeoFeatureLayer, IFeatureLayerDefinition, IFeatureSelection, ITableFields
    {
        private IFeatureClass featureClass;
        private string name = "";
        private string displayField;
        private string definitionExpression = "";
        private ISelectionSet selectionSet;
        private IAnnotateLayerPropertiesCollection annotationProperties = new AnnotateLayerPropertiesCollectionClass();

        /// <summary>False when the map document marks the layer broken (stand-in internals).</summary>
        internal bool MarkedValid = true;

        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        public bool Valid
        {
            get { return featureClass != null && MarkedValid; }
        }

        public IFeatureClass FeatureClass
        {
            get { return featureClass; }
            set
            {
                featureClass = value;
                selectionSet = value == null ? null : new SelectionSetClass((ITable)value);
            }
        }

        /// <summary>
        /// The field named in the layer's labels and identify results. Until one is set, a layer shows its
        /// class's first text field, or else the object id field.
        /// </summary>
        public string DisplayField
        {
            get
            {
                if (displayField != null || featureClass == null) return displayField ?? "";
                IFields fields = featureClass.Fields;
                for (int i = 0; i < fields.FieldCount; i++)
                {
                    if (fields.get_Field(i).Type == esriFieldType.esriFieldTypeString) return fields.get_Field(i).Name;
                }
                return featureClass.OIDFieldName ?? "";
            }
            set { displayField = value; }
        }

        public string DefinitionExpression
        {
            get { return definitionExpression; }
            set { definitionExpression = value ?? ""; }
        }

        public IAnnotateLayerPropertiesCollection AnnotationProperties
        {
            get { return annotationProperties; }
        }

        // ITableFields: the fields of the layer's class (none while the layer has no class).
        public int FieldCount
        {
            get { return featureClass == null ? 0 : featureClass.Fields.FieldCount; }
        }

        public IField get_Field(int index)
        {
            if (featureClass == null) throw new ArgumentOutOfRangeException("index", "The layer has no feature class.");
            return featureClass.Fields.get_Field(index);
        }

        // IFeatureSelection
        public ISelectionSet SelectionSet
        {
            get { return selectionSet; }
        }
    }

    /// <summary>A group layer: an ordered list of layers, itself shown as one layer.</summary>
    public class GroupLayerClass : IGroupLayer, ICompositeLayer
    {
        private readonly List<ILayer> layers = new List<ILayer>();
        private string name = "";

        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        /// <summary>A group layer is valid when all of its layers are.</summary>
        public bool Valid
        {
            get { return layers.TrueForAll(l => l.Valid); }
        }

        public int Count
        {
            get { return layers.Count; }
        }

        public ILayer get_Layer(int index)
        {
            return layers[index];
        }

        public void Add(ILayer layer)
        {
            if (layer == null) throw new ArgumentNullException("layer");
            layers.Add(layer);
        }
    }

    public interface IRasterLayer : ILayer
    {
    }

    /// <summary>
    /// A raster layer: no feature class and no fields, only an image file (or raster dataset folder);
    /// it is valid while that file exists.
    /// </summary>
    public class RasterLayerClass : IRasterLayer
    {
        private string name = "";

        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        public string FilePath { get; private set; }

        public bool Valid
        {
            get { return !string.IsNullOrEmpty(FilePath) && (File.Exists(FilePath) || Directory.Exists(FilePath)); }
        }

        public void CreateFromFilePath(string path)
        {
            FilePath = path;
            if (string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(path)) name = Path.GetFileName(path);
        }
    }
}
