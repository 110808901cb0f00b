/*
 * Gives Location records the base repository operations without any extra queries.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public class LocationsRepository : Repository<Location>,  ILocationsRepository
    {
        public LocationsRepository(IUnitOfWork uow) : base(uow) { }
    }
}
