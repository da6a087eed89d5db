using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    public abstract partial class MasterDetailGridControlBase<TDocument, TViewModel>
    {
        private IContainer components;
        private BindingSource bindingSource;
        protected DataGridView dataGridView;
        private DataGridViewCheckBoxColumn IsSelectedColumn;
        private ContextMenuStrip contextMenuStrip;
        private DataGridViewCheckBoxColumn dataGridViewCheckBoxColumn1;

        private void InitializeComponent()
        {
            this.components = new Container();
            this.bindingSource = new BindingSource(this.components);
            this.dataGridView = new DataGridView();
            this.IsSelectedColumn = new DataGridViewCheckBoxColumn();
            this.contextMenuStrip = new ContextMenuStrip(this.components);
            this.dataGridViewCheckBoxColumn1 = new DataGridViewCheckBoxColumn();
            ((ISupportInitialize)(this.bindingSource)).BeginInit();
            ((ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AutoGenerateColumns = false;
            this.dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView.Columns.AddRange(new DataGridViewColumn[] {
            this.IsSelectedColumn});
            this.dataGridView.ContextMenuStrip = this.contextMenuStrip;
            this.dataGridView.DataSource = this.bindingSource;
            this.dataGridView.Dock = DockStyle.Fill;
            this.dataGridView.Location = new Point(0, 0);
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView.Size = new Size(567, 293);
            this.dataGridView.TabIndex = 1;
            this.dataGridView.CellValueChanged += new DataGridViewCellEventHandler(this.OnDataGridViewCellValueChanged);
            this.dataGridView.ColumnHeaderMouseClick += new DataGridViewCellMouseEventHandler(this.dataGridView_ColumnHeaderMouseClick);
            this.dataGridView.CurrentCellDirtyStateChanged += new System.EventHandler(this.onDataGridViewCurrentCellDirtyStateChanged);
            this.dataGridView.CellContentClick += new DataGridViewCellEventHandler(this.onDataGridViewCellContentClick);
            this.dataGridView.RowPostPaint += new DataGridViewRowPostPaintEventHandler(this.DataGridViewRowPostPaint);
            this.dataGridView.SelectionChanged += new System.EventHandler(this.OnDataGridViewSelectionChanged);
            this.dataGridView.KeyUp += new KeyEventHandler(this.DataGridView_KeyUp);
            this.dataGridView.MouseDown += new MouseEventHandler(this.dataGridView_MouseDown);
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
            this.contextMenuStrip.Size = new Size(61, 4);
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
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView);
            this.Name = "MasterDetailGridControlBase";
            this.Size = new Size(567, 293);
            ((ISupportInitialize)(this.bindingSource)).EndInit();
            ((ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
