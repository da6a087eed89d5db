/*
 * Collects validation errors and tracks the lowest ValidationStatus value seen, starting from
 * Valid, so the result reports the lowest level of any error it holds.
 */
using System.Collections.Generic;
using System.Text;

namespace OfflineApplication.Business.Validation
{
	public class ValidationResult
	{
		private readonly List<ValidationError> _errors = new List<ValidationError>();
        public IEnumerable<ValidationError> Errors { get { return _errors; } }

		private ValidationStatus _status = ValidationStatus.Valid;
		public ValidationStatus Status
		{
			get { return _status; }
			set { _status = value; }
		}

		public void AddError(ValidationError error)
		{
            if (error == null)
            {
                return;
            }
			_errors.Add(error);
			// Status only moves down: an error whose level is not below the current Status leaves
			// it unchanged.
			if (Status > error.ErrorLevel)
				Status = error.ErrorLevel;
		}

        public void AddErrorsRange(IEnumerable<ValidationError> errors)
        {
            foreach (var item in errors)
            {
                AddError(item);
            }
        }

		/// <summary>
		/// Takes the lower of the two statuses even when value has no errors, then adds its errors;
		/// a null value throws NullReferenceException.
		/// </summary>
		public void AppendValidationResult(ValidationResult value)
		{
			this.Status = this.Status > value.Status ? value.Status : this.Status;
			this.AddErrorsRange(value.Errors);
		}

        public string GetErrorMessage()
        {
            var sb = new StringBuilder();
            foreach (var validationError in Errors)
            {
                // Example: messages "A" and "B" give "A; B"; an empty first message adds no
                // separator, so "" and "B" give "B".
                if ((sb.Length > 0)) sb.Append("; ");
                sb.Append(validationError.Message);
            }
            return sb.ToString();
        }
	}
}
