namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.WindowControls
{
    partial class OrganizationGroupEditorPart
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(OrganizationGroupEditorPart));
            this.textBoxName = new System.Windows.Forms.TextBox();
            this._nameLbl = new System.Windows.Forms.Label();
            this.panelFields = new System.Windows.Forms.Panel();
            this.errorProviderValidation = new System.Windows.Forms.ErrorProvider(this.components);
            this._commentText = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this._mailTextBox = new System.Windows.Forms.TextBox();
            this._mailAddr = new System.Windows.Forms.Label();
            this._splitterLbl = new System.Windows.Forms.Label();
            this._cancelBtn = new System.Windows.Forms.Button();
            this._saveBtn = new System.Windows.Forms.Button();
            this.errorProviderRequiredValue = new System.Windows.Forms.ErrorProvider(this.components);
            this.PackageDefault = new System.Windows.Forms.Label();
            this._packageNum = new System.Windows.Forms.TextBox();
            this.checkBoxName = new System.Windows.Forms.CheckBox();
            this.checkBoxMail = new System.Windows.Forms.CheckBox();
            this.checkBoxPackageNum = new System.Windows.Forms.CheckBox();
            this.checkBoxComment = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderValidation)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderRequiredValue)).BeginInit();
            this.SuspendLayout();
            // 
            // textBoxName
            // 
            this.textBoxName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxName.Location = new System.Drawing.Point(261, 3);
            this.textBoxName.MaxLength = 1024;
            this.textBoxName.Name = "textBoxName";
            this.textBoxName.Size = new System.Drawing.Size(174, 20);
            this.textBoxName.TabIndex = 2;
            // 
            // _nameLbl
            // 
            this._nameLbl.AutoSize = true;
            this._nameLbl.Location = new System.Drawing.Point(32, 6);
            this._nameLbl.Name = "_nameLbl";
            this._nameLbl.Size = new System.Drawing.Size(83, 13);
            this._nameLbl.TabIndex = 1;
            this._nameLbl.Text = "&Наименование";
            // 
            // panelFields
            // 
            this.panelFields.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelFields.AutoScroll = true;
            this.panelFields.Location = new System.Drawing.Point(0, 55);
            this.panelFields.Name = "panelFields";
            this.panelFields.Size = new System.Drawing.Size(454, 519);
            this.panelFields.TabIndex = 7;
            // 
            // errorProviderValidation
            // 
            this.errorProviderValidation.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.AlwaysBlink;
            this.errorProviderValidation.ContainerControl = this;
            // 
            // _commentText
            // 
            this._commentText.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._commentText.Location = new System.Drawing.Point(261, 601);
            this._commentText.MaxLength = 8192;
            this._commentText.Multiline = true;
            this._commentText.Name = "_commentText";
            this._commentText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this._commentText.Size = new System.Drawing.Size(174, 47);
            this._commentText.TabIndex = 100;
            // 
            // label3
            // 
            this.label3.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(32, 601);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(77, 13);
            this.label3.TabIndex = 99;
            this.label3.Text = "Комментарий";
            // 
            // _mailTextBox
            // 
            this._mailTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._mailTextBox.Location = new System.Drawing.Point(261, 29);
            this._mailTextBox.MaxLength = 1024;
            this._mailTextBox.Name = "_mailTextBox";
            this._mailTextBox.Size = new System.Drawing.Size(174, 20);
            this._mailTextBox.TabIndex = 6;
            // 
            // _mailAddr
            // 
            this._mailAddr.AutoSize = true;
            this._mailAddr.Location = new System.Drawing.Point(32, 32);
            this._mailAddr.Name = "_mailAddr";
            this._mailAddr.Size = new System.Drawing.Size(90, 13);
            this._mailAddr.TabIndex = 10;
            this._mailAddr.Text = "&Почтовый адрес";
            // 
            // _splitterLbl
            // 
            this._splitterLbl.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._splitterLbl.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this._splitterLbl.Enabled = false;
            this._splitterLbl.Location = new System.Drawing.Point(0, 52);
            this._splitterLbl.Margin = new System.Windows.Forms.Padding(0);
            this._splitterLbl.Name = "_splitterLbl";
            this._splitterLbl.Size = new System.Drawing.Size(436, 2);
            this._splitterLbl.TabIndex = 11;
            // 
            // _cancelBtn
            // 
            this._cancelBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelBtn.Location = new System.Drawing.Point(360, 654);
            this._cancelBtn.Name = "_cancelBtn";
            this._cancelBtn.Size = new System.Drawing.Size(75, 31);
            this._cancelBtn.TabIndex = 101;
            this._cancelBtn.Text = "Отмена";
            this._cancelBtn.UseVisualStyleBackColor = true;
            this._cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
            // 
            // _saveBtn
            // 
            this._saveBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._saveBtn.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._saveBtn.Location = new System.Drawing.Point(279, 654);
            this._saveBtn.Name = "_saveBtn";
            this._saveBtn.Size = new System.Drawing.Size(75, 31);
            this._saveBtn.TabIndex = 102;
            this._saveBtn.Text = "Сохранить";
            this._saveBtn.UseVisualStyleBackColor = true;
            this._saveBtn.Click += new System.EventHandler(this.saveBtn_Click);
            // 
            // errorProviderRequiredValue
            // 
            this.errorProviderRequiredValue.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.AlwaysBlink;
            this.errorProviderRequiredValue.ContainerControl = this;
            this.errorProviderRequiredValue.Icon = ((System.Drawing.Icon)(resources.GetObject("errorProviderRequiredValue.Icon")));
            // 
            // PackageDefault
            // 
            this.PackageDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.PackageDefault.AutoSize = true;
            this.PackageDefault.Location = new System.Drawing.Point(32, 580);
            this.PackageDefault.Name = "PackageDefault";
            this.PackageDefault.Size = new System.Drawing.Size(112, 13);
            this.PackageDefault.TabIndex = 103;
            this.PackageDefault.Text = "Пачка по умолчанию";
            // 
            // _packageNum
            // 
            this._packageNum.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._packageNum.Location = new System.Drawing.Point(261, 577);
            this._packageNum.Name = "_packageNum";
            this._packageNum.Size = new System.Drawing.Size(175, 20);
            this._packageNum.TabIndex = 104;
            // 
            // checkBoxName
            // 
            this.checkBoxName.AutoSize = true;
            this.checkBoxName.Location = new System.Drawing.Point(12, 6);
            this.checkBoxName.Name = "checkBoxName";
            this.checkBoxName.Size = new System.Drawing.Size(15, 14);
            this.checkBoxName.TabIndex = 105;
            this.checkBoxName.UseVisualStyleBackColor = true;
            this.checkBoxName.CheckStateChanged += new System.EventHandler(this.CheckBoxOnEnabledChanged);
            // 
            // checkBoxMail
            // 
            this.checkBoxMail.AutoSize = true;
            this.checkBoxMail.Location = new System.Drawing.Point(11, 32);
            this.checkBoxMail.Name = "checkBoxMail";
            this.checkBoxMail.Size = new System.Drawing.Size(15, 14);
            this.checkBoxMail.TabIndex = 106;
            this.checkBoxMail.UseVisualStyleBackColor = true;
            this.checkBoxMail.CheckStateChanged += new System.EventHandler(this.CheckBoxOnEnabledChanged);
            // 
            // checkBoxPackageNum
            // 
            this.checkBoxPackageNum.AutoSize = true;
            this.checkBoxPackageNum.Location = new System.Drawing.Point(12, 580);
            this.checkBoxPackageNum.Name = "checkBoxPackageNum";
            this.checkBoxPackageNum.Size = new System.Drawing.Size(15, 14);
            this.checkBoxPackageNum.TabIndex = 106;
            this.checkBoxPackageNum.UseVisualStyleBackColor = true;
            this.checkBoxPackageNum.CheckStateChanged += new System.EventHandler(this.CheckBoxOnEnabledChanged);
            // 
            // checkBoxComment
            // 
            this.checkBoxComment.AutoSize = true;
            this.checkBoxComment.Location = new System.Drawing.Point(12, 601);
            this.checkBoxComment.Name = "checkBoxComment";
            this.checkBoxComment.Size = new System.Drawing.Size(15, 14);
            this.checkBoxComment.TabIndex = 106;
            this.checkBoxComment.UseVisualStyleBackColor = true;
            this.checkBoxComment.CheckStateChanged += new System.EventHandler(this.CheckBoxOnEnabledChanged);
            // 
            // OrganizationGroupEditorPart
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this._packageNum);
            this.Controls.Add(this.PackageDefault);
            this.Controls.Add(this._saveBtn);
            this.Controls.Add(this._cancelBtn);
            this.Controls.Add(this._splitterLbl);
            this.Controls.Add(this._mailAddr);
            this.Controls.Add(this._mailTextBox);
            this.Controls.Add(this.label3);
            this.Controls.Add(this._commentText);
            this.Controls.Add(this.panelFields);
            this.Controls.Add(this.checkBoxComment);
            this.Controls.Add(this.checkBoxPackageNum);
            this.Controls.Add(this.checkBoxMail);
            this.Controls.Add(this.checkBoxName);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this._nameLbl);
            this.MinimumSize = new System.Drawing.Size(450, 688);
            this.Name = "OrganizationGroupEditorPart";
            this.Size = new System.Drawing.Size(457, 688);
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderValidation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.errorProviderRequiredValue)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.TextBox textBoxName;
        private System.Windows.Forms.Label _nameLbl;
        private System.Windows.Forms.CheckBox checkBoxComment;
        private System.Windows.Forms.CheckBox checkBoxPackageNum;
        private System.Windows.Forms.CheckBox checkBoxMail;
        private System.Windows.Forms.CheckBox checkBoxName;
        private System.Windows.Forms.Panel panelFields;
        private System.Windows.Forms.ErrorProvider errorProviderValidation;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox _commentText;
        private System.Windows.Forms.Label _mailAddr;
        private System.Windows.Forms.TextBox _mailTextBox;
        private System.Windows.Forms.Label _splitterLbl;
        private System.Windows.Forms.Button _saveBtn;
        private System.Windows.Forms.Button _cancelBtn;
        private System.Windows.Forms.ErrorProvider errorProviderRequiredValue;
        private System.Windows.Forms.Label PackageDefault;
        private System.Windows.Forms.TextBox _packageNum;
    }
}
