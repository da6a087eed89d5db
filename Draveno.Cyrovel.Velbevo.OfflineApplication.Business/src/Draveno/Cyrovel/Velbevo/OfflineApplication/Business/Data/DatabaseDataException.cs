using System;

namespace Draveno.Cyrovel.Velbevo.OfflineApplication.Business.Data
{
    /// <summary>
    /// Ошибка данных в БД.
    /// </summary>
    public class DatabaseDataException : Exception
	{
        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public DatabaseDataException()
            : base()
        {
        }

        /// <summary>
        /// Конструктор с параметром.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        public DatabaseDataException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Конструктор с параметрами.
        /// </summary>
        /// <param name="message">Сообщение об ошибке.</param>
        /// <param name="innerException">Внутренняя ошибка.</param>
        public DatabaseDataException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
	}
}
