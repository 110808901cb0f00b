/*
 * Repository of VaccineTracer records, declaring no members beyond IRepository<VaccineTracer>.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface IVaccineTracerRepository : IRepository<VaccineTracer>
    {
    }
}
