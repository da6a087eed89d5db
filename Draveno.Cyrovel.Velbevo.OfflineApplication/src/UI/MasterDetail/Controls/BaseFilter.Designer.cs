#pragma warning disable 1591

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    partial class BaseFilter
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose( bool disposing )
        {
            if ( disposing && (components != null) )
            {
                components.Dispose();
            }

            base.Dispose( disposing );
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._contentPanel = new System.Windows.Forms.Panel();
            this._maxRowsCount = new System.Windows.Forms.NumericUpDown();
            this.clearFilterBtn = new System.Windows.Forms.Button();
            this.refreshBtn = new System.Windows.Forms.Button();
            this._maxRowsLabel = new System.Windows.Forms.Label();
            this.goToFirstPageBtn = new System.Windows.Forms.Button();
            this.goToPreviousPageBtn = new System.Windows.Forms.Button();
            this.goToNextPageBtn = new System.Windows.Forms.Button();
            this.goToLastPageBtn = new System.Windows.Forms.Button();
            this.currentPageLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this._maxRowsCount)).BeginInit();
            this.SuspendLayout();
            // 
            // _contentPanel
            // 
            this._contentPanel.Location = new System.Drawing.Point(3, 31);
            this._contentPanel.Margin = new System.Windows.Forms.Padding(3, 3, 3, 50);
            this._contentPanel.Name = "_contentPanel";
            this._contentPanel.Size = new System.Drawing.Size(800, 53);
            this._contentPanel.TabIndex = 1;
            // 
            // _maxRowsCount
            // 
            this._maxRowsCount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._maxRowsCount.Increment = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this._maxRowsCount.Location = new System.Drawing.Point(546, 3);
            this._maxRowsCount.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this._maxRowsCount.Minimum = new decimal(new int[] {
            10,
            0,
            0,
            0});
            this._maxRowsCount.Name = "_maxRowsCount";
            this._maxRowsCount.Size = new System.Drawing.Size(65, 20);
            this._maxRowsCount.TabIndex = 0;
            this._maxRowsCount.Value = new decimal(new int[] {
            200,
            0,
            0,
            0});
            // 
            // clearFilterBtn
            // 
            this.clearFilterBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.clearFilterBtn.Location = new System.Drawing.Point(698, 0);
            this.clearFilterBtn.Name = "clearFilterBtn";
            this.clearFilterBtn.Size = new System.Drawing.Size(108, 25);
            this.clearFilterBtn.TabIndex = 0;
            this.clearFilterBtn.Text = "Очистить фильтр";
            this.clearFilterBtn.UseVisualStyleBackColor = true;
            // 
            // refreshBtn
            // 
            this.refreshBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.refreshBtn.Location = new System.Drawing.Point(617, 1);
            this.refreshBtn.Name = "refreshBtn";
            this.refreshBtn.Size = new System.Drawing.Size(75, 25);
            this.refreshBtn.TabIndex = 1;
            this.refreshBtn.Text = "Обновить";
            this.refreshBtn.UseVisualStyleBackColor = true;
            // 
            // _maxRowsLabel
            // 
            this._maxRowsLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._maxRowsLabel.AutoSize = true;
            this._maxRowsLabel.Location = new System.Drawing.Point(331, 6);
            this._maxRowsLabel.Name = "_maxRowsLabel";
            this._maxRowsLabel.Size = new System.Drawing.Size(213, 13);
            this._maxRowsLabel.TabIndex = 2;
            this._maxRowsLabel.Text = "Максимальное число строк на странице";
            // 
            // goToFirstPageBtn
            // 
            this.goToFirstPageBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.goToFirstPageBtn.Location = new System.Drawing.Point(21, 0);
            this.goToFirstPageBtn.Name = "goToFirstPageBtn";
            this.goToFirstPageBtn.Size = new System.Drawing.Size(30, 25);
            this.goToFirstPageBtn.TabIndex = 3;
            this.goToFirstPageBtn.Text = "<<";
            this.goToFirstPageBtn.UseVisualStyleBackColor = true;
            // 
            // goToPreviousPageBtn
            // 
            this.goToPreviousPageBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.goToPreviousPageBtn.Location = new System.Drawing.Point(57, 0);
            this.goToPreviousPageBtn.Name = "goToPreviousPageBtn";
            this.goToPreviousPageBtn.Size = new System.Drawing.Size(25, 25);
            this.goToPreviousPageBtn.TabIndex = 4;
            this.goToPreviousPageBtn.Text = "<";
            this.goToPreviousPageBtn.UseVisualStyleBackColor = true;
            // 
            // goToNextPageBtn
            // 
            this.goToNextPageBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.goToNextPageBtn.Location = new System.Drawing.Point(264, 0);
            this.goToNextPageBtn.Name = "goToNextPageBtn";
            this.goToNextPageBtn.Size = new System.Drawing.Size(25, 25);
            this.goToNextPageBtn.TabIndex = 5;
            this.goToNextPageBtn.Text = ">";
            this.goToNextPageBtn.UseVisualStyleBackColor = true;
            // 
            // goToLastPageBtn
            // 
            this.goToLastPageBtn.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.goToLastPageBtn.Location = new System.Drawing.Point(295, 0);
            this.goToLastPageBtn.Name = "goToLastPageBtn";
            this.goToLastPageBtn.Size = new System.Drawing.Size(30, 25);
            this.goToLastPageBtn.TabIndex = 6;
            this.goToLastPageBtn.Text = ">>";
            this.goToLastPageBtn.UseVisualStyleBackColor = true;
            // 
            // currentPageLabel
            // 
            this.currentPageLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.currentPageLabel.AutoSize = true;
            this.currentPageLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            this.currentPageLabel.Location = new System.Drawing.Point(88, 5);
            this.currentPageLabel.Name = "currentPageLabel";
            this.currentPageLabel.Size = new System.Drawing.Size(111, 16);
            this.currentPageLabel.TabIndex = 7;
            this.currentPageLabel.Text = "Страница 0 из 0";
            // 
            // BaseFilter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.currentPageLabel);
            this.Controls.Add(this.goToLastPageBtn);
            this.Controls.Add(this.goToNextPageBtn);
            this.Controls.Add(this.goToPreviousPageBtn);
            this.Controls.Add(this.goToFirstPageBtn);
            this.Controls.Add(this._maxRowsLabel);
            this.Controls.Add(this._maxRowsCount);
            this.Controls.Add(this.refreshBtn);
            this.Controls.Add(this.clearFilterBtn);
            this.Controls.Add(this._contentPanel);
            this.Name = "BaseFilter";
            this.Padding = new System.Windows.Forms.Padding(0, 0, 0, 25);
            this.Size = new System.Drawing.Size(806, 88);
            ((System.ComponentModel.ISupportInitialize)(this._maxRowsCount)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        protected System.Windows.Forms.Panel _contentPanel;
        protected System.Windows.Forms.Button clearFilterBtn;
        protected System.Windows.Forms.Button refreshBtn;
        protected System.Windows.Forms.NumericUpDown _maxRowsCount;
        protected System.Windows.Forms.Label _maxRowsLabel;
        protected System.Windows.Forms.Button goToFirstPageBtn;
        protected System.Windows.Forms.Button goToPreviousPageBtn;
        protected System.Windows.Forms.Button goToNextPageBtn;
        protected System.Windows.Forms.Button goToLastPageBtn;
        protected System.Windows.Forms.Label currentPageLabel;
    }
}

#pragma warning restore 1591
