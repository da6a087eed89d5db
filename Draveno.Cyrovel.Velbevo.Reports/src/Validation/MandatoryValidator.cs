/*
 * Fails null, empty or whitespace-only values with a fixed message and returns null for anything
 * else.
 */
namespace Draveno.Cyrovel.Velbevo.Reports.Validation
{
    public class MandatoryValidator : IValueValidator
    {
        public string Validate(string value)
        {
            if (value != null)
            {
                value = value.Trim();
            }

            return string.IsNullOrEmpty(value) ? "отсутствует обязательное значение" : null;
        }
    }
}
