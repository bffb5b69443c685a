using System;
using System.Collections;

namespace GallaDex.Interfaces
{
    /// <summary>
    /// Расчет для 1го объекта
    /// </summary>
    public interface ISingleFeatureCalc: IDisposable
    {
       /// <summary>
        /// Накачка расчета нуэными ключами
       /// </summary>
        ICalcResult Init(Hashtable envHashtable);

        /// <summary>
        /// Непосредстко запуск расчета
        /// </summary>
        /// <param name="calcObject">Управляющий объект ,RK_Object</param>
        /// <param name="objectCreator">класс шаблон для создания новых объектов, если не указано будет стандартный для десктоп</param>
        ICalcResult Calc(object calcObject,IObjectCreator objectCreator = null);
    }
}
