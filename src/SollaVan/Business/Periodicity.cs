/*
 * Repeat intervals: once, daily, weekly or monthly.
 */
namespace SollaVan.Business {
    enum Periodicity {
        Once = 0,
        Daily = 1,
        Weekly = 2,
        Monthly = 3,
    }
}
