// A stand-in for ArcObjects, not the real library: the esriSystem array, names, UIDs and cancel tracking.
using System.Collections.Generic;

namespace ESRI.ArcGIS.esriSystem
{
    public interface IArray
    {
        int Count { get; }
        object get_Element(int index);
        IndexedView<object> Element { get; }
        void Add(object unk);
        void Insert(int index, object unk);
        void Remove(int index);
        void RemoveAll();
    }

    public class Array : IArray
    {
        protected readonly List<object> Items = new List<object>();

        public int Count { get { return Items.Count; } }

        public object get_Element(int index) { return Items[index]; }

        public IndexedView<object> Element { get { return new IndexedView<object>(get_Element, (i, v) => Items[i] = v); } }

        public void Add(object unk) { Items.Add(unk); }

        public void Insert(int index, object unk) { Items.Insert(index, unk); }

        public void Remove(int index) { Items.RemoveAt(index); }

        public void RemoveAll() { Items.Clear(); }
    }

    public class ArrayClass : Array { }

    public interface IName
    {
        string NameString { get; set; }
        object Open();
    }

    public interface IUID
    {
        object Value { get; set; }
    }

    public class UID : IUID
    {
        public object Value { get; set; }
    }

    public class UIDClass : UID { }

    public interface ITrackCancel
    {
        bool Continue();
        void Cancel();
        void Reset();
    }

    public interface IStepProgressor
    {
        int MinRange { get; set; }
        int MaxRange { get; set; }
        int StepValue { get; set; }
        int Position { get; set; }
        string Message { get; set; }
        void Step();
        void Show();
        void Hide();
    }
}
