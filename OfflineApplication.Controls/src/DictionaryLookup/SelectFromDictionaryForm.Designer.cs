namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.DictionaryLookup
{
    public partial class SelectFromDictionaryForm<TObject>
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
            this._valueSpread = new FarPoint.Win.Spread.FpSpread();
            this._btnCancel = new System.Windows.Forms.Button();
            this._okButton = new System.Windows.Forms.Button();
            this._prevPage = new System.Windows.Forms.Button();
            this._nextPage = new System.Windows.Forms.Button();
            this._createNewBtn = new System.Windows.Forms.Button();
            this._filterLabel = new System.Windows.Forms.Label();
            this._filter = new System.Windows.Forms.TextBox();
            this.panel = new System.Windows.Forms.Panel();
            this.noDataLbl = new System.Windows.Forms.Label();
            this._labelCountValue = new System.Windows.Forms.Label();
            this._labelCount = new System.Windows.Forms.Label();
            this.noFilterElementsLbl = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._valueSpread)).BeginInit();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // _valueSpread
            // 
            this._valueSpread.AccessibleDescription = "";
            this._valueSpread.ColumnSplitBoxAlignment = FarPoint.Win.Spread.SplitBoxAlignment.Trailing;
            this._valueSpread.ColumnSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this._valueSpread.Dock = System.Windows.Forms.DockStyle.Fill;
            this._valueSpread.HorizontalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            this._valueSpread.Location = new System.Drawing.Point(0, 40);
            this._valueSpread.Margin = new System.Windows.Forms.Padding(100, 0, 0, 100);
            this._valueSpread.Name = "_valueSpread";
            this._valueSpread.Padding = new System.Windows.Forms.Padding(100, 3, 3, 100);
            this._valueSpread.RowSplitBoxPolicy = FarPoint.Win.Spread.SplitBoxPolicy.Never;
            this._valueSpread.Size = new System.Drawing.Size(572, 288);
            this._valueSpread.TabIndex = 0;
            this._valueSpread.TabStripInsertTab = false;
            this._valueSpread.VerticalScrollBarPolicy = FarPoint.Win.Spread.ScrollBarPolicy.AsNeeded;
            this._valueSpread.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.valueSpreadPreviewKeyDown);
            this._valueSpread.CellDoubleClick += new FarPoint.Win.Spread.CellClickEventHandler(this.valueSpread_CellDoubleClick);
            this._valueSpread.ControlAdded += new System.Windows.Forms.ControlEventHandler(this.valueSpread_ControlAdded);
            // 
            // _btnCancel
            // 
            this._btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(485, 340);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(75, 25);
            this._btnCancel.TabIndex = 1;
            this._btnCancel.Text = "Отмена";
            this._btnCancel.UseVisualStyleBackColor = true;
            this._btnCancel.Click += new System.EventHandler(this._btnCancel_Click);
            // 
            // _okButton
            // 
            this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._okButton.Location = new System.Drawing.Point(404, 340);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 25);
            this._okButton.TabIndex = 1;
            this._okButton.Text = "OK";
            this._okButton.UseVisualStyleBackColor = true;
            this._okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // _prevPage
            // 
            this._prevPage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._prevPage.Location = new System.Drawing.Point(12, 340);
            this._prevPage.Name = "_prevPage";
            this._prevPage.Size = new System.Drawing.Size(103, 25);
            this._prevPage.TabIndex = 2;
            this._prevPage.Text = "Предыдущие {0}";
            this._prevPage.UseVisualStyleBackColor = true;
            this._prevPage.Click += new System.EventHandler(this.PrevPageClick);
            // 
            // _nextPage
            // 
            this._nextPage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._nextPage.Location = new System.Drawing.Point(121, 340);
            this._nextPage.Name = "_nextPage";
            this._nextPage.Size = new System.Drawing.Size(103, 25);
            this._nextPage.TabIndex = 3;
            this._nextPage.Text = "Следующие {0}";
            this._nextPage.UseVisualStyleBackColor = true;
            this._nextPage.Click += new System.EventHandler(this.NextPageClick);
            // 
            // _createNewBtn
            // 
            this._createNewBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._createNewBtn.Location = new System.Drawing.Point(494, 9);
            this._createNewBtn.Name = "_createNewBtn";
            this._createNewBtn.Size = new System.Drawing.Size(75, 20);
            this._createNewBtn.TabIndex = 3;
            this._createNewBtn.UseVisualStyleBackColor = true;
            this._createNewBtn.Visible = false;
            // 
            // _filterLabel
            // 
            this._filterLabel.AutoSize = true;
            this._filterLabel.Font = new System.Drawing.Font("Times New Roman", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this._filterLabel.Location = new System.Drawing.Point(9, 14);
            this._filterLabel.Name = "_filterLabel";
            this._filterLabel.Size = new System.Drawing.Size(46, 15);
            this._filterLabel.TabIndex = 0;
            this._filterLabel.Text = "Фильтр";
            // 
            // _filter
            // 
            this._filter.Location = new System.Drawing.Point(64, 12);
            this._filter.Name = "_filter";
            this._filter.Size = new System.Drawing.Size(160, 20);
            this._filter.TabIndex = 2;
            this._filter.TextChanged += new System.EventHandler(this.filterTextChanged);
            this._filter.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.filterPreviewKeyDown);
            // 
            // panel
            // 
            this.panel.Controls.Add(this.noFilterElementsLbl);
            this.panel.Controls.Add(this.noDataLbl);
            this.panel.Controls.Add(this._labelCountValue);
            this.panel.Controls.Add(this._labelCount);
            this.panel.Controls.Add(this._filter);
            this.panel.Controls.Add(this._filterLabel);
            this.panel.Controls.Add(this._createNewBtn);
            this.panel.Controls.Add(this._nextPage);
            this.panel.Controls.Add(this._prevPage);
            this.panel.Controls.Add(this._okButton);
            this.panel.Controls.Add(this._btnCancel);
            this.panel.Controls.Add(this._valueSpread);
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.Location = new System.Drawing.Point(0, 0);
            this.panel.Name = "panel";
            this.panel.Padding = new System.Windows.Forms.Padding(0, 40, 0, 45);
            this.panel.Size = new System.Drawing.Size(572, 373);
            this.panel.TabIndex = 4;
            // 
            // noDataLbl
            // 
            this.noDataLbl.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.noDataLbl.AutoSize = true;
            this.noDataLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.noDataLbl.ForeColor = System.Drawing.Color.Red;
            this.noDataLbl.Location = new System.Drawing.Point(271, 184);
            this.noDataLbl.Name = "noDataLbl";
            this.noDataLbl.Size = new System.Drawing.Size(93, 16);
            this.noDataLbl.TabIndex = 8;
            this.noDataLbl.Text = "Нет данных";
            this.noDataLbl.Visible = false;
            // 
            // _labelCountValue
            // 
            this._labelCountValue.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._labelCountValue.AutoSize = true;
            this._labelCountValue.Location = new System.Drawing.Point(271, 346);
            this._labelCountValue.Name = "_labelCountValue";
            this._labelCountValue.Size = new System.Drawing.Size(0, 13);
            this._labelCountValue.TabIndex = 7;
            // 
            // _labelCount
            // 
            this._labelCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._labelCount.AutoSize = true;
            this._labelCount.Location = new System.Drawing.Point(230, 346);
            this._labelCount.Name = "_labelCount";
            this._labelCount.Size = new System.Drawing.Size(43, 13);
            this._labelCount.TabIndex = 6;
            this._labelCount.Text = "Всего: ";
            // 
            // noFilterElementsLbl
            // 
            this.noFilterElementsLbl.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.noFilterElementsLbl.AutoSize = true;
            this.noFilterElementsLbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold);
            this.noFilterElementsLbl.ForeColor = System.Drawing.Color.Red;
            this.noFilterElementsLbl.Location = new System.Drawing.Point(61, 184);
            this.noFilterElementsLbl.Name = "noFilterElementsLbl";
            this.noFilterElementsLbl.Size = new System.Drawing.Size(452, 16);
            this.noFilterElementsLbl.TabIndex = 9;
            this.noFilterElementsLbl.Text = "Элементы, удовлетворяющие условиям поиска, не найдены";
            // 
            // SelectFromDictionaryForm
            // 
            this.AcceptButton = this._okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(572, 373);
            this.Controls.Add(this.panel);
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(500, 150);
            this.Name = "SelectFromDictionaryForm";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.SelectFromDictionaryForm_Load);
            this.Shown += new System.EventHandler(this.selectFromDictionaryFormShown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.selectFromDictionaryFormFormClosing);
            this.ResizeEnd += new System.EventHandler(this.SelectFromDictionaryForm_ResizeEnd);
            ((System.ComponentModel.ISupportInitialize)(this._valueSpread)).EndInit();
            this.panel.ResumeLayout(false);
            this.panel.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private FarPoint.Win.Spread.FpSpread _valueSpread;
        private System.Windows.Forms.Button _btnCancel;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Button _prevPage;
        private System.Windows.Forms.Button _nextPage;
        protected System.Windows.Forms.Button _createNewBtn;
        private System.Windows.Forms.Label _filterLabel;
        private System.Windows.Forms.TextBox _filter;
        private System.Windows.Forms.Panel panel;
        private System.Windows.Forms.Label _labelCountValue;
        private System.Windows.Forms.Label _labelCount;
        private System.Windows.Forms.Label noDataLbl;
        private System.Windows.Forms.Label noFilterElementsLbl;
    }
}
