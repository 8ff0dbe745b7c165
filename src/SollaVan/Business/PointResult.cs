namespace SollaVan.Business
{
	/// <summary>
	/// Undefined (0) is the default: a visit with no rejection result, i.e. success.
	/// </summary>
	public enum PointResult
	{
		Cancel = -1,
		Undefined = 0,
		SupplierChange = 1,
		ManagerAbsent = 2
	}
}
