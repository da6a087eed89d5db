using System;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.Exchange
{
    /// <summary>
    /// Модель данных контрола
    /// </summary>
    public class WsrtControlData
    {
        protected WsrtControlData(){}
        /// <summary>
        /// An empty name is rejected. Id is accepted as given and is used as the key in
        /// WsrtTemplateData.Controls.
        /// </summary>
        public WsrtControlData(int id, string name)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            this.Id = id;
            this.Name = name;
        }
        /// <summary>
        /// Copies every rule field from the template control with no validation.
        /// </summary>
        public WsrtControlData(WsrtControl control)
        {
            this.Id = control.Id;
            this.Name = control.Name;
            this.ConditionClause = control.ConditionClause;
            this.RuleClause = control.RuleClause;
            this.PeriodClause = control.PeriodClause;
            this.Precision = control.Precision;
            this.Fault = control.Fault;
            this.IsMandatory = control.IsMandatory;
        }

        /// <summary>
        /// ID
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Имя
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Условия применимости
        /// </summary>
        public string ConditionClause { get; set; }
        /// <summary>
        /// Запись правила контроля
        /// </summary>
        public string RuleClause { get; set; }
        /// <summary>
        ///  Условие контроля периода
        /// </summary>
        public string PeriodClause { get; set; }
        /// <summary>
        /// Точность округления
        /// </summary>
        public string Precision { get; set; }
        /// <summary>
        /// Описание ошибки
        /// </summary>
        public string Fault { get; set; }
        /// <summary>
        /// Признак обязательности выполнения
        /// </summary>
        public bool IsMandatory { get; set; }
    }
}
