namespace SollaVan.Business
{
	/// <summary>
	/// No member has value 1; Undefined (0) is the default.
	/// </summary>
	public enum PointResult
	{
		Cancel = -1,
		Undefined = 0,
		ManagerAbsent = 2
	}
}
