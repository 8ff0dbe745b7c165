/*
 * Check outcome levels: none, error or warning.
 */
namespace SollaVan.Business
{
	public enum CheckStatus
	{
		None,
		Error,
		Warning
	}
}
