using System;
using System.Collections.Generic;
using System.Text;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.FormatValidation
{
	/// <summary>
	/// Результат проверки формата шаблона документа
	/// </summary>
    [Serializable]
    public class WsrtTemplateFormatValidationResult
    {
        public WsrtTemplateFormatValidationResult(string name, string code, string periodicity, string version = null)
        {
            // The name, code and periodicity must be non-empty; the version may be null.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            if (string.IsNullOrEmpty(code))
                throw new ArgumentNullException("code");
            if (string.IsNullOrEmpty(periodicity))
                throw new ArgumentNullException("periodicity");

            Name = name;
            Code = code;
            Periodicity = periodicity;
            Version = version;
            Messages = new List<WsrtTemplateValidationMessage>();
            // Starts with an empty control result so that IsValid and Count work before a real
            // result is assigned.
            Controls = new ControlsFormatValidationResult(0, 0, 0);
        }

		/// <summary>
		/// Наименование шаблона
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Код шаблона
		/// </summary>
		public string Code { get; set; }

		/// <summary>
		/// Версия шаблона
		/// </summary>
		public string Version { get; set; }

		/// <summary>
		/// Периодичность: "КВАРТАЛЬНЫЙ", "ГОДОВОЙ" и т.д.
		/// </summary>
		public string Periodicity { get; set; }

		/// <summary>
		/// Информация об успешном распознавании периода формы по имени.
		/// Примеры: "3 кв. (в %к соотв. периоду предыдущего года)", "1 полугодие"
		/// </summary>
		public string PeriodicityMatchInfo { get; set; }

		/// <summary>
		/// Примечание
		/// </summary>
        public string Note { get; set; }

		/// <summary>
		/// Ошибки формата шаблона - все обнаруженные ошибки.
		/// Вообще, если есть ошибки - шаблон должен быть отклонен пакетом и не использоваться в машине
		/// </summary>
		public List<WsrtTemplateValidationMessage> Messages { get; private set; }

		/// <summary>
		/// Контролы шаблона, не соответствующие формату шаблона
		/// </summary>
		public ControlsFormatValidationResult Controls { get; set; }

		/// <summary>
		/// Результат проверки. Следует проверять это значение, чтобы узнать, соответствует ли шаблон формату.
		/// </summary>
		public bool IsValid
        {
            // Controls must not be set to null, or this getter throws.
            get { return Messages.Count == 0 && Controls.Count == 0; }
        }

        /// <summary>
        /// Преобразует информацию о всех ошибках, обнаруженных при проверки формата шаблона контрола в строку.
        /// </summary>
        /// <returns></returns>
        public string GetAllErrorsInfo()
        {
            var sb = new StringBuilder();
            foreach (var message in Messages)
                sb.AppendFormat("{0};{1}", message, Environment.NewLine);
            
            return sb.ToString();
        }
    }
}
