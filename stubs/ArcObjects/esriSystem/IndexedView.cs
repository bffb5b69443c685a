// A stand-in for ArcObjects, not the real library: the indexable view behind COM indexed properties.
using System;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>
    /// Gives C# code the `X[i]` form of a COM indexed property whose `get_X(i)` method holds the logic.
    /// </summary>
    public class IndexedView<T>
    {
        private readonly Func<int, T> getter;

        public IndexedView(Func<int, T> getter)
        {
            this.getter = getter;
        }

        public T this[int index]
        {
            get { return getter(index); }
        }
    }
}
