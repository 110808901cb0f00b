/*
 * Gives ColdChainEquipmentE005 records the base add, get, update and delete operations, with no
 * extra queries.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public class ColdChainEquipmentE005Repository : Repository<ColdChainEquipmentE005>,  IColdChainEquipmentE005Repository
    {
        public ColdChainEquipmentE005Repository(IUnitOfWork uow) : base(uow) { }
    }
}
