/*
 * Turns a numeric error code into a message stored in static state and shows it in a message box.
 * Setting Code runs GetMessage, which clears the old text and fetches one of two things. For the
 * extended-error code it gets the server's last response through Ftp.InternetGetLastResponseInfo;
 * for other codes it gets the system text through Ftp.FormatMessage. It then prefixes a fixed
 * Russian text, or that system text, with the code number. ShowErrorMessage adds a caller message
 * and then clears the built message, so Code must be set again before each showing.
 */
using System;
using System.Text;
using System.Windows.Forms;

namespace PrireLor
{
	public class MarshalError
	{
		private static int _code = 0;       //код ошибки

		/// <summary>
		/// Every assignment rebuilds the message, even when the value is the same.
		/// </summary>
		public static int Code
		{
			get { return _code; }
			set 
			{ 
				_code = value; 
				GetMessage(); 
			}
		}

		private static string _message;
		private static string _nativeMessage;
		private static string _internetResponseInfo;

		private static bool _internetExtendedError;
		public static bool InternetExtendedError
		{
			get
			{
				return _internetExtendedError;
			}
		}

		/// <summary>
		/// All state is static, so creating an instance resets the text left by the last error.
		/// </summary>
		public MarshalError()
		{
			Clear();
		}

		private static void Clear()
		{
			_message = string.Empty;
			_nativeMessage = string.Empty;
			_internetResponseInfo = string.Empty;
			_internetExtendedError = false;
		}

		private static void GetMessage()
		{
			Clear();

			// The builder's capacity of 4096 characters is passed as the buffer length to both
			// native calls.
			StringBuilder strBuilder = new StringBuilder(4096);
			uint uBuffLen = (uint)strBuilder.Capacity;
			uint uLen;

			if (_code == Ftp.ERROR_INTERNET_EXTENDED_ERROR)
			{
				_internetExtendedError = true;

				uLen = 0;
				// The response text is kept only when the call succeeds and reports a non-zero
				// length. Otherwise it stays empty.
				if (Ftp.InternetGetLastResponseInfo(
					ref uLen,
					strBuilder,
					ref uBuffLen)
					&& uBuffLen > 0
					)
				{
					_internetResponseInfo = strBuilder.ToString();
				}
			}
			else
			{
				// A positive result means characters were written. Otherwise the system text stays
				// empty, and a code that is not listed below gets only the number prefix.
				if (Ftp.FormatMessage(
					Ftp.FORMAT_MESSAGE_FROM_SYSTEM,
					IntPtr.Zero,
					(uint)_code,
					0,
					strBuilder,
					uBuffLen,
					null
					) > 0)
				{
					_nativeMessage = strBuilder.ToString();
				}
			}


			// Codes with no entry here still get the "Ошибка #<code>" prefix below, with the system's
			// text, if any, as the explanation.
			switch (_code)
			{
				case 12002://ERROR_INTERNET_TIMEOUT
					_message = "Истек тайм-аут ожидания.";
					break;
				case Ftp.ERROR_INTERNET_EXTENDED_ERROR:
					break;
				case 3: //path not found
					_message = "Путь не найден.";
					break;
				case Ftp.ERROR_NO_MORE_FILES:
					_message = "Файлы не найдены.";
					break;
				case 12006://INTERNET_INVALID_URL
					_message = "Неправильная схема URL, или она не поддерживается";
					break;
				case 12014: //ERROR_FTP_LOGIN_FAILED
					_message = "Неверный пароль";
					break;
				case 12029: //ERROR_INTERNET_CANNOT_CONNECT
					_message = "Попытка соединения с сервером завершилась неудачей.";
					break;
				case 12031: //ERROR_INTERNET_CONNECTION_RESET
					_message = "Соединение было разорвано.";
					break;
				case 12111: //ERROR_FTP_TRANSFER_IN_PROGRESS
					_message = "FTP-сессия была прервана.";
					break;
				default:
					_message = _nativeMessage;
					break;
			}

			// Example: code 12002 gives "Ошибка #12002" followed by "\n\r" and the timeout text.
			// The extended-error code gives the prefix alone, and ShowErrorMessage may add the
			// server's response.
			_message = "Ошибка #" + Code.ToString() + "\n\r" + _message;
		}

		public static void ShowErrorMessage(string SollaVanMessage, bool ShowNativeErrorMessage)
		{
			string sMess = string.Empty;

			if (ShowNativeErrorMessage || SollaVanMessage == string.Empty)
			{
				sMess = _message;
				if(_internetResponseInfo != string.Empty)
				{
					sMess += "\nОтвет сервера: " + _internetResponseInfo;
				}
			}
			if (SollaVanMessage != string.Empty)
			{
				sMess = SollaVanMessage + "\n" + _message;
			}

			MessageBox.Show(
				sMess, 
				GlobalCacheFTP.Zenritor,
				MessageBoxButtons.OK,
				MessageBoxIcon.Hand,
				MessageBoxDefaultButton.Button1
				);
			// Only the built message is cleared. The response text and the system text stay until
			// Code is set again.
			_message = string.Empty;
		}
	}
}
