/*
 * Checks that a value, read as a term identifier, appears both in a named dictionary and in a
 * second dictionary called the application, both taken from the template. Validate returns null
 * for a valid value and otherwise a message naming the value and both dictionaries.
 */
using System;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.Reports.Validation
{
    public class ApplicationValidator : IValueValidator
    {
        private readonly WsrtDictionary _dictionary;
        private readonly WsrtDictionary _application;

        private const string ErrorMessage = "Значение '{0}' отсутствует в словаре '{1}' или приложении '{2}'";
        /// <summary>
        /// Both lookups use the same parsed identifier, so "007" and "7" count as different values
        /// here.
        /// </summary>
        public string Validate(string value)
        {
            var tid = new WsrtTermId(value);
            return (_dictionary.Terms.ContainsId(tid) && _application.Terms.ContainsId(tid)) ? null : String.Format(ErrorMessage, value, _dictionary.Name, _application.Name);
        }

        /// <summary>
        /// The dictionary id comes from the cell's DictionaryId and the application id from its
        /// ValidationClause, and both are looked up in the template's dictionary list. Checks run
        /// in order: no dictionaries, no dictionary id, unknown dictionary, no application id,
        /// unknown application. The first failure throws with the cell's section, row and column
        /// codes, so a validator built here always holds both dictionaries.
        /// </summary>
        public ApplicationValidator(WsrtSectionColumnDefaultCell cell)
        {
            var dictionaries = cell.OwnerTemplate.Dictionaries;
            string dictionaryId = cell.DictionaryId;
            var applicationId = cell.ValidationClause;
            if (dictionaries == null || dictionaries.Count == 0)
            {
                throw new Exception(string.Format("В шаблоне не определено ни одного словаря\n\nРаздел: {0}, строка: {1}, графа: {2}", cell.OwnerSection.Code, cell.OwnerRow.Code, cell.Column.Code));
            }
            if (String.IsNullOrEmpty(dictionaryId))
            {
                throw new Exception(string.Format("Не задан словарь для проверки по выборке\n\nРаздел: {0}, строка: {1}, графа: {2}", cell.OwnerSection.Code, cell.OwnerRow.Code, cell.Column.Code));
            }
            _dictionary = dictionaries.GetById(dictionaryId);
            if (_dictionary == null)
            {
                throw new Exception(string.Format("Словарь {0} отсутствует в шаблоне\n\nРаздел: {1}, строка: {2}, графа: {3}", dictionaryId, cell.OwnerSection.Code, cell.OwnerRow.Code, cell.Column.Code));
            }
            if (String.IsNullOrEmpty(applicationId))
            {
                throw new Exception(string.Format("Не задана выборка для словаря {0}\n\nРаздел: {1}, строка: {2}, графа: {3}", dictionaryId, cell.OwnerSection.Code, cell.OwnerRow.Code, cell.Column.Code));
            }
            _application = dictionaries.GetById(applicationId);
            if (_application == null)
            {
                throw new Exception(string.Format("Приложение {0} отсутствует в шаблоне\n\nРаздел: {1}, строка: {2}, графа: {3}", applicationId, cell.OwnerSection.Code, cell.OwnerRow.Code, cell.Column.Code));
            }
        }

        /// <summary>
        /// Takes the two dictionaries as given, without the checks of the other constructor.
        /// </summary>
        public ApplicationValidator(WsrtDictionary dictionary, WsrtDictionary application)
        {
            _dictionary = dictionary;
            _application = application;
        }
    }
}
