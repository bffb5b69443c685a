using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace GallaDex.Interfaces
{
    /// <summary>
    /// Контроллер создания объектов
    /// </summary>
    public interface IObjectCreator
    {
          /// <summary>
          /// Создать новый фильтр по запросу
          /// </summary>
        IQueryFilter NewQueryFilter();
          /// <summary>
          /// Создать новый спатиал фильтр
          /// </summary>
        ISpatialFilter NewSpatialFilter();
          /// <summary>
          /// Создать окружение ссылки(сислму координат)
          /// </summary>
        ISpatialReferenceFactory NewSpatialReferenceEnvironment();
    }
}
