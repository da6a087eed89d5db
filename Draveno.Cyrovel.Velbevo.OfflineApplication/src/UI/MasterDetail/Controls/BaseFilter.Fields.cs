/*
 * Part of a filter panel that holds named condition fields. Subclasses add text boxes or drop-down
 * lists with AddTextField and AddListField, and each editor is placed with its caption in a
 * wrapping panel and registered by name. GetFilterRestrictions reads the non-empty values back
 * into a name-to-value map, and SetFilterRestrictions writes such a map into the editors after
 * clearing them. Subclasses override FillCriteriaWithFilters to turn that map into NHibernate
 * conditions.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using NHibernate;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    /// <summary>
    /// Поля условий фильтра: каждое поле - условие с именем; пустое поле условия не задаёт
    /// </summary>
    public partial class BaseFilter : IFilter
    {
        /// <summary>
        /// Значение выпадающего списка фильтра с подписью
        /// </summary>
        protected class FilterItem
        {
            /// <summary>
            /// Pairs a list value with its caption; ToString returns the caption, which the
            /// ComboBox shows as the item text.
            /// </summary>
            public FilterItem(object value, string text)
            {
                Value = value;
                Text = text;
            }

            public object Value { get; private set; }

            public string Text { get; private set; }

            public override string ToString()
            {
                return Text;
            }
        }

        /// <summary>
        /// Editors keyed by condition name; names must be unique, because Dictionary.Add throws on
        /// a repeated name.
        /// </summary>
        private readonly Dictionary<string, Control> _fields = new Dictionary<string, Control>();
        /// <summary>
        /// Created lazily by the first AddField call and added to _contentPanel.
        /// </summary>
        private FlowLayoutPanel _fieldsPanel;

        /// <summary>
        /// Добавить текстовое поле условия
        /// </summary>
        protected TextBox AddTextField(string name, string caption, int width)
        {
            var textBox = new TextBox { Width = width };
            textBox.KeyDown += (sender, e) =>
            {
                // Enter в поле - применить фильтр, как кнопка "Обновить"
                if (e.KeyCode == Keys.Enter)
                {
                    refreshBtn.PerformClick();
                }
            };
            AddField(name, caption, textBox);
            return textBox;
        }

        /// <summary>
        /// Добавить выпадающий список условия; первый пункт "Все" условия не задаёт
        /// </summary>
        protected ComboBox AddListField(string name, string caption, int width, IEnumerable<FilterItem> items)
        {
            var comboBox = new ComboBox { Width = width, DropDownStyle = ComboBoxStyle.DropDownList };
            // The leading item has a null value, which GetFilterRestrictions skips, so choosing it
            // sets no condition.
            comboBox.Items.Add(new FilterItem(null, "Все"));
            foreach (FilterItem item in items)
            {
                comboBox.Items.Add(item);
            }
            comboBox.SelectedIndex = 0;
            AddField(name, caption, comboBox);
            return comboBox;
        }

        private void AddField(string name, string caption, Control editor)
        {
            if (_fieldsPanel == null)
            {
                _fieldsPanel = new FlowLayoutPanel { Dock = DockStyle.Fill, WrapContents = true };
                _contentPanel.Controls.Add(_fieldsPanel);
            }
            // The caption label gets a 6-pixel top margin and is placed right before its editor in
            // flow order.
            _fieldsPanel.Controls.Add(new Label { Text = caption, AutoSize = true, Margin = new Padding(3, 6, 0, 0) });
            _fieldsPanel.Controls.Add(editor);
            _fields.Add(name, editor);
        }

        #region IFilter

        /// <summary>
        /// Заданные условия: имя поля - значение (текст без крайних пробелов или значение пункта списка)
        /// </summary>
        public Dictionary<string, object> GetFilterRestrictions()
        {
            var result = new Dictionary<string, object>();
            foreach (KeyValuePair<string, Control> field in _fields)
            {
                var comboBox = field.Value as ComboBox;
                // The ComboBox branch relies on every item being a FilterItem. Text editors give
                // their text without leading and trailing spaces, so "  abc " becomes "abc".
                object value = comboBox != null
                    ? ((FilterItem)comboBox.SelectedItem).Value
                    : field.Value.Text.Trim();
                // Null (the "Все" item) and empty strings, including text that was all spaces
                // before trimming, are left out, so the map holds only conditions the user
                // actually set.
                if (value != null && !(value is string && ((string)value).Length == 0))
                {
                    result.Add(field.Key, value);
                }
            }
            return result;
        }

        /// <summary>
        /// Очистить поля и задать переданные условия (условия с чужими именами не учитываются)
        /// </summary>
        public void SetFilterRestrictions(IDictionary<string, object> restrictions)
        {
            // Clearing first means that fields not named in the map end up empty or on "Все".
            ClearFilter();
            foreach (KeyValuePair<string, object> restriction in restrictions)
            {
                Control editor;
                if (!_fields.TryGetValue(restriction.Key, out editor))
                {
                    continue;
                }
                var comboBox = editor as ComboBox;
                if (comboBox == null)
                {
                    // Convert.ToString turns a null value into an empty string, which leaves the
                    // text field empty.
                    editor.Text = Convert.ToString(restriction.Value);
                    continue;
                }
                // Every item is compared, without stopping at a match. A value that matches no
                // item leaves the list on "Все", and a null value matches the "Все" item itself.
                foreach (FilterItem item in comboBox.Items)
                {
                    if (Equals(item.Value, restriction.Value))
                    {
                        comboBox.SelectedItem = item;
                    }
                }
            }
        }

        /// <summary>
        /// Добавить в запрос условия фильтра
        /// </summary>
        public virtual ICriteria FillCriteriaWithFilters(ICriteria criteria)
        {
            // The base version adds nothing and returns the criteria unchanged.
            return criteria;
        }

        #endregion

        /// <summary>
        /// Очистить поля фильтра
        /// </summary>
        public void ClearFilter()
        {
            foreach (Control editor in _fields.Values)
            {
                var comboBox = editor as ComboBox;
                if (comboBox != null)
                {
                    // Index 0 is the "Все" item that AddListField inserts first.
                    comboBox.SelectedIndex = 0;
                }
                else
                {
                    editor.Text = string.Empty;
                }
            }
        }
    }
}
