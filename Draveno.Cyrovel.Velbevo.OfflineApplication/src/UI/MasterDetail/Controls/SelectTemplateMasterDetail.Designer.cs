using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Model;
using Draveno.Cyrovel.Velbevo.OfflineApplication.Model.ViewModel;
using Draveno.Cyrovel.Velbevo.OfflineApplication.UI.Helpers;
using Draveno.Cyrovel.Velbevo.Reports.Formatters;
using NHibernate.Criterion;
using NHibernate.Transform;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.UI.MasterDetail.Controls
{
    public class SelectTemplateMasterDetail : MasterDetailGridControlBase<Template, TemplateViewModel>
    {
        private readonly bool _showCheckBox;

        public SelectTemplateMasterDetail(bool showCheckBox = true)
        {
            InitializeComponent();
            _showCheckBox = showCheckBox;
            Filter = new TemplateFilter();
            setupDataGridView();

            dataGridView.Columns["Version"].DefaultCellStyle.Format = "dd-MM-yyyy";
            SelectedRowChanged += new EventHandler<MasterDetailSelectionChangedEventArgs>(OnTempleteMasterDetailSelectedRowChanged);
        }

        
        private void OnTempleteMasterDetailSelectedRowChanged(object sender, MasterDetailSelectionChangedEventArgs e)
        {
            DocumentObjectBase doc = Program.MainWindow.MasterDetail.CurrentView.SelectedDocument;

            if(doc is Template)
            {
                try
                {
                    var str = (doc as Template).WsrBody;
                }
                catch(Exception err)
                {
                    string errMsg = err.Message;
                    int i = err.Message.IndexOf("\r\n");
                    if (i != -1)
                    {
                        errMsg = err.Message.Remove(i);
                    }

                    UserNotifications.ShowErrorMessage(
                        string.Format("В шаблоне \"{0}\"- ({1}) содержится следующая ошибка:\r\n{2}\n\nРекомендуется удалить этот шаблон.", (doc as Template).Name, (doc as Template).Okud, errMsg), "Непредвиденная ошибка", err);
                }
            }
        }

        public SelectTemplateMasterDetail(DataGridViewCellEventHandler onDoubleClick,bool showCheckBox = true)
            : this(showCheckBox)
        {
            dataGridView.CellDoubleClick += onDoubleClick;
        }

        protected override DataColumn[] getDataColumns()
        {
            return new DataColumn[]
            {
                new DataColumn("Name", typeof(string)) {Caption = "Наименование"},
                new DataColumn("Okud", typeof(string)) { Caption = "ОКУД"},
                new DataColumn("PeriodType", typeof(string)) { Caption = "Периодичность"},
                new DataColumn("Shifr", typeof(string)) { Caption = "Шифр"},
                new DataColumn("Code", typeof(long)) { Caption = "Код"},
                new DataColumn("CreationDateTime", typeof(DateTime)) { Caption = "Дата загрузки"},
                new DataColumn("Version", typeof(DateTime)) { Caption = "Версия"},
                new DataColumn("IsArchive", typeof(string)) { Caption = "Статус"},
            };
        }

        protected override bool gridRequiresCheckBoxSelect()
        {
            return _showCheckBox;
        }

        protected override object[] getDocumentColumnValues(TemplateViewModel document)
        {
            return new object[]
            {
                document.Name,
                document.Okud,
                PeriodFormatter.GetPeriodTypeCaptionFemale(document.PeriodType.GetValueOrDefault()),
                document.Shifr,
                document.Code,
                document.CreationDateTime,
                document.VersionDt,
                document.IsArchive ? "Архивный" : "Актуальный" 
            };
        }

        protected override NHibernate.ICriteria getResultListCriteria(NHibernate.ICriteria root)
        {
            return root.SetProjection(new IProjection[]
            {
                Projections.ProjectionList()
                .Add(Projections.Property("Id"), "Id")
                .Add(Projections.Property("Name"), "Name")
                .Add(Projections.Property("Okud"), "Okud")
                .Add(Projections.Property("PeriodType"), "PeriodType")
                .Add(Projections.Property("Shifr"), "Shifr")
                .Add(Projections.Property("VersionDt"), "VersionDt")
                .Add(Projections.Property("Code"), "Code")
                .Add(Projections.Property("CreationDateTime"), "CreationDateTime")
                .Add(Projections.Property("IsArchive"), "IsArchive"),
            }).SetResultTransformer(Transformers.AliasToBean<TemplateViewModel>());
        }

        protected override NHibernate.ICriteria getSortListCriteria(NHibernate.ICriteria root, KeyValuePair<string, bool> order)
        {
            if (order.Key.ToLowerInvariant().Contains("Version".ToLowerInvariant()))
            {
                root = root.AddOrder(order.Value ? NHibernate.Criterion.Order.Asc("VersionDt") : NHibernate.Criterion.Order.Desc("VersionDt"));
            }           
            else
            {
                base.getSortListCriteria(root, order);
            }
            return root;
        }

        protected override Dictionary<string, bool> GetSortExpression()
        {
            return new Dictionary<string, bool>()
            {
                { "Name", false },
            };
        }

        /// <summary>
        /// Очистить ресурсы, используемые элементом управления.
        /// </summary>
        /// <param name="disposing">Истинно, если управляемый ресурс должен быть удален; иначе ложно.</param>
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
        /// Обязательная переменная конструктора.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary> 
        /// Требуемый метод для поддержки конструктора — не изменяйте 
        /// содержимое этого метода с помощью редактора кода.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
        #endregion
    }
}
