/*
 * Gives SupplyChainLevel records the base repository operations with no added queries.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public class SupplyChainLevelRepository : Repository<SupplyChainLevel>, ISupplyChainLevelRepository
    {
        public SupplyChainLevelRepository(IUnitOfWork uow) : base(uow) { }
    }
}
