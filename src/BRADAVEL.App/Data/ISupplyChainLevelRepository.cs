/*
 * Repository of SupplyChainLevel records, declaring no members beyond
 * IRepository<SupplyChainLevel>.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface ISupplyChainLevelRepository : IRepository<SupplyChainLevel>
    {
    }
}
