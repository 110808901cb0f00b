/*
 * SupplyChainGroup repository with lookups by code, returning either the group's name or the group
 * itself.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface ISupplyChainGroupsRepository : IRepository<SupplyChainGroup>
    {
        string GetNameForCode(string code);

        SupplyChainGroup GetGroupForCode(string code);
    }
}
