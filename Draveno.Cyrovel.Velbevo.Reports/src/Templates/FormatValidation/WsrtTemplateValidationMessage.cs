using System;
using System.Text;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.FormatValidation
{
	/// <summary>
	/// Сообщение, описывающие ошибки при проверке формата шаблона
	/// </summary>
    [Serializable]
    public class WsrtTemplateValidationMessage
    {
        /// <summary>
        /// The message must be non-empty; the exception is optional.
        /// </summary>
        public WsrtTemplateValidationMessage(WsrtTemplateValidationSeverity severity, string message, Exception exception = null)
        {
            if (string.IsNullOrEmpty(message))
                throw new ArgumentNullException("message");

            Message = message;
            Exception = exception;
            Severity = severity;
        }

        /// <summary>
        /// This overload leaves Exception null and keeps Detail.
        /// </summary>
        public WsrtTemplateValidationMessage(WsrtTemplateValidationSeverity severity, string message, string detail)
        {
            if (string.IsNullOrEmpty(message))
                throw new ArgumentNullException("message");

            Message = message;
            Detail = detail;
            Severity = severity;
        }

		/// <summary>
		/// Сообщение о проблеме
		/// </summary>
        public string Message { get; set; }

		/// <summary>
		/// Подробная информация о проблеме
		/// </summary>
        public string Detail { get; set; }

		/// <summary>
		/// Информация об исключении, возникшей в ходе проверки
		/// </summary>
        public Exception Exception { get; set; }

		/// <summary>
		/// Уровень важности сообщения проверки шаблона
		/// </summary>
        public WsrtTemplateValidationSeverity Severity { get; set; }

		/// <summary>
		/// Produces "message - detail. Ошибка - exception text", leaving out the parts that are
		/// empty.
		/// </summary>
		public override string ToString()
        {
            var sb = new StringBuilder(Message);
            if (!string.IsNullOrEmpty(Detail))
                sb.AppendFormat(" - {0}", Detail);
            if (Exception != null)
                sb.AppendFormat(". Ошибка - {0}", Exception.Message);
            return sb.ToString();
        }
    }
}
