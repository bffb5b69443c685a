using System;
using System.Collections.Generic;
using System.Linq;

using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;
using ESRI.ArcGIS.esriSystem;

namespace GEOToolkitHelperTools.GeoprocessingHelpers
{
    /// <summary>
    /// Sis rīks spēj nodrošināt laukos glabātavas datu pārnešanu no viena objekta uz citu. 
    /// Iespējams arī manipulēt iekš laku indeksiem un cita starp objektu attiecībām.
    /// </summary>
    public class FieldCopyer
    {
        public FieldCopyer()
        {
            Fields = new List<FieldHash>();
        }

        /// <summary>
        /// The ref parameters are only read; the constructors never reassign them.
        /// </summary>
        public FieldCopyer(ref ITable sourceTable, ref ITable rezultTable) : this()
        {
            SourceTable = sourceTable;
            TargetTable = rezultTable;
        }

        public FieldCopyer(ref IFeatureClass sourceTable, ref IFeatureClass rezultTable) :this()
        {
            SourceTable = sourceTable as ITable;
            TargetTable = rezultTable as ITable;
        }

        /// <summary>
        /// Tabula no kuras jāpārnes dati.
        /// </summary>
        public ITable SourceTable { get; set; }
        /// <summary>
        /// Tabula, kurā jāpārnes dati.
        /// </summary>
        public ITable TargetTable { get; set; }

        /// <summary>
        /// Lauku pāra kolekcija.
        /// </summary>
        public List<FieldHash> Fields { get; set; }
        /// <summary>
        /// Pievieno vienu līnēm padoto lauk pāri
        /// </summary>
        /// <param name="sourceFieldName">Laukam, no kura kopē</param>
        /// <param name="rezultFieldName">Laukam, kurā kopē</param>
        public void AddOnePair(string sourceFieldName, string rezultFieldName)
        {
            // Both tables must be set first, because FieldHash resolves field indexes when it is
            // built.
            if (SourceTable != null && TargetTable != null)
            {
                Fields.Add(new FieldHash(SourceTable as IObjectClass, TargetTable as IObjectClass, sourceFieldName, rezultFieldName));
            }
            else
            {
                throw new NotSupportedException("Not set Source and Rezult Tables. ");
            }
        }
        /// <summary>
        /// Pārnes vērtību no viena avota atributa rindas uz citu avota atributu rindu.
        /// </summary>
        /// <param name="source">Aotu kura sniegs vrtību rinda</param>
        /// <param name="target">Avots kurā pārnes vrtību rinda</param>
        /// <param name="message">klases parmetrs kurš pazinos par
        /// kļūdu atgāšanu</param>
        /// <returns> Funkcijas izpildes statusu </returns>
        public FunctionRezultInfo CopyFields(IRow source, ref IRow target, ref IGPMessages message)
        {
            string sourceFieldName = string.Empty;
            string rezultFieldName = string.Empty;

            
           
            try
            {
                foreach (FieldHash item in this.Fields)
                {
                    // A pair is skipped when either side has no matching field (index -1), so
                    // unmatched pairs are silently ignored.
                    if (!(item.SourceFieldIndex == -1) && !(item.RezultFieldIndex == -1))
                    {
                        sourceFieldName = item.SourceFieldName;
                        rezultFieldName = item.RezultFieldName;
                        // Katram laukam tiec uzsaukta Updatefield nesja Lauku mainigo vertibu.:
                        GpComonTool.UpdatefieldFunc(ref target, item.RezultFieldIndex, source.get_Value(item.SourceFieldIndex), ref message);
                    }
                }
                return new FunctionRezultInfo()
                {
                    Sucess = true
                };

            }
            catch (Exception ex)
            {
                // sourceFieldName and rezultFieldName hold the last pair that was attempted, so the error
                // names the field pair that failed. Nothing is rolled back: fields already set on
                // target stay set.
                message.AddError(2, string.Format("\tError in Copy from [{0}] to [{1}] from field [{2}] to [{3}] \r\n{4}",
                    (SourceTable as IObjectClass).AliasName,
                    (TargetTable as IObjectClass).AliasName,
                    sourceFieldName,
                    rezultFieldName,
                    ex));
                return new FunctionRezultInfo()
                {
                    Exception = ex,
                    Message = ex.Message,
                    Sucess = false,
                };
            }
        }


        /// <summary>
        /// Importējam visus tās tabulas laukus, kurus eksportē arī padotā tabula.
        /// </summary>
        /// <param name="rezultTable"></param>
        public void LoadFieldsFromRezult(ref ITable rezultTable)
        {
            TargetTable = rezultTable;
            for (int i = 0; i <= rezultTable.Fields.FieldCount - 1; i++)
            {

                // The non-short-circuit | is harmless here because every operand is a
                // side-effect-free comparison.
                if (!((rezultTable.Fields.get_Field(i).Type == esriFieldType.esriFieldTypeOID) | (rezultTable.Fields.get_Field(i).Type == esriFieldType.esriFieldTypeGeometry) | (rezultTable.Fields.get_Field(i).Type == esriFieldType.esriFieldTypeGlobalID) | (rezultTable.Fields.get_Field(i).Type == esriFieldType.esriFieldTypeBlob) | (rezultTable.Fields.get_Field(i).Type == esriFieldType.esriFieldTypeRaster) | (rezultTable.Fields.get_Field(i).Type == esriFieldType.esriFieldTypeXML)))
                {
                    FieldHash tmpH = new FieldHash();
                    tmpH.RezultFieldName = rezultTable.Fields.get_Field(i).Name;
                    tmpH.RezultFieldIndex = i;
                    tmpH.RezultField = rezultTable.Fields.get_Field(i);
                    tmpH.SourceFieldIndex = -1;
                    Fields.Add(tmpH);
                }
            }
        }

        /// <summary>
        /// Matches fields by the target field name, so this must be called after
        /// LoadFieldsFromRezult. Fields with no match keep SourceFieldIndex -1 and are skipped
        /// during copying.
        /// </summary>
        public void LoadFieldsFromSource(ref ITable sourceTable)
        {
            SourceTable = sourceTable;
            foreach (FieldHash item in Fields)
            {
                if (sourceTable.Fields.FindField(item.RezultFieldName) != -1)
                {
                    item.SourceFieldIndex = sourceTable.Fields.FindField(item.RezultFieldName);
                    item.SourceField = sourceTable.Fields.get_Field(sourceTable.Fields.FindField(item.RezultFieldName));
                }
            }
        }
    }
}
