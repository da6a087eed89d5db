using System.IO;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Loaders
{
    /// <summary>
    /// Определяет операции над загрузчиком шаблонов.
    /// </summary>
    internal interface IWsrtLoader
    {
        /// <summary>
        /// Определяет, может ли загрузчик прочитать данные шаблона и загрузить из них
        /// объект типа <see cref="WsrtTemplate"/>.
        /// </summary>
        /// <param name="template">Содержимое шаблона.</param>
        /// <param name="validationErrors">Сообщения об ошибках валидации шаблона, если переданные данные невалидны.</param>
        /// <returns>true, если шаблон может быть загружен данным загрузчиком; false - в противном случае.</returns>
        bool CanLoad(string template, out string validationErrors);

        /// <summary>
        /// Определяет, может ли загрузчик прочитать данные шаблона и загрузить из них
        /// объект типа <see cref="WsrtTemplate"/>.
        /// </summary>
        /// <param name="template">Содержимое шаблона.</param>
        /// <param name="validationErrors">Сообщения об ошибках валидации шаблона, если переданные данные невалидны.</param>
        /// <returns>true, если шаблон может быть загружен данным загрузчиком; false - в противном случае.</returns>
        bool CanLoad(Stream template, out string validationErrors);

        /// <summary>
        /// Определяет, может ли загрузчик прочитать данные шаблона и загрузить из них
        /// объект типа <see cref="WsrtTemplate"/>.
        /// </summary>
        /// <param name="template">Источник для считывания содержимого шаблона.</param>
        /// <param name="validationErrors">Сообщения об ошибках валидации шаблона, если переданные данные невалидны.</param>
        /// <returns>true, если шаблон может быть загружен данным загрузчиком; false - в противном случае.</returns>
        bool CanLoad(TextReader template, out string validationErrors);

        /// <summary>
        /// Выполняет чтение данных шаблона в объект типа <see cref="WsrtTemplate"/>.
        /// </summary>
        /// <param name="template">Объект, описывающий местонахождение шаблона.</param>
        /// <returns>Экземпляр <see cref="WsrtTemplate"/> с загруженными данными.</returns>
        WsrtTemplate Load(object template);
    }
}
