namespace Draveno.Stat.Signature
{
	/// <summary>
	/// Настройки прокси сервера
	/// </summary>
	public class ProxySettings
	{
		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="ProxySettings"/>.
		/// </summary>
		/// <param name="address">Адрес прокси сервера.</param>
		/// <param name="port">Порт прокси сервера.</param>
		/// <param name="userName">Имя пользователя</param>
		/// <param name="password">Пароль пользователя</param>
		/// <param name="domain">Домен пользовтеля</param>
		public ProxySettings(string address, int port, string userName, string password, string domain)
		{
			Address = address;
			Port = port;
			UserName = userName;
			Password = password;
			Domain = domain;
		}

		/// <summary>
		/// Имя прокси сервера
		/// </summary>
		public string Address { get; private set; }

		/// <summary>
		/// Порт прокси сервера
		/// </summary>
		public int Port { get; private set; }

		/// <summary>
		/// Имя пользователя
		/// </summary>
		public string UserName { get; private set; }

		/// <summary>
		/// Пароль пользователя
		/// </summary>
		public string Password { get; private set; }

		/// <summary>
		/// Домен пользовтеля
		/// </summary>
		public string Domain { get; private set; }
	}
}
