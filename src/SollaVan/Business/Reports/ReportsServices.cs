using System.Data.SqlServerCe;

namespace SollaVan.Business.Reports
{
    /// <remarks>Класс является статическим</remarks>
    public static class ReportsServices
    {
    }
}
