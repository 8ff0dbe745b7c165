namespace SollaVan.Business
{
	/// <summary>
	/// Value type; Name is null, not empty, in a default instance.
	/// </summary>
	public struct Subject
	{
		public int Id;
		public string Name;
	}
}
