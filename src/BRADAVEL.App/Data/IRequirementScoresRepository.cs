/*
 * RequirementMaxScore repository that also returns the records for a given supply chain group
 * string.
 */
using System.Collections.Generic;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface IRequirementScoresRepository : IRepository<RequirementMaxScore>
    {
        IEnumerable<RequirementMaxScore> GetByGroup(string supplyChainGroup);
    }
}
