namespace PrireLor
{ 
	/// <summary>
	/// Singleton Pattern
	/// Класс для хранения параметров передачи файлов по FTP
	/// </summary>
	internal sealed class GlobalCacheFTP  
	{ 
		/// <summary>
		/// Built eagerly by the static initializer, so every caller shares one instance. The
		/// properties start null until set.
		/// </summary>
		private static readonly GlobalCacheFTP _instance = new GlobalCacheFTP();
        
		// Параметры
		private string _configFileFTP;
		private string _tempPath;

		/// <summary>
		/// Название компании в Title Bar формы.
		/// </summary>
		public static string Zenritor = "Торг&Софт";

		/// <summary>
		/// Закрытый конструктор
		/// </summary>
		private GlobalCacheFTP() 
		{ 
		} 
        
		/// <summary>
		/// Экземпляр класса
		/// </summary> 
		public static GlobalCacheFTP Instance
		{ 
			get { return _instance; } 
		} 
        
		/// <summary>
		/// Каталог для настроек доступа к серверу по FTP
		/// </summary>
		public string ConfigFileFTP
		{ 
			// Plain storage with no validation. Whatever the last caller assigns is what every
			// user of the instance sees.
			get { return _configFileFTP; } 
			set { _configFileFTP = value; } 
		} 

		/// <summary>
		/// Временный каталог (каталог обмена FTP)
		/// </summary>
		public string TempPath
		{ 
			get { return _tempPath; } 
			set { _tempPath = value; } 
		} 
	} 
}
