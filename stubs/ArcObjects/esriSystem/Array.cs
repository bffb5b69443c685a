// A stand-in for ArcObjects, not the real library: the esriSystem array, names, UIDs and cancel tracking.
using System.Collections.Generic;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>
    /// Items are kept in a list in add order; unlike the ArcObjects IArray, this one has no Insert,
    /// Remove or RemoveAll.
    /// </summary>
    public interface IArray
    {
        int Count { get; }
        object get_Element(int index);
        IndexedView<object> Element { get; }
        void Add(object unk);
    }

    public class Array : IArray
    {
        protected readonly List<object> Items = new List<object>();

        public int Count { get { return Items.Count; } }

        public object get_Element(int index) { return Items[index]; }

        public IndexedView<object> Element { get { return new IndexedView<object>(get_Element); } }

        public void Add(object unk) { Items.Add(unk); }
    }

    public class ArrayClass : Array { }

    public interface IName
    {
    }

    public interface IUID
    {
    }

    public class UID : IUID
    {
        public object Value { get; set; }
    }

    public class UIDClass : UID { }

    public interface ITrackCancel
    {
        bool Continue();
    }

    public interface IStepProgressor
    {
        int MinRange { set; }
        int MaxRange { set; }
        int StepValue { set; }
        int Position { set; }
        string Message { set; }
        void Step();
        void Show();
        void Hide();
    }
}
