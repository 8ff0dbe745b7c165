namespace SollaVan.UI
{
	/// <summary>
	/// Implicit values 0 to 5; Read is the default value.
	/// </summary>
	public enum DocActions { Read, Edit, New, Copy, Delete, Undefine }
}
