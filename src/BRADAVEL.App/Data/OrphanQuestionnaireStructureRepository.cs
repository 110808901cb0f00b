/*
 * Gives OrphanQuestionnaireStructure records the base add, get, update and delete operations,
 * nothing more.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public class OrphanQuestionnaireStructureRepository : Repository<OrphanQuestionnaireStructure>, IOrphanQuestionnaireStructureRepository
    {
        public OrphanQuestionnaireStructureRepository(IUnitOfWork uow) : base(uow) { }
    }
}
