/*
 * An organization selection form that can also start creating an organization. When a search value
 * finds nothing, OnNoObjectFound stores it as a full-length OKPO and hooks the Shown event. If the
 * form then shows no objects, it asks whether to create an organization with that code. Creation
 * is left to the CreateAction handler, which both the Create button and that prompt call.
 */
namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.DictionaryLookup
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;

    using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;

    public class NewOrgEventArgs : EventArgs
    {
        public readonly string NewOkpo;

        public NewOrgEventArgs(string okpo)
        {
            // Handlers receive the code in the full-length form produced by
            // Organization.GetFullLengthOkpo.
            NewOkpo = Organization.GetFullLengthOkpo(okpo);
        }
    }

    public class OrganizationDictionaryForm : SelectFromDictionaryForm<Organization>
    {
        private System.ComponentModel.IContainer components = null;

        private string _okpoValue;

        /// <summary>
        /// Both the Create button and the creation prompt call this directly, so it must be set
        /// before the form is shown.
        /// </summary>
        public EventHandler<NewOrgEventArgs> CreateAction { get; set; }
        public OrganizationDictionaryForm()
        {
            this.InitializeComponent();
            _createNewBtn.Text = "Создать";
            _createNewBtn.Visible = true;
            _createNewBtn.Click += oncreateNewBtnClick;
        }

        private void oncreateNewBtnClick(object sender, System.EventArgs e)
        {
            CreateAction(this, new NewOrgEventArgs(_okpoValue));
        }

        private void organizationDictionaryFormShown(object sender, System.EventArgs e)
        {
            if (DisplayedObjectsCount == 0)
                if (MessageBox.Show("Создать организацию с ОКПО " + _okpoValue + "?", "Организация не найдена", 
                    MessageBoxButtons.YesNo) == DialogResult.Yes)
                {
                    CreateAction(this, new NewOrgEventArgs(_okpoValue));
                    // The form closes only if the handler left a selected value; otherwise it
                    // stays open.
                    if (SelectedValue != null)
                        this.Close();
                }
        }

        protected override void OnNoObjectFound(object value)
        {
            if(value==null)
                return;

            _okpoValue = Organization.GetFullLengthOkpo(value.ToString());
            if (!String.IsNullOrEmpty(_okpoValue))
            {
                // Removing the handler before adding it keeps a single subscription when several
                // searches find nothing.
                Shown -= organizationDictionaryFormShown;
                Shown += organizationDictionaryFormShown;
            }
        }

        /// <summary> 
        ///  Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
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
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "Выберите организацию";
        }
        #endregion

     
    }
}
