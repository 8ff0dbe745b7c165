/*
 * NotExported shares ExportStatus's value 0; Today follows as 1.
 */
namespace SollaVan.Business
{
	public enum ExportFilter
	{
		NotExported = ExportStatus.NotExported,
		Today
	}
}
