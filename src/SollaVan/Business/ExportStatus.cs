/*
 * Export status values: not exported (0) or exported (1).
 */
namespace SollaVan.Business {
    public enum ExportStatus {
        NotExported = 0,
        Exported = 1,
    }
}
