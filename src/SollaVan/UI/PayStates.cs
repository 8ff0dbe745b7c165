/*
 * Payment states: pay, pay all, or undefined.
 */
namespace SollaVan.UI
{
	enum PayStates
	{
		Pay = 0,
		PayAll = 1,
		Undefined = 2
	}
}
