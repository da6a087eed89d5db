namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.SettingControls
{
  partial class EditorSettingControl
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this._saveAutoCheckBox = new System.Windows.Forms.CheckBox();
      this._intervalLabel = new System.Windows.Forms.Label();
      this._intervalUnitLabel = new System.Windows.Forms.Label();
      this._intervalNumericUpDown = new System.Windows.Forms.NumericUpDown();
      ((System.ComponentModel.ISupportInitialize)(this._intervalNumericUpDown)).BeginInit();
      this.SuspendLayout();
      // 
      // _saveAutoCheckBox
      // 
      this._saveAutoCheckBox.AutoSize = true;
      this._saveAutoCheckBox.Location = new System.Drawing.Point(3, 3);
      this._saveAutoCheckBox.Name = "_saveAutoCheckBox";
      this._saveAutoCheckBox.Size = new System.Drawing.Size(209, 17);
      this._saveAutoCheckBox.TabIndex = 0;
      this._saveAutoCheckBox.Text = "Сохранять черновик автоматически";
      this._saveAutoCheckBox.UseVisualStyleBackColor = true;
      this._saveAutoCheckBox.CheckedChanged += new System.EventHandler(this.onSaveAutoCheckBoxCheckedChanged);
      // 
      // _intervalLabel
      // 
      this._intervalLabel.AutoSize = true;
      this._intervalLabel.Location = new System.Drawing.Point(34, 30);
      this._intervalLabel.Name = "_intervalLabel";
      this._intervalLabel.Size = new System.Drawing.Size(51, 13);
      this._intervalLabel.TabIndex = 1;
      this._intervalLabel.Text = "Каждые:";
      // 
      // _intervalUnitLabel
      // 
      this._intervalUnitLabel.AutoSize = true;
      this._intervalUnitLabel.Location = new System.Drawing.Point(198, 30);
      this._intervalUnitLabel.Name = "_intervalUnitLabel";
      this._intervalUnitLabel.Size = new System.Drawing.Size(37, 13);
      this._intervalUnitLabel.TabIndex = 1;
      this._intervalUnitLabel.Text = "минут";
      // 
      // _intervalNumericUpDown
      // 
      this._intervalNumericUpDown.Location = new System.Drawing.Point(91, 30);
      this._intervalNumericUpDown.Maximum = new decimal(new int[] {
            600,
            0,
            0,
            0});
      this._intervalNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this._intervalNumericUpDown.Name = "_intervalNumericUpDown";
      this._intervalNumericUpDown.Size = new System.Drawing.Size(100, 20);
      this._intervalNumericUpDown.TabIndex = 3;
      this._intervalNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
      // 
      // EditorSettingControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this._intervalNumericUpDown);
      this.Controls.Add(this._intervalUnitLabel);
      this.Controls.Add(this._intervalLabel);
      this.Controls.Add(this._saveAutoCheckBox);
      this.Name = "EditorSettingControl";
      this.Size = new System.Drawing.Size(257, 80);
      ((System.ComponentModel.ISupportInitialize)(this._intervalNumericUpDown)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.CheckBox _saveAutoCheckBox;
    private System.Windows.Forms.Label _intervalLabel;
    private System.Windows.Forms.Label _intervalUnitLabel;
    private System.Windows.Forms.NumericUpDown _intervalNumericUpDown;
  }
}
