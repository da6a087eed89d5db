namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Windows 
{
    partial class ActionProgressFormWithOpenFolders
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
            this.buttonOpenFolder = new System.Windows.Forms.Button();
            this.buttonOpenSuperSecretFolder = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // buttonOpenFolder
            // 
            this.buttonOpenFolder.Location = new System.Drawing.Point(15, 338);
            this.buttonOpenFolder.Name = "buttonOpenFolder";
            this.buttonOpenFolder.Size = new System.Drawing.Size(201, 23);
            this.buttonOpenFolder.TabIndex = 6;
            this.buttonOpenFolder.Text = "Открыть папку с файлом (файлами)";
            this.buttonOpenFolder.UseVisualStyleBackColor = true;
            this.buttonOpenFolder.Visible = false;
            this.buttonOpenFolder.Click += new System.EventHandler(this.buttonOpenFolder_Click);
            // 
            // buttonOpenSuperSecretFolder
            // 
            this.buttonOpenSuperSecretFolder.Location = new System.Drawing.Point(222, 338);
            this.buttonOpenSuperSecretFolder.Name = "buttonOpenSuperSecretFolder";
            this.buttonOpenSuperSecretFolder.Size = new System.Drawing.Size(201, 23);
            this.buttonOpenSuperSecretFolder.TabIndex = 7;
            this.buttonOpenSuperSecretFolder.Text = "Открыть вторую папку с файлом";
            this.buttonOpenSuperSecretFolder.UseVisualStyleBackColor = true;
            this.buttonOpenSuperSecretFolder.Visible = false;
            this.buttonOpenSuperSecretFolder.Click += new System.EventHandler(this.buttonOpenSuperSecretFolder_Click);
            // 
            // ActionProgressFormWithOpenFolders
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CaptionText = "ActionProgressFormWithOpenFolders";
            this.ClientSize = new System.Drawing.Size(692, 373);
            this.Controls.Add(this.buttonOpenFolder);
            this.Controls.Add(this.buttonOpenSuperSecretFolder);
            this.Name = "ActionProgressFormWithOpenFolders";
            this.Text = "ActionProgressFormWithOpenFolders";
            this.Controls.SetChildIndex(this.buttonOpenFolder, 0);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonOpenFolder;
        private System.Windows.Forms.Button buttonOpenSuperSecretFolder;
    }
}
