/*
 * Repository of ColdChainEquipmentE004 records; it declares no members of its own.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface IColdChainEquipmentE004Repository : IRepository<ColdChainEquipmentE004>
    {
    }
}
