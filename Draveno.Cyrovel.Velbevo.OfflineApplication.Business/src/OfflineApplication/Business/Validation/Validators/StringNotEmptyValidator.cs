/*
 * Rejects null, and values whose string form is empty or only whitespace, with the given message;
 * anything else returns null, meaning valid.
 */
namespace OfflineApplication.Business.Validation.Validators
{
    public class StringNotEmptyValidator : IValueValidator
    {
        private readonly string _errorMessage;

        public StringNotEmptyValidator(string errorMessage)
        {
            _errorMessage = errorMessage;
        }

        public string ValidateValue(object value)
        {
            if (value != null && !string.IsNullOrEmpty(value.ToString().Trim()))
            {
                return null;
            }
            return _errorMessage;
        }
    }
}
