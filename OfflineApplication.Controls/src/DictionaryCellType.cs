/*
 * An editable spreadsheet cell whose value is picked from a dictionary popup
 * (SelectFromDictionaryForm) fed by an IDataSource. The constructors pass in the data source
 * together with either a data member id and a property-to-caption map, or a single column caption.
 * initSubEditor copies these into the popup, which it builds only once. PaintCell draws a popup
 * button in a strip on the right, and IsReservedLocation reports hits on that same strip. When
 * editing stops, the text last seen by IsValid is used as a filter. If the filter finds exactly
 * one entry, that entry becomes the value. Otherwise a mandatory cell opens the popup once and
 * then clears the value on the next attempt.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.DictionaryLookup;
using FarPoint.Win;
using FarPoint.Win.Spread;
using FarPoint.Win.Spread.CellType;
using Appearance = FarPoint.Win.Spread.Appearance;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor
{
    public class DictionaryCellType<T> : EditBaseCellType where T : class
    {
        private readonly IDataSource<T> _dataSource;

        private readonly string _datamemberId;
        private readonly Dictionary<string, string> _propNames;

        private readonly string _singleColumnName;

        private SelectFromDictionaryForm<T> _subEditor;

        /// <summary>
        /// Counts how many times the popup has been opened during one editing session. StartEditing
        /// resets it to zero, and StopEditing reads it so that it opens the popup at most once per
        /// session.
        /// </summary>
        private int _stopEditCounter;

        public bool IsMandatory { get; set; }

        /// <summary>
        /// With this constructor no data source, member id or captions are set, so initSubEditor
        /// creates a popup with only its defaults.
        /// </summary>
        protected DictionaryCellType() { IsMandatory = true; }

        public DictionaryCellType(IDataSource<T> dataSource, string datamemberId, Dictionary<string, string> propNames)
        {
            IsMandatory = true;
            _dataSource = dataSource;
            _datamemberId = datamemberId;
            _propNames = propNames;
        }

        public DictionaryCellType(IDataSource<T> dataSource, string singleColumnName)
        {
            IsMandatory = true;
            _singleColumnName = singleColumnName;
            _dataSource = dataSource;
            _datamemberId = string.Empty;
        }

        public DictionaryCellType(IDataSource<T> dataSource, string datamemberId, Dictionary<string, string> propNames, SelectFromDictionaryForm<T> subEditor)
        {
            _dataSource = dataSource;
            _datamemberId = datamemberId;
            _propNames = propNames;
            IsMandatory = true;
            initSubEditor(subEditor);
        }

        /// <summary>
        /// Derived cell types can override this to supply their own popup subclass. It is used only
        /// when no popup is passed to initSubEditor.
        /// </summary>
        protected virtual SelectFromDictionaryForm<T> CreateSubEditor()
        {
            return new SelectFromDictionaryForm<T>();
        }

        /// <summary>
        /// Builds the popup only once; later calls return at once. Settings are copied only when
        /// present, so null or empty ones keep the popup's defaults.
        /// </summary>
        protected void initSubEditor(SelectFromDictionaryForm<T> subEditor = null)
        {
            if (_subEditor != null)
            {
                return;
            }
            _subEditor = subEditor ?? CreateSubEditor();
            if (_propNames != null)
            {
                _subEditor.PropNames = _propNames;
            }
            if (!string.IsNullOrEmpty(_datamemberId))
            {
                _subEditor.SelectedDataMemder = _datamemberId;
            }
            if (_dataSource != null)
            {
                _subEditor.DataSource = _dataSource;
            }
            if (!string.IsNullOrEmpty(_singleColumnName))
            {
                _subEditor.SingleColumnHeaderName = _singleColumnName;
            }
            base.SubEditor = _subEditor;
        }

        public override void PaintCell(Graphics g, Rectangle r, Appearance appearance, object value, bool isSelected, bool isLocked, float zoomFactor)
        {
            // The text area is narrowed by the system scroll bar width, and the popup button is
            // drawn in that freed strip. With a 120-pixel cell and a 17-pixel scroll bar, the text
            // gets 103 pixels and the button gets the last 17.
            Rectangle shiftedRectangle = new Rectangle(r.X, r.Y, r.Width - SystemInformation.VerticalScrollBarWidth, r.Height);
            base.PaintCell(g, shiftedRectangle, appearance, value, isSelected, isLocked, zoomFactor);

            Rectangle buttonRectangle = new Rectangle(r.X + r.Width - SystemInformation.VerticalScrollBarWidth, r.Y, SystemInformation.VerticalScrollBarWidth, r.Height);

            ButtonElement buttonElement = new ButtonElement();
            buttonElement.AlignText = TextAlign.Right;
            // Loads the "popUp" image from the spread library's own resources. Magenta pixels in
            // the image are drawn as transparent.
            ResourceManager rm = new ResourceManager(@"FarPoint.Win.Images", Assembly.GetAssembly(typeof(IElement)));

            buttonElement.ForegroundImage = new FarPoint.Win.Picture((Image)rm.GetObject("popUp"), RenderStyle.StretchAndScale, Color.Magenta, FarPoint.Win.HorizontalAlignment.Center, FarPoint.Win.VerticalAlignment.Center);
            buttonElement.Border = new BevelBorder(BevelBorderType.Raised, SystemColors.ControlLightLight, SystemColors.ControlDark, 1);

            buttonElement.OnPaintBackground(g, buttonRectangle);
            buttonElement.OnPaint(g, buttonRectangle);
        }

        public override ISubEditor SubEditor
        {
            get
            {
                // Builds the popup if needed, so the property never returns null, even before
                // editing has started.
                initSubEditor(null);
                return _subEditor;
            }
            set
            {
                SelectFromDictionaryForm<T> subEditor = value as SelectFromDictionaryForm<T>;
                if (subEditor == null)
                {
                    // Only the dictionary form is accepted, because StopEditing casts the
                    // sub-editor to that type.
                    throw new ArgumentException("ISubEditor не является SelectFromDictionaryForm<T>");
                }
                _subEditor = subEditor;
                base.SubEditor = _subEditor;
            }
        }

        /// <summary>
        /// Holds the text of the last non-null value passed to IsValid, and StopEditing uses it as
        /// the filter. A null value leaves the previous text in place.
        /// </summary>
        private string _currentValue;

        public override bool IsValid(object value)
        {
            if (value != null)
            {
                _currentValue = value.ToString();
            }
            return base.IsValid(value);
        }

        public override object IsReservedLocation(Graphics g, int x, int y, Rectangle rc, Appearance appearance, object value, float zoomFactor)
        {
            // This is the same strip PaintCell uses for the button. A point inside it returns this
            // cell type as the reserved object, and any other point returns null.
            Rectangle rectangle = new Rectangle(rc.X + rc.Width - SystemInformation.VerticalScrollBarWidth, rc.Y, SystemInformation.VerticalScrollBarWidth, rc.Height);
            if (rectangle.Contains(new Point(x, y)))
            {
                return this;
            }
            return null;
        }

        public override bool StopEditing()
        {
            var subEditor = (SelectFromDictionaryForm<T>) SubEditor;
            // If the typed text matches exactly one dictionary entry, that entry is written to the
            // editor and editing ends normally.
            var single = subEditor.GetSingleResultByFilter(_currentValue);
            if (single != null)
            {
                SetEditorValue(single);
                return base.StopEditing();
            }
            if (IsMandatory)
            {
                // On the first failed stop, the popup is shown and the filter is run again.
                // Returning false keeps the cell in edit mode when the popup still gives no single
                // match.
                if (_stopEditCounter == 0)
                {
                    _stopEditCounter++;
                    ShowSubEditor();
                    single = subEditor.GetSingleResultByFilter(_currentValue);
                    if (single != null)
                    {
                        SetEditorValue(single);
                        return base.StopEditing();
                    }
                    return false;
                }
                // On a later stop in the same session, a mandatory cell with no match has its
                // value cleared instead of reopening the popup.
                SetEditorValue(null);
            }
            // A cell that is not mandatory ends editing with its unmatched text unchanged.
            return base.StopEditing();
        }

        public override void StartEditing(EventArgs e, bool selectAll, bool autoClipboard)
        {
            // Resetting the counter allows the popup to open once again in the new editing
            // session.
            _stopEditCounter = 0;
            initSubEditor(null);
            base.StartEditing(e, selectAll, autoClipboard);
        }
    }
}
