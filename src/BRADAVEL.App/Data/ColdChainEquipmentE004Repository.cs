/*
 * Gives ColdChainEquipmentE004 records the base add, get, update and delete operations, with no
 * extra queries.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public class ColdChainEquipmentE004Repository : Repository<ColdChainEquipmentE004>,  IColdChainEquipmentE004Repository
    {
        public ColdChainEquipmentE004Repository(IUnitOfWork uow) : base(uow) { }
    }
}
