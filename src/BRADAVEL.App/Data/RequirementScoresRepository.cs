/*
 * Reads maximum requirement scores for one supply chain group.
 */
using System.Collections.Generic;
using System.Linq;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public class RequirementScoresRepository : Repository<RequirementMaxScore>,  IRequirementScoresRepository
    {
        public RequirementScoresRepository(IUnitOfWork uow) : base(uow) { }

        /// <summary>
        /// In-memory filter keeping records whose SupplyChainCode equals the argument exactly, with
        /// case counted.
        /// </summary>
        public IEnumerable<RequirementMaxScore> GetByGroup(string supplyChainGroup)
        {
            return Get().Where(c => c.SupplyChainCode == supplyChainGroup);
        }
    }
}
