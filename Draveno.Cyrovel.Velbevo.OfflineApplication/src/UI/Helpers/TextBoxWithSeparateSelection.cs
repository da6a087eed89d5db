using System;
using System.Windows.Forms;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers
{
    /// <summary>
    /// Выбор значения (например, из справочника); false - выбор отменён
    /// </summary>
    public delegate bool TrySelectValueHandler(string selectionKey, out object selectedData);

    /// <summary>
    /// Текстовое представление выбранного значения
    /// </summary>
    public delegate string FormatValueHandler(object selectedData);

    /// <summary>
    /// Поле с текстом выбранного значения и отдельной кнопкой выбора
    /// </summary>
    public class TextBoxWithSeparateSelection : UserControl
    {
        private readonly TrySelectValueHandler _trySelect;
        private readonly FormatValueHandler _format;
        private readonly string _selectionKey;
        private readonly TextBox _textBox;
        private object _selectedData;

        /// <param name="trySelect">Выбор значения</param>
        /// <param name="format">Текст выбранного значения</param>
        /// <param name="selectionKey">Ключ выбора (имя справочника), передаётся в <paramref name="trySelect"/></param>
        /// <param name="selectButtonToolTip">Подсказка кнопки выбора</param>
        public TextBoxWithSeparateSelection(TrySelectValueHandler trySelect, FormatValueHandler format, string selectionKey, string selectButtonToolTip)
        {
            _trySelect = trySelect;
            _format = format;
            _selectionKey = selectionKey;

            _textBox = new TextBox { Dock = DockStyle.Fill };
            var selectButton = new Button { Text = "...", Dock = DockStyle.Right, Width = 26 };
            new ToolTip().SetToolTip(selectButton, selectButtonToolTip);
            selectButton.Click += OnSelectButtonClick;

            Controls.Add(_textBox);
            Controls.Add(selectButton);
            Height = _textBox.PreferredHeight;
        }

        /// <summary>
        /// Текст значения только для чтения (значение меняется только выбором)
        /// </summary>
        public bool IsValueFieldReadonly
        {
            get { return _textBox.ReadOnly; }
            set { _textBox.ReadOnly = value; }
        }

        /// <summary>
        /// Выбранное значение
        /// </summary>
        public object SelectedData
        {
            get { return _selectedData; }
            set
            {
                _selectedData = value;
                _textBox.Text = _format(value);
                var handler = SelectedDataChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Изменилось выбранное значение
        /// </summary>
        public event EventHandler SelectedDataChanged;

        private void OnSelectButtonClick(object sender, EventArgs e)
        {
            object selectedData;
            if (_trySelect(_selectionKey, out selectedData))
            {
                SelectedData = selectedData;
            }
        }
    }
}
