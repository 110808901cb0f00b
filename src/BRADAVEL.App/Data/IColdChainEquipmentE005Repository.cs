/*
 * Repository of ColdChainEquipmentE005 records; it declares no members of its own.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface IColdChainEquipmentE005Repository : IRepository<ColdChainEquipmentE005>
    {
    }
}
