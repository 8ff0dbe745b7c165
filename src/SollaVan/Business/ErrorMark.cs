/*
 * Reasons an order fails validation, or NoErrors when none apply.
 */
namespace SollaVan.Business
{
	public enum ErrorMark
	{
		NoErrors,
		SummIsNull,
		CustomerIsNull,
		OrderDetailsIsEmpty
	}
}
