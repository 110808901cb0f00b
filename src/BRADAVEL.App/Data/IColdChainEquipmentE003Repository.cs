/*
 * Repository of ColdChainEquipmentE003 records; it declares no members of its own.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface IColdChainEquipmentE003Repository : IRepository<ColdChainEquipmentE003>
    {
    }
}
