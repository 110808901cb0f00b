/*
 * Gives V3PVaccine records the base repository operations without extra queries.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public class VaccinesRepository : Repository<V3PVaccine>,  IVaccinesRepository
    {
        public VaccinesRepository(IUnitOfWork uow) : base(uow) { }
    }
}
