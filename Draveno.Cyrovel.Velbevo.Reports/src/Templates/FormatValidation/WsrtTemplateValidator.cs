using System;

namespace Draveno.Cyrovel.Velbevo.Reports.Templates.FormatValidation
{
    /// <summary>
    /// Проверка формата шаблона перед его загрузкой в систему
    /// </summary>
    public static class WsrtTemplateValidator
    {
        /// <summary>
        /// Проверяет шаблон: XML шаблона должен читаться по схеме шаблона; ошибка чтения - сообщение с важностью <see cref="WsrtTemplateValidationSeverity.Critical"/>.
        /// </summary>
        /// <param name="xml">XML шаблона</param>
        /// <param name="validateControls">Проверять контроли (программа их при загрузке не проверяет: false)</param>
        /// <param name="validatePeriodicity">Проверять периодичность по названию (программа не проверяет: false)</param>
        public static WsrtTemplateFormatValidationResult ValidateTemplate(byte[] xml, bool validateControls, bool validatePeriodicity)
        {
            WsrtTemplate template;
            try
            {
                template = WsrtTemplate.LoadFromBytes(xml);
            }
            catch (Exception ex)
            {
                var failed = new WsrtTemplateFormatValidationResult("?", "?", "?");
                failed.Messages.Add(new WsrtTemplateValidationMessage(WsrtTemplateValidationSeverity.Critical, "Шаблон не соответствует формату: " + ex.Message, ex));
                return failed;
            }
            return new WsrtTemplateFormatValidationResult(template.Name ?? "?", template.Code.ToString(), template.PeriodType.ToString(), template.Version);
        }
    }
}
