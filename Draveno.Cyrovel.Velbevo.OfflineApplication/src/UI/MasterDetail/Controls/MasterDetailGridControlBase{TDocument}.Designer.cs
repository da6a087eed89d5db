namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
	partial class MasterDetailGridControlBase<TDocument>
	{
		/// <summary>
		/// Контейнер компонентов
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Освобождение ресурсов
		/// </summary>
		/// <param name="disposing">true, если управляемые ресурсы должны быть освобождены</param>
		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.bindingSource = new System.Windows.Forms.BindingSource( this.components );
			this.dataGridView = new System.Windows.Forms.DataGridView();
			this.IsSelectedColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip( this.components );
			this.dataGridViewCheckBoxColumn1 = new System.Windows.Forms.DataGridViewCheckBoxColumn();
			( (System.ComponentModel.ISupportInitialize)( this.bindingSource ) ).BeginInit();
			( (System.ComponentModel.ISupportInitialize)( this.dataGridView ) ).BeginInit();
			this.SuspendLayout();
			// 
			// dataGridView
			// 
			this.dataGridView.AllowUserToAddRows = false;
			this.dataGridView.AllowUserToDeleteRows = false;
			this.dataGridView.AutoGenerateColumns = false;
			this.dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
			this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dataGridView.Columns.AddRange( new System.Windows.Forms.DataGridViewColumn[] {
			this.IsSelectedColumn} );
			this.dataGridView.ContextMenuStrip = this.contextMenuStrip;
			this.dataGridView.DataSource = this.bindingSource;
			this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.dataGridView.Location = new System.Drawing.Point( 0, 0 );
			this.dataGridView.MultiSelect = false;
			this.dataGridView.Name = "dataGridView";
			this.dataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.dataGridView.Size = new System.Drawing.Size( 567, 293 );
			this.dataGridView.TabIndex = 1;
			this.dataGridView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler( this.onDataGridViewCellValueChanged );
			this.dataGridView.MouseDown += new System.Windows.Forms.MouseEventHandler( this.dataGridView_MouseDown );
			this.dataGridView.ColumnHeaderMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler( this.dataGridView_ColumnHeaderMouseDoubleClick );
			this.dataGridView.ColumnHeaderMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler( this.dataGridView_ColumnHeaderMouseClick );
			this.dataGridView.CurrentCellDirtyStateChanged += new System.EventHandler( this.onDataGridViewCurrentCellDirtyStateChanged );
			this.dataGridView.SelectionChanged += new System.EventHandler( this.onDataGridViewSelectionChanged );
			// 
			// IsSelectedColumn
			// 
			this.IsSelectedColumn.DataPropertyName = "IsSelected";
			this.IsSelectedColumn.FillWeight = 12F;
			this.IsSelectedColumn.HeaderText = "";
			this.IsSelectedColumn.MinimumWidth = 20;
			this.IsSelectedColumn.Name = "IsSelectedColumn";
			// 
			// contextMenuStrip
			// 
			this.contextMenuStrip.Name = "contextMenuStrip";
			this.contextMenuStrip.Size = new System.Drawing.Size( 61, 4 );
			// 
			// dataGridViewCheckBoxColumn1
			// 
			this.dataGridViewCheckBoxColumn1.DataPropertyName = "IsSelected";
			this.dataGridViewCheckBoxColumn1.FillWeight = 12F;
			this.dataGridViewCheckBoxColumn1.HeaderText = "";
			this.dataGridViewCheckBoxColumn1.MinimumWidth = 20;
			this.dataGridViewCheckBoxColumn1.Name = "dataGridViewCheckBoxColumn1";
			this.dataGridViewCheckBoxColumn1.Width = 524;
			// 
			// MasterDetailGridControlBase
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F, 13F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add( this.dataGridView );
			this.Name = "MasterDetailGridControlBase";
			this.Size = new System.Drawing.Size( 567, 293 );
			( (System.ComponentModel.ISupportInitialize)( this.bindingSource ) ).EndInit();
			( (System.ComponentModel.ISupportInitialize)( this.dataGridView ) ).EndInit();
			this.ResumeLayout( false );

		}

		#endregion

		private System.Windows.Forms.BindingSource bindingSource;
		protected System.Windows.Forms.DataGridView dataGridView;
		private System.Windows.Forms.DataGridViewCheckBoxColumn IsSelectedColumn;
		private System.Windows.Forms.ContextMenuStrip contextMenuStrip;
		private System.Windows.Forms.DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;
	}
}
