namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.SettingControls
{
  partial class DatabaseSettingControl
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    #region Windows Form Designer generated code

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

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.components = new System.ComponentModel.Container();
      this._dbSettingsGroup = new System.Windows.Forms.GroupBox();
      this._portUpDown = new System.Windows.Forms.NumericUpDown();
      this._passwordTextBox = new System.Windows.Forms.TextBox();
      this._userNameTextBox = new System.Windows.Forms.TextBox();
      this._dbNameTextBox = new System.Windows.Forms.TextBox();
      this._serverNameTextBox = new System.Windows.Forms.TextBox();
      this.label5 = new System.Windows.Forms.Label();
      this.label4 = new System.Windows.Forms.Label();
      this.label3 = new System.Windows.Forms.Label();
      this.label2 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this._errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
      this.label6 = new System.Windows.Forms.Label();
      this._dbTypeComboBox = new System.Windows.Forms.ComboBox();
      this._dbSettingsGroup.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this._portUpDown)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).BeginInit();
      this.SuspendLayout();
      // 
      // _dbSettingsGroup
      // 
      this._dbSettingsGroup.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this._dbSettingsGroup.Controls.Add(this._portUpDown);
      this._dbSettingsGroup.Controls.Add(this._passwordTextBox);
      this._dbSettingsGroup.Controls.Add(this._userNameTextBox);
      this._dbSettingsGroup.Controls.Add(this._dbNameTextBox);
      this._dbSettingsGroup.Controls.Add(this._serverNameTextBox);
      this._dbSettingsGroup.Controls.Add(this.label5);
      this._dbSettingsGroup.Controls.Add(this.label4);
      this._dbSettingsGroup.Controls.Add(this.label3);
      this._dbSettingsGroup.Controls.Add(this.label2);
      this._dbSettingsGroup.Controls.Add(this.label1);
      this._dbSettingsGroup.Location = new System.Drawing.Point(3, 35);
      this._dbSettingsGroup.Name = "_dbSettingsGroup";
      this._dbSettingsGroup.Size = new System.Drawing.Size(561, 136);
      this._dbSettingsGroup.TabIndex = 1;
      this._dbSettingsGroup.TabStop = false;
      this._dbSettingsGroup.Text = "Настройки соединения с сетевой БД";
      // 
      // _portUpDown
      // 
      this._portUpDown.Location = new System.Drawing.Point(126, 64);
      this._portUpDown.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
      this._portUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this._portUpDown.Name = "_portUpDown";
      this._portUpDown.Size = new System.Drawing.Size(120, 20);
      this._portUpDown.TabIndex = 9;
      this._portUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
      this._portUpDown.Validating += new System.ComponentModel.CancelEventHandler(this.PortUpDown_Validating);
      // 
      // _passwordTextBox
      // 
      this._passwordTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this._passwordTextBox.Location = new System.Drawing.Point(126, 107);
      this._passwordTextBox.Name = "_passwordTextBox";
      this._passwordTextBox.Size = new System.Drawing.Size(429, 20);
      this._passwordTextBox.TabIndex = 8;
      this._passwordTextBox.UseSystemPasswordChar = true;
      this._passwordTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.DbSettings_Validating);
      // 
      // _userNameTextBox
      // 
      this._userNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this._userNameTextBox.Location = new System.Drawing.Point(126, 85);
      this._userNameTextBox.Name = "_userNameTextBox";
      this._userNameTextBox.Size = new System.Drawing.Size(429, 20);
      this._userNameTextBox.TabIndex = 7;
      this._userNameTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.DbSettings_Validating);
      // 
      // _dbNameTextBox
      // 
      this._dbNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this._dbNameTextBox.Location = new System.Drawing.Point(126, 42);
      this._dbNameTextBox.Name = "_dbNameTextBox";
      this._dbNameTextBox.Size = new System.Drawing.Size(429, 20);
      this._dbNameTextBox.TabIndex = 6;
      this._dbNameTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.DbSettings_Validating);
      // 
      // _serverNameTextBox
      // 
      this._serverNameTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this._serverNameTextBox.Location = new System.Drawing.Point(126, 20);
      this._serverNameTextBox.Name = "_serverNameTextBox";
      this._serverNameTextBox.Size = new System.Drawing.Size(429, 20);
      this._serverNameTextBox.TabIndex = 5;
      this._serverNameTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.DbSettings_Validating);
      // 
      // label5
      // 
      this.label5.AutoSize = true;
      this.label5.Location = new System.Drawing.Point(7, 110);
      this.label5.Name = "label5";
      this.label5.Size = new System.Drawing.Size(45, 13);
      this.label5.TabIndex = 4;
      this.label5.Text = "Пароль";
      // 
      // label4
      // 
      this.label4.AutoSize = true;
      this.label4.Location = new System.Drawing.Point(7, 88);
      this.label4.Name = "label4";
      this.label4.Size = new System.Drawing.Size(80, 13);
      this.label4.TabIndex = 3;
      this.label4.Text = "Пользователь";
      // 
      // label3
      // 
      this.label3.AutoSize = true;
      this.label3.Location = new System.Drawing.Point(7, 66);
      this.label3.Name = "label3";
      this.label3.Size = new System.Drawing.Size(32, 13);
      this.label3.TabIndex = 2;
      this.label3.Text = "Порт";
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Location = new System.Drawing.Point(7, 45);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(107, 13);
      this.label2.TabIndex = 1;
      this.label2.Text = "Название (путь) БД";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Location = new System.Drawing.Point(7, 23);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(93, 13);
      this.label1.TabIndex = 0;
      this.label1.Text = "Имя сервера БД";
      // 
      // _errorProvider
      // 
      this._errorProvider.ContainerControl = this;
      // 
      // label6
      // 
      this.label6.AutoSize = true;
      this.label6.Location = new System.Drawing.Point(10, 11);
      this.label6.Name = "label6";
      this.label6.Size = new System.Drawing.Size(121, 13);
      this.label6.TabIndex = 10;
      this.label6.Text = "Тип используемой БД";
      // 
      // _dbTypeComboBox
      // 
      this._dbTypeComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
      this._dbTypeComboBox.FormattingEnabled = true;
      this._dbTypeComboBox.Location = new System.Drawing.Point(158, 8);
      this._dbTypeComboBox.Name = "_dbTypeComboBox";
      this._dbTypeComboBox.Size = new System.Drawing.Size(400, 21);
      this._dbTypeComboBox.TabIndex = 11;
      // 
      // DatabaseSettingControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.Controls.Add(this._dbTypeComboBox);
      this.Controls.Add(this.label6);
      this.Controls.Add(this._dbSettingsGroup);
      this.Name = "DatabaseSettingControl";
      this.Size = new System.Drawing.Size(567, 174);
      this._dbSettingsGroup.ResumeLayout(false);
      this._dbSettingsGroup.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this._portUpDown)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this._errorProvider)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    #endregion

    private System.Windows.Forms.GroupBox _dbSettingsGroup;
    private System.Windows.Forms.Label label2;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.Label label3;
    private System.Windows.Forms.Label label4;
    private System.Windows.Forms.Label label5;
    private System.Windows.Forms.TextBox _serverNameTextBox;
    private System.Windows.Forms.TextBox _dbNameTextBox;
    private System.Windows.Forms.TextBox _passwordTextBox;
    private System.Windows.Forms.TextBox _userNameTextBox;
    private System.Windows.Forms.NumericUpDown _portUpDown;
    private System.Windows.Forms.ErrorProvider _errorProvider;
    private System.Windows.Forms.Label label6;
    private System.Windows.Forms.ComboBox _dbTypeComboBox;
  }
}
