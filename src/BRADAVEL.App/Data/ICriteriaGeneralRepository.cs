/*
 * Adds to the generic repository a query for CriterionGeneral records filtered by a version id.
 */
using System.Collections.Generic;
using BRADAVEL.App.Model;

namespace BRADAVEL.App.Data
{
    public interface ICriteriaGeneralRepository : IRepository<CriterionGeneral>
    {
        IEnumerable<CriterionGeneral> GetByVersion(string versionId);
    }
}
