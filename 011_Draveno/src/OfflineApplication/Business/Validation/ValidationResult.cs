/*
 * Collects the validation errors for one object and tracks an overall status, which starts at
 * Valid and only ever moves to the smaller ValidationStatus value seen. AddError, AddErrorsRange
 * and AppendValidationResult all lead into the same minimum rule. GetErrorMessage joins the
 * collected messages into one line. Two exception types carry such a status and error list.
 */
using System.Collections.Generic;
using System.Text;

namespace OfflineApplication.Business.Validation
{
    public class ValidationPromptException : System.Exception
    {
    }

    public class ValidationFailedException : System.Exception
    {
        public ValidationStatus Status { get; private set; }

        public IEnumerable<ValidationError> ValidationErrors { get; private set; }

        public ValidationFailedException(string message, ValidationStatus status, IEnumerable<ValidationError> validationErrors)
            : base(message)
        {
            // The status and error sequence are stored as given; the sequence is kept by
            // reference, not copied.
            Status = status;
            ValidationErrors = validationErrors;
        }
    }

    /// <summary>
    /// Результат проверки отдельного убъекта
    /// </summary>
    public class ValidationResult
    {
        /// <summary>
        /// Ошибки проверки
        /// </summary>
        private readonly List<ValidationError> _errors = new List<ValidationError>();

        /// <summary>
        /// Ошибки проверки
        /// </summary>
        public IEnumerable<ValidationError> Errors
        {
            get
            {
                return _errors;
            }
        }

        /// <summary>
        /// Стаутс о ошибках
        /// </summary>
        public ValidationStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
            }
        }
        private ValidationStatus _status = ValidationStatus.Valid;

        /// <summary>
        /// Добавление ошибки в результат проверки
        /// </summary>
        public void AddError(ValidationError error)
        {
            if (error == null)
            {
                return;
            }

            _errors.Add(error);

            // Keeps the smaller of the current status and the error's level, so a later error with
            // a larger level never raises the status back.
            if (Status > error.ErrorLevel)
            {
                Status = error.ErrorLevel;
            }
        }

        /// <summary>
        /// Добавление диапазона ошибок к существующим результатам проверки
        /// </summary>
        public void AddErrorsRange(IEnumerable<ValidationError> errors)
        {
            // A null sequence throws on enumeration; null entries are skipped by AddError.
            foreach (ValidationError error in errors)
            {
                AddError(error);
            }
        }

        /// <summary>
        /// Добавление результатов проверки к существующим
        /// </summary>
        public void AppendValidationResult(ValidationResult value)
        {
            // The other result's status is merged first, so it lowers this one even when that
            // result has no errors; a null argument throws here.
            Status = Status > value.Status ? value.Status : Status;

            AddErrorsRange(value.Errors);
        }

        /// <summary>
        /// Возвращает отдельную строку с текстом ошибок
        /// </summary>
        /// <returns></returns>
        public string GetErrorMessage()
        {
            var result = new StringBuilder();

            foreach (var error in Errors)
            {
                if (result.Length > 0)
                {
                    // The separator depends on the length built so far, so messages "A" and "B"
                    // give "A; B", and no errors give an empty string.
                    result.Append("; ");
                }
                result.Append(error.Message);
            }

            return result.ToString();
        }
    }
}
