using System;
using System.Collections.Generic;
using System.Linq;

using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS;

namespace GEOToolkitHelperTools.GeoprocessingHelpers
{
    /// <summary>
    /// Field lookup and joining helpers that work on field indexes.
    /// </summary>
    public static class FieldHelper
    {
        /// <summary>
        /// Funkcijas rādina ciklā padoto lauku nosaukumus un iegūtos indeksus ievieto vārdnīcā, kura ir funkcijas izvadrezults
        /// </summary>
        /// <param name="objectClass"></param>
        /// <returns></returns>
        public static Dictionary<string, int> FieldIndexDictionary(IObjectClass objectClass, params string[] fieldNameStrings)
        {
            Dictionary<string, int> tmpOut = new Dictionary<string, int>();
            foreach (string fieldName in fieldNameStrings)
            {
                // A repeated name throws ArgumentException from Dictionary.Add. A missing field is
                // stored with index -1, not rejected.
                tmpOut.Add(fieldName, objectClass.FindField(fieldName));
            }

            return tmpOut;
        }

        /// <summary>
        /// No padota atributu rinda laukiem iegūst vērtību un kon
        /// </summary>
        /// <param name="sourceRow"></param>
        /// <param name="delimiter"></param>
        /// <param name="idxInts"></param>
        /// <returns></returns>
        public static string FieldsToString(IRow sourceRow, char delimiter, params int[] idxInts)
        {
            string tmpO = string.Empty;
            bool first = true;
            foreach (int item in idxInts)
            {
                // The delimiter goes before every value but the first, also after an empty one, so
                // each value keeps its position. For example, values null, "A", "B" with ';' give
                // ";A;B", which round-trips through StringToFields.
                if (!first)
                {
                    tmpO += delimiter.ToString();
                }
                first = false;
                tmpO += Convert.IsDBNull( sourceRow.get_Value(item))? string.Empty: Convert.ToString(sourceRow.get_Value(item));

            }
            return tmpO;
        }

        /// <summary>
        /// Splitting yields one more part than there are delimiters. If inString has more parts
        /// than idxInts, idxInts[i] throws IndexOutOfRangeException; if it has fewer, the remaining
        /// fields are left unchanged.
        /// </summary>
        public static void StringToFields(string inString, IRow rezultRow, char delimiter, IGPMessages message, params int[] idxInts)
        {
            string[] tmpArray = inString.Split(delimiter);
            for (int i = 0; i < tmpArray.Count(); i++)
            {
                GpComonTool.Updatefield(ref rezultRow, idxInts[i], tmpArray[i], ref message);
            }
        }

        /// <summary>
        /// Izveido stingu ar visiem lauku nosaukumiem padotās tabulās
        /// </summary>
        /// <param name="objectClass"></param>
        /// <param name="delimiter"></param>
        /// <returns></returns>
        public static string FieldNamesToString(IObjectClass objectClass, string delimiter)
        {
            string tmpO = string.Empty;
            for (int i = 0; i < objectClass.Fields.FieldCount; i++)
            {
                if (tmpO != string.Empty)
                {
                    tmpO += delimiter;
                }
                tmpO += objectClass.Fields.get_Field(i).Name;
            }
            return tmpO;
        }

    }
}
