using System.Collections.Generic;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.Reports.Dictionaries
{
    #region IDictionaryQueryProvider

    /// <summary>
    /// Описаны методы для получения значений справочников.
    /// </summary>
    public interface IDictionaryQueryProvider
    {
        /// <summary>
        /// Выполняет запрос к справочнику.
        /// </summary>
        /// <param name="template">Шаблон, справочник которого опрашивается.</param>
        /// <param name="dictionaryId">Идентификатор справочника.</param>
        /// <param name="filter">Строка по которой фильтруются данные справочника.</param>
        /// <returns>Список получившихся значений.</returns>
        IEnumerable<WsrtDictionaryTerm> Query(WsrtTemplate template, string dictionaryId, string filter = null);

        /// <summary>
        /// Ищет запись в справочнике по id
        /// </summary>
        /// <param name="template">Шаблон, в котором искать справочник</param>
        /// <param name="dictionaryId">Идентификатор справочника</param>
        /// <param name="value">Значение</param>
        /// <returns></returns>
        IEnumerable <WsrtDictionaryTerm> FindById(WsrtTemplate template, string dictionaryId, string value);
    }

    #endregion
}
