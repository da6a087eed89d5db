using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers
{
    /// <summary>
    /// Выбор элементов справочника "код - наименование" (окно, показываемое модально)
    /// </summary>
    public class DictionarySelectionControl : UserControl, IManagedForm
    {
        private readonly string _caption;
        private readonly CheckedListBox _list;
        private readonly List<int> _codes = new List<int>();

        /// <param name="multiSelect">Можно выбрать несколько элементов</param>
        /// <param name="caption">Заголовок окна (наименование справочника)</param>
        /// <param name="dictionary">Справочник: код - наименование</param>
        public DictionarySelectionControl(bool multiSelect, string caption, IDictionary<int, string> dictionary)
        {
            _caption = caption;
            _list = new CheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true, HorizontalScrollbar = true };
            foreach (var pair in dictionary)
            {
                _codes.Add(pair.Key);
                _list.Items.Add(string.Format("{0} - {1}", pair.Key, pair.Value));
            }
            if (!multiSelect)
            {
                // одиночный выбор: отмеченный элемент снимает отметку с остальных
                _list.ItemCheck += (sender, e) =>
                {
                    if (e.NewValue != CheckState.Checked) return;
                    foreach (int index in _list.CheckedIndices)
                    {
                        if (index != e.Index) _list.SetItemChecked(index, false);
                    }
                };
            }

            var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            panel.Controls.Add(new Button { Text = "Отмена", DialogResult = DialogResult.Cancel });
            panel.Controls.Add(new Button { Text = "Выбрать", DialogResult = DialogResult.OK });
            Controls.Add(_list);
            Controls.Add(panel);
        }

        /// <summary>
        /// Коды отмеченных элементов (строки)
        /// </summary>
        public string[] SelectedDictionaryElements
        {
            get
            {
                var result = new List<string>();
                foreach (int index in _list.CheckedIndices)
                {
                    result.Add(_codes[index].ToString());
                }
                return result.ToArray();
            }
        }

        #region IManagedForm

        public Control ContentControl
        {
            get { return this; }
        }

        public string Caption
        {
            get { return _caption; }
        }

        public bool IsModified
        {
            get { return false; }
        }

        public string GetCloseConfirmationMessage()
        {
            return null;
        }

        public bool SaveChanges(bool isChangeAccepted)
        {
            return true;
        }

        public void SetPartMode(ManagedFormMode mode)
        {
        }

        public event EventHandler CaptionChanged;

        #endregion
    }
}
