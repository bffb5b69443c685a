// A stand-in for ArcObjects, not the real library: a layer's label classes and element collections.
using System;
using System.Collections.Generic;

namespace ESRI.ArcGIS.Carto
{
    /// <summary>One label class of a layer: its name and the where clause choosing the features it labels.</summary>
    public interface IAnnotateLayerProperties
    {
        string Class { get; set; }
        string WhereClause { get; set; }
    }

    public class LabelEngineLayerPropertiesClass : IAnnotateLayerProperties
    {
        private string className = "";
        private string whereClause = "";

        public string Class
        {
            get { return className; }
            set { className = value ?? ""; }
        }

        public string WhereClause
        {
            get { return whereClause; }
            set { whereClause = value ?? ""; }
        }
    }

    /// <summary>Graphic elements placed by labelling; nothing is drawn here, so these stay empty.</summary>
    public interface IElementCollection
    {
    }

    public class ElementCollectionClass : IElementCollection
    {
    }

    public interface IAnnotateLayerPropertiesCollection
    {
        int Count { get; }
        void QueryItem(int index, out IAnnotateLayerProperties properties,
            out IElementCollection placedElements, out IElementCollection unplacedElements);
        void Add(IAnnotateLayerProperties item);
    }

    public class AnnotateLayerPropertiesCollectionClass : IAnnotateLayerPropertiesCollection
    {
        private readonly List<IAnnotateLayerProperties> items = new List<IAnnotateLayerProperties>();

        public int Count
        {
            get { return items.Count; }
        }

        public void QueryItem(int index, out IAnnotateLayerProperties properties,
            out IElementCollection placedElements, out IElementCollection unplacedElements)
        {
            if (index < 0 || index >= items.Count) throw new ArgumentOutOfRangeException("index");
            properties = items[index];
            placedElements = new ElementCollectionClass();
            unplacedElements = new ElementCollectionClass();
        }

        public void Add(IAnnotateLayerProperties item)
        {
            if (item == null) throw new ArgumentNullException("item");
            items.Add(item);
        }
    }
}
