/*
 * Declares P/Invoke bindings to WinInet for FTP sessions, plus the structures, option codes, flags
 * and error codes those calls use. The usual call order is InternetOpen, then InternetConnect with
 * INTERNET_SERVICE_FTP on the returned handle. The FTP calls then run on the connection handle,
 * and InternetCloseHandle releases each handle. Directory listing starts with FtpFindFirstFile and
 * repeats InternetFindNextFile until the last Win32 error is ERROR_NO_MORE_FILES. Most imports set
 * SetLastError, so failures are read with Marshal.GetLastWin32Error right after the call.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace PrireLor {
	/// <summary>
	/// Класс взаимодействует с WinInet API
	/// </summary>
	class Ftp {

		/// <summary>
		/// Declared as a class so it is marshaled by reference; with [Out] the native fields are
		/// copied back into the same instance after each find call.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public class WIN32_FIND_DATA {
			public uint dwFileAttributes = 0;
			public uint ftCreationTime_dwLowDateTime = 0;
			public uint ftCreationTime_dwHighDateTime = 0;
			public uint ftLastAccessTime_dwLowDateTime = 0;
			public uint ftLastAccessTime_dwHighDateTime = 0;
			public uint ftLastWriteTime_dwLowDateTime = 0;
			public uint ftLastWriteTime_dwHighDateTime = 0;
			public uint nFileSizeHigh = 0;
			public uint nFileSizeLow = 0;
			public uint dwOID = 0;
			/// <summary>
			/// Inline fixed character buffer marshaled as a string of at most 4096 characters.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4096)]
			public string cFileName;
		}

		/// <summary>
		/// Values passed as dwAccessType to InternetOpen, cast to uint.
		/// </summary>
		public enum AccessTypes {
			INTERNET_OPEN_TYPE_PRECONFIG = 0,
			INTERNET_OPEN_TYPE_DIRECT = 1,
			INTERNET_OPEN_TYPE_PROXY = 3,
			INTERNET_OPEN_TYPE_PRECONFIG_WITH_NO_AUTOPROXY = 4
		}

		/// <summary>
		/// Option codes for InternetSetOption and InternetQueryOption; the timeout options take a
		/// 32-bit millisecond value.
		/// </summary>
		public enum InternetOptions {
			INTERNET_OPTION_PROXY = 38,
			INTERNET_OPTION_SEND_TIMEOUT = 5,
			INTERNET_OPTION_RECEIVE_TIMEOUT = 6,
			INTERNET_OPTION_CONNECT_TIMEOUT = 2,
			INTERNET_OPTION_DATA_SEND_TIMEOUT = 7,
			INTERNET_OPTION_DATA_RECEIVE_TIMEOUT = 8
		}

		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public class INTERNET_PROXY_INFO {
			public uint dwAccessType = 0;
			public string lpszProxy = "";
			public string lpszProxyBypass = "";
		}

		public const int INTERNET_SERVICE_FTP = 0x1;
		/// <summary>
		/// Passed in dwFlags of InternetConnect to make data transfers use passive mode.
		/// </summary>
		public const int INTERNET_FLAG_PASSIVE = 0x8000000; // used for FTP connections
		public const uint FILE_ATTRIBUTE_NORMAL = 0x80;
		public const uint FTP_TRANSFER_TYPE_BINARY = 0x00000002;
		/// <summary>
		/// These two flags combine with FTP_TRANSFER_TYPE_BINARY in dwFlags of FtpGetFile so the
		/// download goes to the server and is not written to the local cache.
		/// </summary>
		public const uint INTERNET_FLAG_NO_CACHE_WRITE = 0x04000000;
		public const uint INTERNET_FLAG_RELOAD = 0x80000000;

		public const uint FORMAT_MESSAGE_FROM_SYSTEM = 0x00001000;

		/// <summary>
		/// Returned as the last error when the server sent a reply that can only be read through
		/// InternetGetLastResponseInfo.
		/// </summary>
		public const int ERROR_INTERNET_EXTENDED_ERROR = 12003;
		public const int ERROR_NO_MORE_FILES = 18;

		/// <summary>
		/// Returns IntPtr.Zero on failure; the handle returned is the root that InternetConnect
		/// needs.
		/// </summary>
		[DllImport("wininet.dll", SetLastError = true)]
		public static extern IntPtr InternetOpen(
			string lpszAgent,
			uint dwAccessType,
			string lpszProxy,
			string lpszProxyBypass,
			uint dwFlags
			);

		/// <summary>
		/// Returns the FTP session handle used by every Ftp* call below, or IntPtr.Zero on failure.
		/// </summary>
		[DllImport("wininet.dll", SetLastError = true)]
		public static extern IntPtr InternetConnect(
			IntPtr hInternet,
			string lpszServerName,
			int nServerPort,
			string lpszUserName,
			string lpszPassword,
			int dwService,
			int dwFlags,
			int dwContext);

		[DllImport("wininet.dll", SetLastError = true)]
		public static extern bool FtpGetFile(
			IntPtr hInternet,
			string lpszRemoteFile,
			string lpszNewFile, // Local name. Specify an explicit fully-qualified destination path. Otherwise, the file will be written to the executable directory.
			bool fFailIfExists,
			uint dwFlagsAndAttributes,
			uint dwFlags,
			uint dwContext);

		[DllImport("wininet.dll", SetLastError = true)]
		public static extern bool FtpPutFile(
			IntPtr hInternet,
			string lpszLocalFile,
			string lpszNewRemoteFile,
			uint dwFlags,
			uint dwContext);

		[DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool FtpDeleteFile(
			IntPtr hConnect,
			string lpszFileName);


		/// <summary>
		/// bufferLength is in/out: it goes in as the StringBuilder capacity and comes back as the
		/// length written.
		/// </summary>
		[DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool FtpGetCurrentDirectory(
			IntPtr hConnect,
			StringBuilder directory,
			ref int bufferLength);

		[DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool FtpSetCurrentDirectory(
			IntPtr hFtpConnection,
			string lpszDirectory);


		[DllImport("wininet.dll")]
		public static extern bool InternetCloseHandle(
			IntPtr hInternet);

		/// <summary>
		/// Returns a search handle that must be closed with InternetCloseHandle before another
		/// search is started on the same session.
		/// </summary>
		[DllImport("wininet.dll", SetLastError = true)]
		public static extern IntPtr FtpFindFirstFile(
			IntPtr hInternet,
			string lpszSearchFile,
			[Out] WIN32_FIND_DATA lpFindFileData,
			uint dwFlags,
			uint dwContext);

		[DllImport("wininet.dll", SetLastError = true)]
		public static extern bool InternetFindNextFile(
			IntPtr hInternet,
			[Out] WIN32_FIND_DATA lpvFindData);

		/// <summary>
		/// lpdwError receives the error code and lpdwBufferLength the text length; a too small
		/// buffer makes the call fail with the needed size returned.
		/// </summary>
		[DllImport("wininet.dll")]
		public static extern bool InternetGetLastResponseInfo(
			ref uint lpdwError,
			StringBuilder lpszBuffer,
			ref uint lpdwBufferLength);

		/// <summary>
		/// Imported from coredll.dll, so this entry resolves only on a platform that exports it
		/// there.
		/// </summary>
		[DllImport("coredll.dll", SetLastError = true)]
		public static extern int FormatMessage(
			uint dwFlags,
			IntPtr lpSource,
			uint dwMessageId,
			uint dwLanguageId,
			StringBuilder lpBuffer,
			uint nSize,
			string Arguments);


		[DllImport("wininet.dll", SetLastError = true)]
		public static extern int InternetAttemptConnect(uint dwReserved);



		[DllImport("wininet.dll", SetLastError = true)]
		public static extern bool InternetCheckConnection(string lpszUrl, uint dwFlags, uint dwReserved);

		/// <summary>
		/// lpBuffer receives raw option bytes; lpdwBufferLength goes in as the array size and comes
		/// back as the bytes written.
		/// </summary>
		[DllImport("wininet.dll", SetLastError = true)]
		public static extern bool InternetQueryOption(
			IntPtr hInternet,
			uint dwOption,
			byte[] lpBuffer,
			ref int lpdwBufferLength);

		/// <summary>
		/// lpBuffer must point to unmanaged memory holding the option value, for a timeout a 4-byte
		/// int with dwBufferLength 4.
		/// </summary>
		[DllImport("wininet.dll", CharSet = CharSet.Auto, SetLastError = true)]
		public static extern bool InternetSetOption(
			 IntPtr hInternet,
			 int dwOption,
			 IntPtr lpBuffer,
			 int dwBufferLength);

	}
}
