using System;
using System.IO;
using System.Text;
using SollaVan.UI;
using System.Data.SqlServerCe;

namespace SollaVan.Business {
	/// <summary>
	/// Process-wide singleton, reached through I, holding device settings, paths, identity and
	/// shared forms.
	/// </summary>
	internal sealed class GlobalCache {
		public const string UserConfigFileMask = ".user.config";

		public const string ImportComment = "REM";		// Импортируемые комментарии сообщений
		public const string ImportMessage = "MSG";		// Импортируемые сообщения от администратора

		public const string FTPLogFileMask = "ftplog";
		public const string FTPLogFileExtensionMask = ".txt";

		#region Внутренние константы
		internal const string cCONFIGVALUENOTFOUND = "ThrowExceptionIfNotFound";
		internal const string cNOTASSIGNED_S = "<не указано>";
		internal const string cEMPTY = "<пусто>";
		internal const string cZERO = "0";
		internal const string cCUSTOMERTEXT = "Клиент";
		#endregion
		#region Внешние константы
		public const short cSCROLLWIDTH = 34;
		public const short cpcNODOCWIDTH = 16;
		public const short cpcSUMMAWIDTH = 24;
		public const short cpcDATEWIDTH = 20;
		public const short cpcADDRESSWIDTH = 62;
		public const string cFORMATMONEY = "0.00";
		public const string cFORMATINTEGER = "N0";
		public const float DefaultFontSize = 9f;
		#endregion

		#region собственные переменные
		private bool _useFTP;
		private bool _logFTPSesstion;
		private StreamWriter _swFtpLog = null;
		private bool _useOdometer;
		private int _odometerCounter;
		private short _compressionLevel;
		private byte[] _deviceId;
		private int _platformVersionMajor;

		public bool BoxOnlyQuantity;				//сокращать количество только до банок
		public bool EssentialPaySlipNumber;	// Обязательное ввод N платежки
		public bool RestrictQuantity;					//Запрещать ввод количества, больше остатка
		public bool ShowProductCode = false;		//Выводить код товара
		public bool ShowProductCodeInOrder = false;		//Выводить код товара в заказе
		public int FirstOrder;	//Начинать нумерацию накладных на КПК с этого номера
		public int FirstPayment;	//Начинать нумерацию платежек на КПК с этого номера
		public int OffsetOrder;// Смещение для нумерации накладных
		public int OffsetPayment;// Смещение для нумерации платежек

		private bool _demo;
		private int _noBase;
		#endregion
		#region статические переменные
		private static readonly GlobalCache _instance = new GlobalCache();
		public static FormCustomers formCustomers = null;
		public static FormProducts formProducts = null;
		public static FormCategory formCategory = null;
		private string _appPath = string.Empty;
		private string _logPath = string.Empty;
		private string _connectionString = string.Empty;
		private string _deviceName = string.Empty;
		private string _configFile = string.Empty;
		private string _configFileFTP = string.Empty;
		private string _configFileUser = string.Empty;
		private short _deleteAfter = 7;
		private bool _singleFTPSession = true; 
		#endregion

		#region Конструктор
		private GlobalCache() { 
		}
		#endregion

		#region Свойства
		#region большой Singletone
		public static GlobalCache I {
			get {
				return _instance;
			}
		}
		#endregion
		/// <summary>
		/// Формат количества
		/// </summary>
		public static string cFORMATQUANTITY {
			// When IntegerQuantity is set, quantities use N2, otherwise three fixed decimals; for
			// example, 2.5 shows as "2.50" and as "2.500".
			get {
				if (I.IntegerQuantity)
					return "N2";
				return "0.000";
			}
		}
		#region Доступ к основным опциям приложения
		/// <summary>
		/// Включено ли использование FTP клиента
		/// </summary>
		public bool UseFTP {
			get { return _useFTP; }
			set { _useFTP = value; }
		}

		/// <summary>
		/// Включено ли использование одной сессии FTP клиента
		/// </summary>
		public bool SingleFTPSession {
			get { return _singleFTPSession; }
			set { _singleFTPSession = value; }
		}

		/// <summary>
		/// Включено ли логгирование FTP сессии
		/// </summary>
		public bool LogFTPSession {
			get { return _logFTPSesstion; }
			// The log writer is opened once on first enable and never closed here; turning logging
			// off leaves the file open.
			set {
				_logFTPSesstion = value;
				if (_logFTPSesstion && _swFtpLog == null) {
					// Needs AppPath set first, otherwise _logPath is empty and the file lands in
					// the current directory. The file is named by day, for example
					// ftplog20240131.txt, appended to and written in code page 1251.
					_swFtpLog = new StreamWriter(_logPath + FTPLogFileMask + DateTime.Now.ToString("yyyyMMdd") + FTPLogFileExtensionMask, true, Encoding.GetEncoding(1251));
				}
			}
		}

		/// <summary>
		/// Включено ли использование одометра
		/// </summary>
		public bool UseOdometer {
			get { return _useOdometer; }
			set { _useOdometer = value; }
		}

		#region значения опций по умолчанию
		/// <summary>
		/// Значение опции DeleteAfter по умолчанию
		/// </summary>
		public short DeleteAfterDefault {
			get { return 7; }
		}
		/// <summary>
		/// Значение опции UseFTP по умолчанию
		/// </summary>
		public bool UseFTPDefault {
			get { return false; }
		}
		/// <summary>
		/// Значение опции SingleFTPSession по умолчанию
		/// </summary>
		public bool SingleFTPSessionDefault {
			get { return true; }
		}
		/// <summary>
		/// Значение опции LogFTPSession по умолчанию
		/// </summary>
		public bool LogFTPSessionDefault {
			get { return false; }
		}
		/// <summary>
		/// Значение опции UseOdometer по умолчанию
		/// </summary>
		public bool UseOdometerDefault {
			get { return false; }
		}
		#endregion

		/// <summary>
		/// Счетчик одометра
		/// </summary>
		public int OdometerCounter {
			get { return _odometerCounter; }
			set { _odometerCounter = value; }
		}

		/// <summary>
		/// Сброс опций по умолчанию
		/// </summary>
		[Obsolete("Убрать после изменения FormOptions", true)]
		internal void ResetAppOptionsToDefault() {
			_useFTP = false;
			SingleFTPSession = true;
			_logFTPSesstion = false;
			_useOdometer = false;
		}
		#endregion

		#region Основные переменные
		/// <summary>
		/// Удалять сообщения после (дней)
		/// </summary>
		public short DeleteAfter {
			get { return _deleteAfter; }
			set { _deleteAfter = value; }
		}

		public int NoBase {
			get { return _noBase; }
			set { _noBase = value; }
		}

		/// <summary>
		/// Файл для логгирования FTP сессии
		/// </summary>
		public StreamWriter swFTPLog {
			get { return _swFtpLog; }
		}

		/// <summary>
		/// Документы для отмеченных должников
		/// </summary>
		public FormFilterDebtor FormFilterDebtor {
			// The form is created lazily on first access; setting null makes the next read build a
			// new one.
			get {
				if (_formFilterDebtor == null)
					_formFilterDebtor = new FormFilterDebtor();
				return _formFilterDebtor;
			}
			set { _formFilterDebtor = value; }
		}

		/// <summary>
		/// Документы (страница)
		/// </summary>
		public FormDocuments FormDocuments {
			get {
				if (_formDocuments == null)
					_formDocuments = new FormDocuments();
				return _formDocuments;
			}
			set { _formDocuments = value; }
		}
		private FormDocuments _formDocuments;
		private FormFilterDebtor _formFilterDebtor;

		/// <summary>
		/// Строковое представление идентификатора КПК
		/// </summary>
		public string DeviceIdString {
			get { return _deviceIdString; }
			set { _deviceIdString = value; }
		}

		/// <summary>
		/// Уникальный идентификатор КПК
		/// </summary>
		public byte[] DeviceId {
			get { return _deviceId; }
			set { _deviceId = value; }
		}

		public string AppVersion {
			get { return _appVersion; }
			set { _appVersion = value; }
		}

		/// <summary>
		/// Версия ОС компактного каркаса КПК, включая номер сборки
		/// </summary>
		public string OperatingSystemVersion {
			get { return _operatingSystemVersion; }
			set {
					_operatingSystemVersion = value;
					// Only the part before the first dot is kept; for example "5.2.1235" gives 5.
					// A value without a leading number throws FormatException.
					string[] vernums = _operatingSystemVersion.Split(new char[] { '.' });
					_platformVersionMajor = Convert.ToInt32(vernums[0]);
			}
		}

		/// <summary>
		/// Версия ОС компактного каркаса КПК, начиная с первого числа версии, до первой точки
		/// </summary>
		public int PlatformVersionMajor {
			get { return _platformVersionMajor; }
		}

		public string NetCFVersion {
			get { return _netCFVersion; }
			set { _netCFVersion = value; }
		}

		public string OperatingSystem {
			get { return _operatingSystem; }
			set { _operatingSystem = value; }
		}

		public string IpAddress {
			get { return _ipAddress; }
			set { _ipAddress = value; }
		}

		/// <summary>
		/// Имя устройства, на котором запущена программа
		/// </summary>
		public string DeviceName {
			get { return _deviceName; }
			set { _deviceName = value; }
		}

		/// <summary>
		/// Признак демо режима
		/// </summary>
		public bool Demo {
			get { return _demo; }
			set { _demo = value; }
		}

		public byte[] PublicKeyModulus {
			get { return _publicKeyModulus; }
			set { _publicKeyModulus = value; }
		}

		public byte[] PublicKeyExponent {
			get { return _publicKeyExponent; }
			set { _publicKeyExponent = value; }
		}

		/// <summary>
		/// Текущее соединение с БД
		/// </summary>
		public SqlCeConnection Connection {
			get { return _cn; }
			set { _cn = value; }
		}
		private SqlCeConnection _cn;

		/// <summary>
		/// Строка подключения к БД
		/// </summary>
		public string ConnectionString {
			get {
				// Empty until both the app path and the database name are set; the database is
				// opened with encryption and the stored password.
				if (_appPath != "" && _sqlEvDatabase != "") {
					return "Data Source=" + _appPath + _sqlEvDatabase + ";Password=" + _sqlEvPassword + ";Encrypt Database=True";
				} else {
					return "";
				}
			}
		}

		public string SqlEvPassword {
			get { return _sqlEvPassword; }
			set { _sqlEvPassword = value; }
		}

		public string SqlEvDatabase {
			get { return _sqlEvDatabase; }
			set { _sqlEvDatabase = value; }
		}

		public short CompressionLevel {
			get { return _compressionLevel; }
			set { _compressionLevel = value; }
		}

		public string AppPath {
			get { return _appPath; }
			// The value must end with a path separator, because "Logs" is joined to it directly;
			// the Logs folder is created if it does not exist.
			set {
				_appPath = value;
				_logPath = _appPath + "Logs";
				if (!Directory.Exists(_logPath)) {
					Directory.CreateDirectory(_logPath);
				}
				// Ends with a path separator so that file names can be added straight on.
				_logPath += Path.DirectorySeparatorChar;
			}
		}

		public string LogPath {
			get { return _logPath; }
		}

		public string ConfigFile {
			get { return _configFile; }
			set { _configFile = value; }
		}

		public string ConfigFileUser {
			get { return _configFileUser; }
			set { _configFileUser = value; }
		}
		#endregion

		private string _sqlEvDatabase = string.Empty;
		private string _sqlEvPassword = string.Empty;
		private string _ipAddress = string.Empty;
		private string _operatingSystem = string.Empty;
		private string _operatingSystemVersion = string.Empty;
		private string _netCFVersion = string.Empty;
		private string _appVersion = string.Empty;
		private string _deviceIdString = string.Empty;

		//Для проверки базы (идентификация организации)
		private byte[] _publicKeyModulus = { /* PUBLIC_KEY_MODULUS_PLACEHOLDER */ };
		/// <summary>
		/// The RSA exponent 65537, given as big-endian bytes.
		/// </summary>
		private byte[] _publicKeyExponent = { 0x01, 0x00, 0x01 };

		public bool IntegerQuantity = true;
		public string LastPaySlipNumber = string.Empty;

		public bool ShowStock = true;
		public bool ShowOrdered = true;
		public bool ShowStockInOrder = true;
		public bool ShowDefaultStatusBar = true;
		public bool ShowRowSumma = true;
		/// <summary>
		/// -1 marks a width that has not been set.
		/// </summary>
		public int ColumnPriceWidth = -1;
		public int ColumnStockWidth = -1;
		public int ColumnOrderedWidth = -1;
		public int ColumnCodeWidth = -1;

		// Последняя точка, выбранная для док-тов
		public CustomerPointId customerPoint = new CustomerPointId();

		#endregion
	}
}
