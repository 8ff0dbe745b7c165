/*
 * Pairs an item id with its display text.
 */
namespace SollaVan.Business
{
	public struct AnswerItemsType
	{
		public int IdItem;
		public string ItemText;
	}
}
