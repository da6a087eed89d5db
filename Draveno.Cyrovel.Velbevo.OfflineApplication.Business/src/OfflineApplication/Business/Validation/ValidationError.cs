/*
 * Holds one validation message, the name of the property it concerns and its severity, all fixed
 * at construction; ValidationResult lowers its Status to ErrorLevel and joins the Message values
 * into its error text.
 */
namespace OfflineApplication.Business.Validation
{
    public class ValidationError
    {
        private readonly ValidationStatus _errorLevel;
        private readonly string _message;
        private readonly string _propName;

        public virtual ValidationStatus ErrorLevel
        {
            get
            {
                return _errorLevel;
            }
        }

        public virtual string Message
        {
            get
            {
                return _message;
            }
        }

        public virtual string PropName
        {
            get
            {
                return _propName;
            }
        }
        
        /// <summary>
        /// Any argument may be null; none is checked.
        /// </summary>
        public ValidationError(string message, string propertyName, ValidationStatus errorLevel)
        {
            _message = message;
            _propName = propertyName;
            _errorLevel = errorLevel;
        }

    }
}
