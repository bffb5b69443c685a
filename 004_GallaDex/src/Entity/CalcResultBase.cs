using System;
using GallaDex.Interfaces;

namespace GallaDex.Entity
{
    public class CalcResultBase : ICalcResult
    {
        /// <summary>
        /// Результат расчета
        /// </summary>
        /// <param name="rezult">Результат</param>
        /// <param name="updatedCount">Количество обновленных объектов (если расчет был)</param>
        /// <param name="ex">Exception (опционально если были ошибки)</param>
        public CalcResultBase(RezultStatus rezult = RezultStatus.OK,int updatedCount = 0 , Exception ex = null)
        {
            // Defaults give a successful result with zero updated objects and no exception, so
            // callers need pass only the values that differ.
            Rezult = rezult;
            UpdatedCount = updatedCount;
            Ex = ex;
        }

        /// <summary>
        /// Setters are private, so the result cannot change after construction.
        /// </summary>
        public RezultStatus Rezult{ get; private set; }
        public int UpdatedCount { get; private set; }
        public Exception Ex { get; private set; }
        
    }
}
