namespace SollaVan.Business
{
	/// <summary>
	/// Stock is decimal, allowing fractional quantities, not only whole units.
	/// </summary>
	public struct ProductStock
	{
		public int IdProduct;
		public decimal Stock;
	}
}
