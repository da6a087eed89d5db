/*
 * An exception that carries an overall ValidationStatus and the errors behind it, alongside its
 * message.
 */
using System;
using System.Collections.Generic;

namespace OfflineApplication.Business.Validation
{
	public class ValidationFailedException : Exception
	{
		public ValidationStatus Status { get; private set; }
        public IEnumerable<ValidationError> ValidationErrors { get; private set; }
		
        public ValidationFailedException(string message, ValidationStatus status, IEnumerable<ValidationError> validationErrors) 
            : base(message)
		{
            Status = status;
            // Kept by reference, so a lazy sequence is enumerated again on each read.
            ValidationErrors = validationErrors;
		}
	}
}
