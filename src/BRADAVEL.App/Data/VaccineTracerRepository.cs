/*
 * Gives VaccineTracer records the base add, get, update and delete operations only.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public class VaccineTracerRepository : Repository<VaccineTracer>,  IVaccineTracerRepository
    {
        public VaccineTracerRepository(IUnitOfWork uow) : base(uow) { }
    }
}
