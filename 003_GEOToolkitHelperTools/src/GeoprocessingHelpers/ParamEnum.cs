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
        private int index;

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
                // Advances before reading, so the first call returns the element at index 1, not
                // 0, unless index was moved back first.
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
                // Returns null when index is past the end of the array, which is the only sign
                // that enumeration is finished.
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
        /// <para>Always true.</para>
        /// </returns>
        public bool MoveNext()
        {
            // Never returns false, so foreach never stops on its own; callers must stop when
            // EnumeratorCurrent is null.
            index++;
            return true;
        }

        /// <summary>
        /// Reset to the start of the enumeration.
        /// </summary>
        public void EnumeratorReset()
        {
            // After reset, EnumeratorCurrent returns element 0, while a following MoveNext goes to
            // element 1.
            index = 0;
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
