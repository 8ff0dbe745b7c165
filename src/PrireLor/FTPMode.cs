/*
 * FTP mode values: active, passive, or not selected.
 */
namespace PrireLor
{
	public enum FTPMode
	{
		Active = 0,
		Passive = 1,
		NotSelected = 2
	}
}
