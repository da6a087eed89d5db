/*
 * Shows a modal message box whose buttons, icon, default button and height come from standard
 * MessageBox arguments. Show passes the caller's form to Setup, which sizes the window from the
 * line count and creates buttons whose texts come from the overridable GetButtonText and whose
 * results come from a fixed table. FlexibleMessageBoxFormEx replaces chosen texts through
 * BUTTON_TEXTS, which must be filled before Show, because Setup reads the texts while it builds
 * the buttons.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.ThirdPartyTools
{
    /// <summary>
    /// Окно сообщения, размер которого подстраивается под текст, с задаваемыми надписями кнопок
    /// </summary>
    public static class FlexibleMessageBox
    {
        /// <summary>
        /// Показать сообщение в заданном окне
        /// </summary>
        /// <param name="form">Окно сообщения (надписи кнопок)</param>
        /// <param name="owner">Владелец окна (может быть null)</param>
        public static DialogResult Show(FlexibleMessageBoxFormEx form, IWin32Window owner, string text, string caption,
                                        MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
        {
            // The form passed in is disposed when the dialog closes, so each Show call needs a new
            // form instance.
            using (form)
            {
                form.Setup(text, caption, buttons, icon, defaultButton);
                return form.ShowDialog(owner);
            }
        }

        /// <summary>
        /// Окно сообщения
        /// </summary>
        public class FlexibleMessageBoxForm : Form
        {
            /// <summary>
            /// Кнопки окна
            /// </summary>
            public enum ButtonID
            {
                OK,
                CANCEL,
                YES,
                NO
            }

            private static readonly Dictionary<ButtonID, string> s_defaultTexts = new Dictionary<ButtonID, string>
            {
                { ButtonID.OK, "ОК" },
                { ButtonID.CANCEL, "Отмена" },
                { ButtonID.YES, "Да" },
                { ButtonID.NO, "Нет" },
            };

            private static readonly Dictionary<ButtonID, DialogResult> s_results = new Dictionary<ButtonID, DialogResult>
            {
                { ButtonID.OK, DialogResult.OK },
                { ButtonID.CANCEL, DialogResult.Cancel },
                { ButtonID.YES, DialogResult.Yes },
                { ButtonID.NO, DialogResult.No },
            };

            /// <summary>
            /// Надпись кнопки: заданная или по умолчанию
            /// </summary>
            protected virtual string GetButtonText(ButtonID id)
            {
                return s_defaultTexts[id];
            }

            internal void Setup(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
            {
                Text = caption;
                StartPosition = FormStartPosition.CenterParent;
                ShowInTaskbar = false;
                MinimizeBox = false;
                MaximizeBox = false;
                // Only Question gets its own icon; every other MessageBoxIcon value, warnings and
                // errors included, shows the information icon.
                Icon = icon == MessageBoxIcon.Question ? SystemIcons.Question : SystemIcons.Information;
                // Height starts at 120 and grows 15 pixels per line, up to 500. Text with three
                // line breaks splits into 4 parts and gives 180; 30 lines would give 570 and is
                // capped to 500.
                ClientSize = new Size(560, System.Math.Min(120 + text.Split('\n').Length * 15, 500));

                // Button sets other than YesNo, YesNoCancel and OKCancel get a single OK button.
                var ids = buttons == MessageBoxButtons.YesNo ? new[] { ButtonID.YES, ButtonID.NO }
                        : buttons == MessageBoxButtons.YesNoCancel ? new[] { ButtonID.YES, ButtonID.NO, ButtonID.CANCEL }
                        : buttons == MessageBoxButtons.OKCancel ? new[] { ButtonID.OK, ButtonID.CANCEL }
                        : new[] { ButtonID.OK };
                var panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
                var created = new List<Button>();
                // The right-to-left panel puts the first added control at the right edge, so the
                // buttons are added in reverse and YesNoCancel reads Yes, No, Cancel from left to
                // right. Insert(0) keeps created in the same order as ids.
                for (int i = ids.Length - 1; i >= 0; i--)
                {
                    var button = new Button { Text = GetButtonText(ids[i]), DialogResult = s_results[ids[i]], AutoSize = true };
                    panel.Controls.Add(button);
                    created.Insert(0, button);
                }
                int defaultIndex = defaultButton == MessageBoxDefaultButton.Button3 ? 2 : defaultButton == MessageBoxDefaultButton.Button2 ? 1 : 0;
                // The clamp keeps the index inside created. For example, Button3 with a two-button
                // set gives min(2, 1) = 1, the second button.
                AcceptButton = created[System.Math.Min(defaultIndex, created.Count - 1)];

                Controls.Add(new TextBox
                {
                    Multiline = true,
                    ReadOnly = true,
                    ScrollBars = ScrollBars.Vertical,
                    Text = text.Replace("\r\n", "\n").Replace("\n", "\r\n"),
                    Dock = DockStyle.Fill
                });
                // The fill text box was added before this bottom-docked panel. Docking is laid out
                // from the end of the collection, so the panel takes the bottom strip first and
                // the text box fills the rest.
                Controls.Add(panel);
            }
        }
    }

    /// <summary>
    /// Окно сообщения с надписями кнопок, заданными для этого окна
    /// </summary>
    public class FlexibleMessageBoxFormEx : FlexibleMessageBox.FlexibleMessageBoxForm
    {
        /// <summary>
        /// Надписи кнопок (кнопки, которых здесь нет, получают надписи по умолчанию)
        /// </summary>
        public Dictionary<ButtonID, string> BUTTON_TEXTS { get; set; }

        protected override string GetButtonText(ButtonID id)
        {
            string text;
            // A text found in BUTTON_TEXTS wins; a null dictionary or a missing id falls back to
            // the default text.
            return BUTTON_TEXTS != null && BUTTON_TEXTS.TryGetValue(id, out text) ? text : base.GetButtonText(id);
        }
    }
}
