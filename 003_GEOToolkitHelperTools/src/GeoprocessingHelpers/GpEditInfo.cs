using ESRI.ArcGIS.Geodatabase;

namespace GEOToolkitHelperTools.GeoprocessingHelpers
{
    /// <summary>
    /// Visas no Geoprocesēšanas rīkiem konstantes un mainīgie ir šajŗa klasē
    /// </summary>
    public class GpEditInfo
    {
        /// <summary>
        /// apstrādātie ieraksti
        /// </summary>
        public int RecCountProcesed { get; set; }
        /// <summary>
        /// operācija
        /// </summary>
        public int RecCountOp { get; set; }

        /// <summary>
        /// Reciklēšanu vajag pēc interatori pārejas soļiem aprēķināt regulri, ietekķmējoties uz vērojamiem iereakstiem, katars intertors var
        /// pārskaitīt pastāvīgi skatāmos ierakstus vairākas reizes, bet kopējais iereakstu skaits nemainīsies.
        /// </summary>
        public int RecCountRecycle { get; set; }

        /// <summary>
        /// Pēc cik ierakstu tiek nodarbinātsiklēšanas cikls
        /// </summary>
        public int RecStep { get; set; }


        /// <summary>
        /// Progress reporting interval from the total record count. For example, 500 records give
        /// 100, 20000 gives 1000, and 100000 or more gives 5000. The result is stored in RecStep as
        /// well as returned.
        /// </summary>
        public int CalcRecStep(int recCount)
        {
            if (recCount < 1000)
            {
                RecStep = 100;
            }
            else if (recCount < 20000)
            {
                RecStep = 500;
            }
            else if (recCount < 50000)
            {
                RecStep = 1000;
            }
            else if (recCount < 100000)
            {
                RecStep = 2000;
            }
            else
            {
                RecStep = 5000;
            }
            return RecStep;
        }
        /// <summary>
        /// Pēc cik ierakstu tiek nodarbinātsiklēšanas cikls
        /// </summary>
        public int RecycleStep { get; set; }

        /// <summary>
        /// Vai dati ir lobošani
        /// </summary>
        public bool IsEdited { get; set; }

        /// <summary>
        /// Kļūdu pazinošana
        /// </summary>
        public IGPMessages Message { get; set; }
        /// <summary>
        /// Parāda, ka datu lobošanu ir uzsācis Eksports
        /// </summary>
        public bool StartedEditOp { get; set; }


    }
}
