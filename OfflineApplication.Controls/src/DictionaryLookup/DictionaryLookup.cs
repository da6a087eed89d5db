/*
 * A WinForms control for picking one object from Values, either by typing into a combo box or
 * through the lookup dialog opened by the "..." button. Typed text is matched, ignoring case, as a
 * substring of every string key in the LookupFields dictionaries, and each match yields a TKey. A
 * single match that exists in Values is selected at once. The choice is kept in _selectedObj as a
 * boxed TKey, and the combo font is bold and underlined while a key is chosen. Display names come
 * from Names, or from the object's ToString when Names has no entry.
 */
namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.DictionaryLookup
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Windows.Forms;

  public class DictionaryLookup<TKey, TObject> : UserControl where TObject : class
  {
    /// <summary>
    /// Boxed TKey of the chosen entry, or null when nothing is chosen; SelectedObject resolves it
    /// through Values.
    /// </summary>
    private object _selectedObj;
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.ComboBox lookupCombo;
    private System.Windows.Forms.Button lookupButton;

    public IList<SortedDictionary<string, TKey>> LookupFields { get; set; }
    public IDictionary<TKey, TObject> Values { get; set; }
    public IDictionary<TKey, string> Names { get; set; }
    public global::DictionaryLookup.LookupForm LookupForm { get; set; }

    public DictionaryLookup()
    {
      this.LookupFields = new List<SortedDictionary<string, TKey>>();
      this.Values = new Dictionary<TKey, TObject>();
      this.Names = new Dictionary<TKey, string>();
      this.InitializeComponent();
    }

    public TObject SelectedObject
    {
      get
      {
        if (this._selectedObj == null)
        {
          return default(TObject);
        }
        return this.Values[(TKey) this._selectedObj];
      }
    }

    private void UpdateSelectedItem()
    {
      // Items are KeyValuePair<TKey, string> pairs added by SetSelectionItem or the DropDown
      // handler; DisplayMember "Value" shows the name.
      KeyValuePair<TKey, string> kvp = (KeyValuePair<TKey, string>) this.lookupCombo.SelectedItem;
      if (this.Values.ContainsKey(kvp.Key))
      {
        Font newFont = new Font(this.lookupCombo.Font, FontStyle.Bold | FontStyle.Underline);
        this.lookupCombo.Font = newFont;
        this._selectedObj = kvp.Key;
      }
    }

    private void ClearSelectedItem()
    {
      // The text is saved before the font change and written back after it, so the user's typed
      // text is kept.
      string lookupText = this.lookupCombo.Text;
      Font newFont = new Font(this.lookupCombo.Font, FontStyle.Regular);
      this.lookupCombo.Font = newFont;
      this._selectedObj = null;
      this.lookupCombo.Text = lookupText;
    }

    private TKey[] SearchObjects()
    {
      // The Contains check keeps first-seen order and drops repeats, e.g. text "ab" matching both
      // "Abc" and "Cab" for key 5 yields [5] once.
      List<TKey> result = new List<TKey>();
      foreach (SortedDictionary<string, TKey> dictionary in this.LookupFields)
      {
        foreach (KeyValuePair<string, TKey> entry in dictionary)
        {
          if (entry.Key.ToLower().Contains(this.lookupCombo.Text.ToLower()) && !result.Contains(entry.Value))
          {
            result.Add(entry.Value);
          }
        }
      }
      return result.ToArray();
    }

    /// <summary>
    /// KeyValuePair equality compares both key and name, so the pair is added once; setting
    /// SelectedItem then triggers lookupCombo_SelectedIndexChanged when the index changes.
    /// </summary>
    private void SetSelectionItem(TKey key)
    {
      string entry = this.ValueObjName(key);
      KeyValuePair<TKey, string> kvp = new KeyValuePair<TKey, string>(key, entry);
      if (!this.lookupCombo.Items.Contains(kvp))
      {
        this.lookupCombo.Items.Add(kvp);
      }
      this.lookupCombo.SelectedItem = kvp;
    }

    private string ValueObjName(TKey key)
    {
      if (!this.Names.ContainsKey(key))
      {
        return this.Values[key].ToString();
      }
      return this.Names[key];
    }

    private void DictionaryLookup_Resize(object sender, EventArgs e)
    {
      // Centres the combo and button vertically, e.g. a height of 31 with a 21-pixel combo gives
      // (31 - 21) / 2 = 5.
      int topOffset = (this.Height - this.lookupCombo.Height)/2;
      this.lookupCombo.Top = topOffset;
      this.lookupButton.Top = topOffset;
    }

    private void lookupButton_Click(object sender, EventArgs e)
    {
      try
      {
        if (this.LookupForm != null)
        {
          // The dialog receives the current object; only a returned TKey present in Values is
          // accepted, and anything else is ignored.
          object objSelectedInDialog = this.LookupForm.LookUp(this.SelectedObject);
          if (objSelectedInDialog != null && objSelectedInDialog is TKey && this.Values.ContainsKey((TKey) objSelectedInDialog))
          {
            TKey key = (TKey) objSelectedInDialog;
            if (this._selectedObj != null && this._selectedObj.Equals(key))
            {
              return;
            }
            this.ClearSelectedItem();
            this.SetSelectionItem(key);
          }
        }
        else
        {
          MessageBox.Show("Не задана форма выбора.");
        }
      }
      catch (Exception error)
      {
        MessageBox.Show(string.Format("Ошибка при выборе элемента: {0}", error));
      }
    }

    private void lookupCombo_TextChanged(object sender, EventArgs e)
    {
      // Exactly one match that exists in Values is selected; zero or several matches drop any
      // previous selection.
      TKey[] objs = this.SearchObjects();
      if (objs.Length == 1 && this.Values.ContainsKey(objs[0]))
      {
        this.SetSelectionItem(objs[0]);
      }
      else if (this._selectedObj != null)
      {
        this.lookupCombo.SelectedItem = null;
        this.ClearSelectedItem();
      }
    }

    private void lookupCombo_DropDown(object sender, EventArgs e)
    {
      // The list is rebuilt on every opening from the current text, so it holds only matching keys
      // present in Values.
      this.lookupCombo.Items.Clear();
      TKey[] objs = this.SearchObjects();
      foreach (TKey key in objs)
      {
        if (this.Values.ContainsKey(key))
        {
          KeyValuePair<TKey, string> kvp = new KeyValuePair<TKey, string>(key, this.ValueObjName(key));
          if (!this.lookupCombo.Items.Contains(kvp))
          {
            this.lookupCombo.Items.Add(kvp);
          }
        }
      }
      // The chosen key is added even when the text no longer matches it, so it stays in the list.
      if (this._selectedObj != null)
      {
        KeyValuePair<TKey, string> selectedKvp = new KeyValuePair<TKey, string>((TKey) this._selectedObj, this.ValueObjName((TKey) this._selectedObj));
        if (!this.lookupCombo.Items.Contains(selectedKvp))
        {
          this.lookupCombo.Items.Add(selectedKvp);
        }
      }
    }

    private void lookupCombo_SelectedIndexChanged(object sender, EventArgs e)
    {
      try
      {
        // A negative index means nothing is selected, so the key is dropped and the font reset;
        // otherwise the choice is marked and focus moves to the button.
        if (this.lookupCombo.SelectedIndex < 0)
        {
          this._selectedObj = null;
          this.ClearSelectedItem();
        }
        else
        {
          this.UpdateSelectedItem();
          this.lookupButton.Focus();
        }
      }
      catch (Exception error)
      {
        MessageBox.Show("Ошибка при выборе значения из списка: " + error);
      }
    }

    /// <summary> 
    ///  Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (this.components != null))
      {
        this.components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.lookupCombo = new System.Windows.Forms.ComboBox();
      this.lookupButton = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // lookupCombo
      // 
      this.lookupCombo.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
      this.lookupCombo.DisplayMember = "Value";
      this.lookupCombo.FormattingEnabled = true;
      this.lookupCombo.Location = new System.Drawing.Point(1, 1);
      this.lookupCombo.Margin = new System.Windows.Forms.Padding(1, 3, 1, 3);
      this.lookupCombo.Name = "lookupCombo";
      this.lookupCombo.Size = new System.Drawing.Size(190, 21);
      this.lookupCombo.TabIndex = 0;
      this.lookupCombo.SelectedIndexChanged += new System.EventHandler(this.lookupCombo_SelectedIndexChanged);
      this.lookupCombo.DropDown += new System.EventHandler(this.lookupCombo_DropDown);
      this.lookupCombo.TextChanged += new System.EventHandler(this.lookupCombo_TextChanged);
      // 
      // lookupButton
      // 
      this.lookupButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this.lookupButton.Location = new System.Drawing.Point(191, 1);
      this.lookupButton.Name = "lookupButton";
      this.lookupButton.Size = new System.Drawing.Size(25, 25);
      this.lookupButton.TabIndex = 1;
      this.lookupButton.Text = "...";
      this.lookupButton.UseVisualStyleBackColor = true;
      this.lookupButton.Click += new System.EventHandler(this.lookupButton_Click);
      // 
      // DictionaryLookup
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this.lookupButton);
      this.Controls.Add(this.lookupCombo);
      this.MinimumSize = new System.Drawing.Size(0, 25);
      this.Name = "DictionaryLookup";
      this.Size = new System.Drawing.Size(216, 25);
      this.Resize += new System.EventHandler(this.DictionaryLookup_Resize);
      this.ResumeLayout(false);
    }
    #endregion
  }
}
