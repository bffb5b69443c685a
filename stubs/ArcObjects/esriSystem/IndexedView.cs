// A stand-in for ArcObjects, not the real library: the indexable view behind COM indexed properties.
using System;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>
    /// Gives C# code the `X[i]` form of a COM indexed property whose `get_X(i)`/`set_X(i, v)` methods hold the logic.
    /// </summary>
    public class IndexedView<T>
    {
        private readonly Func<int, T> getter;
        private readonly Action<int, T> setter;

        public IndexedView(Func<int, T> getter, Action<int, T> setter = null)
        {
            this.getter = getter;
            this.setter = setter;
        }

        public T this[int index]
        {
            get { return getter(index); }
            set
            {
                if (setter == null) throw new NotSupportedException("The property is read-only.");
                setter(index, value);
            }
        }
    }
}
