/*
 * Repository of Location records, declaring no members beyond IRepository<Location>.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface ILocationsRepository : IRepository<Location>
    {
    }
}
