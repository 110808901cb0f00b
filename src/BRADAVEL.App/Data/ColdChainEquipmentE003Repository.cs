/*
 * Gives ColdChainEquipmentE003 records the base add, get, update and delete operations, with no
 * extra queries.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public class ColdChainEquipmentE003Repository : Repository<ColdChainEquipmentE003>,  IColdChainEquipmentE003Repository
    {
        public ColdChainEquipmentE003Repository(IUnitOfWork uow) : base(uow) { }
    }
}
