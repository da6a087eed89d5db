using System.Collections.Generic;
using System.Linq;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.Reports.Dictionaries
{
    /// <summary>
    /// Провайдер запросов к справочникам по умолчанию.
    /// </summary>
    public class DefaultDictionaryQueryProvider : IDictionaryQueryProvider
    {
        #region Члены интерфейса IDictionaryQueryProvider

        /// <summary>
        /// Выполняет запрос к справочнику.
        /// </summary>
        /// <param name="template">Шаблон, справочник которого опрашивается.</param>
        /// <param name="dictionaryId">Идентификатор справочника.</param>
        /// <param name="filter">Строка по которой фильтруются данные справочника.</param>
        /// <returns>Список получившихся значений.</returns>
        public IEnumerable<WsrtDictionaryTerm> Query(WsrtTemplate template, string dictionaryId, string filter = null)
        {
            // This is an iterator, so none of the code runs until the result is enumerated. A null
            // template therefore throws at enumeration time, not at the call.
            WsrtDictionaryList dictionaries = template.Dictionaries;
            if (dictionaries == null)
            {
                // A template without dictionaries, or an unknown id, gives an empty sequence,
                // never null.
                yield break;
            }

            WsrtDictionary dictionary = dictionaries.GetById(dictionaryId);
            if (dictionary == null)
            {
                yield break;
            }

            // A null or empty filter returns every term.
            if (string.IsNullOrEmpty(filter))
            {
                foreach (WsrtDictionaryTerm wsrtDictionaryTerm in dictionary.Terms)
                {
                    yield return wsrtDictionaryTerm;
                }
            }
            else
            {
                // The match is an ordinal, case-sensitive substring test on either the value or
                // the id text. A term whose Value is null throws here.
                foreach (WsrtDictionaryTerm wsrtDictionaryTerm in dictionary.Terms.Where(term => term.Value.Contains(filter) || term.Id.ToString().Contains(filter)))
                {
                    yield return wsrtDictionaryTerm;
                }
            }
        }   

        /// <summary>
        /// Ищет запись в справочнике по id
        /// </summary>
        /// <param name="template">Шаблон, в котором искать справочник</param>
        /// <param name="dictionaryId">Идентификатор справочника</param>
        /// <param name="value">Значение</param>
        /// <returns></returns>
        public IEnumerable<WsrtDictionaryTerm> FindById(WsrtTemplate template, string dictionaryId, string value)
        {
            // The id is built before the dictionaries are checked, so a value that WsrtTermId
            // rejects fails even when the template has no dictionaries.
            var requestId = new WsrtTermId(value);

            WsrtDictionaryList dictionaries = template.Dictionaries;
            if (dictionaries == null)
            {
                // Returns an empty list, not null, so callers can enumerate the result without a
                // check.
                return new List<WsrtDictionaryTerm>(0);
            }

            WsrtDictionary dictionary = dictionaries.GetById(dictionaryId);
            if (dictionary == null)
            {
                return new List<WsrtDictionaryTerm>(0);
            }

            return dictionary.Terms.GetAllById(requestId);
        }

        #endregion
    }
}
