/*
 * Checks that a value exists in one dictionary of a template by asking the template's dictionary
 * provider on every call. The dictionary's presence is checked once at construction, which also
 * caches its name for error messages.
 */
using System;
using System.Linq;
using Draveno.Cyrovel.Velbevo.Reports.Templates;

namespace Draveno.Cyrovel.Velbevo.Reports.Validation
{
    public class DictionaryValidator : IValueValidator
    {
        #region Поля-члены

        private readonly string _dictionaryId;
        private string _dictionaryName;
        private readonly WsrtTemplate _template;

        #endregion

        #region Константы

        private const string ValueErrorMessage = "Значение '{0}' отсутствует в словаре '{1}'";
        private const string DictionaryErrorMessage = "Словарь {0} отсуствует в шаблоне";

        #endregion

        /// <summary>
        /// The raw value, not a parsed term identifier, goes to the provider, and any hit makes it
        /// valid.
        /// </summary>
        public string Validate(string value)
        {
            return _template.DictionaryProvider.FindById(_template, _dictionaryId, value).Any() ? null : String.Format(ValueErrorMessage, value, _dictionaryName);
        }

        /// <summary>
        /// Must run after _template and _dictionaryId are set, as both constructors do. A missing
        /// dictionary list or an unknown id throws.
        /// </summary>
        private void SetDictionary()
        {
            var dicList = _template.Dictionaries;
            if (dicList == null || dicList.GetById(_dictionaryId) == null)
            {
                throw new Exception(String.Format(DictionaryErrorMessage, _dictionaryId));
            }
            _dictionaryName = dicList.GetById(_dictionaryId).Name;
        }

        public DictionaryValidator(WsrtTitleItem titleItem)
        {
            _dictionaryId = titleItem.DictionaryId;
            _template = titleItem.OwnerTemplate;
            SetDictionary();
        }

        public DictionaryValidator(WsrtSectionColumnDefaultCell templateCell)
        {
            _dictionaryId = templateCell.DictionaryId;
            _template = templateCell.OwnerTemplate;
            SetDictionary();
        }
    }
}
