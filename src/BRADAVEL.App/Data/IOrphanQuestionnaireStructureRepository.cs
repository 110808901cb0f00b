/*
 * Repository of OrphanQuestionnaireStructure records; it declares no members of its own.
 */
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface IOrphanQuestionnaireStructureRepository : IRepository<OrphanQuestionnaireStructure>
    {
    }
}
