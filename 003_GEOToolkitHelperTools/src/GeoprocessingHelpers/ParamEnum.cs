using System.Collections;
using System.Collections.Generic;

using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geoprocessing;

namespace GEOToolkitHelperTools.GeoprocessingHelpers
{
    /// <summary>
    /// A class to enumerate parameters.
    /// </summary>
    public class ParamEnum: IEnumerator<IGPParameter>
    {
        private readonly IArray paramvalues;
        // -1 until the first read or MoveNext: a fresh enumerator stands before element 0.
        private int index = -1;

        /// <summary>
        /// Construct a new Parameter enumerator.
        /// </summary>
        /// <param name="paramvalues">The array of parameters.</param>
        public ParamEnum(IArray paramvalues)
        {
            this.paramvalues = paramvalues;
        }

        /// <summary>
        /// Gets the current enumeration value being pointed at.
        /// </summary>
        public object Current { get { return EnumeratorCurrent; } }

        /// <summary>
        /// Gets the next available parameter value.
        /// </summary>
        public IGPParameter NextParameter
        {
            get
            {
                // Advances before reading: on a fresh enumerator the first call returns element
                // 0, after a read of EnumeratorCurrent it returns the element that follows.
                MoveNext();
                return EnumeratorCurrent;
            }
        }

        /// <summary>
        /// Gets the current parameter value.
        /// </summary>
        public IGPParameter EnumeratorCurrent
        {
            get 
            {
                // Read before any MoveNext, as the tools' first read does, it settles on element
                // 0. Returns null when index is past the end of the array.
                if (index < 0) index = 0;
                if (Parameters.Count > index)
                {
                    return Parameters.get_Element(index) as IGPParameter;
                }
                else return null;
            }
        }

        IGPParameter IEnumerator<IGPParameter>.Current { get { return EnumeratorCurrent; } }

        /// <summary>
        /// Gets the parameter array.
        /// </summary>
        public IArray Parameters { get { return paramvalues; } }

        /// <summary>
        /// Moves to the next available parameter enumeration.
        /// </summary>
        /// <returns>
        /// <para>False once it has moved past the last parameter.</para>
        /// </returns>
        public bool MoveNext()
        {
            index++;
            return Parameters.Count > index;
        }

        /// <summary>
        /// Reset to the start of the enumeration.
        /// </summary>
        public void EnumeratorReset()
        {
            // After reset the enumerator is fresh again: a read of EnumeratorCurrent or a MoveNext
            // lands on element 0.
            index = -1;
        }

        void IEnumerator.Reset()
        {
            EnumeratorReset();
        }

        public void Dispose()
        {
        }

    } // End classs ParamEnum
} // End Namespace
