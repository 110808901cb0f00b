/*
 * Repository of V3PVaccine records, declaring no members beyond IRepository<V3PVaccine>.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface IVaccinesRepository : IRepository<V3PVaccine>
    {
    }
}
