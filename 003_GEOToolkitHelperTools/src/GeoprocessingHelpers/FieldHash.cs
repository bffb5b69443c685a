namespace GEOToolkitHelperTools.GeoprocessingHelpers
{
    using ESRI.ArcGIS.Geodatabase;

    /// <summary>
    /// Šī klase satur lauku nosaukuma pāra kolekciju un šo datu apstrādi.
    /// </summary>
    public class FieldHash
    {
        /// <summary>
        /// Leaves both indexes at 0, not -1; callers must set them, as LoadFieldsFromRezult does.
        /// </summary>
        public FieldHash()
        {

        }

        public FieldHash(IObjectClass sourceClass, IObjectClass targetClass, string sourceFieldName, string targetFieldName)
        {
            Populate(sourceClass, targetClass, sourceFieldName, targetFieldName);
        }



        /// <summary>
        /// Lauka nosaukums, no kura nāk informācija
        /// </summary>
        public string SourceFieldName { get; set; }

        /// <summary>
        /// Lauka nosaukums, uz kuru tiks pārnesta informācija
        /// </summary>
        public string RezultFieldName { get; set; }
        /// <summary>
        /// Lauka indekss, uz kuru tiks pārnesta informācija
        /// </summary>
        public int RezultFieldIndex { get; set; }
        /// <summary>
        /// Lauka indekss, no kura nāk informācija
        /// </summary>
        public int SourceFieldIndex { get; set; }
        /// <summary>
        /// Interfeiss, kurš nes informācliju par datubāzes laukā īpašībām, no kura nāk informācija
        /// </summary>
        public IField SourceField { get; set; }
        /// <summary>
        /// Interfeiss, kurš nes informācliju par datubāzes laukā īpašībām, uz kuru tiks pārnesta informācija 
        /// </summary>
        public IField RezultField { get; set; }

        /// <summary>
        /// Aizpilda Lauku pāra informāciju.
        /// </summary>
        /// <param name="sourceClass">klase no kuras nāk informācija</param>
        /// <param name="targetClass">klase uz kuru tiks pārnesta informācija</param>
        /// <param name="sourceFieldName">Lauka nosaukums, no kura nāk informācija</param>
        /// <param name="targetFieldName">Lauka nosaukums, uz kuru tiks pārnesta informācija</param>
        public void Populate(IObjectClass sourceClass, IObjectClass targetClass, string sourceFieldName, string targetFieldName)
        {
            this.SourceFieldName = sourceFieldName;

            // FindField returns -1 when the name is not found; in that case SourceField stays
            // null.
            this.SourceFieldIndex = sourceClass.FindField(this.SourceFieldName);
            if (this.SourceFieldIndex > -1)
            {
                SourceField = sourceClass.Fields.get_Field(this.SourceFieldIndex);
            }

            this.RezultFieldName = targetFieldName;
            this.RezultFieldIndex = targetClass.FindField(this.RezultFieldName);
            if (this.RezultFieldIndex > -1)
            {
                RezultField = targetClass.Fields.get_Field(this.RezultFieldIndex);
            }

           
        }
    }

    
}
