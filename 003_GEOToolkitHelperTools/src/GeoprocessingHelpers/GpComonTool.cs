namespace GEOToolkitHelperTools.GeoprocessingHelpers
{
    using System;

    using ESRI.ArcGIS.Geodatabase;
    using ESRI.ArcGIS.Geoprocessing;
    using ESRI.ArcGIS.Geometry;
    #region references
    using ESRI.ArcGIS.Geoprocessor;
    using GEOToolkitHelperTools.OtherHelpers;
    #endregion
    using GeoprocessorHelper = ESRI.ArcGIS.Geoprocessor.Geoprocessor;

    public static partial class GpComonTool
    {
        /// <summary>
        /// updatefield nodod klases interfeisu objektu pirmos parametros un nosaka vai šas klases apakšklase patiešām
        /// ievet arī šo interfeisu
        /// </summary>
        /// <param name="inFeature">avota Feature klase</param>
        /// <param name="upRow">klase, kur tiks ievietoti dati</param>
        /// <param name="inField">Lauka indekss avotā no kura ņem info</param>
        /// <param name="upfield">Lauka indekss klasē, kura saņem info</param>
        /// <param name="message">parametrs, kurš tiek padots izvades failam</param>
        public static void Updatefield(ref IFeature inFeature, ref IRow upRow, int inField, int upfield, ref IGPMessages message)
        {
            // These overloads only convert IFeature to IRow so that the IRow version does the
            // work.
            IRow tmpinRow = inFeature;
            Updatefield(ref tmpinRow, ref upRow, inField, upfield, ref message);
        }
        /// <summary>
        /// updatefield nodod klases interfeisu objektu pirmos parametros un nosaka vai šas klases apakšklase patiešām
        /// ievet arī šo interfeisu
        /// </summary>
        /// <param name="inFeature">avota Feature klase</param>
        /// <param name="upFeature">klase, kur tiks ievietoti dati</param>
        /// <param name="inField">Lauka indekss avotā no kura ņem info</param>
        /// <param name="upfield">Lauka indekss klasē, kura saņem info</param>
        /// <param name="message">parametrs, kurš tiek padots izvades failam</param>
        public static void Updatefield(ref IFeature inFeature, ref IFeature upFeature, int inField, int upfield, ref IGPMessages message)
        {
            IRow tmpinRow = inFeature;
            IRow tmpupRow = upFeature;
            Updatefield(ref tmpinRow, ref tmpupRow, inField, upfield, ref message);
        }

        public static void Updatefield(ref IRow inRow, ref IFeature upFeature, int inField, int upfield, ref IGPMessages message)
        {
            IRow tmpupRow = upFeature;
            Updatefield(ref inRow, ref tmpupRow, inField, upfield, ref message);
        }

        /// <summary>
        /// Realizē lauka datu ievietošanu
        /// </summary>
        /// <param name="inRow">avota klases interfeisa objekts</param>
        /// <param name="upRow">klases interfeisa objekts, kurš saņem informāciju</param>
        /// <param name="inField">Lauka indekss avotā no kura ņem info</param>
        /// <param name="upfield">Lauka indekss klasē, kura saņem info</param>
        /// <param name="message"></param>
        /// Realizē lauka datu ievietošanu
        public static void Updatefield(ref IRow inRow, ref IRow upRow, int inField, int upfield, ref IGPMessages message)
        {
            // A null value, as distinct from DBNull, is never written. DBNull is written to
            // nullable fields, and only a warning is logged for non-nullable ones.
            if (inRow.get_Value(inField) != null)
            {
                if (upRow.Fields.get_Field(upfield).IsNullable == false)
                {
                    if (!Convert.IsDBNull(inRow.get_Value(inField)))
                    {
                        upRow.set_Value(upfield, inRow.get_Value(inField));
                    }
                    else
                    {
                        // message is dereferenced without a null check here, unlike the
                        // value-based overload.
                        message.AddWarning(string.Format("\t Ierakstam ar OID: [{0}] nevarēja ierakstīt laukā NUll vertību, jo lauks tādu neatbalsta!", upRow.OID));
                    }
                }
                else
                {
                    upRow.set_Value(upfield, inRow.get_Value(inField));
                }
            }
        }
        /// <summary>
        /// Updatefield parametru trūkuma gadīgumā
        /// </summary>
        /// <param name="upFeature"></param>
        /// <param name="upfield"></param>
        /// <param name="inVAl"></param>
        /// <param name="message"></param>
        public static void BasicUpdatefield(IRow upFeature, int upfield, object inVAl, IGPMessages message)
        {
            Updatefield(ref upFeature, upfield, inVAl, ref message);
        }
        /// <summary>
        /// Realizē lauka datu ievietošanu
        /// </summary>
        /// <param name="upFeature">klase, kurš saņem informāciju</param>
        /// <param name="upfield">Lauka indekss klasē, kura saņem info</param>
        /// <param name="inVAl">vērtība, kō ievietot klasē</param>
        /// <param name="message"></param>
        public static void Updatefield(ref IRow upFeature, int upfield, object inVAl, ref IGPMessages message)
        {
            if (inVAl != null)
            {
                if (upFeature.Fields.get_Field(upfield).IsNullable == false)
                {
                    if (!Convert.IsDBNull(inVAl))
                    {
                        upFeature.set_Value(upfield, inVAl);
                    }
                    else
                    {
                        // message may be null; the warning is then simply lost.
                        if (message != null)
                        { message.AddWarning(string.Format("\t Ierakstam ar OID: [{0}] nevarēja ierakstīt laukā NUll vertību, jo lauks tādu neatbalsta!", upFeature.OID)); }
                    }
                }
                else
                {
                    upFeature.set_Value(upfield, inVAl);
                }
            }
        }

        public static void Updatefield(ref IFeature upFeature, int upfield, object inVAl, ref IGPMessages message)
        {
            IRow tmpupRow = upFeature;
            Updatefield(ref tmpupRow, upfield, inVAl, ref message);
        }


        /// <summary>
        /// Daudz geoprocesu atgriež tikai vienu rezultātu
        /// </summary>
        /// <param name="rezults">geoproceisa atgrieztais rezultāts</param>
        /// <param name="message"></param>
        public static void ReturnMessages(IGeoProcessorResult rezults, IGPMessages message)
        {
            // Only the first message is read. MaxSeverity above 1 means an error; warnings (1)
            // pass through silently.
            string tmpMessage = rezults.GetMessages(0);
            if (rezults.MaxSeverity > 1)
            {
                message.AddError(99999, tmpMessage);
                throw new Exception(tmpMessage);
            }
        }


        public static void ReturnMessages(GeoprocessorHelper gp, IGPMessages message, bool noError = false)
        {

            // The object passed by ref to GetMessages here is 0.
            object SenderObject = 0;
            // With noError true, errors are not thrown; all messages are still forwarded and then
            // cleared.
            if (gp.MaxSeverity > 1 && noError == false)
            {
                string tmpMessage = gp.GetMessages(ref SenderObject);
                message.AddError(99999, tmpMessage);
                throw new Exception(tmpMessage);
            }

            // Messages are cleared after forwarding so that the next tool's check does not see
            // them again.
            for (int i = 0; i <= gp.MessageCount - 1; i++)
            {
                message.AddMessage(gp.GetMessage(i));
            }
            gp.ClearMessages();
        }

        /// <summary>
        /// The where clause of a tool's query that narrows a layer's own definition query:
        /// "(layerQuery) AND (toolQuery)", or the one of the two that is not empty.
        /// </summary>
        public static string NarrowWhereClause(string layerQuery, string toolQuery)
        {
            return string.IsNullOrEmpty(layerQuery) ? toolQuery : string.IsNullOrEmpty(toolQuery) ? layerQuery : string.Format("({0}) AND ({1})", layerQuery, toolQuery);
        }

        /// <summary>
        /// Finds one row whose join field equals searchVal. Text, GUID and GlobalID values are
        /// quoted with single quotes doubled, so O'Brien becomes 'O''Brien'. Other values are
        /// inserted as their string form; a null or empty one finds no row.
        /// </summary>
        public static IObject GetRelData(ITable sourceTable, int joinFieldIndex, object searchVal, IGPMessages message = null)
        {
            IField joinField = sourceTable.Fields.get_Field(joinFieldIndex);
            string whereDC;
            if (joinField.Type == esriFieldType.esriFieldTypeString || joinField.Type == esriFieldType.esriFieldTypeGUID || joinField.Type == esriFieldType.esriFieldTypeGlobalID)
            {
                whereDC = joinField.Name + " = " + "'" + Convert.ToString(searchVal).Replace("'", "''") + "'";
            }
            else
            {
                // A null or empty searchVal has no number to look for, so no row relates to it.
                if (string.IsNullOrEmpty(Convert.ToString(searchVal))) return null;
                whereDC = joinField.Name + " = " + searchVal;
            }



            //Create a query filter using the where clause

            // Counts matches only to warn about duplicates; the extra query runs even when message
            // is null.
            int recc = sourceTable.RowCount(new QueryFilter()
            {
                WhereClause = whereDC
            });
            if (recc > 1 && message != null)
            {
                message.AddWarning(string.Format("\t\t... Source Table contains more than one instance of {0}. Randomly selected record will be used.", searchVal));
            }

            return GetOneObject(sourceTable, whereDC);
        }
        
        /// <summary>
        /// Realizē lauka datu ievietošanu
        /// </summary>
        /// <param name="inVAl">avota klases interfeisa objekts</param>
        /// <param name="upFeature">klases interfeisa objekts, kurš saņem informāciju</param>
        /// <param name="upfield">Lauka indekss klasē, kura saņem info</param>
        /// <param name="message"></param>
        /// <returns>Atgriež ka bija jāmaina laukam vērtība vai netika mainīta</returns>
        public static bool UpdatefieldFunc(ref IFeature upFeature, int upfield, object inVAl, ref IGPMessages message)
        {
            IRow tmpupRow = upFeature;
            return UpdatefieldFunc(ref tmpupRow, upfield, inVAl, ref message);

        }
        public static bool UpdatefieldFunc(IFeature upFeature, int upfield, object inVAl)
        {
            IGPMessages tmpmessage = null;
            IRow tmpupRow = upFeature;
            return UpdatefieldFunc(ref tmpupRow, upfield, inVAl, ref tmpmessage);
        }

        public static bool UpdatefieldFunc(IRow upRow, int upfield, object inVAl)
        {
            IGPMessages tmpmessage = null;
            return UpdatefieldFunc(ref upRow, upfield, inVAl, ref tmpmessage);
        }

        /// <summary>
        /// Realizē lauka datu ievietošanu
        /// </summary>
        /// <param name="inVAl">avota klases interfeisa objekts</param>
        /// <param name="upRow">klases interfeisa objekts, kurš saņem informāciju</param>
        /// <param name="upfield">Lauka indekss klasē, kura saņem info</param>
        /// <param name="message"></param>
        /// <returns>Atgriež ka bija jāmaina laukam vērtība vai netika mainīta</returns>
        public static bool UpdatefieldFunc(ref IRow upRow, int upfield, object inVAl, ref IGPMessages message)
        {
            // Pirms šī soļa bija dažādi mēģinājumi ar specifiskām vērtībam.
            // Tas tika atstāts, jo tā tīrā veidā strādā
            if (inVAl is string)
            {
                string tmpVal = inVAl.ToString();
                if (upRow.Fields.get_Field(upfield).Type == esriFieldType.esriFieldTypeString)
                {
                    if (!Convert.IsDBNull(inVAl))
                    {
                        if (tmpVal.Length > upRow.Fields.get_Field(upfield).Length)
                        {
                            tmpVal = tmpVal.Substring(0, upRow.Fields.get_Field(upfield).Length);
                        }
                    }
                }
                inVAl = tmpVal;
            }
            // Ja vertība vienā vai otrā nav kkāda iekaš ir tukša tad ir jemtō vērtībā jāievieto izmainītā vērtībā

            if (!(Convert.IsDBNull(upRow.get_Value(upfield)) && Convert.IsDBNull(inVAl)))
            {
                if (!(Convert.IsDBNull(upRow.get_Value(upfield)) || Convert.IsDBNull(inVAl)))
                {
                    if (!FieldsEqual(upRow.get_Value(upfield), inVAl))
                    {
                        // ja neiziet iekr nevienai no iedotajam vertibam kondicijam tad ir jaievieto laukam jaunas vertibas 
                        Updatefield(ref upRow, upfield, inVAl, ref message);
                        return true;
                    }
                }
                else
                {
                    Updatefield(ref upRow, upfield, inVAl, ref message);
                    return true;
                }
            }

            // True means a write was attempted, not that it succeeded; for a DBNull into a
            // non-nullable field only a warning is issued.
            return false;
        }

        public static string DecodeDomain(IObject obj, int idxField)
        {
            string tmpS = string.Empty;
            IDomain dom;
            ISubtypes subtypes;
            // This throws NullReferenceException if obj.Class does not implement ISubtypes.
            subtypes = obj.Class as ISubtypes;
            // An object whose subtype value is null belongs to no subtype: the field's domain applies.
            if (subtypes.HasSubtype == true && !Convert.IsDBNull(obj.get_Value(subtypes.SubtypeFieldIndex)))
            {
                // Check for a domain on the subtype.
                dom = subtypes.get_Domain(Convert.ToInt32(obj.get_Value(subtypes.SubtypeFieldIndex)), obj.Fields.get_Field(idxField).Name);
            }
            else
            {
                // Check for a domain on the field.
                dom = obj.Fields.get_Field(idxField).Domain;
            }

            if (dom != null && dom is ICodedValueDomain)
            {
                ICodedValueDomain CVDomain = dom as ICodedValueDomain;

                for (int i = 0; i <= CVDomain.CodeCount - 1; i++)
                {
                    if (!Convert.IsDBNull(obj.get_Value(idxField)) && FieldsEqual(obj.get_Value(idxField), CVDomain.get_Value(i)))
                    {
                        tmpS = CVDomain.get_Name(i);
                        break;
                    }
                }
            }

            // Falls back to the raw value's text when there is no coded domain or no matching
            // code. DBNull gives an empty string.
            if (string.IsNullOrEmpty(tmpS) && !Convert.IsDBNull(obj.get_Value(idxField)))
            {
                if (string.IsNullOrEmpty(tmpS))
                {
                    tmpS = obj.get_Value(idxField).ToString();
                }

            }
            return tmpS;
        }

        /// <summary>
        /// Compares by ToString text, so 1 (int) and "1" are equal, and 1.0 compared with 1 depends
        /// on how each formats. DBNull equals only DBNull, and null equals only null.
        /// </summary>
        public static bool FieldsEqual(object firstVal, object secondVal)
        {
            if (Convert.IsDBNull(firstVal) && Convert.IsDBNull(secondVal))
            {
                return true;
            }

            if (!(Convert.IsDBNull(firstVal) || Convert.IsDBNull(secondVal)))
            {
                if (firstVal != null && secondVal != null)
                {
                    if (firstVal.ToString() != secondVal.ToString())
                    {
                        return false;
                    }
                }
                else
                {
                    if (firstVal == null && secondVal == null)
                    {
                        return true;
                    }
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }
    }
}
