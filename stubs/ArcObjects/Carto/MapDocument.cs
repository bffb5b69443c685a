// A stand-in for ArcObjects, not the real library: maps and map documents (a small XML file) with their reader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;

namespace ESRI.ArcGIS.Carto
{
    public interface IMap
    {
        int LayerCount { get; }
        ILayer get_Layer(int index);
    }

    public interface IActiveView
    {
        IMap FocusMap { get; }
    }

    /// <summary>A map: a named, ordered list of top-level layers. It is its own active view.</summary>
    public class MapClass : IMap, IActiveView
    {
        private readonly List<ILayer> layers = new List<ILayer>();
        private string name = "Layers";

        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        public int LayerCount
        {
            get { return layers.Count; }
        }

        public ILayer get_Layer(int index)
        {
            return layers[index];
        }

        public void AddLayer(ILayer layer)
        {
            if (layer == null) throw new ArgumentNullException("layer");
            layers.Add(layer);
        }

        public IMap FocusMap
        {
            get { return this; }
        }
    }

    public interface IMapDocument
    {
        void Open(string sDocument, string bsPassword = "");
        IActiveView ActiveView { get; }
    }

    /// <summary>
    /// A map document. Here it is an XML file:
    /// <code>
    /// &lt;MapDocument&gt;
    ///   &lt;Map name="Layers"&gt;
    ///     &lt;FeatureLayer name="Parcels" source="sample.gdb/parcels" displayField="NAME"
    ///                   definitionQuery="AREA_HA &gt; 0" valid="true"&gt;
    ///       &lt;LabelClass name="Default" where="ZONE_CODE = 'R'"/&gt;
    ///     &lt;/FeatureLayer&gt;
    ///     &lt;GroupLayer name="Transport"&gt; ...layers... &lt;/GroupLayer&gt;
    ///     &lt;RasterLayer name="Orthophoto" source="ortho.tif"/&gt;
    ///   &lt;/Map&gt;
    /// &lt;/MapDocument&gt;
    /// </code>
    /// Sources are catalog paths relative to the document's folder (or absolute). A feature layer is valid when its
    /// source opens as a feature class and it is not marked valid="false"; a raster layer when its file exists.
    /// Only the first map is read; it is the focus map.
    /// </summary>
    public class MapDocumentClass : IMapDocument
    {
        private MapClass map;

        /// <summary>
        /// This always gives the map that Open read. In ArcObjects, a document saved in layout view
        /// gives its page layout as the active view.
        /// </summary>
        public IActiveView ActiveView
        {
            get { return map; }
        }

        /// <summary>
        /// bsPassword is ignored in this stub, unlike ArcObjects, which uses it to open a
        /// password-protected document.
        /// </summary>
        public void Open(string sDocument, string bsPassword = "")
        {
            if (string.IsNullOrEmpty(sDocument))
                throw new COMException("No map document path was given.", unchecked((int)0x80004005));
            string path = Path.GetFullPath(sDocument);
            if (!File.Exists(path))
                throw new COMException("The map document '" + path + "' does not exist.", unchecked((int)0x80004005));

            XmlDocument xml = new XmlDocument();
            try
            {
                xml.Load(path);
            }
            catch (XmlException ex)
            {
                throw new COMException("The file '" + path + "' is not a map document: " + ex.Message, unchecked((int)0x80004005));
            }
            XmlElement root = xml.DocumentElement;
            if (root == null || root.Name != "MapDocument")
                throw new COMException("The file '" + path + "' is not a map document (no MapDocument element).", unchecked((int)0x80004005));

            string folder = Path.GetDirectoryName(path);
            MapClass read = new MapClass();
            // ArcObjects documents can hold several maps (data frames), and any of them may be the
            // focus map. This stub drops every map after the first.
            XmlElement mapElement = FirstChildElement(root, "Map");
            if (mapElement != null)
            {
                if (mapElement.HasAttribute("name")) read.Name = mapElement.GetAttribute("name");
                foreach (XmlElement child in ChildElements(mapElement))
                    read.AddLayer(ReadLayer(child, folder, path));
            }
            map = read;
        }

        private static ILayer ReadLayer(XmlElement element, string folder, string documentPath)
        {
            switch (element.Name)
            {
                case "FeatureLayer":
                {
                    FeatureLayerClass layer = new FeatureLayerClass();
                    layer.Name = element.GetAttribute("name");
                    layer.FeatureClass = OpenFeatureClass(ResolveSource(element.GetAttribute("source"), folder));
                    if (element.HasAttribute("displayField")) layer.DisplayField = element.GetAttribute("displayField");
                    layer.DefinitionExpression = element.GetAttribute("definitionQuery");
                    layer.MarkedValid = !string.Equals(element.GetAttribute("valid"), "false", StringComparison.OrdinalIgnoreCase);
                    foreach (XmlElement labelElement in ChildElements(element))
                    {
                        if (labelElement.Name != "LabelClass") throw UnknownElement(labelElement, documentPath);
                        IAnnotateLayerProperties labelClass = new LabelEngineLayerPropertiesClass();
                        labelClass.Class = labelElement.GetAttribute("name");
                        labelClass.WhereClause = labelElement.GetAttribute("where");
                        layer.AnnotationProperties.Add(labelClass);
                    }
                    return layer;
                }
                case "GroupLayer":
                {
                    GroupLayerClass group = new GroupLayerClass();
                    group.Name = element.GetAttribute("name");
                    foreach (XmlElement child in ChildElements(element)) group.Add(ReadLayer(child, folder, documentPath));
                    return group;
                }
                case "RasterLayer":
                {
                    RasterLayerClass raster = new RasterLayerClass();
                    raster.Name = element.GetAttribute("name");
                    raster.CreateFromFilePath(ResolveSource(element.GetAttribute("source"), folder));
                    return raster;
                }
                default:
                    throw UnknownElement(element, documentPath);
            }
        }

        private static COMException UnknownElement(XmlElement element, string documentPath)
        {
            return new COMException("The map document '" + documentPath + "' has an unknown element <" + element.Name + ">.",
                unchecked((int)0x80004005));
        }

        private static string ResolveSource(string source, string folder)
        {
            if (string.IsNullOrEmpty(source)) return null;
            string local = source.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            try
            {
                return Path.GetFullPath(Path.IsPathRooted(local) ? local : Path.Combine(folder, local));
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>The layer's feature class, or null when the source does not open as one (the layer is then broken).</summary>
        private static IFeatureClass OpenFeatureClass(string catalogPath)
        {
            if (catalogPath == null) return null;
            try
            {
                return FileStore.OpenDataset(catalogPath) as IFeatureClass;
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static XmlElement FirstChildElement(XmlElement parent, string name)
        {
            foreach (XmlElement child in ChildElements(parent))
                if (child.Name == name) return child;
            return null;
        }

        private static IEnumerable<XmlElement> ChildElements(XmlElement parent)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                XmlElement element = node as XmlElement;
                if (element != null) yield return element;
            }
        }
    }
}
