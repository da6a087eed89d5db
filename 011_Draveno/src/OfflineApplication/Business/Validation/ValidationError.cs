namespace OfflineApplication.Business.Validation
{
    /// <summary>
    /// Описывает ошибку валидации.
    /// </summary>
    public class ValidationError
    {
        /// <summary>
        /// Immutable: all three values are set only by the constructor.
        /// </summary>
        private readonly ValidationStatus _errorLevel;
        private readonly string _message;
        private readonly string _propName;

        /// <summary>
        /// Уровень ошибки
        /// </summary>
        public virtual ValidationStatus ErrorLevel
        {
            get { return _errorLevel; }
        }

        /// <summary>
        /// Сообщение с ошибкой.
        /// </summary>
        public virtual string Message
        {
            get { return _message; }
        }

        /// <summary>
        /// Имя поля, в котором возникла ошибка валидации
        /// </summary>
        public virtual string PropName
        {
            get { return _propName; }
        }


        /// <summary>
        /// Создаёт ошибку.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        /// <param name="propertyName">Имя свойства объекта, которое не прошло проверку.</param>
        /// <param name="errorLevel">Уровень опасности ошибки.</param>
        public ValidationError(string message, string propertyName, ValidationStatus errorLevel) 
        {
            _message = message;
            _propName = propertyName;
            _errorLevel = errorLevel;
        }
    }
}
