/*
 * Column widths for one report template, kept as two lists of ColumnSetting entries, one for title
 * columns and one for section columns, each entry found by a string id. The Add methods update the
 * width of an existing entry or append a new one. The Get methods return the matching entry or
 * null. Ids are the column label, with the section code as a prefix for section columns, and a
 * fixed id when the label is empty.
 */
namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Controls.ReportEditor.Models.DataGridSettings
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    using Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Business;
    using Draveno.Cyrovel.Velbevo.Reports;

    using FarPoint.Win.Spread;
    #endregion

    [Serializable]
    public class TemplateSettings
    {
        #region public fields
        [XmlAttribute]
        public readonly string Code;

        [XmlArray("TitleSettings")]
        [XmlArrayItem(typeof(ColumnSetting), ElementName = "TitleSetting")]
        public readonly List<ColumnSetting> TitleSettings = new List<ColumnSetting>();

        [XmlArray("SectionsSettings")]
        [XmlArrayItem(typeof(ColumnSetting), ElementName = "SectionsSetting")]
        public readonly List<ColumnSetting> SectionsSettings = new List<ColumnSetting>();
        #endregion

        #region Constructors

        /// <summary>
        /// XmlSerializer needs this parameterless constructor when GridSettings reads the settings
        /// back.
        /// </summary>
        public TemplateSettings()
        {
        }

        public TemplateSettings(Template template)
        {
            Code = template.Code.ToString();
        }
        #endregion

        #region Public methods

        public void AddTitleSetting(Column titleColumn)
        {
            var settingId = GetTitleId(titleColumn);

            // The width is overwritten in place, so saving the same column again keeps one entry
            // holding the latest width.
            if (TitleSettings.Any(e => e.Id == settingId))
            {
                TitleSettings.First(e => e.Id == settingId).Width = titleColumn.Width;
                return;
            }

            TitleSettings.Add(
                new ColumnSetting
                    {
                        Id = settingId,
                        Width = titleColumn.Width
                    });
        }

        public void AddSectionSetting(Column titleColumn, WsrSection section)
        {
            // E.g. section code 3 and label "Qty" give the id "3_Qty".
            var settingId = GetSectionId(titleColumn, section);

            if (SectionsSettings.Any(e => e.Id == settingId))
            {
                SectionsSettings.First(e => e.Id == settingId).Width = titleColumn.Width;
                return;
            }

            SectionsSettings.Add(
                new ColumnSetting
                    {
                        Id = settingId,
                        Width = titleColumn.Width
                    });
        }

        public ColumnSetting GetTitleSetting(Column titleColumn)
        {
            return
                TitleSettings.FirstOrDefault(e => e.Id == GetTitleId(titleColumn));
        }

        public ColumnSetting GetSectionSetting(Column titleColumn, WsrSection section)
        {
            return
                SectionsSettings.FirstOrDefault(e => e.Id == GetSectionId(titleColumn, section));
        }

        #endregion

        #region Private methods

        /// <summary>
        /// All unlabeled title columns share one fixed id and therefore one width setting.
        /// </summary>
        private string GetTitleId(Column titleColumn)
        {
            // ReSharper disable StringLiteralTypo
            if (string.IsNullOrEmpty(titleColumn.Label))
            {
                return "Заголовок";
            }
            // ReSharper restore StringLiteralTypo

            return titleColumn.Label;
        }

        /// <summary>
        /// Unlabeled section columns get the same fixed id as unlabeled title columns, without the
        /// section code, so every section shares that setting.
        /// </summary>
        private string GetSectionId(Column sectionColumn, WsrSection section)
        {
            // ReSharper disable StringLiteralTypo
            if (string.IsNullOrEmpty(sectionColumn.Label))
            {
                return "Заголовок";
            }

            return section.Code + "_" + sectionColumn.Label;
            // ReSharper restore StringLiteralTypo
        }
        #endregion
    }
}
