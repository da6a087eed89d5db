/*
 * A designer-built user control holding a label at the left and a 20x20 "+" button anchored to the
 * right edge, so the button stays at the right when the control is resized. Both controls are
 * exposed as properties so callers can reach them.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor
{
    public class AddNewRowControl : UserControl
    {
        private IContainer components;
        private Label label1;
        private FarPoint.Win.FpButton button1;

        public FarPoint.Win.FpButton AddButton { get { return button1;} set { button1 = value; } }
        public Label Label { get { return label1; } }

        public AddNewRowControl()
        {
            InitializeComponent();
        }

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
            this.label1 = new System.Windows.Forms.Label();
            this.button1 = new FarPoint.Win.FpButton();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "label1";
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Location = new System.Drawing.Point(137, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(20, 20);
            this.button1.TabIndex = 1;
            this.button1.Text = "+";
            this.button1.UseVisualStyleBackColor = true;
            // 
            // AddNewRowControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label1);
            this.Name = "AddNewRowControl";
            this.Size = new System.Drawing.Size(160, 31);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
